// Stand-in of the Unity engine: Object (fake null, Destroy, Instantiate, Find), Component, Behaviour, MonoBehaviour, ScriptableObject.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        static int _nextId;
        internal int id = System.Threading.Interlocked.Increment(ref _nextId);
        internal bool destroyed;
        string _name = "";

        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => _name;
        internal virtual void SetName(string value) => _name = value ?? "";

        static bool Same(Object a, Object b)
        {
            bool an = a is null, bn = b is null;
            if (an && bn) return true;
            if (bn) return a.destroyed;
            if (an) return b.destroyed;
            return ReferenceEquals(a, b);
        }
        public static bool operator ==(Object a, Object b) => Same(a, b);
        public static bool operator !=(Object a, Object b) => !Same(a, b);
        public static implicit operator bool(Object o) => o is not null && !o.destroyed;
        public override bool Equals(object other) => (other is null || other is Object) && Same(this, other as Object);
        public override int GetHashCode() => id;
        public override string ToString() => $"{name} ({GetType().FullName})";

        public static void Destroy(Object obj, float t = 0f) { if (obj is not null) Engine.QueueDestroy(obj, t); }
        public static void DestroyImmediate(Object obj) { if (obj is not null) Engine.DestroyNow(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go is null) return;
            if (go.transform.parent is not null)
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
            else if (go.kind == GameObject.Kind.Scene) go.kind = GameObject.Kind.Persistent;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)Clone(original, parent, true, position, rotation);

        public static T FindObjectOfType<T>() where T : Object => FindFirstObjectByType<T>();
        public static T FindFirstObjectByType<T>() where T : Object
        {
            foreach (var g in Engine.World.ToArray())
            {
                if (g.destroyed || g.RootKind == GameObject.Kind.Asset || !g.activeInHierarchy) continue;
                if (g is T tg) return tg;
                foreach (var c in g.comps) if (c is T t && !c.destroyed) return t;
            }
            return null;
        }

        // Instantiate: copies the hierarchy and its serialized fields, re-pointing references inside it.
        static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (original is null) throw new ArgumentException("The Object you want to instantiate is null.");
            var src = original as GameObject ?? (original as Component)?.gameObject;
            if (src is null)
            {
                // The memberwise copy keeps every field of the original, non-serialized ones
                // included, and for a ScriptableObject the serialized fields are then copied again
                // below. Unity's Instantiate builds the clone from serialized data only, so its
                // non-serialized fields start at their initial values. For other assets such as a
                // Material, Unity also duplicates the underlying data, while here reference fields
                // stay shared with the original.
                var copy = (Object)original.MemberwiseClone();
                copy.id = System.Threading.Interlocked.Increment(ref _nextId);
                copy.destroyed = false;
                if (original is ScriptableObject)
                    foreach (var f in Ser.Fields(original.GetType())) f.SetValue(copy, Ser.Copy(f.GetValue(original), null, 0));
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var root = CopyTree(src, map);
            root.name = src.name + "(Clone)";
            foreach (var (s, d) in map)
                if (s is Component sc && s is not Transform)
                    foreach (var f in Ser.Fields(sc.GetType())) f.SetValue(d, Ser.Copy(f.GetValue(s), map, 0));
            var tr = root.transform;
            if (parent is not null) tr.Attach(parent);
            if (pos.HasValue) { tr.position = pos.Value; tr.rotation = rot.Value; }
            else if (parent is null || worldStays) { tr.position = src.transform.position; tr.rotation = src.transform.rotation; }
            if (root.Live) Engine.Activate(root);
            return original is GameObject ? root : map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
        {
            var g = new GameObject(src.name, GameObject.Kind.Scene) { selfActive = src.selfActive, tag = src.tag };
            if (src.transform is RectTransform) g.UseRectTransform();
            g.transform.CopyLocal(src.transform);
            map[src] = g;
            map[src.transform] = g.transform;
            foreach (var c in src.comps)
            {
                if (c is Transform || c.destroyed) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.go = g;
                if (c is Behaviour b) ((Behaviour)n).enabledRaw = b.enabledRaw;
                g.comps.Add(n);
                map[c] = n;
            }
            foreach (var child in src.transform.children)
                if (!child.destroyed) CopyTree(child.gameObject, map).transform.Attach(g.transform);
            return g;
        }
    }

    // Unity's serialization rules, shared by Instantiate and JsonUtility.
    internal static class Ser
    {
        static readonly Dictionary<Type, FieldInfo[]> _fields = new();

        public static FieldInfo[] Fields(Type t)
        {
            lock (_fields)
            {
                if (_fields.TryGetValue(t, out var r)) return r;
                var list = new List<FieldInfo>();
                for (var c = t; c != null && c != typeof(object) && c != typeof(ValueType) && c != typeof(Object) && c != typeof(Component)
                     && c != typeof(Behaviour) && c != typeof(MonoBehaviour) && c != typeof(ScriptableObject); c = c.BaseType)
                    foreach (var f in c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsFieldType(f.FieldType))
                            list.Add(f);
                return _fields[t] = list.ToArray();
            }
        }

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        public static Type ElementType(Type t) => t.IsArray ? t.GetElementType() : IsList(t) ? t.GetGenericArguments()[0] : null;

        public static bool IsSimple(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal);

        static bool IsFieldType(Type t)
        {
            if (IsSimple(t) || typeof(Object).IsAssignableFrom(t)) return true;
            if ((t.IsArray && t.GetArrayRank() == 1) || IsList(t))
            {
                var e = ElementType(t);
                return !e.IsArray && !IsList(e) && IsFieldType(e);
            }
            return IsCustom(t);
        }

        public static bool IsCustom(Type t) =>
            t.IsValueType && t.Namespace == "UnityEngine" ||
            t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && !t.IsAbstract
            && !t.IsGenericTypeDefinition && t.Assembly != typeof(object).Assembly && !(t.Namespace ?? "").StartsWith("System");

        public static object New(Type t)
        {
            if (t.IsValueType) return Activator.CreateInstance(t);
            var ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
        }

        public static object Copy(object v, Dictionary<Object, Object> map, int depth)
        {
            // A null value of a custom [Serializable] class stays null in the copy. Unity's
            // serializer has no null for such classes and gives the clone a new instance with
            // default fields.
            if (v is null) return null;
            if (v is Object o) return map != null && map.TryGetValue(o, out var n) ? n : o;
            var t = v.GetType();
            if (IsSimple(t) || t.IsValueType && t.Namespace == "UnityEngine") return v;
            if (depth > 10) return null;
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(Copy(a.GetValue(i), map, depth + 1), i);
                return na;
            }
            if (IsList(t))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) nl.Add(Copy(e, map, depth + 1));
                return nl;
            }
            var copy = New(t);
            foreach (var f in Fields(t)) f.SetValue(copy, Copy(f.GetValue(v), map, depth + 1));
            return copy;
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public string tag { get => go.tag; set => go.tag = value; }
        internal override string GetName() => go?.name ?? "";
        internal override void SetName(string value) { if (go is not null) go.name = value; }

        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public void SendMessage(string methodName) => go.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => go.SendMessage(methodName, value);
    }

    public class Behaviour : Component
    {
        internal bool enabledRaw = true;
        public bool enabled
        {
            get => enabledRaw;
            set { if (enabledRaw == value) return; enabledRaw = value; Engine.EnabledChanged(this); }
        }
        public bool isActiveAndEnabled => enabledRaw && go is not null && go.Live;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, onEnableCalled;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        public void StopCoroutine(Coroutine routine) => Engine.StopCoroutines(this, c => c == routine);
        public void StopCoroutine(IEnumerator routine) => Engine.StopCoroutines(this, c => c.root == routine);
        public void StopAllCoroutines() => Engine.StopCoroutines(this, c => true);

        public void Invoke(string methodName, float time) => Engine.AddInvoke(this, methodName, time);
        public void CancelInvoke() => Engine.CancelInvokes(this, null);
        public void CancelInvoke(string methodName) => Engine.CancelInvokes(this, methodName);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Engine.CallMessage(so, "Awake");
            Engine.CallMessage(so, "OnEnable");
            return so;
        }
    }
}
