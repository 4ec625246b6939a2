/*
 * Keeps this obstacle in the shared ObstacleManager.obstacles list only while the component is
 * enabled.
 */
using MLSpace;

namespace Undying.AI
{
    public class DynamicObstacle : Obstacle
    {
        void OnEnable()
        {
            ObstacleManager.obstacles.Add(this);
        }

        void OnDisable()
        {
            ObstacleManager.obstacles.Remove(this);
        }
    }
}
