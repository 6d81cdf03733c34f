// Stand-in for the Unity engine (not the engine): colours, textures kept in memory at 8 bits a
// channel with rows bottom-up, materials and the UI's RawImage. PNG and JPEG decoding is handed
// on to StbImageSharp, PNG writing to StbImageWriteSharp.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b) : this(r, g, b, 1) { }

        public Color(float r, float g, float b, float a)
        {
            this.r = r; this.g = g; this.b = b; this.a = a;
        }

        public static Color white => new Color(1, 1, 1);

        public float grayscale => 0.299f * r + 0.587f * g + 0.114f * b;

        public static implicit operator Color32(Color c)
        {
            return new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
        }

        public static implicit operator Color(Color32 c)
        {
            return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        }

        static byte ToByte(float f)
        {
            return (byte)Math.Round(Math.Clamp(f, 0, 1) * 255);
        }
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r; this.g = g; this.b = b; this.a = a;
        }
    }

    public enum TextureFormat
    {
        ARGB32
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        internal Color32[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }

        /// <summary>
        /// The format and mipChain arguments are ignored: pixels are always kept as 8-bit RGBA with
        /// no mipmaps, whereas Unity allocates the given format and a mip chain when asked.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
        }

        public Color[] GetPixels()
        {
            return Array.ConvertAll(pixels, p => (Color)p);
        }

        public void SetPixels(Color[] colors)
        {
            pixels = Array.ConvertAll(colors, c => (Color32)c);
        }

        public Color32[] GetPixels32()
        {
            return (Color32[])pixels.Clone();
        }

        public void SetPixels32(Color32[] colors)
        {
            pixels = (Color32[])colors.Clone();
        }

        /// <summary>The engine uploads the pixels to the graphics card here; nothing to upload in memory.</summary>
        public void Apply() { }

        public bool LoadImage(byte[] data)
        {
            StbImageSharp.ImageResult image;
            try
            {
                image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            width = image.Width;
            height = image.Height;
            pixels = new Color32[width * height];
            for (int i = 0; i < pixels.Length; i++)
            {
                int src = ((height - 1 - i / width) * width + i % width) * 4;
                pixels[i] = new Color32(image.Data[src], image.Data[src + 1], image.Data[src + 2], image.Data[src + 3]);
            }
            return true;
        }

        public byte[] EncodeToPNG()
        {
            byte[] data = new byte[width * height * 4];
            for (int i = 0; i < pixels.Length; i++)
            {
                Color32 p = pixels[i];
                int dst = ((height - 1 - i / width) * width + i % width) * 4;
                data[dst] = p.r; data[dst + 1] = p.g; data[dst + 2] = p.b; data[dst + 3] = p.a;
            }
            MemoryStream png = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WritePng(data, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, png);
            return png.ToArray();
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        public void SetTexture(string name, Texture value)
        {
            textures[name] = value;
        }

        public Texture GetTexture(string name)
        {
            return textures.GetValueOrDefault(name);
        }
    }
}

namespace UnityEngine.UI
{
    public class RawImage : MonoBehaviour
    {
        /// <summary>
        /// A plain field that triggers no redraw; Unity's RawImage.texture is a property whose
        /// setter marks the graphic for redrawing.
        /// </summary>
        public Texture texture;
    }
}
