// Part of the stand-in for the UnityEngine engine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    // The running application: its folders and platform come from settings (environment variables
    // UNITY_PERSISTENT_DATA_PATH, UNITY_DATA_PATH, UNITY_PLATFORM).
    public static class Application
    {
        internal static string s_loadedLevelName = "";

        public static string persistentDataPath => Folder("UNITY_PERSISTENT_DATA_PATH", "persistent");
        public static string dataPath => Environment.GetEnvironmentVariable("UNITY_DATA_PATH") is string s && s.Length > 0 ? s : Folder(null, "data");

        public static RuntimePlatform platform
        {
            get
            {
                string s = Environment.GetEnvironmentVariable("UNITY_PLATFORM");
                // An unset or unrecognised name gives WindowsEditor whatever machine this runs on,
                // whereas Unity reports the platform it actually runs on.
                return s != null && Enum.TryParse(s, true, out RuntimePlatform p) ? p : RuntimePlatform.WindowsEditor;
            }
        }

        static string Folder(string variable, string name)
        {
            string path = variable == null ? null : Environment.GetEnvironmentVariable(variable);
            // When the variable is unset or empty, the folder is one under the system temporary
            // folder and is created if missing, whereas Unity gives a fixed per-application folder
            // chosen by the platform.
            if (string.IsNullOrEmpty(path)) path = Path.Combine(Path.GetTempPath(), "unity-standin", name);
            Directory.CreateDirectory(path);
            return path;
        }

        // No browser: the page is noted and its address goes to the log.
        public static void OpenURL(string url)
        {
            EngineHost.OpenedUrls.Add(url);
            Debug.Log("Application.OpenURL: " + url);
        }

        // The host sees the request (EngineHost.QuitRequested) and ends the run.
        public static void Quit() => EngineHost.QuitRequested = true;

        public static bool CanStreamedLevelBeLoaded(string levelName) => Engine.s_scenes.ContainsKey(levelName);

        // The load happens at the end of the frame: the other scene's objects (those not kept with
        // DontDestroyOnLoad) are destroyed, then the scene's blank root is built.
        public static void LoadLevel(string name) => Engine.LoadLevel(name, false, null);
        public static void LoadLevelAdditive(string name) => Engine.LoadLevel(name, true, null);

        public static AsyncOperation LoadLevelAsync(string name)
        {
            var op = new AsyncOperation();
            Engine.LoadLevel(name, false, op);
            return op;
        }
    }

    // Assets by path. Text data is read from 001_Assets/Resources (folder from UNITY_RESOURCES_PATH, or
    // found by walking up from the working folder and the program's folder). A prefab path with no file
    // gives a blank template object; missing art gives an empty placeholder of the asked type.
    public static class Resources
    {
        static readonly Dictionary<string, Object> s_loaded = new Dictionary<string, Object>();
        static readonly string[] s_textExtensions = { ".txt", ".xml", ".bytes", ".json", ".csv", "" };

        internal static void Reset() => s_loaded.Clear();

        public static Object Load(string path) => Load(path, null);

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (string.IsNullOrEmpty(path)) return null;
            string key = path.ToLowerInvariant() + "|" + systemTypeInstance;
            if (s_loaded.TryGetValue(key, out Object cached) && cached) return cached;
            Object asset = LoadNew(path, systemTypeInstance);
            if (asset != null) s_loaded[key] = asset;
            return asset;
        }

        static Object LoadNew(string path, Type type)
        {
            string file = FindFile(path);
            if (file != null && (type == null || type == typeof(Object) || type == typeof(TextAsset)))
                return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
            if (type == typeof(TextAsset)) return null;
            type = type == null || type == typeof(Object) ? Guess(path) : type;
            string name = Path.GetFileName(path);
            if (typeof(Component).IsAssignableFrom(type))
            {
                GameObject prefab = Engine.Blank(name, true);
                return Engine.CanAdd(type) ? prefab.AddComponent(type) : null;
            }
            if (!typeof(Object).IsAssignableFrom(type) || type.IsAbstract) return null;
            return Engine.Placeholder(type, name);
        }

        // Which kind of asset an untyped load of a missing file stands for, from its folder and name.
        static Type Guess(string path)
        {
            string p = path.Replace('\\', '/').ToLowerInvariant();
            string file = p.Substring(p.LastIndexOf('/') + 1);
            if (p.StartsWith("audio/")) return typeof(AudioClip);
            if (p.Contains("prefab") || p.StartsWith("props/") || p.StartsWith("character/") ||
                file.StartsWith("btn") || file.StartsWith("obj") || file.StartsWith("pnl") || file.StartsWith("tmp"))
                return typeof(GameObject);
            if (p.StartsWith("icons/") || p.StartsWith("maps/") || p.StartsWith("textures/") || p.Contains("texture") || p.Contains("splash"))
                return typeof(Texture2D);
            return typeof(GameObject);
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Only cache entries whose objects were destroyed are dropped, and the operation is
            // finished at once, whereas Unity frees every asset that nothing references, over
            // later frames.
            foreach (var pair in new List<KeyValuePair<string, Object>>(s_loaded))
                if (!pair.Value) s_loaded.Remove(pair.Key);
            return new AsyncOperation { m_isDone = true };
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            // The asset is only forgotten by the cache, not destroyed or freed as in Unity, so a
            // later Load of the same path builds a new object.
            foreach (var pair in new List<KeyValuePair<string, Object>>(s_loaded))
                if (ReferenceEquals(pair.Value, assetToUnload)) s_loaded.Remove(pair.Key);
        }

        static string FindFile(string path)
        {
            string root = ResourcesFolder();
            if (root == null) return null;
            string basePath = Path.Combine(root, path.Replace('\\', '/').TrimStart('/'));
            foreach (string ext in s_textExtensions)
                if (File.Exists(basePath + ext)) return basePath + ext;
            return null;
        }

        internal static string ResourcesFolder()
        {
            string set = Environment.GetEnvironmentVariable("UNITY_RESOURCES_PATH");
            if (!string.IsNullOrEmpty(set)) return set;
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
                    if (Directory.Exists(Path.Combine(d.FullName, "001_Assets")))
                        return Path.Combine(d.FullName, "001_Assets", "Resources");
            return null;
        }
    }

    // Saved settings, kept in a file (PlayerPrefs.txt) in Application.persistentDataPath.
    public static class PlayerPrefs
    {
        static Dictionary<string, string> s_values;

        internal static void Reset() => s_values = null;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        static Dictionary<string, string> Values
        {
            get
            {
                if (s_values != null) return s_values;
                s_values = new Dictionary<string, string>();
                if (File.Exists(FilePath))
                    foreach (string line in File.ReadAllLines(FilePath, Encoding.UTF8))
                    {
                        int tab = line.IndexOf('\t');
                        if (tab > 0) s_values[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
                    }
                return s_values;
            }
        }

        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");

        static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
                char c = s[++i];
                sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return sb.ToString();
        }

        static void Set(string key, string value)
        {
            Values[key] = value;
            // Each change rewrites the whole file at once, whereas Unity keeps changes in memory
            // until Save or quitting.
            Save();
        }

        public static void Save()
        {
            var lines = new List<string>();
            foreach (var pair in Values) lines.Add(Escape(pair.Key) + "\t" + Escape(pair.Value));
            File.WriteAllLines(FilePath, lines, Encoding.UTF8);
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void SetInt(string key, int value) => Set(key, value.ToString(CultureInfo.InvariantCulture));
        public static void SetFloat(string key, float value) => Set(key, value.ToString("R", CultureInfo.InvariantCulture));
        public static void SetString(string key, string value) => Set(key, value ?? "");

        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) =>
            Values.TryGetValue(key, out string s) && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : defaultValue;

        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) =>
            Values.TryGetValue(key, out string s) && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : defaultValue;

        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out string s) ? s : defaultValue;
    }
}
