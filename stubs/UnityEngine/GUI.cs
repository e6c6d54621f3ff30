// Part of the stand-in for the UnityEngine engine.
using System.Collections.Generic;

namespace UnityEngine
{
    // Immediate-mode GUI: nothing is drawn; the captions shown in a frame are listed for the host,
    // and a button reports a click in the frame after the host clicked its caption.
    public static class GUI
    {
        public delegate void WindowFunction(int id);

        internal static readonly HashSet<string> s_clicks = new HashSet<string>();
        internal static readonly List<string> s_shown = new List<string>();
        internal static List<string> s_lastShown = new List<string>();
        static GUISkin s_skin = new GUISkin();

        public static GUISkin skin { get { return s_skin; } set { s_skin = value ?? new GUISkin(); } }

        /// <summary>
        /// Position and style are ignored: a button returns true only once the host has clicked a
        /// caption equal to its text, and once per click, where Unity tests the mouse against the
        /// rectangle.
        /// </summary>
        public static bool Button(Rect position, string text) => Pressed(text);
        public static bool Button(Rect position, string text, GUIStyle style) => Pressed(text);
        public static void Label(Rect position, string text) => s_shown.Add(text);

        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            s_shown.Add(text);
            func(id);
            return clientRect;
        }

        internal static bool Pressed(string text)
        {
            s_shown.Add("[" + text + "]");
            return s_clicks.Remove(text);
        }

        internal static void EndFrame()
        {
            s_lastShown = new List<string>(s_shown);
            s_shown.Clear();
            s_clicks.Clear();
        }

        internal static void Reset()
        {
            EndFrame();
            s_lastShown.Clear();
            s_skin = new GUISkin();
        }
    }

    public static class GUILayout
    {
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition) => scrollPosition;
        public static void EndScrollView() { }
        public static bool Button(string text, GUIStyle style) => GUI.Pressed(text);
        public static void Label(string text) => GUI.s_shown.Add(text);
        /// <summary>
        /// Returns the text unchanged, whereas Unity's text field returns what the user typed into
        /// it.
        /// </summary>
        public static string TextField(string text) => text;
    }

    public class GUISkin
    {
        public GUIStyle button { get; set; } = new GUIStyle();
        public GUIStyle label { get; set; } = new GUIStyle();
    }

    public class GUIStyleState
    {
        public Texture2D background { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            fixedWidth = other.fixedWidth;
            margin = other.margin;
            padding = other.padding;
            normal.background = other.normal.background;
        }

        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public float fixedWidth { get; set; }
        public RectOffset margin { get; set; }
        public RectOffset padding { get; set; }
        public GUIStyleState normal { get; } = new GUIStyleState();
    }
}
