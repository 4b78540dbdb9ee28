// Stand-in for the engine's services: Time, Debug, Input, PlayerPrefs, JsonUtility, Screen,
// Cursor, Application and LayerMask. State is plain and settable, so a console program can drive it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class Time
    {
        public static float time, deltaTime, unscaledTime, unscaledDeltaTime, timeSinceLevelLoad;
        public static float fixedDeltaTime = 0.02f;
        public static float timeScale = 1f;
        public static int frameCount;
        /// <summary>
        /// This stays equal to time, unlike Unity, where fixedTime moves in steps of
        /// fixedDeltaTime.
        /// </summary>
        public static float fixedTime => time;
    }

    public static class Debug
    {
        public static void Log(object message) => Simulation.Print(message?.ToString());
        public static void LogWarning(object message) => Simulation.Print("warning: " + message);
        public static void LogError(object message) => Simulation.Print("error: " + message);
    }

    public enum KeyCode { None, Escape, Space, Return, Tab, LeftShift, A, D, S, W, UpArrow, DownArrow, LeftArrow, RightArrow }

    /// <summary>Input read from state that the program sets between frames.</summary>
    public static class Input
    {
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly Dictionary<string, int> downFrame = new Dictionary<string, int>(), upFrame = new Dictionary<string, int>();
        static readonly HashSet<string> held = new HashSet<string>();
        public static string[] joysticks = new string[0];
        public static Vector3 mousePosition;

        public static void SetAxis(string name, float value) => axes[name] = value;
        public static void SetButton(string name, bool down)
        {
            if (down == held.Contains(name)) return;
            if (down) { held.Add(name); downFrame[name] = Time.frameCount + 1; }
            else { held.Remove(name); upFrame[name] = Time.frameCount + 1; }
        }
        public static void Reset() { axes.Clear(); held.Clear(); downFrame.Clear(); upFrame.Clear(); joysticks = new string[0]; }

        public static float GetAxis(string name) => axes.TryGetValue(name, out var v) ? v : 0f;
        /// <summary>
        /// GetAxis gives the set value with no smoothing, so the raw and smoothed axes are the same
        /// here, unlike Unity.
        /// </summary>
        public static float GetAxisRaw(string name) => GetAxis(name);
        public static bool GetButton(string name) => held.Contains(name);
        public static bool GetButtonDown(string name) => downFrame.TryGetValue(name, out var f) && f == Time.frameCount;
        public static bool GetButtonUp(string name) => upFrame.TryGetValue(name, out var f) && f == Time.frameCount;
        /// <summary>
        /// Keys share one held set with buttons, under the key's enum name, unlike Unity, which
        /// keeps keys apart from named buttons.
        /// </summary>
        public static bool GetKey(KeyCode key) => held.Contains(key.ToString());
        public static bool GetKeyDown(KeyCode key) => GetButtonDown(key.ToString());
        public static string[] GetJoystickNames() => joysticks;
    }

    /// <summary>Keys and values kept in a JSON file between runs.</summary>
    public static class PlayerPrefs
    {
        static string path = "playerprefs.json";
        static JsonObject data;
        public static string FilePath { get => path; set { path = value; data = null; } }

        static JsonObject Data
        {
            get
            {
                if (data == null)
                    data = File.Exists(path) ? (JsonNode.Parse(File.ReadAllText(path)) as JsonObject ?? new JsonObject()) : new JsonObject();
                return data;
            }
        }
        /// <summary>
        /// Each set writes the whole file at once, unlike Unity, which writes the values on Save or
        /// when the application quits.
        /// </summary>
        static void Set(string key, JsonNode value) { Data[key] = value; Save(); }
        public static void Save() => File.WriteAllText(path, Data.ToJsonString());
        public static bool HasKey(string key) => Data.ContainsKey(key);
        public static void DeleteKey(string key) { Data.Remove(key); Save(); }
        public static void DeleteAll() { Data.Clear(); Save(); }
        public static string[] Keys => Data.Select(p => p.Key).ToArray();
        public static void SetInt(string key, int value) => Set(key, JsonValue.Create(value));
        public static void SetFloat(string key, float value) => Set(key, JsonValue.Create(value));
        public static void SetString(string key, string value) => Set(key, JsonValue.Create(value));
        public static int GetInt(string key, int defaultValue = 0) => Data[key] is JsonValue v && v.TryGetValue(out int i) ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Data[key] is JsonValue v && v.TryGetValue(out float f) ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Data[key] is JsonValue v && v.TryGetValue(out string s) ? s : defaultValue;
    }

    /// <summary>Writes and reads public and [SerializeField] fields, handing on to System.Text.Json.</summary>
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            IncludeFields = true,
            IgnoreReadOnlyProperties = true,
            NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals,
            TypeInfoResolver = new System.Text.Json.Serialization.Metadata.DefaultJsonTypeInfoResolver
            {
                Modifiers = { info =>
                {
                    if (info.Kind != System.Text.Json.Serialization.Metadata.JsonTypeInfoKind.Object) return;
                    for (int i = info.Properties.Count - 1; i >= 0; i--)
                        if (!(info.Properties[i].AttributeProvider is FieldInfo)) info.Properties.RemoveAt(i);
                    foreach (var f in info.Type.GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
                    {
                        if (f.GetCustomAttribute<SerializeField>() == null) continue;
                        var p = info.CreateJsonPropertyInfo(f.FieldType, f.Name);
                        var field = f;
                        p.Get = o => field.GetValue(o);
                        p.Set = (o, v) => field.SetValue(o, v);
                        info.Properties.Add(p);
                    }
                } }
            }
        };
        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), options);
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }

    public struct Resolution { public int width, height; public override string ToString() => width + " x " + height; }

    public static class Screen
    {
        public static bool fullScreen = true;
        public static int width = 1920, height = 1080;
        public static Resolution currentResolution = new Resolution { width = 1920, height = 1080 };
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
    }

    public static class Cursor { public static bool visible = true; }

    public static class Application
    {
        public static bool isQuitting;
        public static string persistentDataPath = ".";
        /// <summary>
        /// Quitting only raises the flag and prints a line; the run goes on, unlike a Unity player,
        /// which closes.
        /// </summary>
        public static void Quit() { isQuitting = true; Simulation.Print("Application.Quit"); }
    }

    public struct LayerMask
    {
        public int value;
        static readonly List<string> names = new List<string>(new string[32]);
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };

        /// <summary>Built-in names at 0, 1, 2, 4, 5; the others from 8 in the order given.</summary>
        public static void Register(IEnumerable<string> builtIn, IEnumerable<string> user)
        {
            for (int i = 0; i < 32; i++) names[i] = null;
            int[] fixedSlots = { 0, 1, 2, 4, 5 };
            int k = 0;
            foreach (var n in builtIn) names[fixedSlots[k++]] = n;
            k = 8;
            foreach (var n in user) names[k++] = n;
        }
        public static int NameToLayer(string name) => names.IndexOf(name);
        public static string LayerToName(int layer) => names[layer] ?? "";
        public static int GetMask(params string[] layers)
        {
            int mask = 0;
            foreach (var l in layers) { int i = NameToLayer(l); if (i >= 0) mask |= 1 << i; }
            return mask;
        }
    }
}
