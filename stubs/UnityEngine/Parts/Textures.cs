// Stand-in of the engine's textures and sprites (pixels held in memory, nothing on a GPU).
using System;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32 = 4,
        ARGB32 = 5,
        ASTC_5x5 = 49,
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        ARGB1555 = 6,
        Default = 7,
    }

    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
    }

    public class Texture2D : Texture
    {
        private Color[] pixels;

        /// <summary>A blank 4 x 4 texture (what an asset placeholder holds).</summary>
        internal Texture2D() : this(4, 4)
        {
        }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            SetSize(width, height);
            format = textureFormat;
        }

        public TextureFormat format { get; private set; }

        internal void SetSize(int w, int h)
        {
            width = w;
            height = h;
            pixels = new Color[w * h];
        }

        /// <summary>Pixels row by row from the bottom row up, as the engine orders them.</summary>
        public Color[] GetPixels(int miplevel = 0) => (Color[])pixels.Clone();

        public void SetPixels(Color[] colors, int miplevel = 0)
        {
            if (colors == null || colors.Length != pixels.Length)
            {
                throw new ArgumentException("SetPixels needs width * height colours");
            }
            Array.Copy(colors, pixels, pixels.Length);
        }

        public Color GetPixel(int x, int y)
        {
            x = Math.Clamp(x, 0, width - 1);
            y = Math.Clamp(y, 0, height - 1);
            return pixels[y * width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
            {
                pixels[y * width + x] = color;
            }
        }

        /// <summary>Bilinear sample at normalized coordinates, clamped at the edges.</summary>
        public Color GetPixelBilinear(float u, float v)
        {
            if (width == 0 || height == 0)
            {
                return default;
            }
            float x = u * width - 0.5f, y = v * height - 0.5f;
            int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y);
            float fx = x - x0, fy = y - y0;
            Color bottom = Mix(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx);
            Color top = Mix(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
            return Mix(bottom, top, fy);
        }

        private static Color Mix(Color a, Color b, float t)
        {
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }

        /// <summary>Copies from <see cref="RenderTexture.active"/>; nothing is ever rendered there, so the
        /// region becomes transparent black.</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    SetPixel(destX + x, destY + y, default);
                }
            }
        }

        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        public static RenderTexture active { get; set; }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public bool autoGenerateMips { get; set; } = true;
        public bool useMipMap { get; set; }
    }

    public class Sprite : Object
    {
        /// <summary>A blank sprite over a blank texture (what an asset placeholder holds).</summary>
        internal Sprite() : this(new Texture2D(), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f), 100f)
        {
        }

        private Sprite(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            this.texture = texture;
            this.rect = rect;
            this.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            this.pixelsPerUnit = pixelsPerUnit;
        }

        public Texture2D texture { get; }
        public Rect rect { get; }
        /// <summary>Pivot in pixels from the rect's corner.</summary>
        public Vector2 pivot { get; }
        public float pixelsPerUnit { get; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            if (texture == null)
            {
                throw new ArgumentNullException(nameof(texture));
            }
            return new Sprite(texture, rect, pivot, pixelsPerUnit);
        }
    }

    public class TextAsset : Object
    {
        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }
        public override string ToString() => text;
    }
}

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        /// <summary>Nothing is packed in a stand-in atlas: each name gives a new blank sprite of that name.</summary>
        public Sprite GetSprite(string name)
        {
            var sprite = new Sprite();
            sprite.name = name;
            return sprite;
        }
    }
}
