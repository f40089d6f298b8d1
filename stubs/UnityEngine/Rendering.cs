// Stand-in for the Unity engine: renderers, materials, cameras and render settings hold their
// state; nothing is drawn.
using System;

namespace UnityEngine
{
    public class Renderer : Component { }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }
    public class LineRenderer : Renderer { }
    public class MeshFilter : Component { }
    public class Mesh : Object { }
    public class Material : Object { }
    public class Shader : Object { }
    public class Texture : Object { }
    public class RenderTexture : Texture { }
    public class ParticleSystem : Component { }
    public class Camera : Behaviour { }
    public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }
    public static class RenderSettings { }
    public static class QualitySettings { }
    public static class Screen { }
    public static class Gizmos { }
    public static class Graphics { }
}
