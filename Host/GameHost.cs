using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;

namespace Host
{
    // The engine's part of a run: starts a scene, runs frames at a steady rate, and carries out the
    // typed commands that stand for the player's touches and keys. Tests start the game the same way.
    public static class GameHost
    {
        public const int FramesPerSecond = 30;

        static readonly Stopwatch s_clock = Stopwatch.StartNew();
        static double s_nextFrame;

        // A clean engine with the scenes registered, then the scene (the first one by default) built.
        public static void Start(string scene = Scenes.First)
        {
            EngineHost.Reset();
            Scenes.Register();
            bool byController = Scenes.ByController.TryGetValue(scene, out Assets.Engine.Enums.ControllerState state);
            EngineHost.StartScene(byController ? Scenes.First : scene);
            s_nextFrame = s_clock.Elapsed.TotalSeconds;
            if (byController) StartByController(scene, state);
        }

        // A scene the controller loads itself: the start runs to the main menu, then the controller is
        // put in the scene's state, as the menu's button for it did.
        static void StartByController(string scene, Assets.Engine.Enums.ControllerState state)
        {
            bool atMenu = RunUntil(() =>
            {
                UIMainMenu menu = UnityEngine.Object.FindObjectOfType<UIMainMenu>();
                return menu != null && menu.GetCurrentPageType() == Assets.Engine.Enums.MainMenu.SIGNIN_PAGES.MainMenu;
            }, 60);
            if (atMenu)
                Find("ControllerObject").SendMessage("setState", state);
            else
                Console.Error.WriteLine("Host: the start did not reach the main menu; " + scene + " is not loaded");
        }

        // One frame, waiting for its turn so that frames come FramesPerSecond times a second.
        public static void Frame()
        {
            double wait = s_nextFrame - s_clock.Elapsed.TotalSeconds;
            if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
            s_nextFrame = Math.Max(s_nextFrame, s_clock.Elapsed.TotalSeconds - 1.0) + 1.0 / FramesPerSecond;
            EngineHost.RunFrame();
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count && !EngineHost.QuitRequested; i++) Frame();
        }

        // Runs frames until the condition holds (true) or the seconds pass (false).
        public static bool RunUntil(Func<bool> done, double seconds)
        {
            double end = s_clock.Elapsed.TotalSeconds + seconds;
            while (!done())
            {
                if (s_clock.Elapsed.TotalSeconds > end || EngineHost.QuitRequested) return false;
                Frame();
            }
            return true;
        }

        // The end of the run: every script hears OnApplicationQuit, as when the player closes the app.
        public static void Stop()
        {
            foreach (GameObject root in EngineHost.RootObjects())
                if (root.activeInHierarchy) root.BroadcastMessage("OnApplicationQuit");
        }

        // --- the commands ---

        // The active object at the path ("root/child/...") or with the name, inactive ones passed
        // over; "name#k" is the k-th active one of that name (among its siblings on a path), from 1.
        public static GameObject Find(string path)
        {
            string[] parts = path.Trim('/').Split('/');
            if (parts.Length == 1 && !path.Contains("#")) return GameObject.Find(path);
            IEnumerable<Transform> roots = EngineHost.RootObjects().Select(r => r.transform);
            return Walk(parts.Length == 1 ? roots.SelectMany(Below) : roots, parts, 0);
        }

        static GameObject Walk(IEnumerable<Transform> among, string[] parts, int i)
        {
            string name = parts[i];
            int hash = name.LastIndexOf('#'), k = 0, n = 0;
            if (hash >= 0 && int.TryParse(name.Substring(hash + 1), out k)) name = name.Substring(0, hash);
            foreach (Transform t in among)
            {
                if (t.name != name || !t.gameObject.activeInHierarchy || (k > 0 && ++n != k)) continue;
                GameObject found = i + 1 == parts.Length ? t.gameObject : Walk(t.Cast<Transform>(), parts, i + 1);
                if (found != null || k > 0) return found;
            }
            return null;
        }

