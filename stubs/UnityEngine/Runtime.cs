// Stand-in for Unity's runtime services (Unity engine): Debug, Application, PlayerPrefs (kept in a
// file under persistentDataPath), Resources (TextAssets read from the Resources folder, blank
// placeholders for art and sound, prefabs the game's start registers), Input and Screen set by the
// host, and the enums the game names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
    public enum LogType { Error, Warning, Log, Exception }

    public enum RuntimePlatform { WindowsEditor = 7, IPhonePlayer = 8, Android = 11 }

    public enum SystemLanguage { Chinese = 6, English = 10, Japanese = 22, Korean = 23 }

    public enum KeyCode { Escape = 27 }

    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }

    public static class Debug
    {
        /// <summary>Set UNITY_LOG=all to see every log line; errors always go to standard error.</summary>
        static readonly bool s_all = Environment.GetEnvironmentVariable("UNITY_LOG") == "all";

        /// <summary>
        /// Always false in this stub; in Unity it is true in the editor and in development builds.
        /// </summary>
        public static bool isDebugBuild { get { return false; } }

        public static void Log(object message) { Write(message, LogType.Log, ""); }

        public static void LogWarning(object message) { Write(message, LogType.Warning, ""); }

        public static void LogError(object message) { Write(message, LogType.Error, ""); }

        public static void LogException(Exception exception)
        {
            Write(exception.GetType().Name + ": " + exception.Message, LogType.Exception, exception.StackTrace ?? "");
        }

        /// <summary>
        /// Draws nothing here, unlike Unity, which draws the ray in the Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }

        static void Write(object message, LogType type, string stackTrace)
        {
            string text = message == null ? "Null" : message.ToString();
            if (s_all || type == LogType.Error || type == LogType.Exception)
            {
                Console.Error.WriteLine("[" + type + "] " + text + (type == LogType.Exception ? "\n" + stackTrace : ""));
            }
            Application.CallLog(text, stackTrace, type);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        /// <summary>The platform the game believes it runs on (UNITY_PLATFORM, default Android).</summary>
        public static RuntimePlatform platform = Enum.TryParse(Environment.GetEnvironmentVariable("UNITY_PLATFORM"), out RuntimePlatform p) ? p : RuntimePlatform.Android;

        /// <summary>The device language (UNITY_LANGUAGE, default English).</summary>
        public static SystemLanguage systemLanguage = Enum.TryParse(Environment.GetEnvironmentVariable("UNITY_LANGUAGE"), out SystemLanguage l) ? l : SystemLanguage.English;

        /// <summary>The last URL opened and whether Quit was called, for the host to show.</summary>
        public static string openedURL;
        public static bool quitRequested;

        /// <summary>UNITY_PERSISTENT_DATA_PATH, else a folder in the user's local data.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "unity-standin");
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// The running program's own folder here, not the per-platform data folder that Unity
        /// reports.
        /// </summary>
        public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }

        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }

        public static void OpenURL(string url)
        {
            openedURL = url;
            Debug.Log("OpenURL: " + url);
        }

        public static void Quit()
        {
            // Only sets the flag and logs, while Unity closes the player.
            quitRequested = true;
            Debug.Log("Application.Quit");
        }

        internal static void CallLog(string condition, string stackTrace, LogType type)
        {
            var handler = logMessageReceived;
            if (handler != null) handler(condition, stackTrace, type);
        }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> s_values;
        static string s_file;

        static Dictionary<string, string> Values
        {
            get
            {
                string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (s_values == null || file != s_file)
                {
                    s_file = file;
                    s_values = File.Exists(file)
                        ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file))
                        : new Dictionary<string, string>();
                }
                return s_values;
            }
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }

        public static string GetString(string key) { return GetString(key, ""); }

        public static string GetString(string key, string defaultValue)
        {
            return Values.TryGetValue(key, out var v) ? v : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value;
            // Every SetString writes the file at once here; Unity keeps changes in memory until
            // Save is called or the application quits.
            Save();
        }

        public static void Save()
        {
            File.WriteAllText(s_file, JsonConvert.SerializeObject(Values, Formatting.Indented));
        }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Func<Object>> s_registered = new Dictionary<string, Func<Object>>();

        /// <summary>Tells what a path of the built game's Resources holds that no file here can say,
        /// such as a prefab (the game's start registers them).</summary>
        public static void Register(string path, Func<Object> asset)
        {
            s_registered[path] = asset;
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (s_registered.TryGetValue(path, out var asset))
            {
                var obj = asset();
                if (systemTypeInstance.IsInstanceOfType(obj)) return obj;
                if (obj is GameObject go && typeof(Component).IsAssignableFrom(systemTypeInstance)) return go.GetComponent(systemTypeInstance);
                return null;
            }
            string file = FindFile(path);
            if (file == null) return null;
            if (systemTypeInstance == typeof(TextAsset)) return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(file) };
            if (systemTypeInstance == typeof(AudioClip)) return AudioClip.FromFile(file);
            if (systemTypeInstance == typeof(Texture2D) || systemTypeInstance == typeof(Texture))
            {
                var tex = new Texture2D(1, 1, TextureFormat.RGBA32, false);
                tex.LoadImage(File.ReadAllBytes(file));
                return tex;
            }
            if (typeof(Component).IsAssignableFrom(systemTypeInstance))
            {
                // The new object is inactive, so Awake does not run. Its component holds the
                // values its class starts with, because nothing is read from the file, where Unity
                // would load the saved component with its values.
                var go = new GameObject(Path.GetFileNameWithoutExtension(file), false);
                return go.AddComponentInternal(systemTypeInstance, true);
            }
            return null;
        }

        static string FindFile(string path)
        {
            string full = Path.Combine(Application.dataPath, "Resources", path);
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            string name = Path.GetFileName(full);
            return Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name);
        }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> s_keysUp = new HashSet<KeyCode>();

        /// <summary>The pointer in screen pixels, set by the host.</summary>
        public static Vector3 mousePosition;

        /// <summary>Host: the key is released during the next frame.</summary>
        public static void ReleaseKey(KeyCode key) { s_keysUp.Add(key); }

        public static bool GetKeyUp(KeyCode key) { return s_keysUp.Contains(key); }

        internal static void EndFrame() { s_keysUp.Clear(); }
    }

    public static class Screen
    {
        /// <summary>
        /// The size and dpi stay at these numbers unless the host sets them; Unity reports the real
        /// display.
        /// </summary>
        public static int width = 720;
        public static int height = 1280;
        public static float dpi = 320f;
        public static int sleepTimeout;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Fixed at 4096 in this stub, where Unity reports the device's memory in megabytes.
        /// </summary>
        public static int systemMemorySize { get { return 4096; } }
    }
}
