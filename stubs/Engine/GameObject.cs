// Stand-in of the Unity engine: GameObject (components, activation, Find, SendMessage).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        // Where a root lives: the active scene, DontDestroyOnLoad, or a host-made prefab asset.
        internal enum Kind { Scene, Persistent, Asset }

        internal Kind kind;
        internal Transform tr;
        internal readonly List<Component> comps = new();
        internal bool selfActive = true;
        string _tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Kind.Scene) { }
        public GameObject(string name, params Type[] components) : this(name, Kind.Scene)
        {
            foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, Kind kind)
        {
            this.name = name;
            this.kind = kind;
            tr = new Transform { go = this };
            comps.Add(tr);
            Engine.World.Add(this);
        }

        public Transform transform => tr;
        /// <summary>
        /// Any string is accepted as a tag here and null becomes "Untagged", unlike Unity, which
        /// throws for a tag that is not defined in the project's tag list.
        /// </summary>
        public string tag { get => _tag; set => _tag = value ?? "Untagged"; }
        public bool activeSelf => selfActive;
        public bool activeInHierarchy => selfActive && (tr.parent is null || tr.parent.go.activeInHierarchy);

        internal Kind RootKind => tr.root.go.kind;
        internal bool Live => !destroyed && activeInHierarchy && RootKind is Kind.Scene or Kind.Persistent;

        public void SetActive(bool value)
        {
            if (selfActive == value) return;
            bool was = Live;
            selfActive = value;
            if (was && !Live) Engine.Deactivate(this);
            else if (!was && Live) Engine.Activate(this);
        }

        internal void UseRectTransform()
        {
            if (tr is RectTransform) return;
            var rt = new RectTransform { go = this, parentT = tr.parentT };
            rt.CopyLocal(tr);
            if (tr.parentT is not null) tr.parentT.children[tr.parentT.children.IndexOf(tr)] = rt;
            foreach (var c in tr.children) { c.parentT = rt; rt.children.Add(c); }
            tr.destroyed = true;
            comps[comps.IndexOf(tr)] = rt;
            tr = rt;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform)) UseRectTransform();
                return tr;
            }
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.go = this;
            comps.Add(c);
            Engine.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in comps) if (c is T t && !c.destroyed) return t;
            return default;
        }
        public Component GetComponent(Type type)
        {
            foreach (var c in comps) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var r = new List<T>();
            foreach (var c in comps) if (c is T t && !c.destroyed) r.Add(t);
            return r.ToArray();
        }

        // Depth first: this object, then its children (active ones only unless includeInactive).
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy) return default;
            var own = GetComponent<T>();
            if (own != null) return own;
            foreach (var child in tr.children)
                if (!child.destroyed && child.go.GetComponentInChildren<T>(includeInactive) is T t && t != null) return t;
            return default;
        }

        // Active scene and persistent objects only, by name or by path "A/B" ("/A/B" starts at a root).
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            var parts = name.Trim('/').Split('/');
            foreach (var g in Engine.World.ToArray())
            {
                if (!g.Live || g.name != parts[0] || name.StartsWith("/") && g.tr.parent is not null) continue;
                if (parts.Length == 1) return g;
                var t = g.tr.Find(string.Join("/", parts, 1, parts.Length - 1));
                if (t is not null && t.go.Live) return t.go;
            }
            return null;
        }

        public void SendMessage(string methodName) => Send(methodName, null, false);
        public void SendMessage(string methodName, object value) => Send(methodName, value, true);

        void Send(string methodName, object value, bool hasValue)
        {
            if (!activeInHierarchy) return;
            bool received = false;
            foreach (var c in comps.ToArray())
            {
                if (c is not MonoBehaviour || c.destroyed) continue;
                for (var t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    MethodInfo m = null;
                    foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (mi.Name == methodName && mi.GetParameters().Length <= 1) { m = mi; break; }
                    if (m == null) continue;
                    var ps = m.GetParameters();
                    object[] args = null;
                    if (ps.Length == 1)
                    {
                        var arg = hasValue ? value : null;
                        if (arg is IConvertible && !ps[0].ParameterType.IsInstanceOfType(arg))
                            arg = Convert.ChangeType(arg, ps[0].ParameterType);
                        args = new[] { arg };
                    }
                    received = true;
                    try { m.Invoke(c, args); }
                    catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                    break;
                }
            }
            if (!received) Debug.LogError($"SendMessage {methodName} has no receiver!");
        }
    }
}
