// Stand-in for Unity's RenderTexture, Graphics.CopyTexture and Mesh.vertices: the GPU is a plain stand-in, so textures keep their pixels in memory.
using System;

namespace UnityEngine
{
    public partial class RenderTexture : Texture
    {
        internal Color[] m_pixels;

        public RenderTexture(int width, int height, int depth)
        {
            m_width = width;
            m_height = height;
            m_pixels = new Color[width * height];
        }
    }

    public static partial class Graphics
    {
        /// <summary>Copies all pixels of one texture into another of the same size (Texture2D or RenderTexture).</summary>
        public static void CopyTexture(Texture src, Texture dst)
        {
            Color[] from = src is RenderTexture ? ((RenderTexture)src).m_pixels : ((Texture2D)src).m_pixels;
            Color[] to = dst is RenderTexture ? ((RenderTexture)dst).m_pixels : ((Texture2D)dst).m_pixels;
            if (from.Length != to.Length) throw new ArgumentException("CopyTexture: textures differ in size");
            Array.Copy(from, to, to.Length);
        }
    }

    public partial class Mesh : Object
    {
        public Vector3[] vertices { get; set; }
    }
}
