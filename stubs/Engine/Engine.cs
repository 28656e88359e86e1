// Stand-in of the Unity engine: the player loop the host drives (Engine), lifecycle and mouse messages, Time, Input and KeyCode.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class Engine
    {
        // ---- host API ----
        public static float TimeStep { get; set; } = 1f / 60f;
        public static readonly List<string> ScenesInBuild = new();
        public static readonly List<string> Logs = new();
        public static readonly List<string> OpenedUrls = new();
        public static bool QuitRequested { get; set; }
        public static Vector3 MousePosition { get; set; }

        public static void Reset(string sceneName = "LoginScene")
        {
            foreach (var g in World) { g.destroyed = true; foreach (var c in g.comps) c.destroyed = true; }
            World.Clear();
            _coroutines.Clear();
            _invokes.Clear();
            _destroyQueue.Clear();
            lock (_tracked) _tracked.Clear();
            _time = 0; _frame = 0; _buildDepth = 0;
            TimeStep = 1f / 60f;
            PlayerPrefs.Reload();
            Resources.ClearCache();
            Input.Clear();
            lock (Logs) Logs.Clear();
            ScenesInBuild.Clear();
            OpenedUrls.Clear();
            QuitRequested = false;
            MousePosition = Vector3.zero;
            SceneManager.ClearHandlers();
            _scene = sceneName;
            _pendingScene = null;
            _context = new LoopContext();
            SynchronizationContext.SetSynchronizationContext(_context);
        }

        public static void Frame()
        {
            if (SynchronizationContext.Current != _context) SynchronizationContext.SetSynchronizationContext(_context);
            WaitTracked();
            _frame++;
            _time += TimeStep;
            Input.BeginFrame();
            RunStarts();
            SendMouseEvents();
            ForEachLive(mb => mb.started, "Update");
            RunInvokes();
            _context.Pump();
            RunCoroutines();
            TickComponents();
            ForEachLive(mb => mb.started, "LateUpdate");
            RunDestroys();
            if (_pendingScene != null) { var s = _pendingScene; _pendingScene = null; LoadSceneNow(s); }
            Input.EndFrame();
            World.RemoveAll(g => g.destroyed);
        }

        public static void Frames(int n) { for (int i = 0; i < n; i++) Frame(); }

        public static bool RunUntil(Func<bool> done, float maxSeconds = 60)
        {
            if (done()) return true;
            double end = _time + maxSeconds - 1e-6;
            while (_time < end) { Frame(); if (done()) return true; }
            return false;
        }

        public static void RunFor(float seconds) => Frames((int)Math.Ceiling(seconds / TimeStep - 1e-4));

        public static void Track(Task task) { lock (_tracked) _tracked.Add(task); }

        public static void Build(Action build)
        {
            _buildDepth++;
            try { build(); }
            finally { _buildDepth--; }
            if (_buildDepth == 0) AwakeAll();
        }

        public static GameObject Prefab(string name, params Type[] components)
        {
            var g = new GameObject(name, GameObject.Kind.Asset);
            foreach (var t in components) g.AddComponent(t);
            return g;
        }

        public static void PressKey(params KeyCode[] keys) { foreach (var k in keys) Input.pendingDown.Add(k); }
        public static void HoldKey(KeyCode key, bool held)
        {
            if (held && Input.held.Add(key)) Input.pendingDown.Add(key);
            if (!held) Input.held.Remove(key);
        }
        public static void TypeText(string text)
        {
            Input.pendingText += text;
            foreach (var ch in text) if (Input.KeyOf(ch) is KeyCode k) Input.pendingDown.Add(k);
        }
        public static void PressMouseButton(int button) => Input.pendingMouse.Add(button);
        public static void HoldMouseButton(int button, bool held)
        {
            if (held && Input.mouseHeld.Add(button)) Input.pendingMouse.Add(button);
            if (!held) Input.mouseHeld.Remove(button);
        }

        // ---- world and loop state ----
        internal static readonly List<GameObject> World = new();
        internal static double _time;
        internal static int _frame;
        static int _buildDepth;
        static string _scene = "LoginScene", _pendingScene;
        static LoopContext _context = new();
        static readonly List<Task> _tracked = new();
        static readonly List<(Object obj, double due)> _destroyQueue = new();

        internal static Scene ActiveScene => new(_scene);

        internal static void RequestScene(string name)
        {
            if (ScenesInBuild.Count > 0 && !ScenesInBuild.Contains(name))
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings.");
            else _pendingScene = name;
        }

        static void LoadSceneNow(string name)
        {
            foreach (var g in World.ToArray())
                if (!g.destroyed && g.tr.parent is null && g.kind == GameObject.Kind.Scene) DestroyGameObject(g);
            World.RemoveAll(g => g.destroyed);
            _scene = name;
            Build(() => SceneManager.RaiseLoaded(ActiveScene));
        }

        static void WaitTracked()
        {
            var sw = Stopwatch.StartNew();
            while (true)
            {
                Task[] pending;
                lock (_tracked) { _tracked.RemoveAll(t => t.IsCompleted); pending = _tracked.ToArray(); }
                if (pending.Length == 0) return;
                if (sw.Elapsed.TotalSeconds > 30)
                {
                    Debug.LogWarning($"Engine: {pending.Length} tracked task(s) still running after 30 s; not waiting for them any more.");
                    lock (_tracked) _tracked.Clear();
                    return;
                }
                _context.Pump();
                Task.WaitAny(pending, 5);
            }
        }

        // ---- lifecycle ----
        static readonly Dictionary<(Type, string), MethodInfo> _messages = new();

        static MethodInfo FindMessage(Type type, string name)
        {
            lock (_messages)
            {
                if (_messages.TryGetValue((type, name), out var m)) return m;
                for (var t = type; m == null && t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                    m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, Type.EmptyTypes, null);
                return _messages[(type, name)] = m;
            }
        }

        // Calls a parameterless message if the object has one; an IEnumerator result runs as a coroutine.
        internal static bool CallMessage(object target, string name)
        {
            var m = FindMessage(target.GetType(), name);
            if (m == null) return false;
            try
            {
                var r = m.Invoke(target, null);
                if (r is IEnumerator e && target is MonoBehaviour mb) StartCoroutine(mb, e);
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
            return true;
        }

        static void AwakeAndEnable(MonoBehaviour mb)
        {
            if (!mb.awoken) { mb.awoken = true; CallMessage(mb, "Awake"); }
            if (mb.enabledRaw && !mb.onEnableCalled && !mb.destroyed && mb.go.Live) { mb.onEnableCalled = true; CallMessage(mb, "OnEnable"); }
        }

        static void Disable(MonoBehaviour mb)
        {
            if (!mb.onEnableCalled) return;
            mb.onEnableCalled = false;
            CallMessage(mb, "OnDisable");
        }

        // g has just become live (active in the hierarchy of a scene); its live subtree awakes.
        internal static void Activate(GameObject g)
        {
            if (_buildDepth > 0) return;
            foreach (var c in g.comps.ToArray())
                if (c is MonoBehaviour mb && !c.destroyed && g.Live) AwakeAndEnable(mb);
            foreach (var child in g.tr.children.ToArray())
                if (child.go.selfActive && !child.destroyed) Activate(child.go);
        }

        internal static void Deactivate(GameObject g)
        {
            foreach (var c in g.comps.ToArray())
                if (c is MonoBehaviour mb) { Disable(mb); StopCoroutines(mb, _ => true); }
            foreach (var child in g.tr.children.ToArray())
                if (child.go.selfActive) Deactivate(child.go);
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb && _buildDepth == 0 && c.go.Live) AwakeAndEnable(mb);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b is not MonoBehaviour mb) return;
            if (!b.enabledRaw) Disable(mb);
            else if (_buildDepth == 0 && b.go.Live) AwakeAndEnable(mb);
        }

        static void AwakeAll()
        {
            foreach (var g in World.ToArray())
                foreach (var c in g.comps.ToArray())
                    if (c is MonoBehaviour mb && !c.destroyed && g.Live) AwakeAndEnable(mb);
        }

        static List<MonoBehaviour> LiveBehaviours()
        {
            var r = new List<MonoBehaviour>();
            foreach (var g in World.ToArray())
                if (g.Live)
                    foreach (var c in g.comps) if (c is MonoBehaviour mb && mb.onEnableCalled) r.Add(mb);
            return r;
        }

        static void ForEachLive(Func<MonoBehaviour, bool> filter, string message)
        {
            foreach (var mb in LiveBehaviours())
                if (!mb.destroyed && mb.onEnableCalled && filter(mb)) CallMessage(mb, message);
        }

        static void RunStarts()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                var todo = LiveBehaviours().FindAll(mb => !mb.started);
                if (todo.Count == 0) return;
                foreach (var mb in todo)
                    if (!mb.started && mb.onEnableCalled && !mb.destroyed) { mb.started = true; CallMessage(mb, "Start"); }
            }
        }

        // A press of the left button sends OnMouseDown to the scripts of the first live 2D collider under the mouse
        // (screen and world coordinates are the same here: there is no camera).
        static void SendMouseEvents()
        {
            if (!Input.GetMouseButtonDown(0)) return;
            foreach (var g in World.ToArray())
                if (g.Live && g.comps.Find(c => c is Collider2D col && col.enabled && col.OverlapPoint(Input.mousePosition)) != null)
                {
                    foreach (var c in g.comps.ToArray()) if (c is MonoBehaviour mb && mb.onEnableCalled && !mb.destroyed) CallMessage(mb, "OnMouseDown");
                    return;
                }
        }

        static void TickComponents()
        {
            foreach (var g in World.ToArray())
                if (g.Live)
                    foreach (var c in g.comps.ToArray())
                        if (c is Behaviour b && b.enabledRaw && !c.destroyed)
                        {
                            if (c is Animator a) a.Update(TimeStep);
                            else if (c is AudioSource s) s.Tick(TimeStep);
                        }
        }

        // ---- destruction ----
        internal static void QueueDestroy(Object o, float t) => _destroyQueue.Add((o, _time + t));

        static void RunDestroys()
        {
            var due = _destroyQueue.FindAll(d => d.due <= _time + 1e-6);
            _destroyQueue.RemoveAll(d => d.due <= _time + 1e-6);
            foreach (var d in due) DestroyNow(d.obj);
        }

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            switch (o)
            {
                case GameObject g: DestroyGameObject(g); break;
                case Transform: Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); break;
                case Component c:
                    if (c is MonoBehaviour mb)
                    {
                        Disable(mb);
                        if (mb.awoken) CallMessage(mb, "OnDestroy");
                        StopCoroutines(mb, _ => true);
                        CancelInvokes(mb, null);
                    }
                    c.go.comps.Remove(c);
                    c.destroyed = true;
                    break;
                default: o.destroyed = true; break;
            }
        }

        static void DestroyGameObject(GameObject g)
        {
            if (g.destroyed) return;
            if (g.Live) Deactivate(g);
            void Mark(GameObject x)
            {
                foreach (var c in x.comps.ToArray())
                    if (c is MonoBehaviour mb)
                    {
                        if (mb.awoken) CallMessage(mb, "OnDestroy");
                        StopCoroutines(mb, _ => true);
                        CancelInvokes(mb, null);
                    }
                foreach (var child in x.tr.children.ToArray()) Mark(child.go);
                x.destroyed = true;
                foreach (var c in x.comps) c.destroyed = true;
            }
            Mark(g);
            g.tr.Attach(null);
        }

        // ---- async/await continuations run on the loop ----
        sealed class LoopContext : SynchronizationContext
        {
            readonly ConcurrentQueue<(SendOrPostCallback d, object s)> _queue = new();
            public override void Post(SendOrPostCallback d, object state) => _queue.Enqueue((d, state));
            public override void Send(SendOrPostCallback d, object state) => d(state);
            public override SynchronizationContext CreateCopy() => this;

            public void Pump()
            {
                for (int n = _queue.Count; n > 0 && _queue.TryDequeue(out var w); n--)
                {
                    try { w.d(w.s); }
                    catch (Exception ex) { Debug.LogException(ex); }
                }
            }
        }

        internal static void Log(string kind, object message)
        {
            var text = message?.ToString() ?? "Null";
            lock (Logs) Logs.Add(text);
            Console.WriteLine(kind == null ? text : $"[{kind}] {text}");
        }
    }

    public static class Time
    {
        /// <summary>
        /// Time here is the number of Engine.Frame calls times TimeStep, kept as a double. It
        /// advances only when the host steps the loop and never with the real clock, unlike Unity,
        /// where it follows elapsed real time scaled by timeScale.
        /// </summary>
        public static float time => (float)Engine._time;
        /// <summary>
        /// Always the fixed TimeStep, by default 1/60 s, unlike Unity, where deltaTime is the
        /// measured length of the last frame and varies from frame to frame.
        /// </summary>
        public static float deltaTime => Engine.TimeStep;
        public static int frameCount => Engine._frame;
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> pendingDown = new(), down = new(), held = new();
        internal static readonly HashSet<int> pendingMouse = new(), mouseDown = new(), mouseHeld = new();
        internal static string pendingText = "", text = "";

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKey(KeyCode key) => down.Contains(key) || held.Contains(key);
        public static bool anyKeyDown => down.Count > 0 || mouseDown.Count > 0 || text.Length > 0;
        public static string inputString => text;
        /// <summary>
        /// Whatever the host last set through Engine.MousePosition, with no screen or pointing
        /// device behind it, unlike Unity, which reports the pointer's pixel position on screen.
        /// </summary>
        public static Vector3 mousePosition => Engine.MousePosition;
        public static bool GetMouseButtonDown(int button) => mouseDown.Contains(button);
        public static bool GetMouseButton(int button) => mouseDown.Contains(button) || mouseHeld.Contains(button);

        internal static void BeginFrame()
        {
            down.UnionWith(pendingDown); pendingDown.Clear();
            mouseDown.UnionWith(pendingMouse); pendingMouse.Clear();
            text = pendingText; pendingText = "";
        }
        internal static void EndFrame() { down.Clear(); mouseDown.Clear(); text = ""; }
        internal static void Clear() { EndFrame(); pendingDown.Clear(); held.Clear(); pendingMouse.Clear(); mouseHeld.Clear(); pendingText = ""; }

        internal static KeyCode? KeyOf(char ch) => ch switch
        {
            >= 'a' and <= 'z' => KeyCode.A + (ch - 'a'),
            >= 'A' and <= 'Z' => KeyCode.A + (ch - 'A'),
            >= '0' and <= '9' => KeyCode.Alpha0 + (ch - '0'),
            ' ' => KeyCode.Space,
            '\n' or '\r' => KeyCode.Return,
            '\b' => KeyCode.Backspace,
            '\t' => KeyCode.Tab,
            _ => null
        };
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadEnter = 271, LeftShift = 304, LeftControl = 306, LeftAlt = 308
    }
}
