// Stand-in for Unity's Camera: an orthographic camera that keeps its size; nothing is drawn.
namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;

        /// <summary>The first enabled, active Camera tagged "MainCamera", else the first enabled, active Camera; else null.</summary>
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (Camera cam in FindObjectsOfType<Camera>())
                {
                    if (!cam.enabled) continue;
                    if (cam.CompareTag("MainCamera")) return cam;
                    if (first == null) first = cam;
                }
                return first;
            }
        }
    }
}
