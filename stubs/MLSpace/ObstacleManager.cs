// Replacement for the MLSpace obstacle-avoidance package, which can't be had: written from its
// callers in this project.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace MLSpace
{
    public interface IAvoider
    {
        Transform transform { get; }
        Obstacle ownObstacle { get; }
        float avoidanceDistance { get; }
        float avoidanceAngle { get; }
        float avoidanceStrength { get; }
        float avoidancePower { get; }
        float persistance { get; }
    }

    public class Obstacle : MonoBehaviour
    {
    }

    public static class ObstacleManager
    {
        public static List<Obstacle> obstacles = new List<Obstacle>();

        // Each obstacle near and ahead pushes the move sideways away from itself, more the nearer
        // it is; the move keeps its length and, with includeNavMesh, the navmesh.
        public static void CalculateObstacleAvoidance(ref Vector3 move, IAvoider avoider, bool includeNavMesh, int areaMask)
        {
            Vector3 position = avoider.transform.position;
            Vector3 heading = move.normalized;
            Vector3 right = new Vector3(heading.z, 0, -heading.x);
            Vector3 push = Vector3.zero;
            foreach (Obstacle obstacle in obstacles)
            {
                Vector3 offset = obstacle.transform.position - position;
                float distance = offset.magnitude;
                if (obstacle == avoider.ownObstacle || distance > avoider.avoidanceDistance || Vector3.Angle(heading, offset) > avoider.avoidanceAngle)
                {
                    continue;
                }
                float nearness = MathF.Pow(1 - distance / avoider.avoidanceDistance, avoider.avoidancePower);
                push += right * (Vector3.Dot(offset, right) > 0 ? -1 : 1) * avoider.avoidanceStrength * nearness;
            }
            move = (heading * avoider.persistance + push).normalized * move.magnitude;
            if (includeNavMesh && NavMesh.Raycast(position, position + move, out NavMeshHit hit, areaMask))
            {
                move = hit.position - position;
            }
        }
    }
}
