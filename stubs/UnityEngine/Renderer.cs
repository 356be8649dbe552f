// Stand-in for Unity's UnityEngine.Renderer, SpriteRenderer, MeshRenderer, TrailRenderer (plain: data only, nothing is drawn; see README).
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        bool m_Enabled = true;
        int m_SortingOrder;
        int m_SortingLayerID;
        string m_SortingLayerName = "Default";
        Material m_SharedMaterial;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }
        public int sortingLayerID { get => m_SortingLayerID; set => m_SortingLayerID = value; }
        public string sortingLayerName { get => m_SortingLayerName; set => m_SortingLayerName = value; }
        public bool isVisible => m_Enabled && gameObject != null && gameObject.activeInHierarchy;
        public Material sharedMaterial { get => m_SharedMaterial; set => m_SharedMaterial = value; }

        // Unity gives each renderer its own copy of the shared material on first access.
        public Material material
        {
            get
            {
                if (m_SharedMaterial == null || m_SharedMaterial.m_instanceOwner != this)
                {
                    m_SharedMaterial = m_SharedMaterial == null ? new Material() : new Material(m_SharedMaterial);
                    m_SharedMaterial.m_instanceOwner = this;
                }
                return m_SharedMaterial;
            }
            set => m_SharedMaterial = value;
        }
    }

    public enum SpriteDrawMode { Simple = 0, Sliced = 1, Tiled = 2 }

    public class SpriteRenderer : Renderer
    {
        Sprite m_Sprite;
        Color m_Color = Color.white;
        bool m_FlipX;
        bool m_FlipY;
        Vector2 m_Size = Vector2.one;
        SpriteDrawMode m_DrawMode;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Color color { get => m_Color; set => m_Color = value; }
        public bool flipX { get => m_FlipX; set => m_FlipX = value; }
        public bool flipY { get => m_FlipY; set => m_FlipY = value; }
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
        float m_Time = 5f;
        bool m_Emitting = true;
        float m_WidthMultiplier = 1f;
        Color m_StartColor = Color.white;
        Color m_EndColor = Color.white;

        public float time { get => m_Time; set => m_Time = value; }
        public bool emitting { get => m_Emitting; set => m_Emitting = value; }
        public float widthMultiplier { get => m_WidthMultiplier; set => m_WidthMultiplier = value; }
        public Color startColor { get => m_StartColor; set => m_StartColor = value; }
        public Color endColor { get => m_EndColor; set => m_EndColor = value; }
        public int positionCount => 0;
        public void Clear() { }
    }
}
