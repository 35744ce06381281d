// Stand-in for Unity's AreaEffector2D: pushes dynamic bodies that overlap its GameObject's colliders along world x.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AreaEffector2D : Behaviour
    {
        /// <summary>The force along the (default, zero) force angle: world x; negative pushes left.</summary>
        public float forceMagnitude { get; set; }

        public AreaEffector2D() { Physics2D.Hook(); }

        /// <summary>Adds this step's push to the velocity of each dynamic body (mass 1) touching the effector's colliders.</summary>
        internal void Apply(List<Collider2D> live, float dt)
        {
            HashSet<Rigidbody2D> pushed = new HashSet<Rigidbody2D>();
            foreach (Collider2D area in live)
            {
                if (!ReferenceEquals(area.gameObject, gameObject))
                    continue;
                foreach (Collider2D c in live)
                {
                    Rigidbody2D rb = c.attachedRigidbody;
                    if (rb == null || rb.isKinematic || ReferenceEquals(c.gameObject, gameObject) || pushed.Contains(rb))
                        continue;
                    if (Physics2D.CanTouch(area, c) && Physics2D.Overlaps(area, c))
                    {
                        pushed.Add(rb);
                        rb.velocity += new Vector2(forceMagnitude * dt, 0f);
                    }
                }
            }
        }
    }
}
