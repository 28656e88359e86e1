// Stand-in of the Unity engine: PlayerPrefs, Resources, TextAsset, Texture2D, Sprite and JsonUtility.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StbImageSharp;
using UnityEngine.Serialization;

namespace UnityEngine
{
    // Typed per key; kept in the file named by UNITY_PLAYERPREFS when it is set.
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> _data = new();
        static PlayerPrefs() => Reload();

        static string FilePath => Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS");

        internal static void Reload()
        {
            lock (_data) _data.Clear();
            var path = FilePath;
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return;
            try
            {
                var o = JObject.Parse(File.ReadAllText(path));
                lock (_data)
                    foreach (var p in o.Properties())
                    {
                        var v = (JObject)p.Value;
                        if (v["int"] != null) _data[p.Name] = (int)v["int"];
                        else if (v["float"] != null) _data[p.Name] = (float)v["float"];
                        else if (v["string"] != null) _data[p.Name] = (string)v["string"];
                    }
            }
            catch (Exception e) { Debug.LogWarning("PlayerPrefs: cannot read " + path + ": " + e.Message); }
        }

        static void Write()
        {
            var path = FilePath;
            if (string.IsNullOrEmpty(path)) return;
            var o = new JObject();
            foreach (var (k, v) in _data)
                o[k] = new JObject { [v is int ? "int" : v is float ? "float" : "string"] = JToken.FromObject(v) };
            File.WriteAllText(path, o.ToString());
        }