        static IEnumerable<Transform> Below(Transform t) => new[] { t }.Concat(t.Cast<Transform>().SelectMany(Below));

        // A tap on the object with the path or name, or on the button whose label shows the caption;
        // otherwise the caption goes to the immediate-mode GUI, whose button reports it next frame.
        public static string Click(string target)
        {
            GameObject go = Find(target) ?? ButtonWithCaption(target);
            if (go != null)
            {
                Vector3 pointer = Input.mousePosition;
                EngineHost.SetMousePosition(ScreenPointOf(go));
                bool took = UICamera.Tap(go);
                EngineHost.SetMousePosition(pointer);
                return took ? "clicked " + PathOf(go) : PathOf(go) + " does not take touches";
            }
            EngineHost.ClickGUI(target);
            return EngineHost.GUIShown.Contains("[" + target + "]") ? "clicked GUI button " + target : "no object or button named " + target + " (sent to the GUI)";
        }

        // A tap on the screen where the 3D object with the path or name shows through the main camera
        // (its collider's middle): the pointer goes there and the touch lands on the layer behind the
        // HUD that takes the world's touches.
        public static string Tap(string target)
        {
            GameObject go = Find(target);
            if (go == null) return "no object " + target;
            Camera camera = Camera.main;
            if (camera == null) return "no main camera";
            Vector3 screen = camera.WorldToScreenPoint(MiddleOf(go));
            if (screen.z <= 0f || screen.x < 0f || screen.y < 0f || screen.x > Screen.width || screen.y > Screen.height)
                return PathOf(go) + " is not in view";
            GameObject layer = Find(Scenes.WorldTouchLayer);
            if (layer == null) return "no world to tap (" + Scenes.WorldTouchLayer + ")";
            EngineHost.SetMousePosition(new Vector3(screen.x, screen.y, 0f));
            return UICamera.Tap(layer) ? "tapped " + PathOf(go) + " at " + (int)screen.x + "," + (int)screen.y : Scenes.WorldTouchLayer + " does not take touches";
        }

        static Vector3 MiddleOf(GameObject go)
        {
            if (go.GetComponents<BoxCollider>().Length > 0) return go.transform.TransformPoint(go.GetComponents<BoxCollider>()[0].center);
            if (go.GetComponents<CapsuleCollider>().Length > 0) return go.transform.TransformPoint(go.GetComponents<CapsuleCollider>()[0].center);
            if (go.GetComponents<CharacterController>().Length > 0) return go.transform.TransformPoint(go.GetComponents<CharacterController>()[0].center);
            return go.transform.position;
        }

        // A finger put on the screen at (x, y) pixels, slid by (dx, dy) and held there for the frames,
        // then lifted: touches the game reads itself, as the joystick does.
        public static void Finger(float x, float y, float dx, float dy, int frames)
        {
            var at = new Vector2(x, y);
            var to = new Vector2(x + dx, y + dy);
            EngineHost.SetTouches(new Touch { fingerId = 0, phase = TouchPhase.Began, position = at });
            Frame();
            for (int i = 0; i < frames && !EngineHost.QuitRequested; i++)
            {
                EngineHost.SetTouches(new Touch { fingerId = 0, phase = TouchPhase.Moved, position = to });
                Frame();
            }
            EngineHost.SetTouches(new Touch { fingerId = 0, phase = TouchPhase.Ended, position = to });
            Frame();
        }

        // A finger put down on the object with the path or name where it shows (its place under its
        // root, in pixels from the screen's middle), slid by (dx, dy) pixels (y up) a few pixels a
        // frame, the pointer going with it, and lifted there.
        public static string Drag(string target, float dx, float dy)
        {
            GameObject go = Find(target);
            if (go == null) return "no object " + target;
            Vector3 at = ScreenPointOf(go);
            EngineHost.SetMousePosition(at);
            string from = PathOf(go) + " from " + (int)at.x + "," + (int)at.y;
            int steps = Math.Max(1, (int)Math.Ceiling(Math.Max(Math.Abs(dx), Math.Abs(dy)) / 10f));
            bool took = UICamera.Drag(go, new Vector2(dx, dy), steps, step =>
            {
                at = new Vector3(at.x + step.x, at.y + step.y, 0f);
                EngineHost.SetMousePosition(at);
                Frame();
            });
            return took ? "dragged " + from + " to " + (int)at.x + "," + (int)at.y : PathOf(go) + " does not take touches";
        }

