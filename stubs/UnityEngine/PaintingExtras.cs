// Stand-in for Unity's RenderTexture, Graphics.CopyTexture and Mesh: the GPU is a plain stand-in, so textures keep their pixels in memory
// (a Texture2D's GPU side holds the pixels of its last Apply).
using System;

namespace UnityEngine
{
    public partial class RenderTexture : Texture
    {
        internal Color[] m_pixels;

        /// <summary>The render texture that Texture2D.ReadPixels reads (null: the screen).</summary>
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth)
        {
            m_width = width;
            m_height = height;
            m_pixels = new Color[width * height];
        }
    }

    public static partial class Graphics
    {
        /// <summary>Copies all GPU pixels of one texture into another of the same size (Texture2D or RenderTexture); a Texture2D's CPU pixels are not read or written.</summary>
        public static void CopyTexture(Texture src, Texture dst)
        {
            Color[] from = src is RenderTexture ? ((RenderTexture)src).m_pixels : ((Texture2D)src).Gpu();
            Color[] to = dst is RenderTexture ? ((RenderTexture)dst).m_pixels : ((Texture2D)dst).Gpu();
            if (from.Length != to.Length) throw new ArgumentException("CopyTexture: textures differ in size");
            Array.Copy(from, to, to.Length);
        }
    }

    public partial class Mesh : Object
    {
        public Vector3[] vertices { get; set; }
        public Vector2[] uv { get; set; }
        public int[] triangles { get; set; }
    }
}
