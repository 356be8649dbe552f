// Stand-in for Unity's UnityEngine.Renderer, SpriteRenderer, MeshRenderer, TrailRenderer (plain: data only, nothing is drawn; see README).

namespace UnityEngine
{
    public class Renderer : Component
    {
        bool m_Enabled = true;
        int m_SortingOrder;
        int m_SortingLayerID;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }
        public int sortingLayerID { get => m_SortingLayerID; set => m_SortingLayerID = value; }
    }

    public enum SpriteDrawMode { Simple = 0, Tiled = 2 }

    public class SpriteRenderer : Renderer
    {
        Sprite m_Sprite;
        Color m_Color = Color.white;
        Vector2 m_Size = Vector2.one;
        SpriteDrawMode m_DrawMode;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Color color { get => m_Color; set => m_Color = value; }
        public SpriteDrawMode drawMode { get => m_DrawMode; set => m_DrawMode = value; }
        // In Simple mode Unity reports the sprite's size; in Sliced/Tiled the size set here.
        public Vector2 size
        {
            get => m_DrawMode == SpriteDrawMode.Simple && m_Sprite != null ? m_Sprite.rect.size / m_Sprite.pixelsPerUnit : m_Size;
            set => m_Size = value;
        }
    }

    // The renderer that Unity puts beside a TextMesh or a mesh.
    public class MeshRenderer : Renderer { }

    public class TrailRenderer : Renderer
    {
    }
}
