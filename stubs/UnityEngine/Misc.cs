// Stand-in for the Unity engine (UnityEngine): input, events, PlayerPrefs, JsonUtility, application, a renderer's plain parts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public enum KeyCode
    {
        None = 0,
        C = 99, V = 118, Delete = 127,
        RightShift = 303, LeftShift, RightControl, LeftControl,
        Mouse0 = 323
    }

    public enum EventType { KeyDown = 4, Repaint = 7, Used = 12 }

    [Flags]
    public enum EventModifiers { None = 0, Control = 2 }

    public class Event
    {
        public static Event current { get; set; }
        public EventType type { get; set; }
        public EventType rawType { get; internal set; }
        public KeyCode keyCode { get; set; }
        public EventModifiers modifiers { get; set; }
        public void Use() => type = EventType.Used;
    }

    public static class Input
    {
        static HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static Dictionary<string, float> axes = new Dictionary<string, float>();
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetMouseButton(int button) => held.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => down.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => up.Contains(KeyCode.Mouse0 + button);
        /// <summary>
        /// An axis that was never set reads 0 here, whereas Unity throws an ArgumentException for
        /// an axis missing from its input settings.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var v) ? v : 0;
        /// <summary>
        /// Unity's Input has no setters; here a key counts as held after SetKey(key, true), and it
        /// lands in the down or up set only when the call changed its held state, staying there
        /// until EndFrame clears both sets.
        /// </summary>
        public static void SetKey(KeyCode key, bool down) { if (down ? held.Add(key) : held.Remove(key)) (down ? Input.down : up).Add(key); }
        public static void SetMouseButton(int button, bool down) => SetKey(KeyCode.Mouse0 + button, down);
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;
        internal static void EndFrame() { down.Clear(); up.Clear(); }
        internal static void Clear() { held.Clear(); EndFrame(); axes.Clear(); }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> d;
        static string Path => System.IO.Path.Combine(Environment.CurrentDirectory, "PlayerPrefs.json");
        static Dictionary<string, string> D => d ??= File.Exists(Path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path)) : new Dictionary<string, string>();
        public static string GetString(string key, string defaultValue = "") => D.TryGetValue(key, out var v) ? v : defaultValue;
        /// <summary>
        /// This rewrites the whole PlayerPrefs.json in the working directory on every set, whereas
        /// Unity keeps prefs in platform storage and writes them on Save or on quit.
        /// </summary>
        public static void SetString(string key, string value) { D[key] = value; Save(); }
        public static void Save() => File.WriteAllText(Path, JsonSerializer.Serialize(D));
        internal static void Clear() => d = null;
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj, bool prettyPrint = false) =>
            To(obj, obj.GetType()).ToJsonString(new JsonSerializerOptions { WriteIndented = prettyPrint, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
        public static T FromJson<T>(string json) => (T)From(JsonNode.Parse(json), typeof(T));

        static JsonNode To(object v, Type t)
        {
            if (v == null) return t == typeof(string) ? "" : typeof(IList).IsAssignableFrom(t) ? new JsonArray() : null;
            t = v.GetType();
            if (v is string || t.IsPrimitive) return JsonSerializer.SerializeToNode(v, t);
            if (v is Enum) return Convert.ToInt64(v);
            if (v is Object) return null;
            if (v is IList l)
            {
                var a = new JsonArray();
                var e = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                foreach (var x in l) a.Add(To(x, e));
                return a;
            }
            var o = new JsonObject();
            foreach (var f in Engine.Fields(t)) o[f.Name] = To(f.GetValue(v), f.FieldType);
            return o;
        }

        static object From(JsonNode n, Type t)
        {
            if (n == null || typeof(Object).IsAssignableFrom(t)) return null;
            if (t.IsEnum) return Enum.ToObject(t, n.GetValue<long>());
            if (t == typeof(string) || t.IsPrimitive) return n.Deserialize(t);
            if (t.IsArray)
            {
                var a = n.AsArray();
                var r = Array.CreateInstance(t.GetElementType(), a.Count);
                for (int i = 0; i < a.Count; i++) r.SetValue(From(a[i], t.GetElementType()), i);
                return r;
            }
            if (typeof(IList).IsAssignableFrom(t))
            {
                var l = (IList)Activator.CreateInstance(t);
                foreach (var x in n.AsArray()) l.Add(From(x, t.GetGenericArguments()[0]));
                return l;
            }
            var o = Engine.New(t);
            var j = n.AsObject();
            foreach (var f in Engine.Fields(t))
                if (j.TryGetPropertyValue(f.Name, out var x)) f.SetValue(o, From(x, f.FieldType));
            return o;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
        public static void LogException(Exception exception) => Console.Error.WriteLine(exception);
    }

    public static class Application
    {
        public static string streamingAssetsPath => Environment.CurrentDirectory + "/StreamingAssets";
        /// <summary>
        /// This is fixed here, whereas Unity takes it from the player settings.
        /// </summary>
        public static string productName { get; } = "RobotMotionEditor";
    }

    public static class Screen
    {
        /// <summary>
        /// The screen is fixed at 1600 by 900 here, whereas Unity reports the current window or
        /// display size.
        /// </summary>
        public static int width { get; } = 1600;
        public static int height { get; } = 900;
    }

    public enum TextureFormat { RGBA32 = 4 }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        byte[] data;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { }
        /// <summary>
        /// This copies no pixels and drops any loaded bytes, so a later EncodeToJPG gives only the
        /// blank marker bytes, whereas Unity copies from the active render target.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) => data = null;
        public void Apply() { }
        // A blank picture: JPEG's start and end markers around the size.
        public byte[] EncodeToJPG(int quality = 75) => data ?? new byte[] { 0xFF, 0xD8, (byte)width, (byte)(width >> 8), (byte)height, (byte)(height >> 8), 0xFF, 0xD9 };
        /// <summary>
        /// This keeps the bytes as given, takes a size only from the 8-byte blank form and always
        /// returns true, whereas Unity decodes PNG or JPG data, resizes the texture to fit, and
        /// returns false when decoding fails.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            this.data = data;
            if (data.Length == 8 && data[0] == 0xFF && data[1] == 0xD8) { width = data[2] | data[3] << 8; height = data[4] | data[5] << 8; }
            return true;
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        public static RenderTexture active { get; set; }
    }

    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                foreach (var g in Engine.Scene(false))
                    foreach (var c in g.comps) if (c is Camera k && k.on && g.tag == "MainCamera") return k;
                return null;
            }
        }
        public float fieldOfView { get; } = 60;
        public RenderTexture targetTexture { get; set; }
        public Rect pixelRect => new Rect(0, 0, targetTexture?.width ?? Screen.width, targetTexture?.height ?? Screen.height);
        /// <summary>
        /// This draws nothing, whereas Unity renders the camera's view into targetTexture or onto
        /// the screen.
        /// </summary>
        public void Render() { }
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = transform.InverseTransformPoint(position);
            var r = pixelRect;
            float h = MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2) * v.z, w = h * r.width / r.height;
            return new Vector3(r.x + (v.x / w + 1) / 2 * r.width, r.y + (v.y / h + 1) / 2 * r.height, v.z);
        }
    }

    public class Light : Behaviour { }

    public class AssetBundle : Object
    {
        public void Unload(bool unloadAllLoadedObjects) { }
    }

    public class Collider : Component
    {
        public bool enabled { get => on; set => on = value; }
    }

    public class BoxCollider : Collider { }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
    }
}
