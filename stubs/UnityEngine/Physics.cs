// Stand-in for the Unity engine: colliders, rigidbodies and physics queries over collider bounds.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        /// <summary>World-space box around the shape; empty while the collider or its object is off.</summary>
        public Bounds bounds => Active ? ShapeBounds() : new Bounds(Vector3.zero, Vector3.zero);

        internal bool Active => !destroyed && enabled && gameObject != null && gameObject.activeInHierarchy;
        internal virtual Bounds ShapeBounds() => new Bounds(transform.position, Vector3.zero);

        // The Rigidbody on this object or the nearest parent that has one (Unity's attachedRigidbody).
        internal Rigidbody Body
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    var rb = t.gameObject.GetComponent<Rigidbody>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        // A box given in local space, turned into the world box around its eight corners.
        internal Bounds LocalBox(Vector3 center, Vector3 size)
        {
            Vector3 min = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity), max = -min;
            for (int i = 0; i < 8; i++)
            {
                var corner = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
                Vector3 p = transform.TransformPoint(center + Vector3.Scale(corner, size));
                min = Vector3.Min(min, p); max = Vector3.Max(max, p);
            }
            return Bounds.FromMinMax(min, max);
        }

        internal static float MaxAbs(float a, float b) => Math.Max(Math.Abs(a), Math.Abs(b));
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds ShapeBounds() => LocalBox(center, size);
    }

    public class SphereCollider : Collider
    {
        internal Vector3 center = Vector3.zero;
        internal float radius = 0.5f;

        internal override Bounds ShapeBounds()
        {
            Vector3 s = transform.lossyScale;
            float r = radius * Math.Max(Math.Abs(s.x), MaxAbs(s.y, s.z));
            return new Bounds(transform.TransformPoint(center), Vector3.one * (2 * r));
        }
    }

    public class CapsuleCollider : Collider
    {
        internal Vector3 center = Vector3.zero;
        internal float height = 2f;
        internal int direction = 1;
        public float radius { get; set; } = 0.5f;

        internal override Bounds ShapeBounds()
        {
            Vector3 s = transform.lossyScale, axis = Vector3.zero;
            axis[direction] = 1f;
            float r = radius * MaxAbs(s[(direction + 1) % 3], s[(direction + 2) % 3]);
            float half = Math.Max(height * Math.Abs(s[direction]) / 2f - r, 0f);
            Vector3 c = transform.TransformPoint(center), d = transform.rotation * axis * half;
            return Bounds.FromMinMax(Vector3.Min(c - d, c + d) - Vector3.one * r, Vector3.Max(c - d, c + d) + Vector3.one * r);
        }
    }

    /// <summary>Its mesh is not read: the bounds are the point at its transform.</summary>
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
    }

    public class CharacterController : Collider
    {
        // Gap kept between the controller and what blocks it, as Unity's skin width does.
        internal const float Skin = 0.001f;
        internal float radius = 0.5f, height = 2f, fallSpeed;
        public Vector3 center { get; set; }
        public float stepOffset { get; set; } = 0.3f;
        /// <summary>Whether the last Move was stopped by a collider below.</summary>
        public bool isGrounded { get; private set; }

        // Upright capsule: rotation does not turn it, as in Unity.
        internal override Bounds ShapeBounds()
        {
            Vector3 s = transform.lossyScale;
            float r = radius * MaxAbs(s.x, s.z), h = Math.Max(height * Math.Abs(s.y) / 2f, r);
            return new Bounds(transform.TransformPoint(center), new Vector3(2 * r, 2 * h, 2 * r));
        }

        /// <summary>Moves by motion, axis by axis (x, z, then y), stopping at non-trigger colliders.</summary>
        public void Move(Vector3 motion)
        {
            if (!Active) { Debug.LogError("CharacterController.Move called on inactive controller"); return; }
            List<Bounds> obstacles = PhysicsWorld.Colliders()
                .Where(c => !c.isTrigger && c != this && !c.transform.IsChildOf(transform))
                .Select(c => c.bounds).ToList();
            bool below = false;
            foreach (int axis in new[] { 0, 2, 1 })
            {
                float d = motion[axis];
                if (d == 0) continue;
                float allowed = Math.Abs(PhysicsWorld.Sweep(bounds, obstacles, axis, d));
                Vector3 p = transform.position;
                p[axis] += Math.Sign(d) * allowed;
                transform.position = p;
                if (axis == 1 && d < 0 && allowed < -d) below = true;
            }
            isGrounded = below;
            if (below) fallSpeed = 0;
        }

        /// <summary>Moves at speed (y ignored) for this frame, with gravity pulling while not grounded.</summary>
        public void SimpleMove(Vector3 speed)
        {
            fallSpeed = isGrounded ? 0 : fallSpeed + PhysicsWorld.Gravity.y * Time.deltaTime;
            Move(new Vector3(speed.x, fallSpeed, speed.z) * Time.deltaTime);
        }
    }

    public enum ForceMode { VelocityChange = 2 }

    /// <summary>Moved in the fixed step by its velocity (with gravity) while not kinematic; it does not collide.</summary>
    public class Rigidbody : Component
    {
        internal const float MaxAngularVelocity = 7f, AngularDrag = 0.05f;
        internal Vector3 angularVelocity;
        internal bool useGravity = true;
        public bool isKinematic { get; set; }
        public Vector3 velocity { get; set; }

        public void AddTorque(Vector3 torque, ForceMode mode)
        {
            if (isKinematic) return;
            angularVelocity = Vector3.ClampMagnitude(angularVelocity + torque, MaxAngularVelocity);
        }

        internal void Integrate(float dt)
        {
            if (isKinematic) return;
            if (useGravity) velocity += PhysicsWorld.Gravity * dt;
            transform.position += velocity * dt;
            float w = angularVelocity.magnitude;
            if (w > 0)
            {
                transform.rotation = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, angularVelocity / w) * transform.rotation;
                angularVelocity *= Mathf.Clamp01(1f - AngularDrag * dt);
            }
        }
    }

    /// <summary>Queries test the colliders' bounds; triggers are hit (Unity's default).</summary>
    public static class Physics
    {
        const int DefaultRaycastLayers = ~(1 << 2);

        public static bool Raycast(Ray ray, float maxDistance, int layerMask) => Raycast(ray, out _, maxDistance, layerMask);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) =>
            PhysicsWorld.Cast(ray, 0f, maxDistance, layerMask, out hitInfo);

        /// <summary>A ray against the bounds grown by the radius.</summary>
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask) =>
            PhysicsWorld.Cast(ray, radius, maxDistance, layerMask, out hitInfo);

        /// <summary>Colliders whose bounds come within radius of position.</summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) =>
            PhysicsWorld.Colliders().Where(c => PhysicsWorld.InMask(c, layerMask)
                && (c.bounds.ClosestPoint(position) - position).sqrMagnitude <= radius * radius).ToArray();
    }
}
