// Stand-in for Unity's rendering: assets and renderers hold what is set on them; nothing is drawn.
// Texture2D keeps a real pixel buffer in its format's byte layout; Material keeps its properties by id.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
    }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, R8 = 63 }
    public enum TextureWrapMode { Clamp = 1 }

    public class Texture2D : Texture
    {
        byte[] data;

        public Texture2D() : this(1, 1) { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
        /// <summary>
        /// The mipChain argument is ignored here. The buffer holds only the top level, width ×
        /// height × bytes per pixel, so a 4×4 RGBA32 texture gives 64 bytes. Unity, with mipChain
        /// true, also allocates the smaller mip levels and counts them in GetRawTextureData.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width; this.height = height; this.format = format;
            data = new byte[width * height * BytesPerPixel(format)];
        }
        public TextureFormat format { get; }

        static int BytesPerPixel(TextureFormat f) => f == TextureFormat.Alpha8 || f == TextureFormat.R8 ? 1 : f == TextureFormat.RGB24 ? 3 : 4;

        public byte[] GetRawTextureData() => (byte[])data.Clone();
        public void LoadRawTextureData(byte[] raw)
        {
            if (raw.Length < data.Length) throw new ArgumentException("LoadRawTextureData: not enough data provided");
            var copy = new byte[data.Length];
            Buffer.BlockCopy(raw, 0, copy, 0, copy.Length);
            data = copy;
        }
        public void LoadRawTextureData(IntPtr raw, int size)
        {
            if (size < data.Length) throw new ArgumentException("LoadRawTextureData: not enough data provided");
            var copy = new byte[data.Length];
            Marshal.Copy(raw, copy, 0, copy.Length);
            data = copy;
        }
        /// <summary>
        /// Does nothing in this stub, whereas Unity's Apply uploads the pixel changes to the GPU.
        /// Data set by LoadRawTextureData or ReadPixels already shows in GetRawTextureData without
        /// it.
        /// </summary>
        public void Apply() { }

        // Reads the active render target; nothing is ever drawn there, so the region reads as clear.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            int bpp = BytesPerPixel(format);
            data = (byte[])data.Clone();
            for (int y = destY; y < Math.Min(height, destY + (int)source.height); y++)
                for (int x = destX; x < Math.Min(width, destX + (int)source.width); x++)
                    Array.Clear(data, (y * width + x) * bpp, bpp);
        }
    }

    public class Sprite : Object { }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
                return id;
            }
        }
    }

    public class Material : Object
    {
        Dictionary<int, Color> colors = new Dictionary<int, Color>();
        Dictionary<int, float> floats = new Dictionary<int, float>();
        Dictionary<int, Texture> textures = new Dictionary<int, Texture>();
        HashSet<string> keywords = new HashSet<string>();
        Material owner;

        // A copy made by Object.Instantiate (a memberwise clone) takes its own tables before its first change.
        void Own()
        {
            if (ReferenceEquals(owner, this)) return;
            colors = new Dictionary<int, Color>(colors);
            floats = new Dictionary<int, float>(floats);
            textures = new Dictionary<int, Texture>(textures);
            keywords = new HashSet<string>(keywords);
            owner = this;
        }

        public Material() { }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            Own();
            name = source.name;
            shader = source.shader;
            foreach (var kv in source.colors) colors[kv.Key] = kv.Value;
            foreach (var kv in source.floats) floats[kv.Key] = kv.Value;
            foreach (var kv in source.textures) textures[kv.Key] = kv.Value;
            keywords.UnionWith(source.keywords);
        }
        public Shader shader { get; set; }

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int id, Color value) { Own(); colors[id] = value; }
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int id) => colors.TryGetValue(id, out var c) ? c : default;
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int id, float value) { Own(); floats[id] = value; }
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int id) => floats.TryGetValue(id, out var f) ? f : 0f;
        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public void SetTexture(int id, Texture value) { Own(); textures[id] = value; }
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
        public Texture GetTexture(int id) => textures.TryGetValue(id, out var t) ? t : null;

        public void EnableKeyword(string keyword) { Own(); keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { Own(); keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
    }

    public class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        public Vector3[] vertices
        {
            get => (Vector3[])verts.Clone();
            set { verts = (Vector3[])value.Clone(); RecalculateBounds(); }
        }
        /// <summary>
        /// normals, uv and triangles keep the very array given, unlike Unity, which copies it into
        /// the mesh. Triangles are also not checked against the vertex count, whereas Unity logs an
        /// error and rejects indices out of range.
        /// </summary>
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public int[] triangles { get; set; } = new int[0];
        Color32[] colors = new Color32[0];
        public Bounds bounds { get; set; }

        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
        /// <summary>
        /// Only UV channel 0 is kept and other channels are dropped, while Unity stores channels 0
        /// to 7.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) uv = uvs.ToArray(); }
        /// <summary>
        /// The submesh index is ignored and the list replaces the single triangle array, unlike
        /// Unity, which sets the triangles of that submesh only.
        /// </summary>
        public void SetTriangles(List<int> inTriangles, int submesh) => triangles = inTriangles.ToArray();
        public void SetColors(List<Color32> inColors) => colors = inColors.ToArray();
        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = default; return; }
            var b = new Bounds(verts[0], Vector3.zero);
            foreach (var v in verts) b.Encapsulate(v);
            bounds = b;
        }
        internal Mesh Copy()
        {
            return new Mesh
            {
                name = name + " Instance", verts = (Vector3[])verts.Clone(), normals = normals, uv = uv,
                triangles = triangles, colors = colors, bounds = bounds,
            };
        }
    }

    public class Font : Object { }

    public enum RenderTextureFormat { ARGB32 = 0 }
    public enum RenderTextureReadWrite { sRGB = 2 }
    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            // readWrite is dropped here; in Unity it chooses sRGB or linear conversion for the
            // texture.
            this.width = width; this.height = height; this.depth = depth; this.format = format;
        }
        public int depth { get; }
        public RenderTextureFormat format { get; }
        public static RenderTexture active { get; set; }
    }

    public class Renderer : Component
    {
        Material[] materialsHeld = new Material[0];
        Material[] instances = new Material[0];

        public bool enabled { get; set; } = true;
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; }
        public Material sharedMaterial
        {
            get => materialsHeld.Length > 0 ? materialsHeld[0] : null;
            set { if (materialsHeld.Length == 0) materialsHeld = new Material[1]; materialsHeld[0] = value; }
        }
        public Material[] sharedMaterials
        {
            get => (Material[])materialsHeld.Clone();
            set => materialsHeld = (Material[])(value ?? new Material[0]).Clone();
        }
        // As in Unity, reading material(s) gives this renderer its own copies of the shared materials.
        public Material material
        {
            get => materials.FirstOrDefault();
            set => sharedMaterial = value;
        }
        public Material[] materials
        {
            get
            {
                if (instances.Length != materialsHeld.Length) Array.Resize(ref instances, materialsHeld.Length);
                for (int i = 0; i < materialsHeld.Length; i++)
                    if (materialsHeld[i] != null && !ReferenceEquals(materialsHeld[i], instances[i]))
                    {
                        instances[i] = new Material(materialsHeld[i]) { name = materialsHeld[i].name + " (Instance)" };
                        materialsHeld[i] = instances[i];
                    }
                return (Material[])materialsHeld.Clone();
            }
            set => sharedMaterials = value;
        }
    }
    public class MeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer { }

    public class MeshFilter : Component
    {
        Mesh instance;
        public Mesh sharedMesh { get; set; }
        // As in Unity, reading mesh gives this filter its own copy of the shared mesh (an empty mesh if none).
        public Mesh mesh
        {
            get
            {
                if (sharedMesh == null || !ReferenceEquals(sharedMesh, instance))
                    sharedMesh = instance = sharedMesh != null ? sharedMesh.Copy() : new Mesh();
                return instance;
            }
            set => sharedMesh = value;
        }
    }

    public enum RenderingPath { DeferredShading = 3 }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool allowHDR { get; set; } = true;
        public bool allowMSAA { get; set; } = true;
        public bool useOcclusionCulling { get; set; } = true;
        public RenderingPath renderingPath { get; set; }
        public RenderTexture targetTexture { get; set; }

        /// <summary>The first enabled camera tagged "MainCamera" in the scene.</summary>
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.tag == "MainCamera");

        // A ray from the camera's position along its forward direction, whatever the screen point.
        public Ray ScreenPointToRay(Vector3 position) => new Ray(transform.position, transform.forward);

        // A pinhole projection onto the screen (Screen.width x Screen.height); z is the distance along forward.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = Screen.height, w = Screen.width;
            float f = h / 2f / Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
            if (Mathf.Abs(p.z) < 1e-6f) return new Vector3(w / 2f, h / 2f, p.z);
            return new Vector3(w / 2f + p.x / p.z * f, h / 2f + p.y / p.z * f, p.z);
        }
    }

    public enum LightShadows { None = 0, Hard = 1 }
    public class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public LightShadows shadows { get; set; }
    }

    public class ReflectionProbe : Behaviour
    {
        public float intensity { get; set; } = 1f;
    }

    /// <summary>Unity's particle system: Play/Stop are real flags and the modules hold their values; no particles.</summary>
    public class ParticleSystem : Component
    {
        MinMaxCurve rate, lifetime = 5f, startSpeedValue = 5f, startSizeValue = 1f;
        MinMaxGradient color = Color.white;
        float shapeRadius = 1f;

        public bool isPlaying { get; private set; }
        public bool isStopped => !isPlaying;
        public uint randomSeed { get; set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;

        public EmissionModule emission => new EmissionModule(this);
        public MainModule main => new MainModule(this);
        public ShapeModule shape => new ShapeModule(this);

        // Modules are views on their system, as in Unity: setting a property on a copy changes the system.
        public struct EmissionModule
        {
            readonly ParticleSystem system;
            internal EmissionModule(ParticleSystem system) { this.system = system; }
            public MinMaxCurve rateOverTime { get => system.rate; set => system.rate = value; }
        }
        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }
            public MinMaxCurve startLifetime { get => system.lifetime; set => system.lifetime = value; }
            public MinMaxCurve startSpeed { get => system.startSpeedValue; set => system.startSpeedValue = value; }
            public MinMaxCurve startSize { get => system.startSizeValue; set => system.startSizeValue = value; }
            public MinMaxGradient startColor { get => system.color; set => system.color = value; }
        }
        public struct ShapeModule
        {
            readonly ParticleSystem system;
            internal ShapeModule(ParticleSystem system) { this.system = system; }
            public float radius { get => system.shapeRadius; set => system.shapeRadius = value; }
        }
        public struct MinMaxCurve
        {
            public float constantMin, constantMax;
            public MinMaxCurve(float constant) { constantMin = constantMax = constant; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }
        public struct MinMaxGradient
        {
            public Color colorMin, colorMax;
            public MinMaxGradient(Color color) { colorMin = colorMax = color; }
            public Color color { get => colorMax; set => colorMin = colorMax = value; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }

    public class TextMesh : Component
    {
        public string text { get; set; }
    }

    public class TerrainData : Object
    {
        public Vector3 size { get; set; } = new Vector3(1000f, 600f, 1000f);
    }

    public class Terrain : Behaviour
    {
        public TerrainData terrainData { get; set; } = new TerrainData();
        public float basemapDistance { get; set; } = 1000f;
        public float treeDistance { get; set; } = 5000f;
        public float treeBillboardDistance { get; set; } = 50f;
        public float treeCrossFadeLength { get; set; } = 5f;
        public int treeMaximumFullLODCount { get; set; } = 50;

        public static Terrain[] activeTerrains => FindObjectsOfType<Terrain>();
        // The ground is flat at the terrain's own height: the height above the terrain, as Unity gives it, is zero.
        public float SampleHeight(Vector3 worldPosition) => 0f;
    }

    public class Display
    {
        /// <summary>
        /// Always exactly one display, and its Activate does nothing. Unity lists the connected
        /// displays, and Activate turns a secondary one on.
        /// </summary>
        public static Display[] displays { get; } = { new Display() };
        public void Activate() { }
    }

    /// <summary>Screenshots: nothing is rendered, so the file written is a blank (black) PNG picture of the screen's size.</summary>
    public static class ScreenCapture
    {
        public static void CaptureScreenshot(string filename, int superSize)
        {
            int w = Screen.width * Math.Max(1, superSize), h = Screen.height * Math.Max(1, superSize);
            var pixels = new MemoryStream();
            using (var z = new System.IO.Compression.ZLibStream(pixels, System.IO.Compression.CompressionLevel.Fastest, true))
            {
                var row = new byte[1 + w * 3];
                for (int y = 0; y < h; y++) z.Write(row, 0, row.Length);
            }
            // The file is written at once inside the call, whereas Unity writes the screenshot
            // after the frame has been rendered.
            using var png = File.Create(filename);
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            Chunk(png, "IHDR", BigEndian((uint)w).Concat(BigEndian((uint)h)).Concat(new byte[] { 8, 2, 0, 0, 0 }).ToArray());
            Chunk(png, "IDAT", pixels.ToArray());
            Chunk(png, "IEND", new byte[0]);
        }

        static byte[] BigEndian(uint v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };

        static void Chunk(Stream png, string type, byte[] data)
        {
            byte[] body = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            uint crc = 0xffffffff;
            foreach (byte b in body)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xedb88320 ^ (crc >> 1) : crc >> 1;
            }
            png.Write(BigEndian((uint)data.Length));
            png.Write(body);
            png.Write(BigEndian(~crc));
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Null = 4 }
    public enum ShadowCastingMode { Off = 0 }
    public enum BlendMode { One = 1, OneMinusSrcColor = 6 }
}
