// Stand-in for Unity's 2D physics queries: box and circle colliders, overlap and raycast queries over enabled colliders.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public abstract partial class Collider2D : Behaviour
    {
        public Vector2 offset;

        /// <summary>World distance from the point to the shape (0 inside).</summary>
        internal abstract float Distance(Vector2 point);
    }

    public partial class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal override float Distance(Vector2 point)
        {
            Vector3 p = transform.InverseTransformPoint(point);
            Vector3 closest = new Vector3(Mathf.Clamp(p.x, offset.x - size.x / 2, offset.x + size.x / 2),
                Mathf.Clamp(p.y, offset.y - size.y / 2, offset.y + size.y / 2), p.z);
            return Vector2.Distance(transform.TransformPoint(closest), point);
        }
    }

    public partial class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal override float Distance(Vector2 point)
        {
            Vector3 s = transform.lossyScale;
            float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
            return Mathf.Max(0f, Vector2.Distance(transform.TransformPoint(offset), point) - r);
        }
    }

    /// <summary>
    /// The distance is internal here and there are no point, normal or fraction fields, unlike
    /// Unity's RaycastHit2D, which exposes all of these publicly.
    /// </summary>
    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        internal float distance;
        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    public static partial class LayerMask
    {
        static readonly string[] s_builtin = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        /// <summary>Index of a built-in layer, -1 for an unknown name (so NameToLayer("Everything") masks every layer).</summary>
        public static int NameToLayer(string layerName) { return string.IsNullOrEmpty(layerName) ? -1 : System.Array.IndexOf(s_builtin, layerName); }
    }

    public static partial class Physics2D
    {
        const int DefaultRaycastLayers = ~(1 << 2);

        static IEnumerable<Collider2D> Colliders(int layerMask)
        {
            return Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0);
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius)
        {
            return Colliders(DefaultRaycastLayers).Where(c => c.Distance(point) <= radius).ToArray();
        }

        /// <summary>Hits along the segment, sampled every 1/100 of its length (a point query for a zero direction or distance).</summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            Vector2 dir = direction.sqrMagnitude > 0 ? direction / direction.magnitude : Vector2.zero;
            // An infinite distance is cut to 10000 units here, so this stub misses colliders
            // farther along the ray, which Unity's RaycastAll would still report.
            if (float.IsInfinity(distance)) distance = 1e4f;
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            foreach (Collider2D c in Colliders(layerMask))
            {
                for (int i = 0; i <= 100; i++)
                {
                    float d = distance * i / 100f;
                    Vector2 p = origin + dir * d;
                    if (c.Distance(p) > 0f) continue;
                    hits.Add(new RaycastHit2D { collider = c, distance = d });
                    break;
                }
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }
    }
}
