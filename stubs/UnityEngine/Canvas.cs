// Stand-in for Unity's UnityEngine.Canvas and TextMesh (plain: data only, nothing drawn; see README).
namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        Camera m_WorldCamera;
        public Camera worldCamera { get => m_WorldCamera; set => m_WorldCamera = value; }
    }

    // Unity's TextMesh is drawn by a MeshRenderer on the same object (add one for GetComponent<Renderer>()).
    public class TextMesh : Component
    {
        string m_Text = "";
        Color m_Color = Color.white;

        public string text { get => m_Text; set => m_Text = value; }
        public Color color { get => m_Color; set => m_Color = value; }
    }
}
