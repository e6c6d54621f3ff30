// Part of the stand-in for the UnityEngine engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // The host's side of the engine (not engine API): scenes, the frame loop, input, and what the
    // game asked of the outside world.
    public static class EngineHost
    {
        // URLs the game opened (Application.OpenURL).
        public static readonly List<string> OpenedUrls = new List<string>();

        // Set when the game called Application.Quit.
        public static bool QuitRequested;

        // Exceptions thrown by the game's messages; the engine reports them and goes on.
        public static readonly List<Exception> Errors = new List<Exception>();

        // Registers a root object of the scene, named rootName, carrying the components.
        public static void RegisterScene(string scene, string rootName, params Type[] rootComponents)
        {
            if (!Engine.s_scenes.TryGetValue(scene, out var roots))
            {
                Engine.s_scenes[scene] = roots = new List<(string, Type[])>();
                Engine.s_sceneOrder.Add(scene);
            }
            roots.Add((rootName, rootComponents));
        }

        // A saved reference of the scripts on blank objects named objectName: their field refers to the
        // object at the path below (or its component of the field's type) instead of a blank child
        // named after the field, so several fields can share one object as in the saved prefab.
        public static void RegisterReference(string objectName, string field, string path) => Engine.s_references[(objectName, field)] = path;

        // Registers a root object of the scene named after the scene.
        public static void RegisterScene(string scene, params Type[] rootComponents) => RegisterScene(scene, scene, rootComponents);

        // Builds the first scene (its blank roots with their components, which wake at once).
        public static void StartScene(string scene) => Engine.BuildScene(scene);

        // One frame: Start of new scripts, FixedUpdate, Update, Invoke timers, coroutines, LateUpdate,
        // OnGUI, end-of-frame coroutines, destruction, level loads.
        public static void RunFrame() => Engine.RunFrame();

        // Destroys every object and clears the engine's state, for a clean start.
        public static void Reset()
        {
            Engine.Reset();
            Resources.Reset();
            PlayerPrefs.Reset();
            Shader.Reset();
            GUI.Reset();
            Input.Reset();
            Physics.Reset();
            Time.Reset();
            OpenedUrls.Clear();
            Errors.Clear();
            QuitRequested = false;
            Application.s_loadedLevelName = "";
            CrashReport.Watch();
        }

        // --- input for the next frame ---

        public static void PressKey(KeyCode key) => Input.s_keys.Add(key);
        public static void SetMousePosition(Vector3 position) => Input.s_mousePosition = position;
        public static void SetTouches(params Touch[] touches) => Input.s_touches = touches;
        public static void ClickGUI(string caption) => GUI.s_clicks.Add(caption);

        public static void SetScreen(int width, int height)
        {
            Screen.s_width = width;
            Screen.s_height = height;
        }

        // --- reading the scene ---

        public static IEnumerable<GameObject> RootObjects() => Engine.Roots();

        // The captions the immediate-mode GUI showed in the last frame (buttons in brackets).
        public static IList<string> GUIShown => GUI.s_lastShown.AsReadOnly();

        internal static void ReportException(Exception e)
        {
            Errors.Add(e);
            Console.Error.WriteLine("Exception in a script: " + e);
        }
    }
}
