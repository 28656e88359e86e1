// Stand-in of the Unity engine: Debug, Application, SystemInfo, Screen, attributes, Animator, audio and 2D colliders.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Engine.Log(null, message);
        public static void LogWarning(object message) => Engine.Log("Warning", message);
        public static void LogError(object message) => Engine.Log("Error", message);
        public static void LogException(Exception exception)
        {
            Engine.Log("Exception", $"{exception.GetType().Name}: {exception.Message}");
            Console.WriteLine(exception.StackTrace);
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20
    }

    public enum DeviceType { Unknown, Handheld, Console, Desktop }

    static class EnvSettings
    {
        public static string Get(string name) => Environment.GetEnvironmentVariable(name) is { Length: > 0 } v ? v : null;
        public static T Enum<T>(string name, T fallback) where T : struct =>
            System.Enum.TryParse(Get(name), true, out T v) ? v : fallback;
    }

    public static class Application
    {
        /// <summary>
        /// Read from the UNITY_APP_VERSION environment variable, else "1.0.0"; Unity returns the
        /// version from the player settings.
        /// </summary>
        public static string version => EnvSettings.Get("UNITY_APP_VERSION") ?? "1.0.0";
        /// <summary>
        /// Read from UNITY_PLATFORM (case-insensitively), else LinuxPlayer; Unity reports the
        /// platform it actually runs on.
        /// </summary>
        public static RuntimePlatform platform => EnvSettings.Enum("UNITY_PLATFORM", RuntimePlatform.LinuxPlayer);
        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');

        /// <summary>
        /// The URL is only recorded in Engine.OpenedUrls and logged, whereas Unity opens it with
        /// the system's handler.
        /// </summary>
        public static void OpenURL(string url)
        {
            Engine.OpenedUrls.Add(url);
            Debug.Log("Application.OpenURL: " + url);
        }

        /// <summary>
        /// Only sets a flag and logs; the process keeps running, unlike a Unity player, which shuts
        /// down.
        /// </summary>
        public static void Quit()
        {
            Engine.QuitRequested = true;
            Debug.Log("Application.Quit");
        }
    }

    public static class SystemInfo
    {
        public static DeviceType deviceType => EnvSettings.Enum("UNITY_DEVICE_TYPE", DeviceType.Desktop);
    }

    public static class Screen
    {
        /// <summary>
        /// Only stored: it does not keep the device awake as it does in Unity.
        /// </summary>
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class SpaceAttribute : Attribute { public readonly float height; public SpaceAttribute() : this(8) { } public SpaceAttribute(float height) { this.height = height; } }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute { public readonly float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute { public string fileName { get; set; } public string menuName { get; set; } public int order { get; set; } }

    // Parameters are set by the scripts; states, their lengths and what enters them are the host's, as a controller asset would say.
    public class Animator : Behaviour
    {
        [Serializable]
        internal class State { public string name; public float length; public string parameter; public int value; }

        [SerializeField] List<State> states = new();
        readonly Dictionary<int, int> _values = new();
        readonly HashSet<int> _triggers = new();
        State _current;
        float _normalizedTime;

        // Host: declares a state (the first one is the entry state); it is entered when `parameter` (int, bool as 1/0, or trigger) equals `value`.
        public void AddState(string state, float length, string parameter = null, int value = 1) =>
            states.Add(new State { name = state, length = length, parameter = parameter, value = value });

        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (var ch in name ?? "") h = (h ^ ch) * 16777619;
            return (int)h;
        }

        public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
        public void SetInteger(int id, int value) => _values[id] = value;
        public int GetInteger(string name) => _values.TryGetValue(StringToHash(name), out var v) ? v : 0;
        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) => _values[id] = value ? 1 : 0;
        public bool GetBool(string name) => GetInteger(name) != 0;
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) => _triggers.Add(id);

        State Current => _current ??= states.Count > 0 ? states[0] : null;

        /// <summary>
        /// Transitions are instant, with no blend or exit time, and each state has one condition;
        /// the first matching state in list order wins, unlike Unity's controller transitions.
        /// </summary>
        public void Update(float deltaTime)
        {
            foreach (var s in states)
            {
                if (s.parameter == null || s == Current) continue;
                int h = StringToHash(s.parameter);
                bool trig = _triggers.Contains(h);
                if (trig ? s.value == 1 : _values.TryGetValue(h, out var v) && v == s.value)
                {
                    if (trig) _triggers.Remove(h);
                    _current = s;
                    _normalizedTime = 0;
                    break;
                }
            }
            if (Current != null && deltaTime > 0) _normalizedTime += Current.length > 0 ? deltaTime / Current.length : 1f;
        }

        /// <summary>
        /// layerIndex is ignored, as there is one layer; Unity reports the given layer.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new(Current?.name, _normalizedTime);
    }

    public struct AnimatorStateInfo
    {
        readonly string _name;
        internal AnimatorStateInfo(string name, float normalizedTime) { _name = name; this.normalizedTime = normalizedTime; }
        public float normalizedTime { get; }
        public bool IsName(string name) => _name != null && (name == _name || name.EndsWith("." + _name));
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new() { name = name, length = frequency > 0 ? lengthSamples / (float)frequency : 0 };
    }

    // Play state only: a clip that does not loop stops after its length.
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        float _played;
        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = true; _played = 0; }
        public void Stop() { isPlaying = false; _played = 0; }

        internal void Tick(float dt)
        {
            if (!isPlaying || loop || clip is null || clip.length <= 0) return;
            if ((_played += dt * Math.Abs(pitch)) >= clip.length) Stop();
        }
    }

    public enum CollisionDetectionMode2D { Discrete, Continuous }

    public class Rigidbody2D : Component
    {
        public float gravityScale = 1f;
        public CollisionDetectionMode2D collisionDetectionMode;
    }

    // Plain overlap geometry in world space (circles and axis-aligned boxes), no physics.
    public class Collider2D : Behaviour
    {
        public Vector2 offset;

        internal Vector2 Center => transform.TransformPoint(offset);
        internal Vector2 Scale { get { var s = transform.lossyScale; return new Vector2(Math.Abs(s.x), Math.Abs(s.y)); } }

        public bool OverlapPoint(Vector2 point)
        {
            var d = point - Center;
            if (this is CircleCollider2D c) return d.magnitude <= c.WorldRadius;
            return this is BoxCollider2D b && Math.Abs(d.x) <= b.HalfSize.x && Math.Abs(d.y) <= b.HalfSize.y;
        }

        /// <summary>
        /// Answered from the current geometry at call time, with boxes kept axis-aligned; Unity
        /// answers from contacts found in the last physics step.
        /// </summary>
        public bool IsTouching(Collider2D other)
        {
            if (!this || !other || !isActiveAndEnabled || !other.isActiveAndEnabled) return false;
            var d = other.Center - Center;
            if (this is CircleCollider2D a && other is CircleCollider2D b) return d.magnitude <= a.WorldRadius + b.WorldRadius;
            if (this is BoxCollider2D p && other is BoxCollider2D q)
            {
                Vector2 hp = p.HalfSize, hq = q.HalfSize;
                return Math.Abs(d.x) <= hp.x + hq.x && Math.Abs(d.y) <= hp.y + hq.y;
            }
            var circle = this as CircleCollider2D ?? other as CircleCollider2D;
            var box = this as BoxCollider2D ?? other as BoxCollider2D;
            if (circle is null || box is null) return false;
            Vector2 c = circle.Center, bc = box.Center, h = box.HalfSize;
            var near = new Vector2(Math.Clamp(c.x, bc.x - h.x, bc.x + h.x), Math.Clamp(c.y, bc.y - h.y, bc.y + h.y));
            return (c - near).magnitude <= circle.WorldRadius;
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        internal float WorldRadius => radius * Math.Max(Scale.x, Scale.y);
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new(1, 1);
        internal Vector2 HalfSize => new(size.x * Scale.x / 2, size.y * Scale.y / 2);
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) { this.oldName = oldName; }
        public string oldName { get; }
    }
}
