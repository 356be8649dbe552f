// Stand-in for Unity's UnityEngine.SendMessageOptions (plain enum; see README).
namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
}
