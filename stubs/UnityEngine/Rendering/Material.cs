// Stand-in for Unity's Material: keeps its colour; nothing is drawn.
namespace UnityEngine
{
    public class Material : Object
    {
        internal Material() { }

        public Color color { get; set; } = Color.white;
    }
}
