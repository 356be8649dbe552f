using UnityEngine;

// A singleton that creates its own object the first time it is asked for and none exists
public class SingletonAuto<T> : Singleton<T> where T : MonoBehaviour
{
}
