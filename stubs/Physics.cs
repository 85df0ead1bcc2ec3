// Stand-in for the Unity engine's physics (colliders, Rigidbody, raycasts, trigger and collision
// messages, layers); not the engine. Plain: axis-aligned boxes, bodies that fall and rest on what
// they come down on.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct LayerMask
    {
        /// <summary>The project's layer names, set by the host.</summary>
        public static readonly string[] layerNames = new string[32];

        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
        public static int NameToLayer(string layerName) => Array.IndexOf(layerNames, layerName);
    }

    public abstract class Collider : Component
    {
        public bool isTrigger;
        internal abstract (Vector3 min, Vector3 max) Box();
    }

    /// <summary>An axis-aligned box in world space around the object's position.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        internal override (Vector3 min, Vector3 max) Box()
        {
            // center and size are taken in world units, and the box ignores the object's rotation
            // and scale; Unity's BoxCollider turns and scales with its transform.
            Vector3 c = transform.position + center;
            return (c - size * 0.5f, c + size * 0.5f);
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
    }

    public class Collision
    {
        public GameObject gameObject;
    }

    [Flags] public enum RigidbodyConstraints { FreezeRotationX = 16, FreezeRotationZ = 64 }
    public enum ForceMode { Acceleration }

    public class Rigidbody : Component
    {
        public Vector3 linearVelocity;
        public float linearDamping;
        public bool useGravity = true;
        public RigidbodyConstraints constraints;
        internal Vector3 pushed;

        public void AddForce(Vector3 force, ForceMode mode) => pushed += force;
        public void MoveRotation(Quaternion rot) => transform.rotation = rot;
    }

    public static class Physics
    {
        static readonly Vector3 gravity = new Vector3(0, -9.81f, 0);
        const float Touch = 0.01f;
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        internal static void Reset() => touching.Clear();

        static Collider[] Colliders() => Object.FindObjectsByType<Collider>(FindObjectsSortMode.None);

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) =>
            Raycast(origin, direction, out _, maxDistance, layerMask);

        /// <summary>The nearest non-trigger box in the mask; a box the ray starts inside is skipped.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            Vector3 d = direction.normalized;
            bool found = false;
            // Trigger colliders are never hit here, while Unity's Raycast hits triggers by default
            // through Physics.queriesHitTriggers.
            foreach (var c in Colliders().Where(c => !c.isTrigger && (layerMask & (1 << c.gameObject.layer)) != 0))
            {
                var (min, max) = c.Box();
                if (Inside(origin, min, max)) continue;
                float near = 0f, far = maxDistance;
                Vector3 normal = Vector3.zero;
                bool miss = false;
                for (int i = 0; i < 3 && !miss; i++)
                {
                    float o = Get(origin, i), dir = Get(d, i), lo = Get(min, i), hi = Get(max, i);
                    if (Math.Abs(dir) < 1e-8f) { miss = o < lo || o > hi; continue; }
                    float t1 = (lo - o) / dir, t2 = (hi - o) / dir;
                    if (t1 > t2) (t1, t2) = (t2, t1);
                    if (t1 > near) { near = t1; normal = Axis(i, dir > 0 ? -1f : 1f); }
                    far = Math.Min(far, t2);
                    miss = near > far;
                }
                if (miss || (found && near >= hitInfo.distance)) continue;
                found = true;
                hitInfo = new RaycastHit { point = origin + d * near, normal = normal, distance = near };
            }
            return found;
        }

        static float Get(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;
        static Vector3 Axis(int i, float s) => i == 0 ? new Vector3(s, 0, 0) : i == 1 ? new Vector3(0, s, 0) : new Vector3(0, 0, s);
        static bool Inside(Vector3 p, Vector3 min, Vector3 max) =>
            p.x > min.x && p.x < max.x && p.y > min.y && p.y < max.y && p.z > min.z && p.z < max.z;

        static bool Overlap((Vector3 min, Vector3 max) a, (Vector3 min, Vector3 max) b, float grow) =>
            a.min.x < b.max.x + grow && b.min.x < a.max.x + grow && a.min.y < b.max.y + grow &&
            b.min.y < a.max.y + grow && a.min.z < b.max.z + grow && b.min.z < a.max.z + grow;

        /// <summary>Moves the bodies, rests them on what they land on, then sends the contact messages.</summary>
        internal static void Step()
        {
            float dt = Time.fixedDeltaTime;
            var colliders = Colliders();
            var bodies = colliders.Select(c => c.GetComponent<Rigidbody>()).Where(b => b != null).Distinct().ToList();
            foreach (var rb in bodies)
            {
                var own = rb.GetComponent<Collider>();
                float before = own.Box().min.y;
                Vector3 v = rb.linearVelocity + rb.pushed * dt + (rb.useGravity ? gravity * dt : Vector3.zero);
                rb.pushed = Vector3.zero;
                rb.linearVelocity = v / (1f + rb.linearDamping * dt);
                rb.transform.position += rb.linearVelocity * dt;
                foreach (var c in colliders.Where(c => !c.isTrigger && c.gameObject != rb.gameObject))
                {
                    var box = c.Box();
                    var mine = own.Box();
                    bool across = mine.min.x < box.max.x && box.min.x < mine.max.x && mine.min.z < box.max.z && box.min.z < mine.max.z;
                    if (!across || mine.min.y >= box.max.y || before < box.max.y - 0.05f) continue;
                    rb.transform.position += new Vector3(0, box.max.y - mine.min.y, 0);
                    if (rb.linearVelocity.y < 0) rb.linearVelocity = new Vector3(rb.linearVelocity.x, 0, rb.linearVelocity.z);
                }
            }

            var now = new HashSet<(Collider, Collider)>();
            foreach (var a in bodies.Select(b => b.GetComponent<Collider>()))
                foreach (var b in colliders.Where(b => b.gameObject != a.gameObject))
                    if (Overlap(a.Box(), b.Box(), a.isTrigger || b.isTrigger ? 0f : Touch))
                        now.Add(a.GetHashCode() < b.GetHashCode() ? (a, b) : (b, a));

            foreach (var (a, b) in now.Where(p => !touching.Contains(p)))
                Contact(a, b, a.isTrigger || b.isTrigger ? "OnTriggerEnter" : "OnCollisionEnter");
            foreach (var (a, b) in touching.Where(p => !now.Contains(p) && !p.Item1.destroyed && !p.Item2.destroyed))
                if (a.isTrigger || b.isTrigger) Contact(a, b, "OnTriggerExit");
            touching = now;
        }

        static void Contact(Collider a, Collider b, string message)
        {
            foreach (var (self, other) in new[] { (a, b), (b, a) })
                foreach (var mb in self.gameObject.components.OfType<MonoBehaviour>().ToList())
                    EngineHost.Call(mb, message, message == "OnCollisionEnter" ? new Collision { gameObject = other.gameObject } : other);
        }
    }
}
