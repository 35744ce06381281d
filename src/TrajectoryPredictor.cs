/*
 * Draws the path a shot will fly, for the cannons' aim. Predict2D steps a body from `start` with
 * the given velocity, gravity and linear drag at the physics rate, as Rigidbody2D would move it,
 * and draws each step as a debug ray lasting debugLineDuration (the cannons set it to one frame
 * so the line follows the aim), for `maxSteps` steps. It returns nothing: the callers only want
 * the line drawn.
 */
using UnityEngine;

namespace Dormera.Assets.Scripts.Gameplay.Cannon.Physics
{
    public class TrajectoryPredictor : MonoBehaviour
    {
        public float debugLineDuration;
        public int maxSteps = 150;

        public void Predict2D(Vector3 start, Vector2 velocity, Vector2 gravity, float drag = 0)
        {
            float dt = Time.fixedDeltaTime;
            Vector3 position = start;

            for (int i = 0; i < maxSteps; i++)
            {
                velocity += gravity * dt;
                velocity *= 1f / (1f + dt * drag);

                Vector3 next = position + (Vector3)(velocity * dt);
                Debug.DrawRay(position, next - position, Color.yellow, debugLineDuration);
                position = next;
            }
        }
    }
}
