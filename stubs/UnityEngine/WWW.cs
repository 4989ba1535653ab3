// Stand-in for Unity's WWW: reads file:// URLs synchronously (there is no network), decodes PNG textures.
using System;
using System.IO;

namespace UnityEngine
{
    public partial class WWW : CustomYieldInstruction, IDisposable
    {
        readonly byte[] m_bytes;

        public WWW(string url)
        {
            this.url = url;
            if (!url.StartsWith("file://")) { error = "Cannot resolve destination host"; return; }
            string path = url.Substring("file://".Length);
            if (File.Exists(path)) m_bytes = File.ReadAllBytes(path);
            else error = "Couldn't open file " + path;
        }

        public string url { get; private set; }
        /// <summary>Null when the file was read.</summary>
        public string error { get; private set; }
        public bool isDone { get { return true; } }
        public override bool keepWaiting { get { return false; } }

        /// <summary>A new texture decoded from the bytes each time, as in Unity (8x8 if they are not an image).</summary>
        public Texture2D texture
        {
            get
            {
                if (m_bytes == null) return null;
                Texture2D t = new Texture2D(8, 8);
                t.LoadImage(m_bytes);
                return t;
            }
        }
        public Texture2D textureNonReadable { get { return texture; } }

        public void Dispose() { }
    }
}
