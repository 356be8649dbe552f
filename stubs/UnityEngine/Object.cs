// Stand-in for Unity's UnityEngine.Object (plain: names, ids, destroy at end of frame, Instantiate by field copy; see README).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        static int s_nextId;
        internal int m_instanceId = ++s_nextId;
        internal string m_name = "";
        internal bool m_destroyed;

        public string name
        {
            get => this is Component c && c.m_gameObject is not null ? c.m_gameObject.m_name : m_name;
            set { if (this is Component c && c.m_gameObject is not null) c.m_gameObject.m_name = value; else m_name = value; }
        }

        public int GetInstanceID() => m_instanceId;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        // Destroyed objects compare equal to null, as in Unity.
        internal static bool IsNull(Object o) => o is null || o.m_destroyed;
        public static implicit operator bool(Object exists) => !IsNull(exists);
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? ReferenceEquals(this, o) : (other == null && m_destroyed);
        public override int GetHashCode() => m_instanceId;

        // ---- destroy ----
        static readonly List<Object> s_destroyQueue = new List<Object>();
        static readonly List<(Object obj, double at)> s_timedDestroys = new List<(Object, double)>();

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            if (obj is Transform) { Debug.LogError("Destroy: a Transform goes only with its GameObject"); return; }
            if (t > 0f) s_timedDestroys.Add((obj, Time.s_time + t));
            else if (!s_destroyQueue.Contains(obj)) s_destroyQueue.Add(obj);
        }
        public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) DestroyNow(obj); }

        // End of frame: run the queued destroys (and timed ones that are due).
        internal static void ProcessDestroys()
        {
            for (int i = s_timedDestroys.Count - 1; i >= 0; i--)
                if (s_timedDestroys[i].at <= Time.s_time + 1e-6)
                {
                    if (!s_destroyQueue.Contains(s_timedDestroys[i].obj)) s_destroyQueue.Add(s_timedDestroys[i].obj);
                    s_timedDestroys.RemoveAt(i);
                }
            for (int guard = 0; s_destroyQueue.Count > 0 && guard < 100; guard++)
            {
                Object[] batch = s_destroyQueue.ToArray();
                s_destroyQueue.Clear();
                foreach (Object o in batch) if (!IsNull(o)) DestroyNow(o);
            }
        }

        internal static void ClearDestroyQueues() { s_destroyQueue.Clear(); s_timedDestroys.Clear(); }

        internal static void DestroyNow(Object obj)
        {
            if (IsNull(obj)) return;
            if (obj is GameObject go) DestroyGameObject(go);
            else if (obj is Component c) DestroyComponent(c);
            else obj.m_destroyed = true;
        }

        static void DestroyGameObject(GameObject root)
        {
            var all = new List<GameObject>();
            CollectTree(root, all);
            // OnDisable for running behaviours, then OnDestroy for awoken ones, then mark everything destroyed.
            foreach (GameObject g in all)
                foreach (Component c in g.m_components.ToArray())
                    if (c is MonoBehaviour mb && mb.m_running) { mb.m_running = false; MonoBehaviour.CallMessage(mb, mb.Msgs.OnDisable); }
            foreach (GameObject g in all)
                foreach (Component c in g.m_components.ToArray())
                    if (c is MonoBehaviour mb && mb.m_awoken && !mb.m_destroyed) { mb.m_awoken = false; MonoBehaviour.CallMessage(mb, mb.Msgs.OnDestroy); }
            foreach (GameObject g in all)
            {
                foreach (Component c in g.m_components)
                {
                    c.m_destroyed = true;
                    if (c is MonoBehaviour mb) mb.StopAllCoroutines();
                }
                g.m_destroyed = true;
            }
            Transform t = root.m_transform;
            if (t.m_parent is not null) { t.m_parent.m_children.Remove(t); t.m_parent = null; }
        }

        static void CollectTree(GameObject go, List<GameObject> list)
        {
            if (go.m_destroyed) return;
            list.Add(go);
            foreach (Transform ch in go.m_transform.m_children.ToArray()) CollectTree(ch.m_gameObject, list);
        }

        /// <summary>
        /// No [RequireComponent] check is made here, so a component that another component on the
        /// same GameObject requires is removed anyway; Unity refuses to destroy such a component
        /// and logs an error instead.
        /// </summary>
        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (mb.m_running) { mb.m_running = false; MonoBehaviour.CallMessage(mb, mb.Msgs.OnDisable); }
                if (mb.m_awoken && !mb.m_destroyed) { mb.m_awoken = false; MonoBehaviour.CallMessage(mb, mb.Msgs.OnDestroy); }
                mb.StopAllCoroutines();
            }
            c.m_destroyed = true;
            c.m_gameObject?.m_components.Remove(c);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (IsNull(go)) return;
            go.transform.root.gameObject.m_dontDestroyOnLoad = true;
        }

        // ---- find ----
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => Find(typeof(T), includeInactive, false).Cast<T>().ToArray();
        public static Object FindObjectOfType(Type type) => Find(type, false, true).FirstOrDefault();

        static List<Object> Find(Type type, bool includeInactive, bool first)
        {
            var result = new List<Object>();
            foreach (GameObject go in GameObject.s_all)
            {
                if (go.m_destroyed || !(includeInactive || go.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(go)) result.Add(go);
                else foreach (Component c in go.m_components) if (!c.m_destroyed && type.IsInstanceOfType(c)) result.Add(c);
                if (first && result.Count > 0) break;
            }
            return result;
        }

        // ---- instantiate ----
        public static Object Instantiate(Object original) => Clone(original, null, false, false, default, default);
        public static Object Instantiate(Object original, Transform parent) => Clone(original, parent, false, false, default, default);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, null, true, true, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);

        static Object Clone(Object original, Transform parent, bool worldStays, bool setPose, Vector3 pos, Quaternion rot)
        {
            if (IsNull(original)) throw new ArgumentException("Instantiate: original is null");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject srcGo = original as GameObject ?? (original as Component)?.m_gameObject;
            if (srcGo is null)
            {
                // An asset (material, clip...): a new instance with the same fields.
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, map, 0);
                copy.m_name = original.m_name + "(Clone)";
                return copy;
            }
            GameObject clone;
            Engine.BeginDefer();
            try
            {
                var pairs = new List<(Component src, Component dst)>();
                clone = CloneTree(srcGo, map, pairs);
                foreach (var (src, dst) in pairs) CopyFields(src, dst, map, 0);
                clone.m_name = srcGo.m_name + "(Clone)";
                Transform st = srcGo.m_transform, ct = clone.m_transform;
                if (parent is null) { ct.m_localPosition = st.position; ct.m_localRotation = st.rotation; }
                else ct.SetParent(parent, worldStays);
                if (setPose) { ct.position = pos; ct.rotation = rot; }
                GameObject.Refresh(clone);
            }
            finally { Engine.EndDefer(); }
            return original is GameObject ? clone : (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.m_name, src.m_transform.GetType(), src.m_activeSelf);
            go.m_tag = src.m_tag;
            go.m_layer = src.m_layer;
            map[src] = go;
            Transform st = src.m_transform, ct = go.m_transform;
            map[st] = ct;
            pairs.Add((st, ct));
            ct.m_localPosition = st.m_localPosition; ct.m_localRotation = st.m_localRotation; ct.m_localScale = st.m_localScale;
            foreach (Component c in src.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (Transform child in st.m_children)
            {
                if (child.m_gameObject.m_destroyed) continue;
                GameObject cc = CloneTree(child.m_gameObject, map, pairs);
                cc.m_transform.m_parent = ct;
                ct.m_children.Add(cc.m_transform);
            }
            return go;
        }

        // Field copy. Engine stand-in types (this assembly): all fields. Game types: the fields Unity serializes
        // (public or [SerializeField], not [NonSerialized]/readonly, of a serializable type); others keep their
        // constructor values, as with Unity. Object references into the cloned tree are remapped; arrays, lists and
        // [Serializable] plain classes are copied (not shared).
        static readonly Dictionary<Type, FieldInfo[]> s_fieldCache = new Dictionary<Type, FieldInfo[]>();
        static readonly Assembly s_engineAsm = typeof(Object).Assembly;

        static FieldInfo[] CopyableFields(Type type)
        {
            if (s_fieldCache.TryGetValue(type, out var cached)) return cached;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component); t = t.BaseType)
            {
                if (t == typeof(MonoBehaviour) || t == typeof(Transform)) continue;
                bool engine = t.Assembly == s_engineAsm;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (engine ? !typeof(Delegate).IsAssignableFrom(f.FieldType) : IsSerialized(f)) list.Add(f);
            }
            return s_fieldCache[type] = list.ToArray();
        }

        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0) return false;
            // [SerializeReference] is not looked for, so a private field marked only with it, or a
            // field of interface or abstract type, keeps its constructor value in the clone; Unity
            // copies such fields.
            if (!f.IsPublic && !f.GetCustomAttributes(false).Any(a => a.GetType().Name == "SerializeField")) return false;
            return SerializableType(f.FieldType);
        }

        static bool SerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && SerializableType(t.GetElementType());
            // A List or array whose element is itself a List passes this check and is copied;
            // Unity does not serialize nested lists, so in Unity those fields would keep their
            // constructor values.
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return SerializableType(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsGenericType || t.IsPointer) return false;
            if (t.Assembly == typeof(object).Assembly) return false;
            return t.Assembly == s_engineAsm || t.IsDefined(typeof(SerializableAttribute), false);
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
        {
            foreach (FieldInfo f in CopyableFields(src.GetType()))
                f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
        }

        static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            // A null field of a [Serializable] plain class stays null in the clone; Unity's
            // serializer gives such a field a new default instance instead.
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out object c) ? c : o;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is Delegate || depth > 8) return v;
            if (v is Array a)
            {
                Type et = t.GetElementType();
                if (et.IsPrimitive || et.IsEnum || et == typeof(string)) return a.Clone();
                Array n = Array.CreateInstance(et, a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return n;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var n = (IList)Activator.CreateInstance(t);
                foreach (object e in (IList)v) n.Add(CopyValue(e, map, depth + 1));
                return n;
            }
            // The copy is built from the value's runtime type and that type's fields, so a derived
            // instance held in a field of a [Serializable] base type stays derived; Unity, without
            // [SerializeReference], serializes by the field's declared type and drops the derived
            // part.
            if (t.Assembly != typeof(object).Assembly && t.IsDefined(typeof(SerializableAttribute), false) && !(t.IsValueType && t.Assembly == s_engineAsm))
            {
                object n;
                if (t.IsValueType) n = RuntimeHelpers.GetUninitializedObject(t);
                else try { n = Activator.CreateInstance(t, true); } catch (MissingMethodException) { n = RuntimeHelpers.GetUninitializedObject(t); }
                CopyFields(v, n, map, depth + 1);
                return n;
            }
            return v;
        }
    }
}
