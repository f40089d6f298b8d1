// Stand-in for the Unity engine: the physics step (rigidbody motion and trigger messages) and the
// geometry behind the queries. PhysicsWorld is the stand-in's own (not a Unity type); Engine runs
// Step each fixed step and Reset with the world.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    internal static class PhysicsWorld
    {
        internal static readonly Vector3 Gravity = new Vector3(0, -9.81f, 0);
        // Trigger pairs whose bounds met in the last step, in the order they met.
        static List<(Collider a, Collider b)> touching = new List<(Collider, Collider)>();

        internal static void Reset() => touching.Clear();

        internal static void Step(float dt)
        {
            foreach (GameObject go in Engine.AllObjects())
                if (go.activeInHierarchy)
                    foreach (Rigidbody rb in go.GetComponents<Rigidbody>()) rb.Integrate(dt);
            Triggers();
        }

        /// <summary>Enabled colliders on active objects, in the order their objects were made.</summary>
        internal static List<Collider> Colliders()
        {
            var list = new List<Collider>();
            foreach (GameObject go in Engine.AllObjects())
                if (go.activeInHierarchy)
                    foreach (Collider c in go.GetComponents<Collider>()) if (c.Active) list.Add(c);
            return list;
        }

        internal static bool InMask(Collider c, int layerMask) => ((1 << c.gameObject.layer) & layerMask) != 0;

        // Unity sends trigger messages when one of the two is a trigger and one moves as a body
        // (a Rigidbody on it or a parent, or a CharacterController); parts of one body do not meet.
        static bool CanTrigger(Collider a, Collider b)
        {
            if (!a.isTrigger && !b.isTrigger) return false;
            Rigidbody ra = a.Body, rb = b.Body;
            if (ra != null && ra == rb) return false;
            return ra != null || rb != null || a is CharacterController || b is CharacterController;
        }

        static void Triggers()
        {
            List<Collider> cols = Colliders();
            var now = new List<(Collider a, Collider b)>();
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++)
                    if (CanTrigger(cols[i], cols[j]) && cols[i].bounds.Intersects(cols[j].bounds)) now.Add((cols[i], cols[j]));
            var before = new HashSet<(int, int)>(touching.Select(Key));
            var current = new HashSet<(int, int)>(now.Select(Key));
            var ended = touching.Where(p => !current.Contains(Key(p))).ToList();
            touching = now;
            foreach (var p in now) Send(p, before.Contains(Key(p)) ? "OnTriggerStay" : "OnTriggerEnter");
            foreach (var p in ended) Send(p, "OnTriggerExit");
        }

        static (int, int) Key((Collider a, Collider b) p)
        {
            int x = p.a.GetInstanceID(), y = p.b.GetInstanceID();
            return x < y ? (x, y) : (y, x);
        }

        static void Send((Collider a, Collider b) pair, string message)
        {
            Deliver(pair.a, message, pair.b);
            Deliver(pair.b, message, pair.a);
        }

        // To the collider's object and, when the Rigidbody sits on another object, to that one too.
        // Disabled scripts get the message as well, as in Unity.
        static void Deliver(Collider self, string message, Collider other)
        {
            if (ReferenceEquals(self.gameObject, null)) return;
            var receivers = new List<GameObject> { self.gameObject };
            Rigidbody body = self.Body;
            if (body != null && body.gameObject != self.gameObject) receivers.Add(body.gameObject);
            foreach (GameObject go in receivers)
                foreach (Component c in go.components.ToList())
                    if (c is MonoBehaviour mb && !mb.destroyed && mb.awoken && go.activeInHierarchy) Engine.Call(mb, message, other);
        }

        /// <summary>The nearest collider hit by the ray within maxDistance, against bounds grown by
        /// radius. A collider the ray starts inside is not hit.</summary>
        internal static bool Cast(Ray ray, float radius, float maxDistance, int layerMask, out RaycastHit hit)
        {
            hit = default;
            if (ray.direction == Vector3.zero) return false;
            bool found = false;
            foreach (Collider c in Colliders())
            {
                if (!InMask(c, layerMask)) continue;
                Bounds b = c.bounds;
                var grown = new Bounds(b.center, (b.extents + Vector3.one * radius) * 2f);
                if (!Slab(ray, grown, out float t, out Vector3 normal) || t > maxDistance || (found && t >= hit.distance)) continue;
                Vector3 at = ray.GetPoint(t);
                hit = new RaycastHit { distance = t, normal = normal, collider = c, point = radius > 0 ? b.ClosestPoint(at) : at };
                found = true;
            }
            return found;
        }

        // Ray against box: the distance where it enters and the normal of the face it enters by.
        static bool Slab(Ray ray, Bounds box, out float tEnter, out Vector3 normal)
        {
            Vector3 o = ray.origin, d = ray.direction, min = box.min, max = box.max;
            tEnter = float.NegativeInfinity; normal = Vector3.zero;
            float tExit = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                if (Math.Abs(d[axis]) < 1e-9f)
                {
                    if (o[axis] < min[axis] || o[axis] > max[axis]) return false;
                    continue;
                }
                float t1 = (min[axis] - o[axis]) / d[axis], t2 = (max[axis] - o[axis]) / d[axis];
                float near = Math.Min(t1, t2), far = Math.Max(t1, t2);
                if (near > tEnter)
                {
                    tEnter = near;
                    normal = Vector3.zero;
                    normal[axis] = d[axis] > 0 ? -1f : 1f;
                }
                tExit = Math.Min(tExit, far);
            }
            return tEnter >= 0 && tEnter <= tExit;
        }

        /// <summary>How far a box may move by d along axis before it meets one of the obstacles
        /// (keeping CharacterController.Skin away). Obstacles it already sinks into do not stop it.</summary>
        internal static float Sweep(Bounds mover, List<Bounds> obstacles, int axis, float d)
        {
            const float skin = CharacterController.Skin;
            float allowed = Math.Abs(d);
            Vector3 mmin = mover.min, mmax = mover.max;
            foreach (Bounds ob in obstacles)
            {
                Vector3 omin = ob.min, omax = ob.max;
                bool beside = true;
                for (int k = 0; k < 3; k++)
                    if (k != axis && Math.Min(mmax[k], omax[k]) - Math.Max(mmin[k], omin[k]) <= skin) beside = false;
                if (!beside) continue;
                float gap = d > 0 ? omin[axis] - mmax[axis] : mmin[axis] - omax[axis];
                if (gap < -skin) continue;
                allowed = Math.Min(allowed, Math.Max(0f, gap - skin));
            }
            return Math.Sign(d) * allowed;
        }
    }
}
