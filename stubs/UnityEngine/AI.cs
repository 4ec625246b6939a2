// Stand-in for the Unity engine's navigation (UnityEngine.AI): one open, flat navmesh of the
// built-in "Walkable" area, with straight paths.
using System;

namespace UnityEngine.AI
{
    public enum ObstacleAvoidanceType
    {
        NoObstacleAvoidance,
        LowQualityObstacleAvoidance,
        MedQualityObstacleAvoidance,
    }

    public struct NavMeshHit
    {
        public Vector3 position;
    }

    public static class NavMesh
    {
        public static int GetAreaFromName(string areaName)
        {
            return Array.IndexOf(new[] { "Walkable", "Not Walkable", "Jump" }, areaName);
        }

        // The walkable plane has no edges, so a ray stops only at its start, where the mask leaves
        // out the "Walkable" area.
        public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask)
        {
            bool blocked = (areaMask & 1 << GetAreaFromName("Walkable")) == 0;
            hit = new NavMeshHit { position = blocked ? sourcePosition : targetPosition };
            return blocked;
        }
    }

    public class NavMeshPath
    {
        public Vector3[] corners = new Vector3[0];
    }

    public class NavMeshAgent : Behaviour
    {
        public NavMeshPath path = new NavMeshPath();
        public Vector3 velocity;
        public ObstacleAvoidanceType obstacleAvoidanceType;
        public bool pathPending;
        public bool updatePosition = true;
        public bool updateRotation = true;
        public float angularSpeed = 120f;

        public float remainingDistance => path.corners.Length == 0 ? 0 : (path.corners[1] - transform.position).magnitude;
        public Vector3 desiredVelocity => path.corners.Length == 0 ? Vector3.zero : (path.corners[1] - transform.position).normalized;

        public void SetDestination(Vector3 target)
        {
            path = new NavMeshPath { corners = new[] { transform.position, target } };
        }

        public void ResetPath()
        {
            path = new NavMeshPath();
        }

        public void Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
        }

        // The engine moves the agent by its velocity, and stops it on its destination.
        private void Update()
        {
            if (!updatePosition)
            {
                return;
            }
            Vector3 step = velocity * Time.deltaTime;
            if (path.corners.Length > 0 && remainingDistance <= step.magnitude)
            {
                transform.position = path.corners[1];
                return;
            }
            transform.position += step;
        }
    }
}
