// Part of the stand-in for the UnityEngine engine.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    // Game time from the real clock; each frame's step is at most a third of a second, scaled by timeScale.
    public static class Time
    {
        static readonly Stopwatch s_clock = Stopwatch.StartNew();
        static double s_lastFrame;
        static float s_time, s_delta, s_levelLoad;

        public static float deltaTime => s_delta;
        public static float time => s_time;
        public static float realtimeSinceStartup => (float)s_clock.Elapsed.TotalSeconds;
        public static float timeSinceLevelLoad => s_time - s_levelLoad;
        public static float timeScale { get; set; } = 1f;

        internal static void NextFrame()
        {
            double now = s_clock.Elapsed.TotalSeconds;
            s_delta = (float)Math.Min(now - s_lastFrame, 1.0 / 3.0) * timeScale;
            s_lastFrame = now;
            s_time += s_delta;
        }

        internal static void LevelLoaded() => s_levelLoad = s_time;

        internal static void Reset()
        {
            s_lastFrame = s_clock.Elapsed.TotalSeconds;
            s_time = s_delta = s_levelLoad = 0f;
            timeScale = 1f;
        }
    }

    // Keys, mouse and touches as the host fed them for the current frame (see EngineHost).
    public static class Input
    {
        internal static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>();
        internal static readonly HashSet<int> s_buttons = new HashSet<int>();
        internal static Touch[] s_touches = new Touch[0];
        internal static Vector3 s_mousePosition;

        public static Vector3 mousePosition => s_mousePosition;
        public static string compositionString => "";
        public static int touchCount => s_touches.Length;
        public static Touch[] touches => (Touch[])s_touches.Clone();

        public static bool GetKey(KeyCode key) => s_keys.Contains(key);
        /// <summary>
        /// GetKeyDown and GetKeyUp are true in every frame the host fed the key, the same as
        /// GetKey. In Unity they are true only in the frame the key went down or came up.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) => s_keys.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_keys.Contains(key);
        public static bool GetKey(string name) => Enum.TryParse(name.Replace(" ", ""), true, out KeyCode k) && GetKey(k);
        public static bool GetKeyUp(string name) => Enum.TryParse(name.Replace(" ", ""), true, out KeyCode k) && GetKeyUp(k);

        public static bool GetMouseButton(int button) => s_buttons.Contains(button);
        /// <summary>
        /// This is the same as GetMouseButton here. In Unity it is true only in the frame the
        /// button was pressed.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => s_buttons.Contains(button);

        // No axis device is attached.
        public static float GetAxis(string axisName) => 0f;

        internal static void EndFrame()
        {
            s_keys.Clear();
            s_buttons.Clear();
            s_touches = new Touch[0];
        }

        internal static void Reset()
        {
            EndFrame();
            s_mousePosition = Vector3.zero;
        }
    }

    // The screen's size as the host set it (EngineHost.SetScreen).
    public static class Screen
    {
        internal static int s_width = 1024, s_height = 768;

        public static int width => s_width;
        public static int height => s_height;
        /// <summary>
        /// This is a fixed value here. Unity reports the screen's actual density.
        /// </summary>
        public static float dpi => 160f;
        public static ScreenOrientation orientation { get; set; }
        public static int sleepTimeout { get; set; }
    }

    // The device: model and id from UNITY_DEVICE_MODEL and UNITY_DEVICE_ID, else from this machine.
    public static class SystemInfo
    {
        public static string deviceModel => Environment.GetEnvironmentVariable("UNITY_DEVICE_MODEL") ?? "PC";

        public static string deviceUniqueIdentifier
        {
            get
            {
                string id = Environment.GetEnvironmentVariable("UNITY_DEVICE_ID");
                if (!string.IsNullOrEmpty(id)) return id;
                byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                return Convert.ToHexString(hash).ToLowerInvariant();
            }
        }

        public static string operatingSystem => System.Runtime.InteropServices.RuntimeInformation.OSDescription;
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        /// <summary>
        /// This is fixed at 512 here. Unity reports the graphics device's memory.
        /// </summary>
        public static int graphicsMemorySize => 512;
    }

    // The on-screen keyboard of a phone; none shows here, its text is what the game set.
    public class TouchScreenKeyboard
    {
        public static bool hideInput { get; set; }
        public static bool visible => false;

        public string text { get; set; }
        public bool active { get; set; }
        public bool done { get; internal set; }
        public bool wasCanceled { get; internal set; }

        TouchScreenKeyboard(string text) { this.text = text ?? ""; active = true; }

        public static TouchScreenKeyboard Open(string text) => new TouchScreenKeyboard(text);

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure) =>
            new TouchScreenKeyboard(text);
    }

    public static class QualitySettings
    {
        internal static int s_level;
        public static int masterTextureLimit { get; set; }
        /// <summary>
        /// This only stores the index here. Unity also applies that quality level's settings.
        /// </summary>
        public static void SetQualityLevel(int index) => s_level = index;
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; }
        public static Color fogColor { get; set; }
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; }
        public static Material skybox { get; set; }
    }

    public sealed class LightmapData
    {
        public Texture2D lightmapNear;
    }

    public static class LightmapSettings
    {
        public static LightmapData[] lightmaps { get; set; } = new LightmapData[0];
        public static LightmapsMode lightmapsMode { get; set; }
    }

    public static class StaticBatchingUtility
    {
        // Batching only speeds up drawing; nothing is drawn here.
        public static void Combine(GameObject staticBatchRoot) { }
    }

    // Editor drawing aids; they draw nothing.
    public static class Gizmos
    {
        public static Color color { get; set; }
        public static Matrix4x4 matrix { get; set; }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    // The reports of runs that crashed (ended by an exception nothing caught): one text file each in
    // the CrashReports folder of Application.persistentDataPath, written as the run ends and read by
    // the next run; the newest is lastReport.
    public sealed class CrashReport
    {
        public readonly DateTime time;
        public readonly string text;
        static bool s_watching;

        CrashReport(DateTime time, string text)
        {
            this.time = time;
            this.text = text;
        }

        static string Folder => System.IO.Path.Combine(Application.persistentDataPath, "CrashReports");

        public static CrashReport lastReport
        {
            get
            {
                if (!System.IO.Directory.Exists(Folder)) return null;
                System.IO.FileInfo newest = null;
                foreach (System.IO.FileInfo file in new System.IO.DirectoryInfo(Folder).GetFiles("*.txt"))
                    if (newest == null || file.LastWriteTimeUtc > newest.LastWriteTimeUtc) newest = file;
                return newest == null ? null : new CrashReport(newest.LastWriteTime, System.IO.File.ReadAllText(newest.FullName));
            }
        }

        // From the engine's start on, a crash leaves its report.
        internal static void Watch()
        {
            if (s_watching) return;
            s_watching = true;
            AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
            {
                System.IO.Directory.CreateDirectory(Folder);
                System.IO.File.WriteAllText(System.IO.Path.Combine(Folder, DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + ".txt"), e.ExceptionObject.ToString());
            };
        }
    }
}
