// Stand-in for Unity (stubs/): textures holding real pixels (Texture2D, RenderTexture), Sprite, Graphics.Blit,
// Material and Shader (Shader.Find finds nothing), GL.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }

    public class Texture : Object
    {
        internal Color32[] pixels = new Color32[0];
        internal int w, h;

        public int width => w;
        public int height => h;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;

        internal void Resize(int width, int height)
        {
            w = Math.Max(0, width);
            h = Math.Max(0, height);
            pixels = new Color32[w * h];
        }

        /// <summary>Bilinear sample at texel coordinates (texel centres at i + 0.5), clamped to the edges.</summary>
        internal Color Sample(float u, float v)
        {
            if (filterMode == FilterMode.Point) return Texel((int)Math.Floor(u * w), (int)Math.Floor(v * h));
            float x = u * w - 0.5f, y = v * h - 0.5f;
            int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y);
            float fx = x - x0, fy = y - y0;
            Color a = Texel(x0, y0), b = Texel(x0 + 1, y0), c = Texel(x0, y0 + 1), d = Texel(x0 + 1, y0 + 1);
            return Color.Lerp(Color.Lerp(a, b, fx), Color.Lerp(c, d, fx), fy);
        }

        /// <summary>
        /// Coordinates are always clamped at the edges whatever wrapMode says, while Unity repeats
        /// the texture when wrapMode is Repeat, the default here.
        /// </summary>
        internal Color Texel(int x, int y) => pixels[Math.Clamp(y, 0, h - 1) * w + Math.Clamp(x, 0, w - 1)];

        internal override Object CloneAsset()
        {
            Texture copy = (Texture)base.CloneAsset();
            copy.pixels = (Color32[])pixels.Clone();
            return copy;
        }
    }

    public class Texture2D : Texture
    {
        static Texture2D white;
        public TextureFormat format { get; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// mipChain is ignored and only one level of pixels is kept, while Unity allocates a mip
        /// chain when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            format = textureFormat;
            Resize(width, height);
            Color32 init = new Color32(205, 205, 205, 255);
            for (int i = 0; i < pixels.Length; i++) pixels[i] = init;
        }

        public static Texture2D whiteTexture
        {
            get
            {
                if (white is null || white.destroyed)
                {
                    white = new Texture2D(4, 4) { name = "UnityWhite" };
                    for (int i = 0; i < white.pixels.Length; i++) white.pixels[i] = new Color32(255, 255, 255, 255);
                }
                return white;
            }
        }

        public bool isReadable => true;

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < w && y < h) pixels[y * w + x] = color;
        }

        public Color[] GetPixels() => GetPixels(0, 0, w, h);

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            Check(x, y, blockWidth, blockHeight);
            Color[] result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    result[j * blockWidth + i] = pixels[(y + j) * w + x + i];
            return result;
        }

        public Color32[] GetPixels32() => (Color32[])pixels.Clone();

        public void SetPixels(Color[] colors) => SetPixels(0, 0, w, h, colors);

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            Check(x, y, blockWidth, blockHeight);
            if (colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    pixels[(y + j) * w + x + i] = colors[j * blockWidth + i];
        }

        public void SetPixels32(Color32[] colors) => SetPixels32(0, 0, w, h, colors);

        public void SetPixels32(Color32[] colors, int miplevel) => SetPixels32(colors);

        /// <summary>
        /// miplevel is ignored and level 0 is written, while Unity writes the given mip level.
        /// </summary>
        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors, int miplevel = 0)
        {
            Check(x, y, blockWidth, blockHeight);
            if (colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
            for (int j = 0; j < blockHeight; j++)
                Array.Copy(colors, j * blockWidth, pixels, (y + j) * w + x, blockWidth);
        }

        void Check(int x, int y, int bw, int bh)
        {
            if (x < 0 || y < 0 || bw < 0 || bh < 0 || x + bw > w || y + bh > h)
                throw new ArgumentException($"Texture rectangle is out of bounds ({x},{y} {bw}x{bh} in {w}x{h})");
        }

        /// <summary>
        /// Apply does nothing because the pixels array is the only copy, while Unity uploads it to
        /// the GPU; makeNoLongerReadable is ignored too, so isReadable stays true.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        /// <summary>Copies a rectangle of RenderTexture.active (bottom-left origin) to (destX, destY).</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            // With no active RenderTexture the stub throws, whereas Unity reads from the screen.
            RenderTexture src = RenderTexture.active;
            if (src is null || src.destroyed) throw new InvalidOperationException("ReadPixels: no active RenderTexture");
            int sx = (int)source.x, sy = (int)source.y, sw = (int)source.width, sh = (int)source.height;
            for (int j = 0; j < sh; j++)
                for (int i = 0; i < sw; i++)
                {
                    int rx = sx + i, ry = sy + j, dx = destX + i, dy = destY + j;
                    if (rx < 0 || ry < 0 || rx >= src.w || ry >= src.h || dx < 0 || dy < 0 || dx >= w || dy >= h) continue;
                    pixels[dy * w + dx] = src.pixels[ry * src.w + rx];
                }
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth) { Resize(width, height); }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { }

        /// <summary>
        /// GetTemporary always allocates a new texture and ReleaseTemporary does nothing, while
        /// Unity pools and reuses temporaries; depth and format are ignored.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height) => new RenderTexture(width, height, 0);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) => new RenderTexture(width, height, depthBuffer);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) =>
            new RenderTexture(width, height, depthBuffer);

        public static void ReleaseTemporary(RenderTexture temp) { }

        public void Release() { }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) => Blit(source, dest, Vector2.one, Vector2.zero);

        /// <summary>With a material, its mainTextureScale/Offset pick the source region (no shader runs).</summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
            if (mat is null) Blit(source, dest);
            else Blit(source, dest, mat.mainTextureScale, mat.mainTextureOffset);
        }

        public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset)
        {
            // A null dest falls back to RenderTexture.active, while Unity targets the screen;
            // Unity also makes dest the active target, which the stub leaves unchanged.
            RenderTexture target = dest ?? RenderTexture.active;
            if (target is null || source is null || source.w == 0 || source.h == 0) return;
            for (int y = 0; y < target.h; y++)
                for (int x = 0; x < target.w; x++)
                {
                    float u = offset.x + (x + 0.5f) / target.w * scale.x;
                    float v = offset.y + (y + 0.5f) / target.h * scale.y;
                    target.pixels[y * target.w + x] = source.Sample(u, v);
                }
        }
    }

    public static class GL
    {
        public static void Flush() { }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        Shader() { }

        /// <summary>The stand-in has no shaders: always null, so callers' CPU fallbacks run.</summary>
        public static Shader Find(string name) => null;

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<int, Vector4> values = new Dictionary<int, Vector4>();

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            mainTexture = source.mainTexture;
            mainTextureOffset = source.mainTextureOffset;
            mainTextureScale = source.mainTextureScale;
            color = source.color;
            foreach (KeyValuePair<int, Vector4> kv in source.values) values[kv.Key] = kv.Value;
        }

        public Shader shader { get; set; }
        /// <summary>
        /// These properties are kept apart from the Set* values, whereas Unity maps them to the
        /// _Color and _MainTex properties, so SetColor("_Color", …) here leaves color unchanged.
        /// </summary>
        public Texture mainTexture { get; set; }
        public Vector2 mainTextureOffset { get; set; } = Vector2.zero;
        public Vector2 mainTextureScale { get; set; } = Vector2.one;
        public Color color { get; set; } = Color.white;

        public void SetColor(string name, Color value) => values[Shader.PropertyToID(name)] = value;
        public void SetColor(int id, Color value) => values[id] = value;
        public void SetFloat(string name, float value) => values[Shader.PropertyToID(name)] = new Vector4(value, 0f, 0f, 0f);
        public void SetFloat(int id, float value) => values[id] = new Vector4(value, 0f, 0f, 0f);
        public void SetVector(string name, Vector4 value) => values[Shader.PropertyToID(name)] = value;
        public void SetVector(int id, Vector4 value) => values[id] = value;
    }

    public sealed class Sprite : Object
    {
        Sprite() { }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;

        /// <summary>pivot is normalized (0..1) as passed to Create; the property gives it in pixels, as Unity does.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            if (texture is null) throw new ArgumentNullException(nameof(texture));
            return new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit,
            };
        }

        /// <summary>Local bounds in world units, around the pivot.</summary>
        public Bounds bounds
        {
            get
            {
                Vector2 size = new Vector2(rect.width, rect.height) / pixelsPerUnit;
                Vector2 center = (new Vector2(rect.width * 0.5f, rect.height * 0.5f) - pivot) / pixelsPerUnit;
                return new Bounds(center, size);
            }
        }

        /// <summary>A sprite made by Create has one physics shape: its rect outline, around the pivot, in world units.</summary>
        public int GetPhysicsShapeCount() => 1;

        /// <summary>
        /// Unity traces a created sprite's fallback physics shape from the texture's alpha, so its
        /// points can differ from this rectangle.
        /// </summary>
        public int GetPhysicsShape(int shapeIdx, List<Vector2> physicsShape)
        {
            if (shapeIdx != 0) throw new IndexOutOfRangeException("The sprite has no physics shape " + shapeIdx);
            Bounds b = bounds;
            physicsShape.Clear();
            physicsShape.AddRange(new[] { new Vector2(b.min.x, b.min.y), new Vector2(b.max.x, b.min.y), new Vector2(b.max.x, b.max.y), new Vector2(b.min.x, b.max.y) });
            return physicsShape.Count;
        }
    }
}
