// Stand-in for Unity's Renderer and SpriteRenderer: they keep what they are told; nothing is drawn.
namespace UnityEngine
{
    public class Renderer : Component
    {
        Material m_Material;

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";

        /// <summary>This renderer's own material (created on first use, as Unity instantiates it).</summary>
        public Material material
        {
            get { if (m_Material == null) m_Material = new Material { name = "Sprites-Default (Instance)" }; return m_Material; }
            set { m_Material = value; }
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
    }
}
