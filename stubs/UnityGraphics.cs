// Stand-in for the Unity engine (UnityEngine): shaders, materials, textures that keep their
// pixels, PNG output, and GL. No scene renderer is rebuilt; GL batches drawn on the screen go
// into the screen trace (see ScreenTrace).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class Shader : Object
    {
        /// <summary>The built-in shaders this stand-in knows, with the properties each has.</summary>
        static readonly Dictionary<string, string[]> builtIn = new Dictionary<string, string[]>
        {
            { "Hidden/Internal-Colored", new[] { "_SrcBlend", "_DstBlend", "_Cull", "_ZWrite", "_ZTest" } },
            { "UI/Default", new[] { "_MainTex" } },
            { "Sprites/Default", new[] { "_MainTex" } },
            { "Standard", new[] { "_MainTex", "_Color" } },
            { "Unlit/Color", new[] { "_Color" } },
            { "Unlit/Texture", new[] { "_MainTex" } },
        };
        static Shader[] all;
        internal string[] properties = new string[0];

        internal static Shader[] All()
        {
            return all ?? (all = builtIn.Select(kv => new Shader { name = kv.Key, properties = kv.Value }).ToArray());
        }
        public static Shader Find(string name) { return All().FirstOrDefault(s => s.name == name); }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            if (typeof(T) == typeof(Shader)) return Shader.All().Cast<T>().ToArray();
            return Object.live.OfType<T>().ToArray();
        }
    }

    public class Material : Object
    {
        public Shader shader;
        public Texture mainTexture;
        public Material(Shader s) { shader = s; }
        public bool HasProperty(string p) { return Array.IndexOf(shader.properties, p) >= 0; }
        /// <summary>No renderer reads the properties, so setting one does nothing.</summary>
        public void SetInt(string p, int v) { }
        /// <summary>
        /// Always true and selects nothing, where Unity activates the shader pass for the GL
        /// drawing that follows.
        /// </summary>
        public bool SetPass(int pass) { return true; }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public Rect textureRect;
    }

    public enum TextureFormat { ARGB32 = 5, RGBA32 = 4 }
    public enum RenderTextureFormat { ARGB32 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Texture : Object
    {
        internal Color[] pixels;
        public int width { get; protected set; }
        public int height { get; protected set; }
        public TextureWrapMode wrapMode;
        public FilterMode filterMode;
        protected Texture(int w, int h) { width = w; height = h; pixels = new Color[w * h]; }
        internal void Fill(Color c) { for (int i = 0; i < pixels.Length; i++) pixels[i] = c; }
    }

    public class Texture2D : Texture
    {
        public TextureFormat format;
        public Texture2D(int w, int h) : this(w, h, TextureFormat.RGBA32, false) { }
        public Texture2D(int w, int h, TextureFormat f, bool mipChain) : base(w, h) { format = f; }
        public void SetPixel(int x, int y, Color c) { pixels[y * width + x] = c; }
        /// <summary>
        /// Out-of-range coordinates are always clamped, whatever wrapMode says, where Unity repeats
        /// them when the mode is Repeat.
        /// </summary>
        public Color GetPixel(int x, int y) { return pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)]; }
        public void SetPixels32(Color32[] px) { for (int i = 0; i < pixels.Length; i++) pixels[i] = px[i]; }
        /// <summary>
        /// Does nothing, since the pixels live only in the array, where Unity's Apply uploads them
        /// to the GPU.
        /// </summary>
        public void Apply(bool generateMipMaps = true) { }

        /// <summary>Copies from the active render texture, rows counted from the bottom as in Unity.</summary>
        public void ReadPixels(Rect src, int dx, int dy)
        {
            var rt = RenderTexture.active;
            if (rt == null) return;
            for (int y = 0; y < (int)src.height; y++)
                for (int x = 0; x < (int)src.width; x++)
                {
                    int sx = (int)src.x + x, sy = (int)src.y + y, tx = dx + x, ty = dy + y;
                    if (sx < rt.width && sy < rt.height && tx < width && ty < height) pixels[ty * width + tx] = rt.pixels[sy * rt.width + sx];
                }
        }

        /// <summary>An RGBA PNG of the pixels, top row first.</summary>
        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            for (int y = height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    Color32 c = pixels[y * width + x];
                    raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b); raw.WriteByte(c.a);
                }
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var ihdr = new MemoryStream();
            BE(ihdr, (uint)width); BE(ihdr, (uint)height);
            ihdr.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
            Chunk(png, "IHDR", ihdr.ToArray());
            Chunk(png, "IDAT", Zlib(raw.ToArray()));
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static byte[] Zlib(byte[] data)
        {
            var z = new MemoryStream();
            z.WriteByte(0x78); z.WriteByte(0x01);
            using (var d = new DeflateStream(z, CompressionMode.Compress, true)) d.Write(data, 0, data.Length);
            uint a = 1, b = 0;
            foreach (byte x in data) { a = (a + x) % 65521; b = (b + a) % 65521; }
            BE(z, (b << 16) | a);
            return z.ToArray();
        }

        static void BE(Stream s, uint v) { s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v); }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            BE(s, (uint)data.Length);
            s.Write(body, 0, body.Length);
            uint crc = 0xFFFFFFFF;
            foreach (byte x in body)
            {
                crc ^= x;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            BE(s, crc ^ 0xFFFFFFFF);
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;
        public int antiAliasing = 1;
        public RenderTexture(int w, int h, int depth, RenderTextureFormat f) : base(w, h) { }
        public bool Create() { return true; }
        public void Release() { }
        /// <summary>
        /// Each call makes a new texture, where Unity reuses pooled temporary textures.
        /// </summary>
        public static RenderTexture GetTemporary(int w, int h, int depth, RenderTextureFormat f) { return new RenderTexture(w, h, depth, f); }
        public static void ReleaseTemporary(RenderTexture rt) { Destroy(rt); }
    }

    public static class Graphics
    {
        /// <summary>Copies the source into the target, scaled by nearest sampling.</summary>
        public static void Blit(Texture src, RenderTexture dst)
        {
            // RenderTexture.active is left as it was, where Unity's Blit leaves the destination as
            // the active render target.
            for (int y = 0; y < dst.height; y++)
                for (int x = 0; x < dst.width; x++)
                    dst.pixels[y * dst.width + x] = src.pixels[(y * src.height / dst.height) * src.width + x * src.width / dst.width];
        }
    }

    public static class ScreenCapture
    {
        /// <summary>No renderer: the screenshot is a blank image of the screen's size.</summary>
        public static void CaptureScreenshot(string path)
        {
            // The file is written at once, where Unity writes it at the end of the frame.
            File.WriteAllBytes(path, new Texture2D(Screen.width, Screen.height).EncodeToPNG());
        }
    }

    public static class GL
    {
        public const int TRIANGLES = 4;
        static int verts;
        static UnityEngine.Color color = UnityEngine.Color.white;
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadPixelMatrix(float l, float r, float b, float t) { }
        /// <summary>
        /// The mode is ignored and vertices are only counted, so nothing is drawn.
        /// </summary>
        public static void Begin(int mode) { verts = 0; }
        public static void Color(UnityEngine.Color c) { color = c; }
        public static void TexCoord2(float u, float v) { }
        public static void Vertex3(float x, float y, float z) { verts++; }
        /// <summary>Batches drawn on the screen, not into a render texture, are traced.</summary>
        public static void End()
        {
            if (RenderTexture.active == null) ScreenTrace.Add(new ScreenTrace.Item { kind = "gl", verts = verts, color = color });
        }
    }

    /// <summary>
    /// What the last Repaint put on the screen, in draw order: texts with their rects, textures
    /// with their rects and tints, and GL batches. It stands in for the pixels that no renderer
    /// makes here; the host clears it before each Repaint and can print it.
    /// </summary>
    public static class ScreenTrace
    {
        public class Item
        {
            public string kind, text;
            public Rect rect;
            /// <summary>Degrees the matrix turned the rect about its centre, clockwise on the screen.</summary>
            public float turn;
            public Color color;
            public Texture texture;
            public int verts;
            public override string ToString()
            {
                if (kind == "gl") return "gl " + verts + " verts " + color;
                return kind + " " + rect + (Mathf.Abs(turn) > 0.01f ? " turned " + turn.ToString("F0", System.Globalization.CultureInfo.InvariantCulture) : "")
                    + (text != null ? " \"" + text + "\"" : "") + (texture != null ? " tex " + texture.width + "x" + texture.height : "") + " " + color;
            }
        }
        public static readonly List<Item> Items = new List<Item>();
        internal static void Add(Item i) { Items.Add(i); }
    }
}

namespace UnityEngine.Rendering
{
    public enum BlendMode { Zero, One, DstColor, SrcColor, OneMinusDstColor, SrcAlpha, OneMinusSrcColor, DstAlpha, OneMinusDstAlpha, SrcAlphaSaturate, OneMinusSrcAlpha }
    public enum CullMode { Off, Front, Back }
    public enum CompareFunction { Disabled, Never, Less, Equal, LessEqual, Greater, NotEqual, GreaterEqual, Always }
    public enum AmbientMode { Skybox, Trilight, Flat = 3, Custom }
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }

    public struct SphericalHarmonicsL2
    {
        Color ambient;
        public void Clear() { ambient = Color.clear; }
        /// <summary>
        /// Only one summed colour is kept, with alpha fixed at 1, where Unity's type holds nine
        /// coefficients for each colour channel.
        /// </summary>
        public void AddAmbientLight(Color c) { ambient = new Color(ambient.r + c.r, ambient.g + c.g, ambient.b + c.b, 1f); }
    }
}
