// Stand-in for Unity's UnityEngine.Canvas and TextMesh (plain: data only, nothing drawn; see README).
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public class Canvas : Behaviour
    {
        RenderMode m_RenderMode;
        Camera m_WorldCamera;
        int m_SortingOrder;
        string m_SortingLayerName = "Default";
        float m_ScaleFactor = 1f;
        float m_PlaneDistance = 100f;

        public RenderMode renderMode { get => m_RenderMode; set => m_RenderMode = value; }
        public Camera worldCamera { get => m_WorldCamera; set => m_WorldCamera = value; }
        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }
        public string sortingLayerName { get => m_SortingLayerName; set => m_SortingLayerName = value; }
        public float scaleFactor { get => m_ScaleFactor; set => m_ScaleFactor = value; }
        public float planeDistance { get => m_PlaneDistance; set => m_PlaneDistance = value; }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class Font : Object { }

    // Unity's TextMesh is drawn by a MeshRenderer on the same object (add one for GetComponent<Renderer>()).
    public class TextMesh : Component
    {
        string m_Text = "";
        Color m_Color = Color.white;
        int m_FontSize;
        float m_CharacterSize = 1f;
        TextAnchor m_Anchor;
        FontStyle m_FontStyle;

        public string text { get => m_Text; set => m_Text = value; }
        public Color color { get => m_Color; set => m_Color = value; }
        public int fontSize { get => m_FontSize; set => m_FontSize = value; }
        public float characterSize { get => m_CharacterSize; set => m_CharacterSize = value; }
        public TextAnchor anchor { get => m_Anchor; set => m_Anchor = value; }
        public FontStyle fontStyle { get => m_FontStyle; set => m_FontStyle = value; }
    }
}
