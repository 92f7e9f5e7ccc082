// Stand-in for the Unity engine: textures with real pixels (images decoded and encoded by ImageSharp) and materials.
using System;
using System.IO;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    // Pixels are kept bottom row first, as the engine does.
    public class Texture2D : Texture
    {
        Color32[] m_Pixels = new Color32[0];

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            Resize(width, height);
        }

        Texture2D() { }

        void Resize(int w, int h)
        {
            width = w;
            height = h;
            m_Pixels = new Color32[w * h];
        }

        public Color32[] GetPixels32() { return (Color32[])m_Pixels.Clone(); }

        public void SetPixels32(Color32[] colors)
        {
            if (colors.Length != m_Pixels.Length) throw new ArgumentException("SetPixels32: wrong number of pixels");
            Array.Copy(colors, m_Pixels, colors.Length);
        }

        public Color GetPixel(int x, int y)
        {
            // Out-of-range coordinates are always clamped to the edge here; Unity clamps or
            // repeats by the wrap mode, which for a new texture is Repeat.
            return m_Pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        }

        public void SetPixel(int x, int y, Color c)
        {
            if (x >= 0 && y >= 0 && x < width && y < height) m_Pixels[y * width + x] = c;
        }

        /// <summary>
        /// makeNoLongerReadable is ignored, so the pixels stay readable; in Unity they no longer
        /// are.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        // Replaces size and pixels with the decoded PNG or JPG; false when the data is no image.
        public bool LoadImage(byte[] data)
        {
            try
            {
                using (var img = Image.Load<Rgba32>(data))
                {
                    Resize(img.Width, img.Height);
                    for (int y = 0; y < img.Height; y++)
                        for (int x = 0; x < img.Width; x++)
                        {
                            var p = img[x, img.Height - 1 - y];
                            m_Pixels[y * width + x] = new Color32(p.R, p.G, p.B, p.A);
                        }
                }
                return true;
            }
            catch (Exception e) when (e is UnknownImageFormatException || e is InvalidImageContentException)
            {
                // Bad data leaves size and pixels as they were; Unity turns the texture into a
                // small error image.
                return false;
            }
        }

        byte[] Encode(bool png, int quality = 75)
        {
            using (var img = new Image<Rgba32>(Math.Max(width, 1), Math.Max(height, 1)))
            using (var ms = new MemoryStream())
            {
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                    {
                        var c = m_Pixels[y * width + x];
                        img[x, height - 1 - y] = new Rgba32(c.r, c.g, c.b, c.a);
                    }
                if (png) img.SaveAsPng(ms); else img.SaveAsJpeg(ms, new SixLabors.ImageSharp.Formats.Jpeg.JpegEncoder { Quality = quality });
                return ms.ToArray();
            }
        }

        public byte[] EncodeToPNG() { return Encode(true); }
        public byte[] EncodeToJPG(int quality) { return Encode(false, quality); }
    }

    public static class ImageConversion
    {
        public static byte[] EncodeToPNG(Texture2D tex) { return tex.EncodeToPNG(); }
        public static byte[] EncodeToJPG(Texture2D tex, int quality) { return tex.EncodeToJPG(quality); }
    }

    public class Material : Object
    {
        public Texture mainTexture;
        public int renderQueue = 3000;
        readonly System.Collections.Generic.Dictionary<string, Texture> m_Textures = new System.Collections.Generic.Dictionary<string, Texture>();

        public void SetTexture(string name, Texture tex) { m_Textures[name] = tex; }
        public Texture GetTexture(string name) { return m_Textures.TryGetValue(name, out var tex) ? tex : null; }

        public Material() { }
    }
}
