using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace Host
{
    // The scenes and prefabs the game loads, as the engine would load them from the project: each
    // scene's roots by name, the objects under a root or in a prefab that the game finds by name
    // (made before the scripts wake), and the project's scripts they carry. Read off the game's code: the objects it
    // finds with GameObject.Find, the scripts it finds with FindObjectOfType, who sets CGame.Instance.
    public static class Scenes
    {
        // The first scene: the one the engine starts with.
        public const string First = "Controller";

        internal static readonly Dictionary<string, string[]> s_children = new Dictionary<string, string[]>();

        public static void Register()
        {
            s_children.Clear();

            // CController runs the start; the ad handler is found by name (its own children are made
            // when the controller looks them up).
            Root(First, "ControllerObject", null, "CController");
            Root(First, "NativeXHandler", null, "NativeXHandler");

            // The menu's background scene: the zone with its camera path, which the menu and the
            // character pages find by name.
            foreach (string scene in new[] { "3dscene", "3dscene_LowEnd" })
                Root(scene, "ZoneRoot", new[] { "Cameras/Camera_Movement", "Cameras/MainMenuCamera" }, "MenuBackgroundControl");

            // The menu (ScreenController instantiates it once the menu scene is in): UIMainMenu finds
            // its widgets by name and wires the buttons among its children; in its Awake it
            // instantiates the character select and create pages, which find theirs by name.
            Prefab("prefabs/pages/UIMainMenu", new[] { "UIMainMenuPanel", "container", "btnAlert", "btnEditor", "btnContinue", "btnSignIn", "btnTouch" }, "UIMainMenu");
            var select = new List<string> { "2D UI", "labelHeadings", "lblHeadings", "lblArea", "lblName", "lblLevelClass", "detailsRoot", "btnCreate", "btnLeftArrow", "btnRightArrow", "btnWorldSelect", "btnZoom" };
            for (int i = 0; i < 5; i++)
                select.AddRange(new[] { "btnChar" + i, "btnChar" + i + "Back", "btnChar" + i + "Camera", "btnDeleteChar" + i });
            Prefab("prefabs/pages/UICharacterSelect", select.ToArray(), "CharacterSelect");
            Prefab("prefabs/pages/UICharacterCreate", null, "CharacterCreate");

            // The game, loaded over the menu: CGame sets CGame.Instance and finds the controller and
            // its object roots by path; the HUD finds its four screens by type and its widgets by
            // name; the context menu is kept by name.
            Root("Game", "GameController", new[] { "Game Objects/Mobs and Players", "Game Objects/Zone Objects", "Game Objects/Collectables", "Game Objects/Damage" }, "CGame");
            Root("Game", "Hud", new[] { "LatencyInd", "optionsBackground", "pnlHud", "pnlLeftButtons", "btnOptions", "btnSocial", "btnChat", "btnEmotes", "lblTimer", "lblCountdownToStart" },
                 "HUDOptionsScreen", "HUDSocialScreen", "HUDEmotesScreen", "HUDChatScreen", "GameHUD");
            Root("Game", "Switch", null);

            // The zones of the zone list ("id;name;title" lines): each has its ZoneRoot and its light.
            TextAsset zones = Resources.Load<TextAsset>("zone_names");
            if (zones != null)
                using (var reader = new StringReader(zones.text))
                    for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
                    {
                        string id = line.Split(';')[0].Trim();
                        if (id.Length == 0) continue;
                        Root("Zone" + id, "ZoneRoot", null);
                        Root("Zone" + id, "Directional light", null, "Light");
                    }

            // The model viewer: DressUp finds its cameras, light, character root, and its template
            // with the labels and slider; its buttons are among its own children.
            Root("Dressup", "Camera", null, "UICamera");
            Root("Dressup", "Main Camera", null, "Camera");
            Root("Dressup", "Directional light", null, "Light");
            Root("Dressup", "CharacterRoot", null);
            Root("Dressup", "Dressup", new[] { "lblSelectModel", "lblSelectAnimation", "lblSelectItem", "lblSelectEquipment", "lblPauseAnimation", "sliderAnimation", "lblSlider" }, "DressUp");

            // The ad test screens.
            Root("TestUI", "TestUI", null, "TestUI");
            Root("SuperSonicAdsGUI", "SuperSonicAdsGUI", null, "SuperSonicAdsGUI");

            // The content pages (issue 17). The quest log finds its panels and labels under itself; the
            // help page finds its body and line by name anywhere; the in-game options page activates its
            // panel and then finds every group, slider, check box and button by name.
            Prefab("prefabGUIs/UI Root - Quests", new[] { "QuestCamera", "btnBack", "pnlLeft", "left Scrollbar", "pnlRight/lblTitle", "pnlRight/lblBody", "pnlRight/lineBreak1", "pnlRight/lineBreak2", "right Scrollbar" }, "CUI_QuestPage");
            Prefab("prefabs/pages/HelpPage", new[] { "HelpCamera", "btnBack", "pnlLeft", "scrollLeft", "pnlRight/lblTitle", "pnlRight/lblBody", "pnlRight/line break", "scrollRight" }, "CUI_HelpPage");
            var options = new List<string> { "GamesOptionsCamera", "GameOptionsPanel/MainBackground", "GameOptionsPanel/scrollbar", "GameOptionsPanel/lblBuildVersion", "GameOptionsPanel/lblServerTime" };
            foreach (string button in new[] { "btnBack", "btnHelp", "btnMainMenu", "btnApply", "cbAudio", "cbGameplay", "cbGraphics", "cbNotify", "cbChat" })
                options.Add("GameOptionsPanel/MainButtons/" + button);
            foreach (string widget in new[] { "sbDrawDistance", "sbDetailDistance", "cbLowMemory", "cbPlayerImpostors", "cbGraphicImpostor", "scrollGraphics" })
                options.Add("GameOptionsPanel/MenuGraphics/" + widget);
            foreach (string widget in new[] { "sbCameraSense", "cbAutoAttack", "cbInvertX", "cbInvertY", "cbPreventCancelAttacks", "cbFilterOtherPlayers", "cbShowNames", "cbShowSymbols", "cbTutorialOn", "cbGuidenceArrowOn", "cbFastLoginTransitions", "sbNameSize" })
                options.Add("GameOptionsPanel/MenuGameplay/" + widget);
            foreach (string widget in new[] { "sbMusicVolume", "cbMusicOn", "cbPlayFootsteps", "cbSoundOn" })
                options.Add("GameOptionsPanel/MenuAudio/" + widget);
            foreach (string widget in new[] { "cbDeviceNotify", "cbEmailNotify" })
                options.Add("GameOptionsPanel/MenuNotify/" + widget);
            foreach (string widget in new[] { "scrollChat", "sbChatTextScale", "cbProfanityFilter", "cbShowShouts", "cbShowGeneral", "cbShowClan", "cbShowGroup", "cbShowSystem", "cbShowWhispers", "btnRestoreAllToDefault" })
                options.Add("GameOptionsPanel/MenuChat/" + widget);
            foreach (string channel in new[] { "General", "Group", "Clan", "Shout", "WhisperOutgoing", "WhisperIncoming", "System" })
                options.Add("GameOptionsPanel/MenuChat/btn" + channel + "/lbl" + channel);
            foreach (string widget in new[] { "sbRed", "sbGreen", "sbBlue", "lblDisplayColor", "btnApplyColorChange", "btnRevertChanges", "btnCloseColorMenu" })
                options.Add("GameOptionsPanel/MenuColor/" + widget);
            Prefab("prefabs/pages/GameOptionsPage", options.ToArray(), "CUI_GameOptionsPage");
        }

        static void Root(string scene, string rootName, string[] children, params string[] scripts)
        {
            var types = new List<Type>();
            if (children != null)
            {
                s_children[rootName] = children;
                types.Add(typeof(SceneContent));
            }
            types.AddRange(Scripts(scene, scripts));
            EngineHost.RegisterScene(scene, rootName, types.ToArray());
        }

        // A prefab with no file loads as a blank template: its children and scripts are put on the
        // template, so each copy the game instantiates carries them (a template's scripts wake in
        // the copies only).
        static void Prefab(string path, string[] children, params string[] scripts)
        {
            var template = (GameObject)Resources.Load(path);
            if (children != null)
                foreach (string child in children) template.transform.Find(child);
            foreach (Type t in Scripts(path, scripts)) template.AddComponent(t);
        }

        static IEnumerable<Type> Scripts(string where, string[] names)
        {
            foreach (string name in names)
            {
                Type t = Script(name);
                if (t != null) yield return t;
                else Console.Error.WriteLine("Host: " + name + " is not in the build; " + where + " goes without it");
            }
        }

        // The component class of the name: the game's own (its scripts are mostly internal), or one of
        // the stand-ins for the engine and the libraries.
        static Type Script(string name)
        {
            foreach (Assembly a in new[] { Assembly.Load("Game"), typeof(GameObject).Assembly })
                foreach (Type t in a.GetTypes())
                    if (t.Name == name && typeof(Component).IsAssignableFrom(t)) return t;
            return null;
        }
    }

    // Makes the objects under a scene root that the game finds by name, before the root's scripts wake.
    sealed class SceneContent : MonoBehaviour
    {
        void Awake()
        {
            if (Scenes.s_children.TryGetValue(name, out string[] paths))
                foreach (string path in paths) transform.Find(path);
        }
    }
}
