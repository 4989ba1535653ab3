// Stand-in for Unity's rendering types: textures held as CPU pixels (real PNG decode/encode), Sprite, renderers, Material, Shader, MeshFilter.
using System;
using System.Collections.Generic;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Bilinear }
    public enum SpriteMeshType { FullRect, Tight }

    public partial class Texture : Object
    {
        internal int m_width, m_height;
        public int width { get { return m_width; } }
        public int height { get { return m_height; } }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    /// <summary>A texture held as CPU pixels, row 0 at the bottom as in Unity.</summary>
    public partial class Texture2D : Texture
    {
        internal TextureFormat m_format;
        internal Color[] m_pixels;
        Color[] m_gpu;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_format = textureFormat;
            Resize(width, height);
        }

        void Resize(int w, int h)
        {
            m_width = w;
            m_height = h;
            m_pixels = new Color[w * h];
            m_gpu = null;
        }

        /// <summary>Decodes PNG (or JPG) bytes, resizing the texture; false if the data is not an image.</summary>
        public bool LoadImage(byte[] data)
        {
            ImageResult img;
            try { img = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            if (img == null) return false;
            // The GPU side stays empty here until Apply, unlike Unity, whose LoadImage uploads the
            // decoded image itself.
            Resize(img.Width, img.Height);
            for (int y = 0; y < img.Height; y++)
                for (int x = 0; x < img.Width; x++)
                {
                    int i = ((img.Height - 1 - y) * img.Width + x) * 4;
                    byte[] d = img.Data;
                    m_pixels[y * img.Width + x] = new Color(d[i] / 255f, d[i + 1] / 255f, d[i + 2] / 255f, d[i + 3] / 255f);
                }
            return true;
        }

        public byte[] EncodeToPNG()
        {
            int comps = m_format == TextureFormat.RGB24 ? 3 : 4;
            byte[] d = new byte[m_width * m_height * comps];
            for (int y = 0; y < m_height; y++)
                for (int x = 0; x < m_width; x++)
                {
                    Color c = m_pixels[y * m_width + x];
                    int i = ((m_height - 1 - y) * m_width + x) * comps;
                    d[i] = ToByte(c.r);
                    d[i + 1] = ToByte(c.g);
                    d[i + 2] = ToByte(c.b);
                    if (comps == 4) d[i + 3] = ToByte(c.a);
                }
            using (MemoryStream ms = new MemoryStream())
            {
                new ImageWriter().WritePng(d, m_width, m_height,
                    comps == 3 ? StbImageWriteSharp.ColorComponents.RedGreenBlue : StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
                return ms.ToArray();
            }
        }

        static byte ToByte(float v) { return (byte)Math.Round(Mathf.Clamp01(v) * 255f); }

        public Color GetPixel(int x, int y)
        {
            return m_pixels[Wrap(y, m_height) * m_width + Wrap(x, m_width)];
        }
        int Wrap(int v, int size) { return wrapMode == TextureWrapMode.Repeat ? ((v % size) + size) % size : Mathf.Clamp(v, 0, size - 1); }
        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < m_width && y < m_height) m_pixels[y * m_width + x] = color;
        }
        public void SetPixels(Color[] colors) { Array.Copy(colors, m_pixels, m_pixels.Length); }

        /// <summary>Copies a rectangle of RenderTexture.active, or of the screen: the renderer draws nothing, so the screen is blank (opaque black).</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture rt = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    SetPixel(destX + x, destY + y, rt != null ? rt.m_pixels[((int)source.y + y) * rt.width + (int)source.x + x] : Color.black);
        }

        /// <summary>Uploads the pixels to the GPU side, which Graphics.CopyTexture reads.</summary>
        public void Apply() { m_gpu = (Color[])m_pixels.Clone(); }
        internal Color[] Gpu() { return m_gpu ?? (m_gpu = new Color[m_pixels.Length]); }
    }

    public partial class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect { get { return rect; } }
        /// <summary>Pivot in pixels from the rect's bottom-left corner.</summary>
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        /// <summary>
        /// Always false in this stub. In Unity it is true for a sprite packed into an atlas.
        /// </summary>
        public bool packed { get { return false; } }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight)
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

    public partial class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader here, unlike Unity, which returns null for a shader it
        /// cannot find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public partial class Material : Object
    {
        Shader m_shader;
        internal Dictionary<string, float> m_floats = new Dictionary<string, float>();

        public Material(Shader shader) { m_shader = shader; }

        public Texture mainTexture { get; set; }
        public void SetFloat(string name, float value) { m_floats[name] = value; }
    }

    public partial class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public Material sharedMaterial { get; set; }
    }

    public partial class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public partial class Mesh : Object { }

    public partial class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public partial class MeshRenderer : Renderer { }
}

namespace UnityEngine.Rendering
{
    public enum BlendMode { Zero = 0, One = 1 }
}
