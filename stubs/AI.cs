// Stand-in for UnityEngine.AI, the navigation system. Not Unity: a built NavMesh is the set of its
// sources' positions, sampling finds the nearest of them, and an agent walks straight toward its
// destination. Only what the scripts call.
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public struct NavMeshBuildSettings
    {
    }

    public enum NavMeshBuildSourceShape
    {
        Mesh,
    }

    public struct NavMeshBuildSource
    {
        public Object sourceObject;
        public NavMeshBuildSourceShape shape;
        public Matrix4x4 transform;
        public int area;
    }

    public struct NavMeshHit
    {
        public Vector3 position;
    }

    public class NavMeshData : Object
    {
        internal readonly List<Vector3> m_points = new List<Vector3>();
    }

    public static class NavMeshBuilder
    {
        public static NavMeshData BuildNavMeshData(NavMeshBuildSettings buildSettings, List<NavMeshBuildSource> sources, Bounds localBounds, Vector3 position, Quaternion rotation)
        {
            NavMeshData data = new NavMeshData();
            foreach (NavMeshBuildSource source in sources)
            {
                data.m_points.Add(source.transform.m_position);
            }
            return data;
        }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;
        static readonly string[] s_areas = { "Walkable", "Not Walkable", "Jump" };
        static readonly List<NavMeshData> s_data = new List<NavMeshData>();

        public static NavMeshBuildSettings GetSettingsByID(int agentTypeID) => new NavMeshBuildSettings();
        public static int GetAreaFromName(string areaName) => System.Array.IndexOf(s_areas, areaName);
        public static void AddNavMeshData(NavMeshData navMeshData) => s_data.Add(navMeshData);
        public static void RemoveAllNavMeshData() => s_data.Clear();

        /// <summary>
        /// Unlike Unity, which samples the baked mesh surface, this returns the nearest built
        /// source position within maxDistance, shrinking maxDistance with each closer hit.
        /// </summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit();
            bool found = false;
            foreach (NavMeshData data in s_data)
            {
                foreach (Vector3 point in data.m_points)
                {
                    float distance = (point - sourcePosition).magnitude;
                    if (distance > maxDistance) continue;
                    maxDistance = distance;
                    hit.position = point;
                    found = true;
                }
            }
            return found;
        }
    }

    public class NavMeshObstacle : Behaviour
    {
    }

    public class NavMeshAgent : Behaviour
    {
        Vector3 m_destination;
        public float speed = 3.5f;
        public float stoppingDistance;
        public bool isStopped;
        public bool pathPending => false;
        public bool hasPath { get; private set; }

        public Vector3 destination
        {
            set
            {
                m_destination = value;
                hasPath = true;
            }
        }

        public void Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            hasPath = false;
        }

        /// <summary>
        /// Moves in a straight line at speed per frame with no path or avoidance, unlike Unity's
        /// agent, which follows a NavMesh path.
        /// </summary>
        internal void Move(float deltaTime)
        {
            if (!hasPath || isStopped) return;
            Vector3 toDestination = m_destination - transform.position;
            float step = speed * deltaTime;
            if (toDestination.magnitude <= step)
            {
                transform.position = m_destination;
                hasPath = false;
                return;
            }
            transform.position += toDestination.normalized * step;
        }
    }
}
