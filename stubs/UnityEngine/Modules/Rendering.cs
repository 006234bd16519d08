// Stand-in for the Unity engine rendering module: Camera, Renderer family, Material, Shader, textures, Sprite, Mesh, Light, RenderSettings, Graphics (values kept, no drawing).
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum TransparencySortMode { Default = 0, Perspective = 1, Orthographic = 2, CustomAxis = 3 }
    public enum RenderingPath { UsePlayerSettings = -1, VertexLit = 0, Forward = 1, DeferredLighting = 2, DeferredShading = 3 }
    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }
    public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, ARGB2101010 = 8, DefaultHDR = 9, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14, RHalf = 15, R8 = 16 }
    public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }

    // ---------------- Camera ----------------
    public class Camera : Behaviour
    {
        public enum MonoOrStereoscopicEye { Left = 0, Right = 1, Mono = 2 }

        static readonly List<Camera> s_cameras = new List<Camera>();
        public static Camera current;

        public Camera() { lock (s_cameras) s_cameras.Add(this); }

        static List<Camera> Live()
        {
            lock (s_cameras)
            {
                s_cameras.RemoveAll(c => c == null);
                return new List<Camera>(s_cameras);
            }
        }
        static bool IsOn(Camera c) => c != null && c.enabled && c.gameObject != null && c.gameObject.activeInHierarchy;

        // The first enabled camera tagged "MainCamera".
        public static Camera main
        {
            get { foreach (var c in Live()) if (IsOn(c) && c.gameObject.CompareTag("MainCamera")) return c; return null; }
        }

        public float fieldOfView = 60f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public float depth;
        public int cullingMask = -1;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture;
        public TransparencySortMode transparencySortMode;
        public RenderingPath renderingPath = RenderingPath.UsePlayerSettings;
        public bool useOcclusionCulling = true;
        public bool allowHDR = true;
        public bool hdr { get => allowHDR; set => allowHDR = value; }
        public Rect rect = new Rect(0, 0, 1, 1);
        float? m_aspect;

        public float aspect { get => m_aspect ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); set => m_aspect = value; }

        float FullW => targetTexture != null ? targetTexture.width : Screen.width;
        float FullH => targetTexture != null ? targetTexture.height : Screen.height;
        public Rect pixelRect
        {
            get => new Rect(rect.x * FullW, rect.y * FullH, rect.width * FullW, rect.height * FullH);
            set => rect = new Rect(value.x / FullW, value.y / FullH, value.width / FullW, value.height / FullH);
        }
        public int pixelWidth => (int)pixelRect.width;
        public int pixelHeight => (int)pixelRect.height;

        /// <summary>
        /// Empty body: nothing is rendered, whereas Unity renders the camera with the replacement
        /// shader.
        /// </summary>
        public void RenderWithShader(Shader shader, string replacementTag) { }
        /// <summary>
        /// Only the settings listed below are copied; Unity's CopyFrom also sets this camera's
        /// transform and layer to match the other camera.
        /// </summary>
        public void CopyFrom(Camera other)
        {
            if (other == null) return;
            fieldOfView = other.fieldOfView; orthographic = other.orthographic; orthographicSize = other.orthographicSize;
            nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane; depth = other.depth; cullingMask = other.cullingMask;
            clearFlags = other.clearFlags; backgroundColor = other.backgroundColor; targetTexture = other.targetTexture; rect = other.rect;
            transparencySortMode = other.transparencySortMode; renderingPath = other.renderingPath;
        }

        // Camera-space point (x right, y up, z forward) of a world point.
        Vector3 ToLocal(Vector3 world)
        {
            var t = transform;
            return Quaternion.Inverse(t.rotation) * (world - t.position);
        }
        Vector3 FromLocal(Vector3 local)
        {
            var t = transform;
            return t.position + t.rotation * local;
        }
        // Half extents of the view at distance z (z ignored when orthographic).
        void HalfExtents(float z, out float hw, out float hh)
        {
            hh = orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            hw = hh * aspect;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var l = ToLocal(position);
            float hw, hh;
            if (orthographic) HalfExtents(0, out hw, out hh);
            else
            {
                HalfExtents(1f, out hw, out hh);
                float z = Mathf.Abs(l.z) < 1e-6f ? 1e-6f : l.z;
                hw *= z; hh *= z;
            }
            return new Vector3(l.x / hw * 0.5f + 0.5f, l.y / hh * 0.5f + 0.5f, l.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float hw, hh; HalfExtents(position.z, out hw, out hh);
            return FromLocal(new Vector3((position.x - 0.5f) * 2f * hw, (position.y - 0.5f) * 2f * hh, position.z));
        }
        public Vector3 ViewportToScreenPoint(Vector3 p) { var r = pixelRect; return new Vector3(r.x + p.x * r.width, r.y + p.y * r.height, p.z); }
        public Vector3 ScreenToViewportPoint(Vector3 p)
        {
            var r = pixelRect;
            return new Vector3(r.width != 0 ? (p.x - r.x) / r.width : 0f, r.height != 0 ? (p.y - r.y) / r.height : 0f, p.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));
        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));
        public Ray ViewportPointToRay(Vector3 position)
        {
            if (orthographic)
            {
                var origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
                return new Ray(origin, transform.forward);
            }
            var far = ViewportToWorldPoint(new Vector3(position.x, position.y, 1f));
            // Here the perspective ray starts at the camera position; Unity's starts on the near
            // clip plane and has the same direction.
            return new Ray(transform.position, (far - transform.position).normalized);
        }
        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));

        public void CalculateFrustumCorners(Rect viewport, float z, MonoOrStereoscopicEye eye, Vector3[] outCorners)
        {
            if (outCorners == null || outCorners.Length < 4) throw new ArgumentException("outCorners needs 4 elements");
            float hw, hh; HalfExtents(z, out hw, out hh);
            Vector3 C(float vx, float vy) => new Vector3((vx - 0.5f) * 2f * hw, (vy - 0.5f) * 2f * hh, z);
            outCorners[0] = C(viewport.xMin, viewport.yMin);
            outCorners[1] = C(viewport.xMin, viewport.yMax);
            outCorners[2] = C(viewport.xMax, viewport.yMax);
            outCorners[3] = C(viewport.xMax, viewport.yMin);
        }
    }


    // ---------------- Renderers ----------------
    public class Renderer : Component
    {
        bool m_enabled = true;
        public bool enabled { get => m_enabled; set => m_enabled = value; }
        Material[] m_shared = new Material[0];
        bool m_instanced;

        public Material sharedMaterial
        {
            get => m_shared.Length > 0 ? m_shared[0] : null;
            set { if (m_shared.Length == 0) m_shared = new Material[1]; else m_shared = (Material[])m_shared.Clone(); m_shared[0] = value; }
        }
        public Material[] sharedMaterials { get => (Material[])m_shared.Clone(); set => m_shared = value != null ? (Material[])value.Clone() : new Material[0]; }
        // Reading material(s) gives this renderer its own copies once, as Unity does.
        void Instance()
        {
            if (m_instanced) return;
            m_instanced = true;
            var copy = new Material[m_shared.Length];
            // The copies keep the source's name here, while Unity adds an " (Instance)" suffix to
            // instanced materials.
            for (int i = 0; i < copy.Length; i++) copy[i] = m_shared[i] != null ? new Material(m_shared[i]) : null;
            m_shared = copy;
        }
        public Material material
        {
            get { Instance(); return sharedMaterial; }
            set { m_instanced = true; sharedMaterial = value; }
        }
        public Material[] materials
        {
            get { Instance(); return sharedMaterials; }
            set { m_instanced = true; sharedMaterials = value; }
        }

        public virtual Bounds bounds
        {
            get { var p = transform.position; return new Bounds(p, Vector3.zero); }
        }
        public int sortingOrder;
        string m_sortingLayerName = "Default";
        public string sortingLayerName { get => m_sortingLayerName; set => m_sortingLayerName = value ?? "Default"; }
    }


    public class MeshRenderer : Renderer
    {
        public override Bounds bounds
        {
            get
            {
                var mf = GetComponent<MeshFilter>();
                if (mf != null && mf.sharedMesh != null) return Geometry.TransformBounds(mf.sharedMesh.bounds, transform);
                return base.bounds;
            }
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public override Bounds bounds => sharedMesh != null ? Geometry.TransformBounds(sharedMesh.bounds, transform) : base.bounds;
    }

    public sealed class MeshFilter : Component
    {
        Mesh m_shared;
        bool m_instanced;
        public Mesh sharedMesh { get => m_shared; set { m_shared = value; m_instanced = false; } }
        public Mesh mesh
        {
            get
            {
                if (!m_instanced) { m_instanced = true; if (m_shared != null) { var m = new Mesh(); m.CopyFrom(m_shared); m.name = m_shared.name + " Instance"; m_shared = m; } else m_shared = new Mesh(); }
                return m_shared;
            }
            set { m_shared = value; m_instanced = true; }
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public override Bounds bounds => sprite != null ? Geometry.TransformBounds(sprite.bounds, transform) : base.bounds;
    }

    // Lines: positions kept, widths and colors kept.
    public class LineRenderer : Renderer
    {
        Vector3[] m_positions = new Vector3[2];
        public bool useWorldSpace = true;
        public float startWidth = 1f, endWidth = 1f;
        public Color startColor = Color.white, endColor = Color.white;

        public int positionCount
        {
            get => m_positions.Length;
            set { var n = new Vector3[Math.Max(0, value)]; Array.Copy(m_positions, n, Math.Min(n.Length, m_positions.Length)); m_positions = n; }
        }
        [Obsolete("Use positionCount")] public int numPositions { get => positionCount; set => positionCount = value; }
        [Obsolete("Use positionCount")] public void SetVertexCount(int count) => positionCount = count;
        [Obsolete("Use startWidth/endWidth")] public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
        [Obsolete("Use startColor/endColor")] public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_positions.Length) throw new IndexOutOfRangeException("LineRenderer.SetPosition index out of bounds");
            m_positions[index] = position;
        }
        public override Bounds bounds
        {
            get
            {
                if (m_positions.Length == 0) return base.bounds;
                var pts = new Vector3[m_positions.Length];
                for (int i = 0; i < pts.Length; i++) pts[i] = useWorldSpace ? m_positions[i] : transform.TransformPoint(m_positions[i]);
                return Geometry.Encapsulating(pts);
            }
        }
    }

    // ---------------- Materials and shaders ----------------
    // Values per property name; shared by Material and MaterialPropertyBlock.
    internal sealed class PropertyStore
    {
        public readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        public readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();
        public readonly Dictionary<int, Vector4> vectors = new Dictionary<int, Vector4>();
        public readonly Dictionary<int, Matrix4x4> matrices = new Dictionary<int, Matrix4x4>();
        public readonly Dictionary<int, Texture> textures = new Dictionary<int, Texture>();
        public readonly Dictionary<int, Vector2> texOffsets = new Dictionary<int, Vector2>();
        public readonly Dictionary<int, Vector2> texScales = new Dictionary<int, Vector2>();
        public readonly Dictionary<int, float[]> floatArrays = new Dictionary<int, float[]>();
        public readonly Dictionary<int, Vector4[]> vectorArrays = new Dictionary<int, Vector4[]>();
        public bool Has(int id) => floats.ContainsKey(id) || colors.ContainsKey(id) || vectors.ContainsKey(id) || matrices.ContainsKey(id) || textures.ContainsKey(id) || floatArrays.ContainsKey(id) || vectorArrays.ContainsKey(id);
        public void Clear() { floats.Clear(); colors.Clear(); vectors.Clear(); matrices.Clear(); textures.Clear(); texOffsets.Clear(); texScales.Clear(); floatArrays.Clear(); vectorArrays.Clear(); }
        public void CopyFrom(PropertyStore o)
        {
            Clear();
            if (o == null) return;
            foreach (var kv in o.floats) floats[kv.Key] = kv.Value;
            foreach (var kv in o.colors) colors[kv.Key] = kv.Value;
            foreach (var kv in o.vectors) vectors[kv.Key] = kv.Value;
            foreach (var kv in o.matrices) matrices[kv.Key] = kv.Value;
            foreach (var kv in o.textures) textures[kv.Key] = kv.Value;
            foreach (var kv in o.texOffsets) texOffsets[kv.Key] = kv.Value;
            foreach (var kv in o.texScales) texScales[kv.Key] = kv.Value;
            foreach (var kv in o.floatArrays) floatArrays[kv.Key] = (float[])kv.Value.Clone();
            foreach (var kv in o.vectorArrays) vectorArrays[kv.Key] = (Vector4[])kv.Value.Clone();
        }
        public float GetFloat(int id)
        {
            if (floats.TryGetValue(id, out var f)) return f;
            if (colors.TryGetValue(id, out var c)) return c.r;
            if (vectors.TryGetValue(id, out var v)) return v.x;
            return 0f;
        }
        public Color GetColor(int id)
        {
            if (colors.TryGetValue(id, out var c)) return c;
            if (vectors.TryGetValue(id, out var v)) return new Color(v.x, v.y, v.z, v.w);
            if (floats.TryGetValue(id, out var f)) return new Color(f, f, f, f);
            return new Color(0, 0, 0, 0);
        }
    }

    public class Material : Object
    {
        internal readonly PropertyStore props = new PropertyStore();
        readonly List<string> m_keywords = new List<string>();
        readonly Dictionary<string, string> m_tags = new Dictionary<string, string>();
        Shader m_shader;
        int m_renderQueue = -1;

        public Material(Shader shader) { m_shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source)
        {
            if (source == null) return;
            name = source.name;
            m_shader = source.m_shader;
            m_renderQueue = source.m_renderQueue;
            props.CopyFrom(source.props);
            m_keywords.AddRange(source.m_keywords);
            foreach (var kv in source.m_tags) m_tags[kv.Key] = kv.Value;
        }

        public Shader shader { get => m_shader; set => m_shader = value; }
        public int renderQueue { get => m_renderQueue >= 0 ? m_renderQueue : (m_shader != null ? m_shader.renderQueue : (int)RenderQueue.Geometry); set => m_renderQueue = value; }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }

        public void EnableKeyword(string keyword) { if (keyword != null && !m_keywords.Contains(keyword)) m_keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { if (keyword != null) m_keywords.Remove(keyword); }

        public void SetOverrideTag(string tag, string val) { if (string.IsNullOrEmpty(val)) m_tags.Remove(tag); else m_tags[tag] = val; }

        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));
        /// <summary>
        /// Here a property counts as soon as any value is set for it; Unity's HasProperty answers
        /// only from the properties the shader declares.
        /// </summary>
        public bool HasProperty(int nameID) => props.Has(nameID) || (m_shader != null && m_shader.HasDeclared(nameID));

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) { props.floats[nameID] = value; }
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => props.GetFloat(nameID);
        public void SetInt(string name, int value) => SetFloat(name, value);
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) { props.colors[nameID] = value; }
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => props.GetColor(nameID);
        public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);
        public void SetVector(int nameID, Vector4 value) { props.vectors[nameID] = value; }
        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) { props.textures[nameID] = value; }
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
        public Texture GetTexture(int nameID) => props.textures.TryGetValue(nameID, out var t) ? t : null;
        public void SetTextureOffset(string name, Vector2 value) => props.texOffsets[Shader.PropertyToID(name)] = value;
        public Vector2 GetTextureOffset(string name) => props.texOffsets.TryGetValue(Shader.PropertyToID(name), out var v) ? v : Vector2.zero;
        public void SetTextureScale(string name, Vector2 value) => props.texScales[Shader.PropertyToID(name)] = value;
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
        readonly HashSet<int> m_declared = new HashSet<int>();

        public Shader() { }
        Shader(string shaderName) { name = shaderName; }

        public int renderQueue = (int)RenderQueue.Geometry;
        /// <summary>
        /// m_declared is never filled in this stub, so this always gives false.
        /// </summary>
        internal bool HasDeclared(int id) => m_declared.Contains(id);

        // Shaders are engine content: Find answers with one kept shader object per name.
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            lock (s_shaders)
            {
                if (!s_shaders.TryGetValue(name, out var s) || s == null) { s = new Shader(name); s_shaders[name] = s; }
                return s;
            }
        }

        // A stable id per property name (FNV-1a hash of the name's characters).
        public static int PropertyToID(string name)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));
            lock (s_ids)
            {
                if (s_ids.TryGetValue(name, out var id)) return id;
                unchecked
                {
                    uint h = 2166136261;
                    foreach (char c in name) { h ^= c; h *= 16777619; }
                    id = (int)h;
                }
                s_ids[name] = id;
                return id;
            }
        }
    }


    // ---------------- Textures ----------------
    public class Texture : Object
    {
        protected int m_width, m_height;
        public virtual int width { get => m_width; set => m_width = value; }
        public virtual int height { get => m_height; set => m_height = value; }
        public TextureWrapMode wrapMode = TextureWrapMode.Repeat;
    }

    public sealed class Texture2D : Texture
    {
        Color[] m_pixels;
        public TextureFormat format { get; private set; } = TextureFormat.RGBA32;
        bool m_mip = true;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height, format, mipmap, false) { }
        /// <summary>
        /// linear is ignored here; in Unity it marks the texture's data as linear rather than sRGB.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear)
        {
            Alloc(width, height); this.format = format; m_mip = mipmap;
        }
        void Alloc(int w, int h) { m_width = Math.Max(0, w); m_height = Math.Max(0, h); m_pixels = new Color[m_width * m_height]; }

        public override int width { get => m_width; set => throw new NotSupportedException("Texture2D size is set by Resize"); }
        public override int height { get => m_height; set => throw new NotSupportedException("Texture2D size is set by Resize"); }

        int Wrap(int v, int n)
        {
            if (n <= 0) return 0;
            if (wrapMode == TextureWrapMode.Clamp) return v < 0 ? 0 : (v >= n ? n - 1 : v);
            v %= n; return v < 0 ? v + n : v;
        }
        public Color GetPixel(int x, int y) => m_pixels.Length == 0 ? Color.clear : m_pixels[Wrap(y, m_height) * m_width + Wrap(x, m_width)];
        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_width || y >= m_height) return;
            m_pixels[y * m_width + x] = color;
        }
        public Color GetPixelBilinear(float u, float v)
        {
            if (m_pixels.Length == 0) return Color.clear;
            float fx = u * m_width - 0.5f, fy = v * m_height - 0.5f;
            int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
            float tx = fx - x0, ty = fy - y0;
            var a = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), tx);
            var b = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), tx);
            return Color.Lerp(a, b, ty);
        }
        /// <summary>
        /// Empty body: SetPixel already writes the kept pixels, whereas Unity needs Apply to upload
        /// changes to the GPU.
        /// </summary>
        public void Apply() { }

        // Reads the current RenderTexture's kept pixels (the screen has none: it stays as it is).
        public void ReadPixels(Rect source, int destX, int destY) => ReadPixels(source, destX, destY, true);
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            var rt = RenderTexture.active;
            if (rt == null) return;
            for (int j = 0; j < (int)source.height; j++)
                for (int i = 0; i < (int)source.width; i++)
                    SetPixel(destX + i, destY + j, rt.Pixel((int)source.x + i, (int)source.y + j));
        }
    }


    public sealed class RenderTexture : Texture
    {
        public static RenderTexture active;
        static readonly List<RenderTexture> s_pool = new List<RenderTexture>();
        Color[] m_pixels = new Color[0];
        public int depth;
        public RenderTextureFormat format;
        public int antiAliasing = 1;
        bool m_created;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth, format, RenderTextureReadWrite.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        { m_width = width; m_height = height; this.depth = depth; this.format = format; }

        public override int width { get => m_width; set { m_width = value; m_pixels = new Color[0]; } }
        public override int height { get => m_height; set { m_height = value; m_pixels = new Color[0]; } }
        internal Color Pixel(int x, int y) => (x >= 0 && y >= 0 && x < m_width && y < m_height && m_pixels.Length == m_width * m_height) ? m_pixels[y * m_width + x] : Color.clear;
        internal void CopyPixels(Texture src)
        {
            m_pixels = new Color[m_width * m_height];
            if (src is Texture2D t) { for (int y = 0; y < m_height; y++) for (int x = 0; x < m_width; x++) m_pixels[y * m_width + x] = t.GetPixelBilinear((x + 0.5f) / m_width, (y + 0.5f) / m_height); }
            else if (src is RenderTexture r) { for (int y = 0; y < m_height; y++) for (int x = 0; x < m_width; x++) m_pixels[y * m_width + x] = r.Pixel(x * r.m_width / Math.Max(1, m_width), y * r.m_height / Math.Max(1, m_height)); }
        }

        public void Release() { m_created = false; m_pixels = new Color[0]; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) => GetTemporary(width, height, depthBuffer, RenderTextureFormat.Default);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) => GetTemporary(width, height, depthBuffer, format, RenderTextureReadWrite.Default);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite) => GetTemporary(width, height, depthBuffer, format, readWrite, 1);
        /// <summary>
        /// A pooled texture is reused when its size, depth and format match, whatever its readWrite
        /// and antiAliasing, and it keeps its old pixels; Unity also matches on antiAliasing.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite, int antiAliasing)
        {
            lock (s_pool)
            {
                var i = s_pool.FindIndex(r => r != null && r.m_width == width && r.m_height == height && r.depth == depthBuffer && r.format == format);
                if (i >= 0) { var r = s_pool[i]; s_pool.RemoveAt(i); return r; }
            }
            return new RenderTexture(width, height, depthBuffer, format, readWrite) { antiAliasing = antiAliasing, name = "TempBuffer" };
        }
        public static void ReleaseTemporary(RenderTexture temp) { if (temp != null) lock (s_pool) if (!s_pool.Contains(temp)) s_pool.Add(temp); }
    }

    public sealed class Cubemap : Texture
    {
    }

    // A movie "plays" for its duration on the game clock; a looping one plays on.
    public sealed class MovieTexture : Texture
    {
        float m_started = -1f;
        public bool loop { get; set; }
        public float duration { get; set; }
        public bool isPlaying => m_started >= 0f && (loop || Time.time - m_started < duration);
        public void Play() { m_started = Time.time; }
    }

    // ---------------- Sprite ----------------
    public sealed class Sprite : Object
    {
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Bounds bounds
        {
            get
            {
                var size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f);
                var center = new Vector3((rect.width * 0.5f - pivot.x) / pixelsPerUnit, (rect.height * 0.5f - pivot.y) / pixelsPerUnit, 0f);
                return new Bounds(center, size);
            }
        }
    }

    // ---------------- Mesh ----------------
    public sealed class Mesh : Object
    {
        Vector3[] m_vertices = new Vector3[0];
        int[] m_triangles = new int[0];
        public Vector3[] normals = new Vector3[0];
        public Vector4[] tangents = new Vector4[0];
        public Vector2[] uv = new Vector2[0], uv2 = new Vector2[0], uv3 = new Vector2[0], uv4 = new Vector2[0];
        public Color[] colors = new Color[0];
        public Color32[] colors32 = new Color32[0];
        public Matrix4x4[] bindposes = new Matrix4x4[0];
        public Bounds bounds;
        public int subMeshCount = 1;

        public Mesh() { }
        public Vector3[] vertices { get => (Vector3[])m_vertices.Clone(); set { m_vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; RecalculateBounds(); } }
        public int[] triangles { get => (int[])m_triangles.Clone(); set { m_triangles = value != null ? (int[])value.Clone() : new int[0]; } }

        public void RecalculateBounds() { bounds = m_vertices.Length == 0 ? new Bounds() : Geometry.Encapsulating(m_vertices); }
        // Area-weighted vertex normals from the triangles.
        public void RecalculateNormals()
        {
            var n = new Vector3[m_vertices.Length];
            for (int i = 0; i + 2 < m_triangles.Length; i += 3)
            {
                int a = m_triangles[i], b = m_triangles[i + 1], c = m_triangles[i + 2];
                var f = Vector3.Cross(m_vertices[b] - m_vertices[a], m_vertices[c] - m_vertices[a]);
                n[a] += f; n[b] += f; n[c] += f;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            normals = n;
        }
        internal void CopyFrom(Mesh o)
        {
            m_vertices = (Vector3[])o.m_vertices.Clone(); m_triangles = (int[])o.m_triangles.Clone(); normals = (Vector3[])o.normals.Clone();
            tangents = (Vector4[])o.tangents.Clone(); uv = (Vector2[])o.uv.Clone(); uv2 = (Vector2[])o.uv2.Clone(); uv3 = (Vector2[])o.uv3.Clone(); uv4 = (Vector2[])o.uv4.Clone();
            colors = (Color[])o.colors.Clone(); colors32 = (Color32[])o.colors32.Clone(); bindposes = (Matrix4x4[])o.bindposes.Clone();
            bounds = o.bounds; subMeshCount = o.subMeshCount;
        }
    }

    // ---------------- Lights and scene render settings ----------------
    public sealed class Light : Behaviour
    {
        public LightShadows shadows = LightShadows.None;
    }

    public sealed class RenderSettings : Object
    {
        public static bool fog;
        public static FogMode fogMode = FogMode.ExponentialSquared;
        public static Color fogColor = Color.gray;
        public static float fogDensity = 0.01f;
        public static float fogStartDistance = 0f;
        public static float fogEndDistance = 300f;
        public static AmbientMode ambientMode = AmbientMode.Skybox;
        public static Color ambientSkyColor = new Color(0.212f, 0.227f, 0.259f, 1f);
        public static Color ambientEquatorColor = new Color(0.114f, 0.125f, 0.133f, 1f);
        public static Color ambientGroundColor = new Color(0.047f, 0.043f, 0.035f, 1f);
        public static float ambientIntensity = 1f;
        public static Color ambientLight { get => ambientSkyColor; set => ambientSkyColor = value; }
        public static float reflectionIntensity = 1f;
        public static int reflectionBounces = 1;
        public static DefaultReflectionMode defaultReflectionMode = DefaultReflectionMode.Skybox;
        public static Cubemap customReflection;
        public static float haloStrength = 0.5f;
        public static float flareStrength = 1f;
        public static float flareFadeSpeed = 3f;
        public static Material skybox;
    }

    public static class Graphics
    {
        // Blit copies the kept pixels of the source into the destination (no shader is run).
        public static void Blit(Texture source, RenderTexture dest) { if (dest != null && source != null) dest.CopyPixels(source); }
        public static void Blit(Texture source, RenderTexture dest, Material mat) => Blit(source, dest);
    }

    // Shared bounds helpers.
    internal static class Geometry
    {
        public static Bounds Encapsulating(Vector3[] pts)
        {
            var min = pts[0]; var max = pts[0];
            foreach (var p in pts) { min = Vector3.Min(min, p); max = Vector3.Max(max, p); }
            return new Bounds((min + max) * 0.5f, max - min);
        }
        // World AABB of a local AABB placed by a transform.
        public static Bounds TransformBounds(Bounds local, Transform t)
        {
            var c = local.center; var e = local.extents;
            var pts = new Vector3[8];
            int k = 0;
            for (int i = -1; i <= 1; i += 2) for (int j = -1; j <= 1; j += 2) for (int l = -1; l <= 1; l += 2)
                pts[k++] = t.TransformPoint(c + new Vector3(e.x * i, e.y * j, e.z * l));
            return Encapsulating(pts);
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum RenderQueue { Background = 1000, Geometry = 2000, AlphaTest = 2450, GeometryLast = 2500, Transparent = 3000, Overlay = 4000 }
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
    public enum DefaultReflectionMode { Skybox = 0, Custom = 1 }
    public enum BlendMode { Zero = 0, One = 1, DstColor = 2, SrcColor = 3, OneMinusDstColor = 4, SrcAlpha = 5, OneMinusSrcColor = 6, DstAlpha = 7, OneMinusDstAlpha = 8, SrcAlphaSaturate = 9, OneMinusSrcAlpha = 10 }
    public enum GraphicsDeviceType { OpenGL2 = 0, Direct3D9 = 1, Direct3D11 = 2, PlayStation3 = 3, Null = 4, Xbox360 = 6, OpenGLES2 = 8, OpenGLES3 = 11, PlayStationVita = 12, PlayStation4 = 13, XboxOne = 14, PlayStationMobile = 15, Metal = 16, OpenGLCore = 17, Direct3D12 = 18, N3DS = 19, Vulkan = 21, Switch = 22, XboxOneD3D12 = 23 }
}