        // A drag that ends where the other object shows (a panel: the middle of its shown area).
        public static string DragOnto(string target, string onto)
        {
            GameObject go = Find(target), other = Find(onto);
            if (go == null || other == null) return "no object " + (go == null ? target : onto);
            Vector3 to = ScreenPointOf(other);
            foreach (UIPanel panel in other.GetComponents<UIPanel>())
                to += new Vector3(panel.finalClipRegion.x, panel.finalClipRegion.y, 0f);
            Vector3 delta = to - ScreenPointOf(go);
            return Drag(target, delta.x, delta.y);
        }

        // Where a UI object shows: its place under its root in pixels from the screen's middle (y up).
        static Vector3 ScreenPointOf(GameObject go)
        {
            Vector3 at = go.transform.root.InverseTransformPoint(go.transform.position);
            return new Vector3(at.x + Screen.width / 2f, at.y + Screen.height / 2f, 0f);
        }

        // A finger put down on (pressed) or lifted from the object with the path or name: a held button.
        public static string Press(string target, bool pressed)
        {
            GameObject go = Find(target);
            if (go == null) return "no object " + target;
            return UICamera.Press(go, pressed) ? (pressed ? "pressed " : "released ") + PathOf(go) : PathOf(go) + " does not take touches";
        }

        // Types the text into the input at the path and submits it.
        public static string Type(string path, string text)
        {
            GameObject go = Find(path);
            if (go == null) return "no object " + path;
            return UICamera.Type(go, text, true) ? "typed into " + PathOf(go) : PathOf(go) + " does not take input";
        }

        public static string Key(string keyName)
        {
            if (!Enum.TryParse(keyName, true, out KeyCode key)) return "no key " + keyName;
            EngineHost.PressKey(key);
            return "pressed " + key;
        }

        // The active objects, indented, with each label's and screen text's text and each input's value, and the
        // immediate-mode GUI's captions of the last frame.
        public static string Show()
        {
            var sb = new StringBuilder();
            foreach (GameObject root in EngineHost.RootObjects())
                if (root.activeInHierarchy) ShowTree(sb, root.transform, 0);
            if (EngineHost.GUIShown.Count > 0) sb.AppendLine("GUI: " + string.Join(" ", EngineHost.GUIShown));
            return sb.ToString();
        }