        public static void Save() { lock (_data) Write(); }
        /// <summary>
        /// Every set, and every removal of an existing key, rewrites the file at once. Unity writes
        /// prefs to disk only on Save or when the application quits.
        /// </summary>
        static void Set(string key, object value) { lock (_data) { _data[key] = value; Write(); } }
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");
        static object Get(string key) { lock (_data) return _data.TryGetValue(key, out var v) ? v : null; }
        public static int GetInt(string key, int defaultValue = 0) => Get(key) is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Get(key) is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Get(key) is string s ? s : defaultValue;
        public static bool HasKey(string key) => Get(key) != null;
        public static void DeleteKey(string key) { lock (_data) if (_data.Remove(key)) Write(); }
        public static void DeleteAll() { lock (_data) { _data.Clear(); Write(); } }
    }

    public class TextAsset : Object
    {
        readonly byte[] _bytes;
        public TextAsset(string text) { _bytes = System.Text.Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { _bytes = bytes; }
        public string text => System.Text.Encoding.UTF8.GetString(_bytes);
        public override string ToString() => text;
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        Color32[] _pixels;
        public Texture2D(int width, int height)
        {
            base.width = width;
            base.height = height;
            _pixels = new Color32[Math.Max(0, width * height)];
        }

        // Decodes PNG/JPEG; pixels are kept bottom row first, as in Unity.
        public bool LoadImage(byte[] data)
        {
            try
            {
                // StbImageSharp also decodes formats such as BMP and TGA, which Unity's LoadImage
                // does not accept.
                var img = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
                width = img.Width;
                height = img.Height;
                _pixels = new Color32[img.Width * img.Height];
                for (int y = 0; y < img.Height; y++)
                    for (int x = 0; x < img.Width; x++)
                    {
                        int s = ((img.Height - 1 - y) * img.Width + x) * 4;
                        _pixels[y * img.Width + x] = new Color32(img.Data[s], img.Data[s + 1], img.Data[s + 2], img.Data[s + 3]);
                    }
                return true;
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Returns the pixels of any texture. Unity gives an error for a texture that is not
        /// readable, and imported textures are not readable by default.
        /// </summary>
        public Color32[] GetPixels32() => (Color32[])_pixels.Clone();
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        /// <summary>
        /// The pivot argument is dropped and the sprite carries no pivot, whereas Unity keeps it in
        /// Sprite.pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new() { texture = texture, rect = rect, name = texture?.name ?? "" };
    }

    // Assets from the folder "Resources" beside the running assembly: TextAsset from text files, Sprite/Texture2D from images.
    public static class Resources
    {
        static readonly string[] TextExt = { ".txt", ".json", ".bytes", ".csv", ".xml", ".html", ".htm", ".yaml", ".fnt" };
        static readonly string[] ImageExt = { ".png", ".jpg", ".jpeg", ".bmp", ".tga" };
        static readonly Dictionary<string, Object> _cache = new();

        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");
        internal static void ClearCache() => _cache.Clear();

        public static T Load<T>(string path) where T : Object
        {
            path = (path ?? "").Replace('\\', '/').Trim('/');
            var dir = Path.Combine(Root, Path.GetDirectoryName(path) ?? "");
            if (!Directory.Exists(dir)) return null;
            var stem = Path.GetFileName(path);
            foreach (var f in Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal))
                if (string.Equals(Path.GetFileNameWithoutExtension(f), stem, StringComparison.OrdinalIgnoreCase) && LoadFile(f, typeof(T)) is T t)
                    return t;
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            path = (path ?? "").Replace('\\', '/').Trim('/');
            var dir = Path.Combine(Root, path);
            if (!Directory.Exists(dir)) return Load<T>(path) is T one ? new[] { one } : Array.Empty<T>();
            return Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => LoadFile(f, typeof(T))).OfType<T>().ToArray();
        }

        static Object LoadFile(string file, Type want)
        {
            var ext = Path.GetExtension(file).ToLowerInvariant();
            bool text = TextExt.Contains(ext), image = ImageExt.Contains(ext);
            string kind = text && want.IsAssignableFrom(typeof(TextAsset)) ? "text"
                : image && want.IsAssignableFrom(typeof(Sprite)) && want != typeof(Object) ? "sprite"
                : image && want.IsAssignableFrom(typeof(Texture2D)) ? "texture" : null;
            if (kind == null) return null;
            if (_cache.TryGetValue(kind + "|" + file, out var hit) && hit) return hit;
            Object result;
            if (kind == "text") result = new TextAsset(File.ReadAllBytes(file));
            else if (kind == "texture")
            {
                var tex = new Texture2D(1, 1);
                if (!tex.LoadImage(File.ReadAllBytes(file))) { Debug.LogWarning("Resources: cannot decode " + file); return null; }
                result = tex;
            }
            else
            {
                if (LoadFile(file, typeof(Texture2D)) is not Texture2D tex) return null;
                result = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            }
            result.name = Path.GetFileNameWithoutExtension(file);
            return _cache[kind + "|" + file] = result;
        }
    }

    // Unity's rules: public and [SerializeField] fields (no properties), [Serializable] nested types, arrays and lists.
    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var sw = new StringWriter();
            using (var w = new JsonTextWriter(sw) { Formatting = prettyPrint ? Formatting.Indented : Formatting.None, Indentation = 4 })
                Write(obj, obj.GetType(), 0).WriteTo(w);
            return sw.ToString();
        }

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) return default;
            JToken token;
            try { token = JToken.Parse(json); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
            if (token is not JObject jo) throw new ArgumentException("JSON must represent an object type.");
            var obj = Ser.New(typeof(T));
            Populate(obj, jo, 0);
            return (T)obj;
        }

        static JToken Write(object v, Type t, int depth)
        {
            if (t == typeof(string)) return new JValue((string)v ?? "");
            if (t.IsEnum) return new JValue(Convert.ToInt64(v));
            if (Ser.IsSimple(t)) return new JValue(v);
            if (typeof(Object).IsAssignableFrom(t)) return new JObject { ["instanceID"] = v is Object o && o ? o.id : 0 };
            var et = Ser.ElementType(t);
            if (et != null)
            {
                var a = new JArray();
                if (v != null) foreach (var e in (IEnumerable)v) a.Add(Write(e, et, depth + 1));
                return a;
            }
            var jo = new JObject();
            if (depth > 10) return jo;
            v ??= Ser.New(t);
            foreach (var f in Ser.Fields(t)) jo[f.Name] = Write(f.GetValue(v), f.FieldType, depth + 1);
            return jo;
        }

        static void Populate(object obj, JObject jo, int depth)
        {
            foreach (var f in Ser.Fields(obj.GetType()))
            {
                var tok = jo[f.Name];
                if (tok == null)
                    foreach (FormerlySerializedAsAttribute a in f.GetCustomAttributes(typeof(FormerlySerializedAsAttribute), false))
                        tok ??= jo[a.oldName];
                if (tok == null || tok.Type == JTokenType.Null) continue;
                try { f.SetValue(obj, Read(tok, f.FieldType, depth)); }
                catch (Exception e) when (e is FormatException or InvalidCastException or OverflowException or ArgumentException or JsonException) { }
            }
        }

        static object Read(JToken tok, Type t, int depth)
        {
            if (t == typeof(string)) return tok.Type == JTokenType.String ? (string)tok : tok.ToString(Formatting.None);
            if (t.IsEnum) return tok.Type == JTokenType.String ? Enum.Parse(t, (string)tok, true) : Enum.ToObject(t, (long)tok);
            if (Ser.IsSimple(t)) return tok.ToObject(t);
            if (typeof(Object).IsAssignableFrom(t)) return null;
            var et = Ser.ElementType(t);
            if (et != null)
            {
                var items = tok is JArray ja ? ja.Select(e => Read(e, et, depth + 1)).ToList() : new List<object>();
                if (t.IsArray)
                {
                    var arr = Array.CreateInstance(et, items.Count);
                    for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
                    return arr;
                }
                var list = (IList)Activator.CreateInstance(t);
                foreach (var i in items) list.Add(i);
                return list;
            }
            var obj = Ser.New(t);
            if (tok is JObject jo && depth < 10) Populate(obj, jo, depth + 1);
            return obj;
        }
    }
}
