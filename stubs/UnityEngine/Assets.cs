// Part of the stand-in for the UnityEngine engine.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    // Shaders are known by name only; global shader values are held.
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, object> s_globals = new Dictionary<string, object>();

        internal Shader() { }

        public static int globalMaximumLOD { get; set; }

        public static Shader Find(string name)
        {
            // Any name gives a shader, made and kept on first request, whereas Unity's Find gives
            // null for a shader it does not know.
            if (!s_shaders.TryGetValue(name, out Shader s)) s_shaders[name] = s = new Shader { name = name };
            return s;
        }

        public static void SetGlobalColor(string propertyName, Color color) => s_globals[propertyName] = color;
        public static void SetGlobalFloat(string propertyName, float value) => s_globals[propertyName] = value;
        public static void SetGlobalTexture(string propertyName, Texture tex) => s_globals[propertyName] = tex;
        public static void SetGlobalVector(string propertyName, Vector4 vec) => s_globals[propertyName] = vec;

        internal static void Reset()
        {
            s_shaders.Clear();
            s_globals.Clear();
        }
    }

    // A shader and its property values by name.
    public class Material : Object
    {
        readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

        public Material(Shader shader) { this.shader = shader; }
        internal Material() { }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        /// <summary>
        /// This is true only after a value was set on this material, whereas Unity asks whether the
        /// material's shader declares the property.
        /// </summary>
        public bool HasProperty(string propertyName) => m_values.ContainsKey(propertyName);

        public Color GetColor(string propertyName) => m_values.TryGetValue(propertyName, out object v) && v is Color c ? c : Color.white;
        public float GetFloat(string propertyName) => m_values.TryGetValue(propertyName, out object v) && v is float f ? f : 0f;
        public Texture GetTexture(string propertyName) => m_values.TryGetValue(propertyName, out object v) ? v as Texture : null;

        public void SetColor(string propertyName, Color color) => m_values[propertyName] = color;
        public void SetFloat(string propertyName, float value) => m_values[propertyName] = value;
        public void SetTexture(string propertyName, Texture texture) => m_values[propertyName] = texture;
        public void SetTextureOffset(string propertyName, Vector2 offset) => m_values[propertyName + "_Offset"] = offset;
        public void SetTextureScale(string propertyName, Vector2 scale) => m_values[propertyName + "_Scale"] = scale;
    }

    public class Texture : Object
    {
        internal int m_width = 64, m_height = 64;

        public int width => m_width;
        public int height => m_height;
    }

    // A picture with its pixels (missing art is an empty 64 by 64 one).
    public class Texture2D : Texture
    {
        Color[] m_pixels;

        internal Texture2D() { }

        public Texture2D(int width, int height)
        {
            m_width = width;
            m_height = height;
        }

        public Color[] GetPixels()
        {
            if (m_pixels == null) m_pixels = new Color[m_width * m_height];
            return (Color[])m_pixels.Clone();
        }

        public Color GetPixelBilinear(float u, float v)
        {
            if (m_pixels == null || m_width == 0 || m_height == 0) return new Color(0f, 0f, 0f, 0f);
            float x = (u - (float)Math.Floor(u)) * m_width - 0.5f, y = (v - (float)Math.Floor(v)) * m_height - 0.5f;
            int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y);
            float fx = x - x0, fy = y - y0;
            Color a = Lerp(Pixel(x0, y0), Pixel(x0 + 1, y0), fx), b = Lerp(Pixel(x0, y0 + 1), Pixel(x0 + 1, y0 + 1), fx);
            return Lerp(a, b, fy);
        }

        Color Pixel(int x, int y) => m_pixels[((y % m_height + m_height) % m_height) * m_width + (x % m_width + m_width) % m_width];

        static Color Lerp(Color a, Color b, float t) =>
            new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);

        // Packs the textures in rows into this one (at most maxSize wide) and returns where each
        // landed, as fractions of the atlas size.
        public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize, bool makeNoLongerReadable)
        {
            var places = new (int x, int y)[textures.Length];
            int x = 0, y = 0, rowHeight = 0, width = 0;
            for (int i = 0; i < textures.Length; i++)
            {
                Texture2D t = textures[i];
                // A texture wider than maximumAtlasSize still gets a row of its own and widens the
                // atlas past that size, whereas Unity scales the textures down to fit.
                if (x > 0 && x + t.width > maximumAtlasSize)
                {
                    x = 0;
                    y += rowHeight + padding;
                    rowHeight = 0;
                }
                places[i] = (x, y);
                x += t.width + padding;
                width = Math.Max(width, x - padding);
                rowHeight = Math.Max(rowHeight, t.height);
            }
            m_width = Math.Max(width, 1);
            m_height = Math.Max(y + rowHeight, 1);
            // No pixels are copied into the atlas, unlike Unity; only the atlas size and the
            // returned rectangles reflect the packing.
            m_pixels = null;
            var rects = new Rect[textures.Length];
            for (int i = 0; i < textures.Length; i++)
                rects[i] = new Rect((float)places[i].x / m_width, (float)places[i].y / m_height,
                                    (float)textures[i].width / m_width, (float)textures[i].height / m_height);
            return rects;
        }
    }

    public class Cubemap : Texture { }

    // Text data loaded from the Resources folder.
    public class TextAsset : Object
    {
        readonly byte[] m_bytes;

        internal TextAsset() : this(new byte[0]) { }
        public TextAsset(string text) : this(Encoding.UTF8.GetBytes(text ?? "")) { }
        internal TextAsset(byte[] bytes) { m_bytes = bytes; }

        public string text
        {
            get
            {
                int skip = m_bytes.Length >= 3 && m_bytes[0] == 0xEF && m_bytes[1] == 0xBB && m_bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_bytes, skip, m_bytes.Length - skip);
            }
        }
    }

    // Vertex counts, bone data and bounds only; there is no geometry.
    public class Mesh : Object
    {
        public Bounds bounds { get; set; }
        public Matrix4x4[] bindposes { get; set; } = new Matrix4x4[0];
        public BoneWeight[] boneWeights { get; set; } = new BoneWeight[0];
        public int vertexCount { get; internal set; }
        public int subMeshCount { get; internal set; } = 1;

        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            int vertices = 0;
            foreach (CombineInstance c in combine) if (c.mesh != null) vertices += c.mesh.vertexCount;
            vertexCount = vertices;
            subMeshCount = mergeSubMeshes ? 1 : Math.Max(combine.Length, 1);
        }

        /// <summary>
        /// The body is empty, so bounds keep whatever was last assigned, whereas Unity recomputes
        /// them from the vertices.
        /// </summary>
        public void RecalculateBounds() { }
    }

    // Bundles built by the engine's tools cannot be read here: a bundle holds no assets.
    public class AssetBundle : Object
    {
        /// <summary>
        /// The request is finished at once and its asset stays null, whatever name and type are
        /// asked for.
        /// </summary>
        public AssetBundleRequest LoadAsync(string name, Type type) => new AssetBundleRequest { m_isDone = true };
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }
}
