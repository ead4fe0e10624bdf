// Stand-in for UnityEngine's physics, written from this project's calls: world-aligned box colliders, Raycast,
// OverlapSphere, OnTriggerEnter in the physics step, and a Rigidbody that holds velocity. Nothing moves bodies.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force, Acceleration }
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
        public Transform transform => collider ? collider.transform : null;
    }

    public class Collider : Component
    {
        [UnityEngine.SerializeField] private bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger;
        internal virtual (Vector3 min, Vector3 max) Bounds => (transform.position, transform.position);
        internal bool Active => this && enabled && gameObject.inScene && gameObject.activeInHierarchy;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        /// <summary>
        /// Size is used as given, while Unity scales a box collider by its transform's lossy scale.
        /// </summary>
        internal override (Vector3 min, Vector3 max) Bounds
        {
            get { var c = transform.position + center; return (c - size / 2, c + size / 2); }
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool isKinematic;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            // ForceMode.Force changes nothing here; in Unity it adds force divided by mass times
            // the fixed step to the velocity.
            if (mode == ForceMode.Acceleration) velocity += force * Time.fixedDeltaTime;
        }
    }

    public static class Physics
    {
        private static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

                private static List<Collider> All() => Loop.components.OfType<Collider>().Where(c => c.Active).ToList();

        /// <summary>Sends OnTriggerEnter to both sides of each trigger pair that has begun to overlap.</summary>
        internal static void Step()
        {
            var now = new HashSet<(Collider, Collider)>();
            var all = All();
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                {
                    Collider a = all[i], b = all[j];
                    // Any overlapping trigger pair counts, even with no Rigidbody on either side,
                    // which Unity requires; OnTriggerStay and OnTriggerExit are never sent.
                    if (!(a.isTrigger || b.isTrigger) || a.gameObject == b.gameObject || !Overlap(a.Bounds, b.Bounds)) continue;
                    now.Add((a, b));
                    if (touching.Contains((a, b))) continue;
                    a.gameObject.SendMessage("OnTriggerEnter", b);
                    b.gameObject.SendMessage("OnTriggerEnter", a);
                }
            touching = now;
        }

        private static bool Overlap((Vector3 min, Vector3 max) a, (Vector3 min, Vector3 max) b)
            => a.min.x <= b.max.x && b.min.x <= a.max.x && a.min.y <= b.max.y && b.min.y <= a.max.y && a.min.z <= b.max.z && b.min.z <= a.max.z;

        /// <summary>
        /// The default mask ~0 includes the Ignore Raycast layer, which Unity's default raycast
        /// mask leaves out.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = ~0,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            float best = maxDistance;
            foreach (var c in All())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0 || (c.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore)) continue;
                var (min, max) = c.Bounds;
                float enter = 0, exit = float.PositiveInfinity;
                for (int k = 0; k < 3; k++)
                {
                    float o = k == 0 ? ray.origin.x : k == 1 ? ray.origin.y : ray.origin.z;
                    float d = k == 0 ? ray.direction.x : k == 1 ? ray.direction.y : ray.direction.z;
                    float lo = k == 0 ? min.x : k == 1 ? min.y : min.z, hi = k == 0 ? max.x : k == 1 ? max.y : max.z;
                    if (Math.Abs(d) < 1e-8f) { if (o < lo || o > hi) { enter = float.PositiveInfinity; break; } continue; }
                    float t1 = (lo - o) / d, t2 = (hi - o) / d;
                    enter = Math.Max(enter, Math.Min(t1, t2));
                    exit = Math.Min(exit, Math.Max(t1, t2));
                }
                // A ray that starts inside a box does not hit it.
                bool inside = ray.origin.x > min.x && ray.origin.x < max.x && ray.origin.y > min.y && ray.origin.y < max.y && ray.origin.z > min.z && ray.origin.z < max.z;
                if (inside || enter > exit || exit <= 0 || enter > best) continue;
                best = enter;
                hitInfo = new RaycastHit { point = ray.origin + ray.direction * enter, distance = enter, collider = c };
            }
            return hitInfo.collider;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius)
            => All().Where(c =>
            {
                var (min, max) = c.Bounds;
                var p = new Vector3(Mathf.Clamp(position.x, min.x, max.x), Mathf.Clamp(position.y, min.y, max.y), Mathf.Clamp(position.z, min.z, max.z));
                return Vector3.Distance(p, position) <= radius;
            }).ToArray();
    }
}
