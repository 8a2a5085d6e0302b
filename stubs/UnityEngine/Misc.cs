// Stand-in for Unity's assets and services: Texture2D, Sprite, TextAsset, Resources, Debug, Time, Input, KeyCode, Application, PlayerPrefs, JsonUtility, attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public class Texture2D : Object
    {
        public int width, height;
    }

    public class Sprite : Object
    {
        /// <summary>
        /// Rect and pivot are ignored, and the sprite keeps only the texture's name. Unity's Sprite
        /// holds the texture, rect and pivot it was made from.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { name = texture != null ? texture.name : "" }; }
    }

    public class TextAsset : Object
    {
        public byte[] bytes;

        public string text { get { return new StreamReader(new MemoryStream(bytes), Encoding.UTF8, true).ReadToEnd(); } }
    }

    public static class Resources
    {
        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path, Type systemTypeInstance)
        {
            string dir = Path.GetDirectoryName(Path.Combine(AppContext.BaseDirectory, "Resources", path));
            string stem = Path.GetFileName(path);
            if (!Directory.Exists(dir))
                return null;
            foreach (string file in Directory.GetFiles(dir, stem + ".*").OrderBy(f => f, StringComparer.Ordinal))
            {
                if (Path.GetFileNameWithoutExtension(file) != stem)
                    continue;
                byte[] data = File.ReadAllBytes(file);
                Object asset;
                if (Path.GetExtension(file).ToLowerInvariant() == ".png")
                    asset = new Texture2D { width = BigEndian(data, 16), height = BigEndian(data, 20) };
                else
                    asset = new TextAsset { bytes = data };
                asset.name = stem;
                if (systemTypeInstance.IsInstanceOfType(asset))
                    return asset;
            }
            return null;
        }

        static int BigEndian(byte[] d, int at) { return d.Length < at + 4 ? 0 : d[at] << 24 | d[at + 1] << 16 | d[at + 2] << 8 | d[at + 3]; }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
    }

    public static class Time
    {
        /// <summary>
        /// This is fixed at 1/30 s, the step of Player.Frame. Unity reports the measured length of
        /// the last frame instead.
        /// </summary>
        public static float deltaTime { get { return 1f / 30; } }
        public static float time { get { return (float)Player.now; } }
    }

    public enum KeyCode
    {
        Return = 13,
        A = 97,
        C = 99,
        KeypadEnter = 271,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        LeftControl = 306
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        static readonly HashSet<int> buttons = new HashSet<int>();

        public static Vector3 mousePosition { get; set; }

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return pressed.Contains(key); }
        public static bool GetMouseButton(int button) { return buttons.Contains(button); }

        /// <summary>
        /// This method is not in Unity; keys are fed in here rather than read from a device. A
        /// press counts for GetKeyDown only if the key was not already held, and it is cleared by
        /// EndFrame.
        /// </summary>
        public static void SetKey(KeyCode key, bool down)
        {
            if (down && held.Add(key))
                pressed.Add(key);
            else if (!down)
                held.Remove(key);
        }

        public static void SetMouseButton(int button, bool down)
        {
            if (down)
                buttons.Add(button);
            else
                buttons.Remove(button);
        }

        internal static void EndFrame() { pressed.Clear(); }

        internal static void Clear()
        {
            held.Clear();
            pressed.Clear();
            buttons.Clear();
            mousePosition = Vector3.zero;
        }
    }

    public static class Application
    {
        public static event Func<bool> wantsToQuit;

        public static string dataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("DM_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(AppContext.BaseDirectory, "DM Smart DSP_Data");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// This only prints the URL; Unity opens it.
        /// </summary>
        public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }

        public static void Quit()
        {
            bool quit = true;
            if (wantsToQuit != null)
                foreach (Func<bool> handler in wantsToQuit.GetInvocationList())
                    quit &= handler();
            // This only sets Player.hasQuit. Unlike Unity, no OnApplicationQuit message is sent to
            // any script.
            if (quit)
                Player.hasQuit = true;
        }

        internal static void ClearHandlers() { wantsToQuit = null; }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string loadedFrom;

        static string FilePath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("DM_PLAYERPREFS");
                return string.IsNullOrEmpty(path) ? Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.json") : path;
            }
        }

        static Dictionary<string, object> Values
        {
            get
            {
                string path = FilePath;
                if (values != null && path == loadedFrom)
                    return values;
                values = new Dictionary<string, object>();
                loadedFrom = path;
                if (File.Exists(path))
                {
                    using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path)))
                        foreach (JsonProperty p in doc.RootElement.EnumerateObject())
                            values[p.Name] = p.Value.ValueKind == JsonValueKind.Number && p.Value.TryGetInt32(out int n) ? n : p.Value.ToString();
                }
                return values;
            }
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static string GetString(string key) { return Values.TryGetValue(key, out object v) && v is string s ? s : ""; }
        public static int GetInt(string key) { return Values.TryGetValue(key, out object v) && v is int i ? i : 0; }

        /// <summary>
        /// Each set writes the whole file at once. Unity keeps changes in memory until Save or
        /// quit.
        /// </summary>
        public static void SetString(string key, string value)
        {
            Values[key] = value;
            Save();
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = value;
            Save();
        }

        public static void Save()
        {
            string path = FilePath;
            Dictionary<string, object> v = Values;
            string dir = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(dir);
            File.WriteAllText(path, JsonSerializer.Serialize(v, new JsonSerializerOptions { WriteIndented = true }));
        }

        internal static void Forget() { values = null; }
    }

    public static class JsonUtility
    {
        /// <summary>
        /// This sets public fields and public properties. Unity's JsonUtility sets public fields
        /// and SerializeField private fields, but never properties.
        /// </summary>
        public static T FromJson<T>(string json) { return JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions { IncludeFields = true }); }
    }

    public sealed class HideInInspector : Attribute
    {
    }

    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        public readonly string tooltip;

        public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;

        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }
}
