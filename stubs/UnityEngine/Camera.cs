// Stand-in for the Unity engine: the camera with its real projection (perspective or orthographic),
// the screen, and frustum tests; nothing is drawn.
using System;

namespace UnityEngine
{
    // View space: x right, y up, z forward along the camera's transform (position and rotation).
    // A perspective camera sees fieldOfView degrees vertically; both kinds take aspect as
    // Screen.width / Screen.height.
    public class Camera : Behaviour
    {
        internal float fieldOfView = 60f;

        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float aspect => (float)Screen.width / Screen.height;
        public DepthTextureMode depthTextureMode { get; set; }

        // Half the height and half the width of the view at depth z.
        float HalfHeight(float z) => orthographic ? orthographicSize : z * (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f);

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = HalfHeight(v.z), w = h * aspect;
            return new Vector3(0.5f + 0.5f * v.x / w, 0.5f + 0.5f * v.y / h, v.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float h = HalfHeight(position.z), w = h * aspect;
            var v = new Vector3((position.x - 0.5f) * 2f * w, (position.y - 0.5f) * 2f * h, position.z);
            return transform.position + transform.rotation * v;
        }

        /// <summary>A ray from the near plane through the viewport point.</summary>
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            Vector3 dir = orthographic ? transform.forward : (origin - transform.position).normalized;
            return new Ray(origin, dir);
        }
    }

    public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }

    public enum ScreenOrientation { LandscapeLeft = 3, LandscapeRight = 4 }

    // A 1920 x 1080 screen held in landscape; back to that on Engine.Reset.
    public static class Screen
    {
        static Screen() { Engine.OnReset += Reset; }

        public static int width { get; internal set; } = 1920;
        public static int height { get; internal set; } = 1080;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;

        static void Reset()
        {
            width = 1920;
            height = 1080;
            orientation = ScreenOrientation.LandscapeLeft;
        }
    }

    // A plane as normal and distance: a point p is on the normal's side when Dot(normal, p) +
    // distance > 0.
    public struct Plane
    {
        internal Vector3 normal;
        internal float distance;

        internal Plane(Vector3 a, Vector3 b, Vector3 c)
        {
            normal = Vector3.Cross(b - a, c - a).normalized;
            distance = -Vector3.Dot(normal, a);
        }

        internal Plane(Vector3 inNormal, Vector3 point)
        {
            normal = inNormal.normalized;
            distance = -Vector3.Dot(normal, point);
        }
    }

    public static class GeometryUtility
    {
        /// <summary>The camera's six frustum planes (left, right, bottom, top, near, far), normals inward.</summary>
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            float n = camera.nearClipPlane, f = camera.farClipPlane;
            Vector3 nbl = camera.ViewportToWorldPoint(new Vector3(0, 0, n)), nbr = camera.ViewportToWorldPoint(new Vector3(1, 0, n));
            Vector3 ntl = camera.ViewportToWorldPoint(new Vector3(0, 1, n)), ntr = camera.ViewportToWorldPoint(new Vector3(1, 1, n));
            Vector3 fbl = camera.ViewportToWorldPoint(new Vector3(0, 0, f)), fbr = camera.ViewportToWorldPoint(new Vector3(1, 0, f));
            Vector3 ftl = camera.ViewportToWorldPoint(new Vector3(0, 1, f));
            Vector3 forward = camera.transform.forward;
            return new[]
            {
                new Plane(nbl, ntl, fbl),
                new Plane(nbr, fbr, ntr),
                new Plane(nbl, fbl, nbr),
                new Plane(ntl, ntr, ftl),
                new Plane(forward, nbl),
                new Plane(-forward, fbl),
            };
        }

        /// <summary>Whether the box is inside or crosses every plane.</summary>
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            Vector3 c = bounds.center, e = bounds.extents;
            foreach (Plane p in planes)
            {
                float r = e.x * Math.Abs(p.normal.x) + e.y * Math.Abs(p.normal.y) + e.z * Math.Abs(p.normal.z);
                if (Vector3.Dot(p.normal, c) + p.distance + r < 0) return false;
            }
            return true;
        }
    }
}
