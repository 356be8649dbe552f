// Stand-in for Unity's UnityEngine.GameObject (plain: components, tag, layer, activation, messages; see README).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        // Every live GameObject (active or not), in creation order; destroyed ones are dropped at the end of each frame.
        internal static readonly List<GameObject> s_all = new List<GameObject>();

        internal readonly List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        internal bool m_activeSelf = true;
        internal string m_tag = "Untagged";
        internal int m_layer;
        internal bool m_dontDestroyOnLoad;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, typeof(Transform), true) { }
        public GameObject(string name, params Type[] components)
            : this(name, components.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform), true)
        {
            foreach (Type t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        internal GameObject(string name, Type transformType, bool activeSelf)
        {
            m_name = name;
            m_activeSelf = activeSelf;
            var tr = (Transform)Activator.CreateInstance(transformType, true);
            tr.m_gameObject = this;
            m_transform = tr;
            m_components.Add(tr);
            s_all.Add(this);
        }

        internal static IEnumerable<GameObject> AllLive() => s_all.Where(g => !g.m_destroyed).ToArray();

        public Transform transform => m_transform;
        /// <summary>
        /// This stub keeps and compares any string as a tag; Unity reports an error for a tag that
        /// is not defined in the tag manager.
        /// </summary>
        public string tag { get => m_tag; set => m_tag = value; }
        public bool CompareTag(string tag) => m_tag == tag;
        /// <summary>
        /// Any int is kept here; Unity accepts only layers 0 to 31.
        /// </summary>
        public int layer { get => m_layer; set => m_layer = value; }

        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy
        {
            get
            {
                if (m_destroyed) return false;
                for (Transform t = m_transform; t is not null; t = t.m_parent) if (!t.m_gameObject.m_activeSelf) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value || m_destroyed) return;
            m_activeSelf = value;
            Refresh(this);
        }

        // ---- components ----
        internal void Attach(Component c)
        {
            c.m_gameObject = this;
            m_components.Add(c);
            if (c is MonoBehaviour mb) MonoBehaviour.s_behaviours.Add(mb);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type.IsInstanceOfType(m_transform)) return m_transform;
                return ReplaceTransform(type);
            }
            foreach (object a in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                Type req = ((RequireComponent)a).m_Type0;
                if (req != null && GetComponent(req) is null) AddComponent(req);
            }
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (c is MonoBehaviour mb)
            {
                if (Engine.s_defer > 0) Refresh(this);
                else mb.Refresh(activeInHierarchy);
            }
            return c;
        }

        // AddComponent<RectTransform>() on a plain GameObject: the Transform becomes a RectTransform, as in Unity.
        Transform ReplaceTransform(Type type)
        {
            Transform old = m_transform;
            var tr = (Transform)Activator.CreateInstance(type, true);
            tr.m_gameObject = this;
            tr.m_localPosition = old.m_localPosition; tr.m_localRotation = old.m_localRotation; tr.m_localScale = old.m_localScale;
            tr.m_parent = old.m_parent;
            if (old.m_parent is not null) old.m_parent.m_children[old.m_parent.m_children.IndexOf(old)] = tr;
            tr.m_children.AddRange(old.m_children);
            foreach (Transform ch in tr.m_children) ch.m_parent = tr;
            old.m_children.Clear();
            old.m_destroyed = true;
            m_components[0] = tr;
            m_transform = tr;
            return tr;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (Component c in m_components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>() => m_components.Where(c => c is T).Cast<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            var list = new List<Component>();
            Collect(this, type, includeInactive, list, true);
            return list.Count > 0 ? list[0] : null;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<Component>();
            Collect(this, typeof(T), includeInactive, list, false);
            return list.Cast<T>().ToArray();
        }

        static bool Collect(GameObject go, Type type, bool includeInactive, List<Component> list, bool first)
        {
            if (go.m_destroyed || !(includeInactive || go.activeInHierarchy)) return false;
            foreach (Component c in go.m_components)
                if (type.IsInstanceOfType(c)) { list.Add(c); if (first) return true; }
            foreach (Transform ch in go.m_transform.m_children.ToArray())
                if (Collect(ch.m_gameObject, type, includeInactive, list, first) && first) return true;
            return false;
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => (T)(object)GetComponentInParent(typeof(T), includeInactive);
        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            for (Transform t = m_transform; t is not null; t = t.m_parent)
            {
                GameObject g = t.m_gameObject;
                if (!includeInactive && !g.activeInHierarchy) continue;
                Component c = g.GetComponent(type);
                if (c is not null) return c;
            }
            return null;
        }

        // ---- messages ----
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool found = MonoBehaviour.Send(this, methodName, value, false);
            if (!found && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + ": no receiver on " + m_name);
        }

        // ---- find ----
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            string path = name.TrimStart('/');
            int slash = path.IndexOf('/');
            foreach (GameObject go in s_all.ToArray())
            {
                if (go.m_destroyed || !go.activeInHierarchy) continue;
                if (slash < 0) { if (go.m_name == path && (!name.StartsWith("/") || go.m_transform.m_parent is null)) return go; }
                else if (go.m_transform.m_parent is null && go.m_name == path.Substring(0, slash))
                {
                    Transform t = go.m_transform.Find(path.Substring(slash + 1));
                    if (t is not null && t.m_gameObject.activeInHierarchy) return t.m_gameObject;
                }
            }
            return null;
        }

        // ---- lifecycle ----
        // Brings Awake/OnEnable/OnDisable of the behaviours under `go` in line with their activation. While the
        // engine defers (scene builds, Instantiate), the object is queued and handled when the outer build ends.
        internal static void Refresh(GameObject go)
        {
            if (Engine.s_defer > 0) { if (Engine.s_pendingSet.Add(go)) Engine.s_pending.Add(go); return; }
            RefreshNow(go);
        }

        internal static void RefreshNow(GameObject go)
        {
            if (go.m_destroyed) return;
            foreach (Component c in go.m_components.ToArray())
                if (c is MonoBehaviour mb && !mb.m_destroyed && !go.m_destroyed) mb.Refresh(go.activeInHierarchy);
            foreach (Transform ch in go.m_transform.m_children.ToArray()) RefreshNow(ch.m_gameObject);
        }
    }
}
