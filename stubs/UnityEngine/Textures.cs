/*
 * Stand-in for UnityEngine's Texture, Texture2D, Sprite and Font, with their enums. A Texture2D
 * keeps a real pixel array (row 0 at the bottom, as Unity's); there is no GPU, so Apply has
 * nothing to upload. ImageConversion is deliberately absent (the add-on tolerates that).
 */
using System;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp
    }

    public enum FilterMode
    {
        Point,
        Bilinear,
        Trilinear
    }

    public class Texture : Object
    {
        public virtual int width => 0;
        public virtual int height => 0;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        private readonly int _width;
        private readonly int _height;
        private readonly Color[] _pixels;
        private bool _readable = true;

        /// <summary>Used by the host's item icons.</summary>
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            _width = width;
            _height = height;
            format = textureFormat;
            _pixels = new Color[width * height];
        }

        public override int width => _width;
        public override int height => _height;
        public TextureFormat format { get; }

        /// <summary>Out-of-range coordinates wrap or clamp according to wrapMode, as in Unity.</summary>
        public void SetPixel(int x, int y, Color color)
        {
            CheckReadable();
            _pixels[Index(x, y)] = color;
        }

        public Color GetPixel(int x, int y)
        {
            CheckReadable();
            return _pixels[Index(x, y)];
        }

        public Color[] GetPixels()
        {
            CheckReadable();
            return (Color[])_pixels.Clone();
        }

        public void SetPixels(Color[] colors)
        {
            CheckReadable();
            if (colors.Length != _pixels.Length)
            {
                throw new ArgumentException("Array size must be at least width*height");
            }
            Array.Copy(colors, _pixels, _pixels.Length);
        }

        /// <summary>
        /// Unity uploads the pixels to the GPU here; the stand-in's pixel array is already what
        /// gets drawn. makeNoLongerReadable drops CPU access, as in Unity.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
            if (makeNoLongerReadable) _readable = false;
        }

        private int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Clamp)
            {
                x = Mathf.Clamp(x, 0, _width - 1);
                y = Mathf.Clamp(y, 0, _height - 1);
            }
            else
            {
                x = ((x % _width) + _width) % _width;
                y = ((y % _height) + _height) % _height;
            }
            return y * _width + x;
        }

        private void CheckReadable()
        {
            if (!_readable) throw new InvalidOperationException("Texture '" + name + "' is not readable.");
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        /// <summary>The sprite's pixel rect inside its texture.</summary>
        public Rect rect { get; private set; }

        /// <summary>Pivot in pixels from the rect's bottom-left corner, as Unity reports it.</summary>
        public Vector2 pivot { get; private set; }

        public float pixelsPerUnit { get; private set; }

        /// <summary>pivot is normalised (0..1) relative to rect, as in Unity.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit
            };
        }
    }

    /// <summary>Only ever a GUIStyle.font value; nothing renders glyphs.</summary>
    public class Font : Object
    {
    }
}
