// Stand-in for Unity's Renderer and SpriteRenderer: they keep what they are told; nothing is drawn.
namespace UnityEngine
{
    public class Renderer : Component
    {
        Material m_Material;
        // Marks the material as this renderer's own: a clone keeps its own new token, so its first use copies the material.
        readonly object m_Token = new object();
        object m_MaterialToken;

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";

        /// <summary>This renderer's own material: made on first use from the one it was given (or a default), as Unity instantiates it.</summary>
        public Material material
        {
            get
            {
                if (m_Material == null || m_MaterialToken != m_Token)
                {
                    var own = new Material { name = m_Material == null ? "Sprites-Default (Instance)" : m_Material.name };
                    if (m_Material != null) own.color = m_Material.color;
                    m_Material = own;
                    m_MaterialToken = m_Token;
                }
                return m_Material;
            }
            set { m_Material = value; m_MaterialToken = m_Token; }
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
    }
}
