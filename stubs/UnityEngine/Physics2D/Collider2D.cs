// Stand-in for Unity's 2D colliders: Box, Circle and Capsule as axis-aligned world shapes (rotation ignored).
namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }

        protected Collider2D() { Physics2D.Hook(); }

        /// <summary>The Rigidbody2D on this GameObject or the nearest parent.</summary>
        public Rigidbody2D attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody2D rb = t.GetComponent<Rigidbody2D>();
                    if (rb != null)
                        return rb;
                }
                return null;
            }
        }

        /// <summary>The world shape: an axis-aligned box (centre, half extents) grown by a radius.</summary>
        internal abstract void GetShape(out Vector2 center, out Vector2 half, out float radius);

        protected Vector2 WorldCenter(out Vector2 scale)
        {
            Vector3 s = transform.lossyScale;
            scale = new Vector2(Mathf.Abs(s.x), Mathf.Abs(s.y));
            Vector3 p = transform.position;
            return new Vector2(p.x + offset.x * s.x, p.y + offset.y * s.y);
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        internal override void GetShape(out Vector2 center, out Vector2 half, out float radius)
        {
            center = WorldCenter(out Vector2 s);
            half = new Vector2(Mathf.Abs(size.x) * s.x / 2f, Mathf.Abs(size.y) * s.y / 2f);
            // Always zero here; Unity's BoxCollider2D has an edgeRadius that can round and enlarge
            // the box.
            radius = 0f;
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        internal override void GetShape(out Vector2 center, out Vector2 half, out float r)
        {
            center = WorldCenter(out Vector2 s);
            half = Vector2.zero;
            r = Mathf.Abs(radius) * Mathf.Max(s.x, s.y);
        }
    }

    public class CapsuleCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        /// <summary>
        /// There is no direction setting: the longer scaled side becomes the capsule's axis,
        /// whereas Unity's CapsuleCollider2D has a direction property.
        /// </summary>
        internal override void GetShape(out Vector2 center, out Vector2 half, out float radius)
        {
            center = WorldCenter(out Vector2 s);
            float w = Mathf.Abs(size.x) * s.x, h = Mathf.Abs(size.y) * s.y;
            radius = Mathf.Min(w, h) / 2f;
            half = new Vector2(w / 2f - radius, h / 2f - radius);
        }
    }
}
