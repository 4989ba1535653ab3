// Stand-in for the Spine runtime (namespace Spine): skeleton slots, attachments and atlas regions as plain data; nothing is drawn.
using System.Collections.Generic;

namespace Spine
{
    public partial class Skeleton
    {
        internal List<Slot> m_slots = new List<Slot>();

        public Slot FindSlot(string slotName)
        {
            foreach (Slot s in m_slots)
                if (s.m_name == slotName) return s;
            return null;
        }

        /// <summary>Host: adds a slot as the skeleton data would hold it.</summary>
        public Slot AddSlot(string slotName, Attachment attachment = null)
        {
            // Unlike Spine's Slot, a slot here has no SlotData, Bone or colour, only a name,
            // attachment and visibility; AddSlot is not part of Spine's Skeleton.
            Slot s = new Slot { m_name = slotName, Attachment = attachment };
            m_slots.Add(s);
            return s;
        }
    }

    public partial class Slot
    {
        internal string m_name;
        public Attachment Attachment { get; set; }
        public bool Visible { get; set; } = true;
    }

    public abstract partial class Attachment
    {
        public string Name { get; private set; }
        public string Path { get; set; }
        public object RendererObject { get; set; }

        protected Attachment(string name) { Name = name; }
    }

    public partial class RegionAttachment : Attachment
    {
        public float X, y, Rotation, ScaleX = 1, ScaleY = 1, Width, Height;
        public float[] offset = new float[8];
        internal float[] uvs = new float[8];

        public float Y { get { return y; } set { y = value; } }

        public RegionAttachment(string name) : base(name) { }
        RegionAttachment() : base(null) { } // for Instantiate's copy

        /// <summary>The four corners' texture coordinates (rotated regions turn them a quarter).</summary>
        public void SetUVs(float u, float v, float u2, float v2, bool rotate)
        {
            uvs = rotate ? new[] { u2, v2, u, v2, u, v, u2, v } : new[] { u, v2, u, v, u2, v, u2, v2 };
        }
    }

    public partial class MeshAttachment : Attachment
    {
        public int[] Bones, Edges, triangles;
        public float[] Vertices, RegionUVs;
        public int WorldVerticesLength, HullLength;
        public bool RegionRotate;
        public float RegionU, RegionV, RegionU2, RegionV2;
        internal float[] uvs;

        public int[] Triangles { get { return triangles; } set { triangles = value; } }

        public MeshAttachment(string name) : base(name) { }
        MeshAttachment() : base(null) { } // for Instantiate's copy

        /// <summary>Maps RegionUVs (0..1 within the region) into the region's place on its page.</summary>
        public void UpdateUVs()
        {
            float w = RegionU2 - RegionU, h = RegionV2 - RegionV;
            uvs = new float[RegionUVs.Length];
            for (int i = 0; i + 1 < uvs.Length; i += 2)
            {
                if (RegionRotate)
                {
                    uvs[i] = RegionU + RegionUVs[i + 1] * w;
                    uvs[i + 1] = RegionV + h - RegionUVs[i] * h;
                }
                else
                {
                    uvs[i] = RegionU + RegionUVs[i] * w;
                    uvs[i + 1] = RegionV + RegionUVs[i + 1] * h;
                }
            }
        }
    }

    public partial class AtlasRegion
    {
        public AtlasPage page;
        public int width, height, originalWidth, originalHeight;
        public bool rotate;
    }

    public partial class AtlasPage
    {
        public string name;
        public object rendererObject;
        public int width, height;
        public TextureWrap uWrap, vWrap;
    }

    public enum TextureWrap { ClampToEdge }
}
