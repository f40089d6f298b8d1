// Stand-in for the Unity engine: renderers, materials, cameras and render settings hold their
// state; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // Renderer.material and .materials give this renderer's own copies of the shared materials,
    // made on first use, as the engine does; sharedMaterial is the material itself.
    public class Renderer : Component
    {
        Material[] shared = new Material[0];

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get => shared.Length > 0 ? shared[0] : null;
            set { if (shared.Length == 0) shared = new Material[1]; shared[0] = value; }
        }

        /// <summary>Without any material a blank placeholder is made, as for missing art.</summary>
        public Material material
        {
            get
            {
                if (shared.Length == 0) shared = new Material[] { new Material((Shader)null) { name = "Default-Material" } };
                return Own(0);
            }
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < shared.Length; i++) Own(i);
                return (Material[])shared.Clone();
            }
            set => shared = value == null ? new Material[0] : (Material[])value.Clone();
        }

        Material Own(int i)
        {
            Material m = shared[i];
            if (m == null || ReferenceEquals(m.owner, this)) return m;
            var copy = new Material(m) { name = m.name + " (Instance)", owner = this };
            shared[i] = copy;
            return copy;
        }

        /// <summary>World box of a unit cube placed by the transform (position, rotation, lossyScale).</summary>
        public Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale * 0.5f;
                Quaternion r = transform.rotation;
                Vector3 ax = r * new Vector3(s.x, 0, 0), ay = r * new Vector3(0, s.y, 0), az = r * new Vector3(0, 0, s.z);
                var ext = new Vector3(Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x),
                                      Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y),
                                      Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
                return new Bounds(transform.position, ext * 2f);
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones { get; set; } = new Transform[0];
        public Mesh sharedMesh { get; set; }
    }

    // Holds the line that the scripts set: its points, colours and widths.
    public class LineRenderer : Renderer
    {
        internal Vector3[] positions = new Vector3[0];
        internal Color startColor = Color.white, endColor = Color.white;
        internal float startWidth = 1f, endWidth = 1f;

        public void SetVertexCount(int count) => Array.Resize(ref positions, Math.Max(0, count));
        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= positions.Length) throw new IndexOutOfRangeException("LineRenderer.SetPosition index out of bounds!");
            positions[index] = position;
        }
        public Vector3 GetPosition(int index) => positions[index];
        public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    // The arrays are copied in and out, as the engine does.
    public class Mesh : Object
    {
        Vector3[] verts = new Vector3[0], norms = new Vector3[0];
        Vector2[] uvs = new Vector2[0];
        int[] tris = new int[0];

        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set => verts = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        public Vector3[] normals { get => (Vector3[])norms.Clone(); set => norms = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])uvs.Clone(); set => uvs = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
        public int[] triangles
        {
            get => (int[])tris.Clone();
            set
            {
                int[] t = value ?? new int[0];
                if (t.Length % 3 != 0) { Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3."); return; }
                foreach (int i in t)
                    if (i < 0 || i >= verts.Length) { Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices."); return; }
                tris = (int[])t.Clone();
            }
        }

        public void Clear()
        {
            verts = new Vector3[0]; norms = new Vector3[0]; uvs = new Vector2[0]; tris = new int[0];
        }
    }

    // Properties by name, as a shader would hold them. Colours and vectors share one table (a
    // colour set is a vector read, as in the engine); ints are kept as floats. A property never
    // set reads as zero (texture scale as one).
    public class Material : Object
    {
        internal Shader shader;
        internal Renderer owner;
        readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
        readonly Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = "";
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            vectors = new Dictionary<string, Vector4>(source.vectors);
            floats = new Dictionary<string, float>(source.floats);
            textures = new Dictionary<string, Texture>(source.textures);
            offsets = new Dictionary<string, Vector2>(source.offsets);
            scales = new Dictionary<string, Vector2>(source.scales);
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        public void SetColor(string name, Color value) => vectors[name] = value;
        public Color GetColor(string name) => vectors.TryGetValue(name, out Vector4 v) ? (Color)v : default;
        public void SetVector(string name, Vector4 value) => vectors[name] = value;
        public Vector4 GetVector(string name) => vectors.TryGetValue(name, out Vector4 v) ? v : default;
        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out float f) ? f : 0f;
        public void SetInt(string name, int value) => floats[name] = value;
        public void SetTexture(string name, Texture value) => textures[name] = value;
        public void SetTextureOffset(string name, Vector2 value) => offsets[name] = value;
        public Vector2 GetTextureOffset(string name) => offsets.TryGetValue(name, out Vector2 v) ? v : Vector2.zero;
        public void SetTextureScale(string name, Vector2 value) => scales[name] = value;
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

        /// <summary>A blank placeholder shader with that name, the same object for the same name.</summary>
        public static Shader Find(string name)
        {
            if (!found.TryGetValue(name, out Shader s)) found[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Texture : Object { }

    // A blank placeholder texture: opaque white at every pixel.
    public class Texture2D : Texture
    {
        internal int width = 1, height = 1;
        internal Color[] pixels = { Color.white };

        public Color GetPixel(int x, int y)
        {
            x = Mathf.Clamp(x, 0, width - 1);
            y = Mathf.Clamp(y, 0, height - 1);
            return pixels[y * width + x];
        }
    }

    public class RenderTexture : Texture { }

    // Holds what the scripts set: emission on or off, the emission rate and the particles emitted.
    public class ParticleSystem : Component
    {
        internal bool emissionEnabled = true;

        public struct EmissionModule
        {
            readonly ParticleSystem system;
            internal EmissionModule(ParticleSystem system) { this.system = system; }
            public bool enabled { get => system.emissionEnabled; set => system.emissionEnabled = value; }
        }

        public EmissionModule emission => new EmissionModule(this);
        public float emissionRate { get; set; } = 10f;

        /// <summary>Particles emitted by Emit since the system was made (stand-in's own read-back).</summary>
        public int emitted { get; private set; }

        public void Emit(int count) { if (count > 0) emitted += count; }
    }

    // Per-scene lighting values; back to the engine's defaults on Engine.Reset.
    public static class RenderSettings
    {
        static RenderSettings() { Reset(); Engine.OnReset += Reset; }

        public static Material skybox { get; set; }
        public static Color fogColor { get; set; }
        public static float fogDensity { get; set; }
        public static Color ambientSkyColor { get; set; }

        static void Reset()
        {
            skybox = null;
            fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
            fogDensity = 0.01f;
            ambientSkyColor = new Color(0.212f, 0.227f, 0.259f, 1f);
        }
    }

    // The project's three quality levels; the level set is kept until Engine.Reset.
    public static class QualitySettings
    {
        static int level = 1;
        static QualitySettings() { Engine.OnReset += () => level = 1; }

        public static string[] names => new[] { "Low", "Medium", "High" };

        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            if (index >= 0 && index < names.Length) level = index;
        }

        /// <summary>The level last set (read-back of SetQualityLevel).</summary>
        public static int GetQualityLevel() => level;
    }

    // Nothing is drawn; the colour is kept.
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    // Nothing is drawn.
    public static class Graphics
    {
        public static void Blit(RenderTexture source, RenderTexture dest, Material mat) { }
    }
}