        // One typed command; returns what it prints, or null for quit.
        public static string Execute(string line)
        {
            line = line.Trim();
            int space = line.IndexOf(' ');
            string verb = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            switch (verb)
            {
                case "":
                    return "";
                case "click":
                    return Click(rest);
                case "press":
                    return Press(rest, true);
                case "release":
                    return Press(rest, false);
                case "type":
                    // The text as given; in quotes it keeps its spaces and may be empty.
                    int cut = rest.IndexOf(' ');
                    string text = cut < 0 ? "" : rest.Substring(cut + 1);
                    if (text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"') text = text.Substring(1, text.Length - 2);
                    return cut < 0 ? "usage: type <object path> <text>" : Type(rest.Substring(0, cut), text);
                case "drag":
                    int onto = rest.IndexOf(" onto ");
                    if (onto > 0) return DragOnto(rest.Substring(0, onto), rest.Substring(onto + 6));
                    string[] d = rest.Split(' ');
                    if (d.Length < 3 || !float.TryParse(d[d.Length - 2], out float ddx) || !float.TryParse(d[d.Length - 1], out float ddy))
                        return "usage: drag <object path> <dx> <dy>, drag <object path> onto <object path>";
                    return Drag(string.Join(" ", d, 0, d.Length - 2), ddx, ddy);
                case "key":
                    return Key(rest);
                case "tap":
                    return Tap(rest);
                case "finger":
                    string[] f = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (f.Length != 5 || !float.TryParse(f[0], out float fx) || !float.TryParse(f[1], out float fy) || !float.TryParse(f[2], out float fdx) ||
                        !float.TryParse(f[3], out float fdy) || !int.TryParse(f[4], out int fn))
                        return "usage: finger <x> <y> <dx> <dy> <frames>";
                    Finger(fx, fy, fdx, fdy, fn);
                    return "";
                case "frames":
                    if (!int.TryParse(rest, out int n)) return "usage: frames <n>";
                    Frames(n);
                    return "";
                case "show":
                    return Show();
                case "quit":
                    return null;
                default:
                    return "commands: click <object path or caption>, press <object path>, release <object path>, type <object path> <text>, key <KeyCode>, " +
                        "drag <object path> <dx> <dy> (or onto <object path>), tap <3D object path>, finger <x> <y> <dx> <dy> <frames>, frames <n>, show, quit";
            }
        }

        // Runs frames steadily while carrying out the commands read from the input, one between
        // frames, until quit, the end of the input, or the game quitting.
        public static void Run(TextReader input, TextWriter output)
        {
            var commands = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                for (string line = input.ReadLine(); line != null; line = input.ReadLine()) commands.Add(line);
                commands.Add("quit");
            }) { IsBackground = true };
            reader.Start();
            while (!EngineHost.QuitRequested)
            {
                if (commands.TryTake(out string line))
                {
                    string said = Execute(line);
                    if (said == null) break;
                    if (said.Length > 0) output.WriteLine(said.TrimEnd());
                    output.Flush();
                }
                Frame();
            }
        }

        // --- reading the scene ---

        static void ShowTree(StringBuilder sb, Transform t, int depth)
        {
            GameObject go = t.gameObject;
            sb.Append(' ', depth * 2).Append(go.name);
            foreach (UILabel label in go.GetComponents<UILabel>()) sb.Append(" \"").Append(label.text).Append('"');
            foreach (UIInput input in go.GetComponents<UIInput>()) sb.Append(" [input \"").Append(input.value).Append("\"]");
            foreach (UIToggle toggle in go.GetComponents<UIToggle>()) sb.Append(toggle.value ? " [on]" : " [off]");
            foreach (GUIText text in go.GetComponents<GUIText>()) sb.Append(" \"").Append(text.text).Append('"');
            sb.AppendLine();
            for (int i = 0; i < t.childCount; i++)
                if (t.GetChild(i).gameObject.activeInHierarchy) ShowTree(sb, t.GetChild(i), depth + 1);
        }

        // For an active label showing the caption: a check box or collider beside it (a list row's
        // own button), else the nearest object at or above it that takes a touch.
        static GameObject ButtonWithCaption(string caption)
        {
            foreach (UILabel label in UnityEngine.Object.FindObjectsOfType<UILabel>())
            {
                if (!string.Equals(label.text?.Trim(), caption, StringComparison.OrdinalIgnoreCase)) continue;
                if (label.transform.parent != null)
                    foreach (Transform beside in label.transform.parent)
                        if (beside.gameObject.activeInHierarchy && (beside.GetComponents<UIToggle>().Length > 0 || beside.GetComponents<Collider>().Length > 0))
                            return beside.gameObject;
                for (Transform t = label.transform; t != null; t = t.parent)
                {
                    if (t.GetComponents<UIButton>().Length > 0 || t.GetComponents<UIToggle>().Length > 0 ||
                        t.GetComponents<UIEventListener>().Length > 0 || t.GetComponents<Collider>().Length > 0)
                        return t.gameObject;
                }
                return label.gameObject;
            }
            return null;
        }

        static string PathOf(GameObject go)
        {
            string path = go.name;
            for (Transform t = go.transform.parent; t != null; t = t.parent) path = t.gameObject.name + "/" + path;
            return path;
        }
    }
}
