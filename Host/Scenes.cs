using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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

        // Scenes the controller loads itself in a state of its own (their scripts use the controller's
        // managers): the scene argument starts the controller and puts it in that state.
        public static readonly Dictionary<string, Assets.Engine.Enums.ControllerState> ByController = new Dictionary<string, Assets.Engine.Enums.ControllerState>
        {
            { "Dressup", Assets.Engine.Enums.ControllerState.Dressup },
        };

        internal static readonly Dictionary<string, string[]> s_children = new Dictionary<string, string[]>();
        internal static readonly Dictionary<string, List<ButtonMessage.Entry>> s_buttonMessages = new Dictionary<string, List<ButtonMessage.Entry>>();
        internal static readonly Dictionary<string, Type[]> s_childScripts = new Dictionary<string, Type[]>();
        internal static readonly Dictionary<string, string> s_tags = new Dictionary<string, string>();

        // The layer behind the HUD that takes the touches on the 3D world (Host's tap lands there).
        public const string WorldTouchLayer = "Hud/m_clickableLayer";

        public static void Register()
        {
            s_children.Clear();
            s_buttonMessages.Clear();
            s_childScripts.Clear();
            s_tags.Clear();

            // The project's physics settings: the player's collision layer (17) passes through the tap
            // targets' boxes (layer 11: items on the ground, mobs, other players), as a pick up needs
            // the player within 1 of the item's middle, closer than the boxes would let him come.
            Physics.IgnoreLayerCollision(17, 11);

            // CController runs the start; the ad handler is found by name (its own children are made
            // when the controller looks them up).
            // The frame-rate readout is one of the controller's overlays, so it lasts the whole run; it
            // finds the controller by name and draws with its own GUIText.
            Root(First, "ControllerObject", new[] { "HUDFPS" }, "CController");
            ChildScripts("ControllerObject/HUDFPS", "GUIText", "HUDFPS");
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
            // Its class and gender toggles sit on the class page, which it shows and hides.
            foreach (string toggle in new[] { "m_chkSelectWarrior", "m_chkSelectRogue", "m_chkSelectRanger", "m_chkSelectMage", "m_chkSelectDruid", "m_chkFemale", "m_chkMale" })
                EngineHost.RegisterReference("UICharacterCreate", toggle, "classSelectPage/" + toggle);
            Prefab("prefabs/pages/UICharacterCreate", null, "CharacterCreate");
            // The select page's buttons report to its buttonPressed through the prefab's button messages.
            var selectButtons = new List<string> { "btnPlay", "btnCreate", "btnBack", "btnLeftArrow", "btnRightArrow", "btnWorldSelect", "btnOptions",
                "btnRegisterNow", "btnRegisterLater", "btnOffScreenPress", "btnOffDeleteScreenPress", "btnDeleteBack" };
            for (int i = 0; i < 5; i++)
                selectButtons.AddRange(new[] { "btnChar" + i, "btnDeleteChar" + i });
            ButtonMessages("UICharacterSelect", "buttonPressed", null, selectButtons.ToArray());

            // The menu's sub-pages (UIMainMenu.changeToPage instantiates them by path): each page's
            // script finds its panel, buttons and inputs by name, under the page or scene-wide.
            Prefab("prefabs/pages/UISignIn", new[] { "UISignInPanel", "imgTitle", "btnBack", "btnOptions", "btnSignIn", "inptUsername", "inptPassword", "chkRememberPassword" }, "UISignIn");
            Prefab("prefabs/pages/UIOptions", new[] { "UIOptionsPanel", "Options", "btnBack", "btnForgottenPassword", "btnRegisterAccount", "btnSignIn", "btnGraphics",
                "btnChangeEmail", "btnChangePassword", "btnRegisterEmail", "btnCharacterStuck", "WarningPopup/lblWarning", "WarningPopup/btnRegisterNow", "WarningPopup/btnContinue",
                "Graphics", "btnGraphicsBack", "btnApply", "cbLowMemory", "cbPlayerImpostors", "cbGraphicImpostor", "CharacterStuck/btnCharacterStuckBack", "CharacterStuck/btnReset" }, "UIOptions");
            Prefab("prefabs/pages/UIAccountCreate", new[] { "UIAccountCreatePanel", "lblTitle", "btnBack", "btnCreateAccount", "btnRegisterFacebook", "chkSound", "chkHidePassword",
                "txtUsername", "txtPassword", "txtConfirmPassword" }, "AccountCreate");
            Prefab("prefabs/pages/UIResetPassword", new[] { "UIResetPasswordPanel", "btn_back", "btn_password", "txtUsername", "txtEmail" }, "ResetPassword");
            Prefab("prefabs/pages/UIChangePassword", new[] { "Panel", "chkHidePassword", "btn_back", "btn_change", "txtCurrentPass", "txtNewPass", "txtConfirmPass" }, "ChangePassword");
            Prefab("prefabs/pages/UIRegisterEmail", new[] { "UIRegisterEmailPanel", "btn_back", "btn_email", "txtEmail" }, "RegisterEmail");
            Prefab("prefabs/pages/UIWorldSelect", new[] { "UIWorldSelectPanel", "btnBack", "pnlWorlds" }, "CUI_WorldSelect");

            // The game, loaded over the menu: CGame sets CGame.Instance and finds the controller and
            // its object roots by path; the HUD finds its four screens by type and its widgets by
            // name; the context menu is kept by name.
            Root("Game", "GameController", new[] { "Game Objects/Mobs and Players", "Game Objects/Zone Objects", "Game Objects/Collectables", "Game Objects/Damage" }, "CGame");
            // The switch HUD (SwitchHud) with the chat box (CInGameTextBox), found by name.
            Root("Game", "Switch", new[] { "Switch Camera/pnlTopMenu/btnChatSwitch", "Switch Camera/pnlTopMenu/btnOptionsSwitch", "Switch Camera/pnlTopMenu/btnSocialSwitch",
                "Switch Camera/pnlChatToggle/btnChatToggle", "Switch Camera/pnlChatToggle/btnChatSwitchToggle", "Switch Camera/pnlBlackOverlay", "Switch Camera/imgHUDMail",
                "Switch Camera/chatRoot/pnlChatHistory", "Switch Camera/chatRoot/pnlClippedChatWindow/txtClippedChat", "Switch Camera/chatRoot/imgHudTextbox",
                "Switch Camera/chatInput", "Switch Camera/floatingTextRoot/lblFloatingText" });
            // The HUD's four menus are panels of their own under it, each with its script; their
            // buttons call the script's ...Pressed methods, as the HUD's own buttons call GameHUD's.
            ChildScripts("Hud/pnlHud/pnlOptionsMenu", "HUDOptionsScreen");
            ChildScripts("Hud/pnlHud/pnlSocialMenu", "HUDSocialScreen");
            ChildScripts("Hud/pnlHud/pnlEmotesMenu", "HUDEmotesScreen");
            ChildScripts("Hud/pnlHud/pnlChatMenu", "HUDChatScreen");
            Root("Game", "Hud", new[] { "Hud Camera", "LatencyInd", "optionsBackground", "pnlHud", "pnlLeftButtons", "btnOptions", "btnSocial", "btnChat", "btnEmotes", "lblTimer", "lblCountdownToStart",
                "objNotifyLevel", "objNotifySocial", "pnlHud/pnlOptionsMenu", "pnlHud/pnlSocialMenu", "pnlHud/pnlEmotesMenu", "pnlHud/pnlChatMenu" }, "GameHUD");
            Presses("Hud", null, "btnOptions=OptionsPressed", "btnSocial=SocialPressed", "btnChat=ChatPressed", "btnEmotes=EmotesPressed", "optionsBackground=OptionsBackgroundPressed");
            Presses("Hud", "Hud/pnlHud/pnlOptionsMenu", "inventoryButton=InventoryPressed", "btnStats=StatsPressed", "abilitiesButton=AbilitiesPressed", "questsButton=QuestsPressed",
                "skillsButton=SkillsPressed", "btnItemShop=ItemShopPressed", "btnSupport=SupportPressed", "mapButton=MapPressed", "btnGameOptions=OptionsPressed",
                "btnNativeX=NativeXPressed", "btnSpecialOffers=SpecialOffersPressed", "btnSupersonic=SupersonicPressed");
            Presses("Hud", "Hud/pnlHud/pnlSocialMenu", "btnArea=AreaPressed", "btnClan=ClanPressed", "btnFriends=FriendsPressed", "btnGroup=GroupPressed",
                "btnOnlineRankings=OnlineRankingsPressed", "btnLeaderboards=LeaderboardsPressed", "btnAchievements=AchievementsPresssed", "btnSocialNetworking=SocialNetworkingPressed");
            Presses("Hud", "Hud/pnlHud/pnlEmotesMenu", "btnWave=WavePressed", "btnBow=BowPressed", "btnBlowKiss=BlowKissPressed", "btnCheer=CheerPressed", "btnSad=SadPressed",
                "btnJump=JumpPressed", "btnSalute=SalutePressed", "btnNo=NoPressed", "btnRollDice=RollDicePressed", "btnTapDance=TapDancePressed");
            Presses("Hud", "Hud/pnlHud/pnlChatMenu", "btnSay=SayPressed", "btnShout=ShoutPressed", "replyButton=ReplyPressed", "groupButton=GroupPressed", "clanButton=ClanPressed");

            // The world under the HUD: a tap on the HUD's clickable layer picks what is under the
            // pointer (GameHUD.ScreenPressed). The game's camera rig: the holder carries the camera
            // controller that keeps it behind the player, and the main camera below it.
            Presses("Hud", null, "m_clickableLayer=ScreenPressed");
            // The action button (attack, talk, inspect or pick up the target) reports to its own script.
            Presses("Hud", "Hud/m_actionButton", "m_actionButton=Pressed");
            EngineHost.RegisterReference("GameController", "m_cameraController", "m_gameCameraHolder");
            EngineHost.RegisterReference("GameController", "m_gameCamera", "m_gameCameraHolder/Main Camera");
            Tag("GameController/m_gameCameraHolder/Main Camera", "MainCamera");

            // The zones of the zone list ("id;name;title" lines): each has its ZoneRoot with its ground
            // (the level the server's positions stand on) and its light.
            ChildScripts("ZoneRoot/Ground", "ZoneGround");
            TextAsset zones = Resources.Load<TextAsset>("zone_names");
            if (zones != null)
                using (var reader = new StringReader(zones.text))
                    for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
                    {
                        string id = line.Split(';')[0].Trim();
                        if (id.Length == 0) continue;
                        Root("Zone" + id, "ZoneRoot", new[] { "ZonePoints", "Ground" });
                        Root("Zone" + id, "Directional light", null, "Light");
                    }

            WorldPages();

            // The social pages (CGame.setNextScreen instantiates them by path): each script finds its
            // widgets by name, some scene-wide; the social list's rows and page-number box are
            // prefabs of their own; the offer-wall popup comes from the server (NetworkManager).
            Prefab("prefabs/pages/SocialPage", new[] { "SocialCamera", "pnlMain", "lblBanner", "ButtonHolder", "imgScrollBack", "pnlScrolling", "objScrollBar", "scrollSocial",
                "btnAddFriend", "btnRemoveFriend", "btnBlock", "btnUnblock", "btnInviteGroup", "btnLeaveGroup", "btnCreateClan", "btnInviteClan", "btnLeaveClan", "btnPromote", "btnDemote",
                "btnTrade", "btnWhisper", "btnBack", "btnClanMessage", "lblClanName", "lblClanOnline", "pnlCreateClanInput", "lblInsertClan", "inputInsertClan",
                "pnlClanMessage", "btnConfirm", "btnWriteMessage", "inputMessage", "lblMessage", "lblEmpty" }, "CUI_Social");
            // The clan-name label is the text the name input shows (the page reads the label).
            InputLabel.Register("prefabs/pages/SocialPage", "SocialPage", "inputInsertClan", "lblInsertClan");
            Prefab("prefabs/tmpSocialItem", null, "tmpSocialItem");
            Prefab("prefabs/pnlNumBox", null, "UI_NumBox");
            Prefab("prefabs/pages/SupportRequest", new[] { "SupportRequestCamera", "btnBack", "btnSend", "lblSubject", "lblMain", "imgTitle" }, "CUI_SupportRequest");
            // The subject and body are text fields (the page reads their inputs' values when sending).
            foreach (string field in new[] { "lblSubject", "lblMain" })
                ((GameObject)Resources.Load("prefabs/pages/SupportRequest")).transform.Find(field).gameObject.AddComponent<UIInput>();
            Prefab("prefabs/pages/SocialNetworkPage", new[] { "SocialNetworkCamera", "btnBack", "btnLogin", "btnLogout", "chkFacebook", "chkTwitter", "txtTwitterInput",
                "pnlMenuFacebook", "chkPostFacebook", "LoggedInFacebook", "btnPost", "btnLike", "btnViewFacebook", "pnlMenuTwitter", "chkTweetTwitter", "LoggedInTwitter",
                "btnFollow", "btnTweet" }, "CUI_SocialNetwork");
            Prefab("Prefabs/OfferwallPopup", new[] { "btnExit", "btnNativeXOfferwall", "btnSupersonicOfferwall" }, "OfferwallPopup");
            // The examine page (another player selected, then the action button): ExamineHUD finds its
            // cameras, panels, labels and the social buttons by name, the character camera under itself,
            // and hooks up the buttons under it as it wakes.
            Prefab("prefabs/pages/ExamineHUD", new[] { "BackgroundCamera", "ForegroundCamera", "ForegroundAnchor", "Character Camera", "btnBack", "pnlLeft",
                "chkEquipment", "chkFashion", "chkJewellery", "btnZoomIn", "btnZoomOut", "imgEquipmentOverlay", "objZoom", "imgBackgroundOverlay", "pnlRight",
                "btnAddFriend", "btnBlock", "btnDemote", "btnDuel", "btnGroup", "btnInviteClan", "btnLeaveGroup", "btnRemoveFriend", "btnTrade", "btnUnblock",
                "btnWhisper", "lblName", "lblRank", "lblLevel" }, "ExamineHUD");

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

            // The developers' test scenes: each script on its own root (the fly camera on a camera).
            Root("memtest", "memtest", null, "memtest");
            Root("testscript", "testscript", null, "testscript");
            Root("FlyCamera", "Main Camera", null, "Camera", "FlyCamera");
            // The in-game god-mode camera (key g) is the same fly camera.
            Prefab("prefabs/GodModeCamera", null, "Camera", "FlyCamera");
            // The content pages. The quest log finds its panels and labels under itself; the
            // help page finds its body and line by name anywhere; the in-game options page finds its back
            // and help buttons under itself, activates its panel and then finds every group, slider,
            // check box and button by name.
            Prefab("prefabGUIs/UI Root - Quests", new[] { "QuestCamera", "btnBack", "pnlLeft", "left Scrollbar", "pnlRight/lblTitle", "pnlRight/lblBody", "pnlRight/lineBreak1", "pnlRight/lineBreak2", "right Scrollbar" }, "CUI_QuestPage");
            Presses("QuestPage", null, "btnBack=buttonPressed");
            Prefab("prefabs/pages/HelpPage", new[] { "HelpCamera", "btnBack", "pnlLeft", "scrollLeft", "pnlRight/lblTitle", "pnlRight/lblBody", "pnlRight/line break", "scrollRight" }, "CUI_HelpPage");
            Presses("HelpPage", null, "btnBack=buttonPressed");
            var options = new List<string> { "GamesOptionsCamera", "btnBack", "btnHelp", "scrollbar", "GameOptionsPanel/MainBackground", "GameOptionsPanel/lblBuildVersion", "GameOptionsPanel/lblServerTime" };
            foreach (string button in new[] { "btnMainMenu", "btnApply", "cbAudio", "cbGameplay", "cbGraphics", "cbNotify", "cbChat" })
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
            // Its check boxes carry their toggles ahead of the click handlers the page adds, so a
            // handler reads the value the click has just set.
            var optionsTemplate = (GameObject)Resources.Load("prefabs/pages/GameOptionsPage");
            foreach (string widget in options)
                if (widget.Substring(widget.LastIndexOf('/') + 1).StartsWith("cb"))
                    optionsTemplate.transform.Find(widget).gameObject.AddComponent<UIToggle>();

            ItemPages();
        }

        // A component a prefab's child carries as the prefab is saved.
        static void PrefabChild(string path, string child, Type component)
        {
            var template = (GameObject)Resources.Load(path);
            template.transform.Find(child).gameObject.AddComponent(component);
        }

        // The item pages, each prefab with the script its loader looks for and the
        // objects the script finds scene-wide by name.
        static void ItemPages()
        {
            Prefab("prefabs/pages/InventoryPage", new[] { "EquipmentAnchor", "Inventory Anchor", "anchorCharBack", "btnSort", "scrollbarAnchorInventory" }, "CUI_Inventory");
            Prefab("prefabs/pnlItemDeletePopup", null, "ItemDeletePopup");
            Prefab("prefabs/objImportantItemPopup", null, "ImportantItemPopup");
            // The item popup's favourite check box is a toggle in the prefab (so it flips before the
            // popup's click handler reads it).
            PrefabChild("Prefabs/pnlPopup", "chkFavourite", typeof(UIToggle));
            PrefabChild("Prefabs/pnlPopup", "Scroll Bar", typeof(UIScrollBar));
            Prefab("prefabs/pages/UIItemShopPage", new[] { "UIItemShopPanel", "buttonContainer", "chkElixirs", "chkGold", "chkItemsUpgrades", "chkPlatinum", "chkPotionsScrolls",
                "lblGold", "lblPlat", "objGold", "objPlat", "pnlShop", "btnBack", "platContainer", "btnHandful", "btnPile", "btnBag", "btnSack",
                "btnBox", "btnChest" }, "CUI_ItemShop");
            // The trade page wires its buttons before it looks them up, so they are the prefab's.
            Prefab("prefabs/pages/TradePage", new[] { "tradeAnchor", "btnBack", "chkArmour", "chkWeapons", "chkOther", "chkReady", "chkTradeReady", "btnAddGold",
                "btnOtherPlayerGold", "btnSort", "objConfirm/btnCancelTrade", "objConfirm/btnConfirmTrade" }, "CUI_Trade");
            PrefabChild("prefabs/pages/TradePage", "chkReady", typeof(UIToggle));
            PrefabChild("prefabs/pages/TradePage", "chkTradeReady", typeof(UIToggle));
            // The merchant's pages (NPC conversation actions SHOP, BANK, MAIL, TOKENVENDOR).
            Prefab("prefabs/pages/ShopPage", new[] { "shopAnchor" }, "ShopPage");
            Prefab("prefabs/pages/BankPage", new[] { "bankAnchor", "btnSortFilterBank", "btnSortFilterInventory" }, "BankPage");
            Prefab("prefabs/pages/TokenVendorPage", new[] { "pnlMain", "pnlRecentlyPurchasedInventory", "pnlShop", "btnBack" }, "TokenVendorPage");
            Prefab("Prefabs/objTokenVendorItem", null, "TokenVendorItem");
            Prefab("Prefabs/pnlTokenVendorItemPopup", new[] { "btnBuy" });
            Prefab("prefabs/pages/UI_MailInbox", new[] { "btnWriteMail", "btnBack" }, "UI_MailInbox");
            Prefab("Prefabs/objMailStub", null, "UI_MailStub");
            Prefab("prefabs/pages/UI_OpenMail", null, "UI_MailOpen");
            Prefab("prefabs/pages/UI_MailCompose", new[] { "UI_MailComposePanel", "btnLeftArrow", "btnRightArrow", "btnSendMessage", "imgStamps", "inptBody", "inptSendTo", "inptSubject",
                "lblGoldAttached", "lblNoOfStampsCost", "lblTitle", "lblTotalStampsAvail", "pnlInput", "pnlSocial", "btnBack", "btnSocial", "chkGoldAttached", "chkItemsAttached" }, "UI_MailCompose");
            Prefab("prefabs/pages/UI_MailConfirm", new[] { "btnOk", "btnCancel" }, "UI_MailConfirm");
            // The mail's attachment box finds its widgets scene-wide (its scroll bars under itself).
            Prefab("prefabs/pnlItemTransferBox", new[] { "img_background", "img_transfer", "chkArmour", "chkOther", "chkWeapons", "btnOk", "btnSort", "pnlInventory",
                "pnlMailInventory" }, "ItemTransferBox");
            Prefab("prefabs/pnlSortInventoryPopup", new[] { "btnCancelSearch", "btnFilterEquipment", "btnFilterSlot", "inptSearch", "pnlButtons", "pnlFilter", "pnlSort" }, "SortInventoryPopup");
        }

        // The character's pages opened from the HUD's options menu (CGame.gotoNextScreen instantiates
        // them by path), the map and the respawn popup. The skills and stats pages hook up
        // the buttons under them as they wake (SetUpButtonManager), so those are made in the prefab;
        // the map and abilities pages and the respawn popup get their buttons' messages.
        static void WorldPages()
        {
            Prefab("prefabs/pages/SkillsPage", new[] { "SkillsCamera", "pnlMain", "pnlLeft", "pnlScrolling", "Scroll Bar", "btnBack", "btnLeftArrow", "btnRightArrow",
                "btnSkills", "btnItems", "btnEquipment", "objSkillPoints", "lblSkillPoints" }, "CUI_SkillsPage");
            Prefab("prefabs/pages/StatsPage", new[] { "StatsCamera", "pnlMain", "LeftPanel", "RightPanel", "XPBarRoot", "MainXPBar", "SegmentXPBar", "btnBack", "btnCommit", "lblCommit",
                "Strength", "btnStrPlus", "btnStrNum", "btnStrMinus", "lblStrVal", "lblStrExt", "Dexterity", "btnDexPlus", "btnDexNum", "btnDexMinus", "lblDexVal", "lblDexExt",
                "Focus", "btnFocPlus", "btnFocNum", "btnFocMinus", "lblFocVal", "lblFocExt", "Vitality", "btnVitPlus", "btnVitNum", "btnVitMinus", "lblVitVal", "lblVitExt",
                "lblName", "lblLevel", "lblAttributePoints", "lblHealth", "lblEnergy", "lblArmour", "lblAttack", "lblDamage", "lblDefence", "lblGold", "lblPlat",
                "lblCarriedItems", "lblEquipedWeight", "lblSigilHealth", "lblSigilEnergy" }, "CUI_Character");
            Prefab("prefabs/pages/AbilityPage", new[] { "AbilityPageCamera", "btnBack", "DragScrollObj", "pnlScrolling", "Scroll Bar", "imgScrollBar", "scrollbarAnchor" }, "CUI_Abilities");
            ButtonMessages("AbilityPage", "buttonPressed", null, "btnBack");
            // The map finds its picture, scrolling area and area button scene-wide; the waypoint and
            // zone link buttons it lays on the map report to it as the map's other buttons do.
            Prefab("prefabs/pages/MapScreen", new[] { "MapCamera", "pnlClipped", "imgMap", "ScrollingArea", "pnlLeft", "leftBackground", "btnOpenAreaPanel", "btnBack" }, "CUI_Map");
            ButtonMessages("MapScreen", "buttonPressed", null, "btnBack", "btnOpenAreaPanel");
            foreach (string button in new[] { "btnZoneLinkT", "btnZoneLinkB", "btnWaypointTL", "btnWaypointT", "btnWaypointTR", "btnWaypointBL", "btnWaypointB", "btnWaypointBR" })
                Prefab("Maps/" + button, new[] { "Background", "Background/Label" }, "ButtonMessageUpwards");
            // The respawn popup is the HUD's template, copied while the player is dead.
            s_children["Hud"] = s_children["Hud"].Union(new[] { "m_resPopupTemplate" }).ToArray();
            ChildScripts("Hud/m_resPopupTemplate", "ButtonMessage");
            Presses("m_resPopupTemplate", null, "btnResurrectWithIdol=ResurrectWithIdolPressed", "btnResurrectAtLeystone=ResurrectAtLeystonePressed");
        }

        // The prefab's or root's button-message components (named by the object's name): a click on one
        // of the named objects below it calls the function on the target (the object itself when null).
        static void ButtonMessages(string objectName, string function, string target, params string[] buttons)
        {
            if (!s_buttonMessages.TryGetValue(objectName, out List<ButtonMessage.Entry> entries))
                s_buttonMessages[objectName] = entries = new List<ButtonMessage.Entry>();
            entries.Add(new ButtonMessage.Entry { Function = function, Target = target, Buttons = buttons });
        }

        // Each "button=Function" pair: a click on the button calls the function on the target's scripts.
        static void Presses(string objectName, string target, params string[] pairs)
        {
            foreach (string pair in pairs)
            {
                string[] parts = pair.Split('=');
                ButtonMessages(objectName, parts[1], target, parts[0]);
            }
        }

        // The tag of the object at the path ("root/child/...") under a scene root.
        static void Tag(string path, string tag)
        {
            s_tags[path] = tag;
            int cut = path.IndexOf('/');
            string root = path.Substring(0, cut), child = path.Substring(cut + 1);
            s_children[root] = s_children.TryGetValue(root, out string[] known) ? known.Union(new[] { child }).ToArray() : new[] { child };
        }

        static void Root(string scene, string rootName, string[] children, params string[] scripts)
        {
            var types = new List<Type>();
            if (children != null)
            {
                // Roots of one name in several scenes (the zones' ZoneRoot) share the list.
                s_children[rootName] = s_children.TryGetValue(rootName, out string[] known) ? known.Union(children).ToArray() : children;
                types.Add(typeof(SceneContent));
            }
            types.AddRange(Scripts(scene, scripts));
            types.Add(typeof(ButtonMessage));
            EngineHost.RegisterScene(scene, rootName, types.ToArray());
        }

        // The scripts a child under a scene root ("root/child") carries.
        static void ChildScripts(string path, params string[] scripts)
        {
            s_childScripts[path] = new List<Type>(Scripts(path, scripts)).ToArray();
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
            template.AddComponent<ButtonMessage>();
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

        // The component class of the name: the game's own (its scripts are mostly internal), one of
        // the stand-ins for the engine and the libraries, or the host's own scene content and stand-ins
        // for editor parts.
        static Type Script(string name)
        {
            foreach (Assembly a in new[] { Assembly.Load("Game"), typeof(GameObject).Assembly, typeof(Scenes).Assembly })
                foreach (Type t in a.GetTypes())
                    if (t.Name == name && typeof(Component).IsAssignableFrom(t)) return t;
            return null;
        }
    }

    // What the editor's button-message components on a page do: a click on a named button under the
    // object sends the function, with the button, to the target's scripts. Hooked up at the object's
    // first frame, once the page's own name is set.
    sealed class ButtonMessage : MonoBehaviour
    {
        internal sealed class Entry
        {
            internal string Function;
            internal string Target;
            internal string[] Buttons;
        }

        void Start()
        {
            if (!Scenes.s_buttonMessages.TryGetValue(name.Replace("(Clone)", ""), out List<Entry> entries)) return;
            foreach (Entry entry in entries)
                foreach (string button in entry.Buttons)
                {
                    // A target under this object ("Root/a/b") is found whether it shows or not; a
                    // button missing from the page is made under its target.
                    Entry e = entry;
                    bool below = e.Target != null && e.Target.StartsWith(name + "/");
                    GameObject target = below ? transform.Find(e.Target.Substring(name.Length + 1))?.gameObject : null;
                    GameObject go = target != null && target.name == button ? target :
                        FindBelow(target != null ? target.transform : transform, button) ?? (target != null ? target.transform : transform).Find(button)?.gameObject;
                    if (go == null) continue;
                    UIEventListener.Get(go).onClick += clicked =>
                    {
                        GameObject to = e.Target == null ? gameObject : below ? target : GameObject.Find(e.Target);
                        if (to != null) to.SendMessage(e.Function, clicked, SendMessageOptions.DontRequireReceiver);
                    };
                }
        }

        static GameObject FindBelow(Transform t, string name)
        {
            for (int i = 0; i < t.childCount; i++)
            {
                Transform child = t.GetChild(i);
                if (child.name == name) return child.gameObject;
                GameObject found = FindBelow(child, name);
                if (found != null) return found;
            }
            return null;
        }
    }

    // A button-message component whose target is the page holding the button: a click sends
    // buttonPressed, with the button, to the scripts above it (the map's waypoints and zone links).
    sealed class ButtonMessageUpwards : MonoBehaviour
    {
        void OnClick()
        {
            for (Transform t = transform.parent; t != null; t = t.parent)
                t.gameObject.SendMessage("buttonPressed", gameObject, SendMessageOptions.DontRequireReceiver);
        }
    }

    // An input whose label the page finds by name beside it: at the page's first frame the label is
    // put under the input, so the input shows its text there, as the prefab has it.
    sealed class InputLabel : MonoBehaviour
    {
        static readonly Dictionary<string, string[]> s_pairs = new Dictionary<string, string[]>();

        internal static void Register(string path, string objectName, string input, string label)
        {
            s_pairs[objectName] = new[] { input, label };
            ((GameObject)Resources.Load(path)).AddComponent<InputLabel>();
        }

        void Start()
        {
            if (!s_pairs.TryGetValue(name.Replace("(Clone)", ""), out string[] pair)) return;
            Transform input = transform.Find(pair[0]), label = transform.Find(pair[1]);
            label.parent = input;
        }
    }

    // Makes the objects under a scene root that the game finds by name, with their scripts, before the
    // root's scripts wake.
    sealed class SceneContent : MonoBehaviour
    {
        void Awake()
        {
            if (Scenes.s_children.TryGetValue(name, out string[] paths))
                foreach (string path in paths)
                {
                    Transform child = transform.Find(path);
                    if (Scenes.s_tags.TryGetValue(name + "/" + path, out string tag)) child.gameObject.tag = tag;
                    if (Scenes.s_childScripts.TryGetValue(name + "/" + path, out Type[] scripts))
                        foreach (Type t in scripts) child.gameObject.AddComponent(t);
                }
        }
    }

    // A zone's ground: the level its objects stand on (y = 0, where the server puts them), a wide flat
    // mesh collider as the zone's terrain would have.
    sealed class ZoneGround : MonoBehaviour
    {
        void Awake()
        {
            var mesh = new Mesh { name = "ground", bounds = new Bounds(new Vector3(0f, -0.5f, 0f), new Vector3(4000f, 1f, 4000f)) };
            gameObject.AddComponent<MeshCollider>().sharedMesh = mesh;
        }
    }
}
