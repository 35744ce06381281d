// Stand-in for Unity's Rigidbody2D: a body that moves by its velocity (plus gravity unless kinematic) each fixed step.
namespace UnityEngine
{
    public enum CollisionDetectionMode2D
    {
        Discrete = 0,
        Continuous = 1
    }

    public class Rigidbody2D : Component
    {
        private bool _hasMoveTarget;
        private Vector2 _moveTarget;

        public Vector2 velocity { get; set; }
        public float gravityScale { get; set; } = 1f;
        public bool isKinematic { get; set; }
        public bool simulated { get; set; } = true;
        public bool freezeRotation { get; set; }
        public CollisionDetectionMode2D collisionDetectionMode { get; set; }

        public Rigidbody2D() { Physics2D.Hook(); }

        /// <summary>Moves the body to the position during the next fixed step.</summary>
        public void MovePosition(Vector2 position)
        {
            _moveTarget = position;
            _hasMoveTarget = true;
        }

        internal void Simulate(float dt)
        {
            Vector3 p = transform.position;
            if (_hasMoveTarget)
            {
                _hasMoveTarget = false;
                transform.position = new Vector3(_moveTarget.x, _moveTarget.y, p.z);
                return;
            }
            if (!isKinematic)
                velocity += Physics2D.gravity * gravityScale * dt;
            Vector2 v = velocity;
            if (v.x == 0f && v.y == 0f)
                return;
            transform.position = new Vector3(p.x + v.x * dt, p.y + v.y * dt, p.z);
        }
    }
}
