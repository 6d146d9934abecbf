// Stand-in for the Unity engine (no Unity here): time, the log, colliders and sphere overlaps.
// Colliders are spheres of a given radius around their object's position.
using System;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        internal static double now;

        public static float deltaTime { get; internal set; }
        public static float time { get { return (float)now; } }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    /// <summary>
    /// A collider entering a trigger collider calls OnTriggerEnter on the trigger's object.
    /// </summary>
    public class Collider : Component
    {
        public float radius = 0.5f;
        public bool isTrigger;

        public bool enabled { get; set; } = true;

        internal bool live { get { return enabled && gameObject.activeInHierarchy; } }

        internal bool Touches(Vector3 centre, float sphereRadius)
        {
            Vector3 d = transform.position - centre;
            return d.x * d.x + d.y * d.y + d.z * d.z <= (radius + sphereRadius) * (radius + sphereRadius);
        }
    }

    public static class Physics
    {
        /// <summary>
        /// Fills results with the live colliders on the mask's layers that touch the sphere, and
        /// returns how many it filled.
        /// </summary>
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask)
        {
            int count = 0;
            foreach (Collider col in GameObject.scene.SelectMany(go => go.components).OfType<Collider>())
            {
                if (count < results.Length && col.live && (layerMask & (1 << col.gameObject.layer)) != 0 && col.Touches(position, radius))
                {
                    results[count++] = col;
                }
            }
            return count;
        }
    }
}
