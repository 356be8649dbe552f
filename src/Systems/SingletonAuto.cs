using UnityEngine;

// A Singleton<T> by another name (SystemLobby reaches SystemAudio as SingletonAuto<SystemAudio>); it creates no object of its own
public class SingletonAuto<T> : Singleton<T> where T : MonoBehaviour
{
}
