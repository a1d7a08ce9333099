// Stand-in for Unity's engine API: Texture, Texture2D, TextureFormat, FilterMode, ImageConversion
// and Sprite. Nothing is drawn: textures keep their size and data; LoadImage reads the size of a
// PNG or JPEG image.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Keeps each texture's size and raw bytes with no drawing or graphics upload, and reads only
    /// the size from PNG or JPEG data.
    /// </summary>
    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
    }

    public enum TextureFormat
    {
        RGBA32 = 4,
        ARGB32 = 5,
    }

    public class Texture : Object
    {
        internal int _width;
        internal int _height;

        public virtual int width { get { return _width; } }

        public virtual int height { get { return _height; } }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        internal byte[] _data;

        public Texture2D(int width, int height)
        {
            _width = width;
            _height = height;
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height)
        {
            format = textureFormat;
        }

        public TextureFormat format { get; private set; } = TextureFormat.RGBA32;

        public void LoadRawTextureData(byte[] data)
        {
            _data = data;
        }

        /// <summary>The pixels, from the raw RGBA32 data (blank where there is none).</summary>
        public Color32[] GetPixels32()
        {
            Color32[] pixels = new Color32[_width * _height];
            if (_data != null && _data.Length >= pixels.Length * 4)
            {
                for (int i = 0; i < pixels.Length; i++) pixels[i] = new Color32(_data[i * 4], _data[i * 4 + 1], _data[i * 4 + 2], _data[i * 4 + 3]);
            }
            return pixels;
        }

        public void SetPixels32(Color32[] colors)
        {
            _data = new byte[colors.Length * 4];
            for (int i = 0; i < colors.Length; i++)
            {
                _data[i * 4] = colors[i].r; _data[i * 4 + 1] = colors[i].g; _data[i * 4 + 2] = colors[i].b; _data[i * 4 + 3] = colors[i].a;
            }
        }

        /// <summary>Reads the screen into the texture: nothing is drawn here, so the pixels are blank.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            _data = new byte[_width * _height * 4];
        }

        /// <summary>Uploading to the graphics card: nothing to do here.</summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
        }
    }

    public static class ImageConversion
    {
        /// <summary>Takes the image's size from PNG or JPEG data; false (texture unchanged) for other data.</summary>
        public static bool LoadImage(Texture2D tex, byte[] data, bool markNonReadable)
        {
            int w, h;
            if (tex == null || data == null || !(PngSize(data, out w, out h) || JpegSize(data, out w, out h))) return false;
            tex._width = w;
            tex._height = h;
            // Unity decodes the image into pixels, but this stub stores the still-encoded file
            // bytes as the texture's data.
            tex._data = data;
            return true;
        }

        public static bool LoadImage(Texture2D tex, byte[] data)
        {
            return LoadImage(tex, data, false);
        }

        private static bool PngSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            byte[] signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            if (d.Length < 24) return false;
            for (int i = 0; i < 8; i++)
            {
                if (d[i] != signature[i]) return false;
            }
            w = BigEndian(d, 16, 4);
            h = BigEndian(d, 20, 4);
            return true;
        }

        private static bool JpegSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8) return false;
            int p = 2;
            while (p + 9 < d.Length)
            {
                if (d[p] != 0xFF)
                {
                    p++;
                    continue;
                }
                byte marker = d[p + 1];
                if (marker == 0xFF)
                {
                    p++;
                    continue;
                }
                int length = BigEndian(d, p + 2, 2);
                bool startOfFrame = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
                if (startOfFrame)
                {
                    h = BigEndian(d, p + 5, 2);
                    w = BigEndian(d, p + 7, 2);
                    return true;
                }
                p += 2 + length;
            }
            return false;
        }

        private static int BigEndian(byte[] d, int offset, int count)
        {
            int v = 0;
            for (int i = 0; i < count; i++) v = (v << 8) | d[offset + i];
            return v;
        }
    }

    public class Sprite : Object
    {
        private readonly Texture2D _texture;

        internal Sprite(Texture2D texture)
        {
            _texture = texture;
        }

        public Texture2D texture { get { return _texture; } }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            // The rect, pivot and pixelsPerUnit arguments are ignored here, while Unity's sprite
            // keeps them.
            return new Sprite(texture);
        }
    }
}
