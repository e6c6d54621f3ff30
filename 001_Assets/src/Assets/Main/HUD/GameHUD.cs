/*
 * Builds and drives the in-game HUD. Awake looks up the HUD's child objects by name and wires the
 * options, social, emotes and chat screens to this HUD and to one shared SwitchHud. Start then
 * sizes the camera and closes every screen. Each frame, Update refreshes the latency icon, chat,
 * skill icons, action button, respawn popup and tutorial images, but it stops early while the game
 * has no player. The menu toggles' Pressed handlers all go through ChangeScreen, which keeps at
 * most one screen open, and showHud and EnableHudIfActive hide or show the panels, with m_drawing
 * remembering the last showHud choice.
 */
using Assets.Engine.Enums;
using Assets.Main.HUD;
using Assets.Main.Tutorial;
using System;
using UnityEngine;

namespace Assets.Main.HUD
{
    public class GameHUD : MonoBehaviour
    {
        /// <summary>
        /// Sprite names shown by the latency indicator for lag type 2 and lag type 3; lag type 1
        /// hides the indicator instead.
        /// </summary>
        private const string LagType1 = "Disco_01";
        private const string LagType2 = "Disco_02";

        [SerializeField]
        private GameObject m_pnlGroup;
        private CGame m_game;

        /// <summary>
        /// Camera on the "Hud Camera" child, found in Awake; enableClickableLayer reads its enabled
        /// flag.
        /// </summary>
        internal Camera m_HudCamera;
        
        #region Serialized Members
        [SerializeField]
        internal HUDCompass m_compass;
        [SerializeField]
        internal HUDActionButton m_actionButton;
        [SerializeField]
        internal HUDNotifications m_notifications;
        [SerializeField]
        internal HUDSkillButtons m_skillButtons;
        [SerializeField]
        internal HUDPlayerStatus playerStatus;
        [SerializeField]
        internal HUDNPCStatus npcStatus;
        [SerializeField]
        internal HUDGroupDisplay groupDisplay;
        [SerializeField]
        private GameObject m_clickableLayer;
        [SerializeField]
        private GameObject m_resPopupTemplate;
        /// <summary>
        /// Holds an instance of m_resPopupTemplate only while the player is dead; Update creates it
        /// on death, then destroys and nulls it once the player is no longer dead.
        /// </summary>
        private RespawnPopup m_respawnPopup = null;
        [SerializeField]
        private GameObject m_DamageHolder;
        #endregion 
        /// <summary>
        /// These are looked up by name in Awake rather than serialized, so renaming the matching
        /// scene objects makes Awake fail.
        /// </summary>
        internal GameObject m_Hud;
        private Transform m_hudTransform;
        private GameObject m_pnlLeftButtons;
        private GameObject m_optionsBackground;
        internal GameObject m_lblTimer;
        internal GameObject m_lblCountdownToStart;
        private HUDSocialScreen socialScreen;
        private HUDEmotesScreen emoteScreen;
        private HUDChatScreen chatScreen;
        private HUDOptionsScreen optionsScreen;

        private TutorialUIElementHolder m_tutorialImages;
        internal TutorialUIElementHolder TutorialImages { get { return m_tutorialImages; } }



        /// <summary>
        /// Menu toggles; the Pressed handlers read their value, and ChangeScreen sets them to match
        /// the open screen.
        /// </summary>
        internal UIToggle BtnChat { get; private set; }

        internal UIToggle BtnOptions { get; private set; }

        internal UIToggle BtnSocial { get; private set; }


        internal UIToggle BtnEmotes { get; private set; }






        private GameObject m_pnlHud;
        internal GameObject HudPanel { get { return m_pnlHud; } }






        private CPlayableCharacter m_thePlayer;
        internal GameObject DamageHolder { get { return m_DamageHolder; } }


        public enum HUDScreen
        {
            None,
            Emotes,
            Options,
            Chat,
            Social
        }

        /// <summary>
        /// Screen last passed to ChangeScreen; reported by getActiveHudScreen.
        /// </summary>
        private HUDScreen m_activeScreen;
       

        public SwitchHud m_SwitchHud;
        public bool bLevelUpClicked = false;
        /// <summary>
        /// Last value given to showHud; EnableHudIfActive acts differently while the HUD is hidden
        /// through showHud(false).
        /// </summary>
        private bool m_drawing = true;

        /// <summary>
        /// This enum is used to identify the different parts of the UI for highlighting.
        /// </summary>
        internal enum ElementID
        {
            /// <summary>
            /// Numbering starts at 1; Highlight handles ActionButton, Compass and SkillButtons, and
            /// IDs without a case there change nothing.
            /// </summary>
            ActionButton = 1,
            Compass,
            SkillButtons,
            MenuButton,
        };


        #region GuiStrings
          internal enum STRING_ID
            {
                SID_STATUS_REMAINING_TIME_MINUTES = 1,
                SID_STATUS_REMAINING_TIME_MIN,
                SID_STATUS_REMAINING_TIME_SECONDS_ONLY
            }
        #endregion

          internal HUDScreen getActiveHudScreen()
          {
              return m_activeScreen;
          }

          internal CInGameTextBox GetTextBox()
          {
              // Returns the conversation held by the SwitchHud created in Awake, so it is only
              // available after Awake has run.
              return m_SwitchHud.m_playerToPlayerConversation;
          }

          public GameObject ButtonContainingObject
          {
              get
              {
                  // Searches the scene by name on every access, and GameObject.Find only returns
                  // active objects.
                  return GameObject.Find("Hud");
              }
          }

          internal RespawnPopup CurrentRespawnPopup
          {
              get
              {
                  return m_respawnPopup;
              }
          }


        private void Awake()
        {
            m_game = CGame.Instance;
            // The HUD root must exist under this exact name, because every lookup below depends on
            // it.
            m_Hud = GameObject.Find("Hud");
            
            m_hudTransform = m_Hud.transform;
            m_notifications.Init(this);
            playerStatus.Init(this);
             groupDisplay.Init(this);
            // The HUD hierarchy is activated before the later GameObject.Find and FindObjectOfType
            // calls, because both only return active objects; the two timer labels are found first
            // and then switched off.
            CUtilities.SetActiveRecursively(m_Hud, true);
            m_HudCamera = m_Hud.transform.Find("Hud Camera").GetComponent<Camera>();
            m_LatencyIndicator = GameObject.Find("LatencyInd").GetComponent<UISprite>();
            UICamera uicam = m_HudCamera.GetComponent<UICamera>();
            // Lets the pointer move up to 2 pixels on the HUD camera and still count as a click.
            uicam.mouseClickThreshold = 2.0f;

            m_optionsBackground = GameObject.Find("optionsBackground");
            m_pnlHud = GameObject.Find("pnlHud");
            m_pnlLeftButtons = GameObject.Find("pnlLeftButtons");
            BtnOptions = GameObject.Find("btnOptions").GetComponent<UIToggle>();
            BtnSocial = GameObject.Find("btnSocial").GetComponent<UIToggle>();
            BtnChat = GameObject.Find("btnChat").GetComponent<UIToggle>();
            BtnEmotes = GameObject.Find("btnEmotes").GetComponent<UIToggle>();
            m_lblTimer = GameObject.Find("lblTimer");
            m_lblTimer.SetActive(false);
            m_lblCountdownToStart = GameObject.Find("lblCountdownToStart");
            m_lblCountdownToStart.SetActive(false);
            // One SwitchHud is shared by this HUD and by the options and chat screens given it
            // below, so it must exist before their Init calls.
            m_SwitchHud = new SwitchHud(CGame.Instance);

            optionsScreen = FindObjectOfType<HUDOptionsScreen>();
            optionsScreen.Init( this, m_SwitchHud);

            socialScreen = FindObjectOfType<HUDSocialScreen>();
            socialScreen.Init( this);

            emoteScreen = FindObjectOfType<HUDEmotesScreen>();
            emoteScreen.Init( this);
            
            chatScreen = FindObjectOfType<HUDChatScreen>();
            chatScreen.Init( this, m_SwitchHud);

            // Presses on the clickable layer go to the game rather than to the HUD.
            UIEventListener.Get(m_clickableLayer).onPress += m_game.GameScreenPressed;

            // May still be null here; Update retries the lookup each frame.
            m_thePlayer = m_game.GetPlayer(); 

            m_tutorialImages = new TutorialUIElementHolder(m_pnlHud);
     
        }

        void Start()
        {
            // Start runs after every Awake, so all screens have had Init before setUpButtons and
            // ChangeScreen use them; ChangeScreen(None) closes every screen and clears all four
            // toggles.
            resize();        
            setUpButtons();

            ChangeScreen(HUDScreen.None);
        }

        private void resize()
        {
            CController.resizeObject(m_HudCamera.gameObject);
        }

        /// <summary>
        /// Refreshes which buttons are enabled on the options and chat screens; each Pressed
        /// handler calls it before opening a screen, so the chat buttons reflect the current clan,
        /// party and last whisper.
        /// </summary>
        internal void setUpButtons()
        {
            optionsScreen.SetupButtons();
            chatScreen.SetupButtons();
        }

        /// <summary>
        /// Sets the button's enabled flag and redraws its colour right away.
        /// </summary>
        internal void enableButton(UIButton button, bool enable)
        {
            button.isEnabled = enable;
            button.UpdateColor(enable, true);
        }


        public void ScreenPressed()
        {
            m_game.screenPressed();

        }

        UISprite m_LatencyIndicator;
        int m_previousLagType;
        /// <summary>
        /// Polls the network lag each frame and only touches the indicator when the lag level
        /// changes. m_previousLagType starts at 0, which GetLagType never returns, so the first
        /// call always sets the indicator.
        /// </summary>
        void UpdateLatency()
        {
            // With no latency source the lag stays 0, which gives type 1 and hides the indicator.
            double msLag = 0;
            if (m_game.m_controller.m_networkManager.m_LatencyInd != null)
            {
                msLag = m_game.m_controller.m_networkManager.m_LatencyInd.CalcLag();
            }
            // CalcLag's value is taken as seconds; for example 0.3 becomes 300 ms, which
            // GetLagType maps to type 2.
            TimeSpan ms = TimeSpan.FromSeconds(msLag);
            int lagType = GetLagType(ms);
            

            if(m_previousLagType!=lagType)
            {
                m_previousLagType = lagType;
                switch(m_previousLagType)
                {
                    case 1: m_LatencyIndicator.enabled = false;
                        break;
                    case 2:
                        m_LatencyIndicator.enabled = true;
                        m_LatencyIndicator.spriteName = LagType1;
                        break;
                    case 3:
                        m_LatencyIndicator.enabled = true;
                        m_LatencyIndicator.spriteName = LagType2;
                        break;
                }
            }
        }

        /// <summary>
        /// Buckets latency: above 450 ms gives 3, above 200 ms up to 450 ms gives 2, and anything
        /// else, including exactly 200 ms, gives 1. For example 450 ms gives 2 and 451 ms gives 3.
        /// </summary>
        int GetLagType(TimeSpan latencyInMS)
        {
            if (latencyInMS.TotalMilliseconds > 450)
            {
                return 3;
            }
            if (latencyInMS.TotalMilliseconds > 200)
            {
                return 2;
            }
      
            return 1;
        }

        public void Update()
        {
            // Skipped when LatencyInd was not found in Awake.
            if(m_LatencyIndicator != null)
            {
                UpdateLatency();
            }


            // Nothing below runs until the game has a player, so chat, skill icons, the respawn
            // popup and tutorial images stay idle until then.
            if(m_thePlayer == null)
            {
                m_thePlayer = m_game.GetPlayer();
                if (m_thePlayer == null)
                {
                    return;
                }
            }

            m_SwitchHud.m_playerToPlayerConversation.Update();

            m_SwitchHud.MailNotification();

            m_skillButtons.updateIcons(m_game.m_controller.SystemcurrentTimeSeconds());

            // With nothing selected the action button shows its idle background; otherwise
            // SwitchHud updates for the selection.
            if (m_game.m_selectedEntity == null)
            {
                m_actionButton.ActionInUse(false);
            }
            else
            {
                m_SwitchHud.update();

            }

            // The popup is made once on entering the dead state and kept while dead;
            // m_respawnPopup being non-null is what marks that it exists.
            if (CGame.ThePlayer.GetBehaviourState() == CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD)
            {            
                if (m_respawnPopup == null)
                {
                    // Get the template and instantiate a gameObject
                    GameObject respawn = (GameObject)GameObject.Instantiate(m_resPopupTemplate);

                    // Now just get the RespawnPopup Component and make sure its transform is set up properly.
                    m_respawnPopup = respawn.GetComponent<RespawnPopup>();
                    // Parented under pnlHud with zero local position and unit scale, so it sits at
                    // the panel's origin whatever the template's own transform was.
                    m_respawnPopup.transform.parent = m_pnlHud.transform;
                    m_respawnPopup.transform.localPosition = Vector3.zero;
                    m_respawnPopup.transform.localScale = Vector3.one;
                    CUtilities.SetLayerRecursively(m_respawnPopup.gameObject, 10);
                }
            }
            else
            {
                if (m_respawnPopup != null)
                {
                    // Nulled after destruction so a later death builds a fresh popup.
                    m_respawnPopup.Destroy();
                    m_respawnPopup = null;
                }
            }

            // Update the Tutorial Images
            if (m_tutorialImages != null)
            {
                m_tutorialImages.Update(m_game.m_controller.SystemcurrentTimeSeconds(), m_game.m_controller);
            }
        }

        #region Panel Management
        /// <summary>
        /// Hides or shows the whole HUD, covering the top menu and chat panels, the chat toggle and
        /// window, any open screen and pnlHud, and records the choice in m_drawing for
        /// EnableHudIfActive.
        /// </summary>
        public void showHud(bool active)
        {
            m_SwitchHud.m_pnlTopMenu.enabled = active;
            m_SwitchHud.m_pnlOpenChat.gameObject.SetActive(active);
            m_SwitchHud.m_pnlOpenChat.enabled = active;
            m_SwitchHud.m_pnlChatHistory.enabled = active;
            // The chat toggle is cleared and the chat window closed in both directions, so showing
            // the HUD again never reopens chat.
            m_SwitchHud.MBtnChatToggle.value = false;
            m_SwitchHud.m_playerToPlayerConversation.showChatWindow(false);
            

            ChangeScreen(HUDScreen.None);
            SetPanelsTo(active);
            m_drawing = active;

        }

        internal void SetPanelsTo(bool active)
        {
            m_pnlHud.SetActive(active);
        }

        /// <summary>
        /// While m_drawing is true, this toggles pnlHud and, on enable, turns the top menu and
        /// chat-open panel back on. While the HUD is hidden through showHud(false), pnlHud is left
        /// alone and the menu and chat panels are set to the opposite of enable:
        /// EnableHudIfActive(false) turns them on and EnableHudIfActive(true) turns them off.
        /// </summary>
        public void EnableHudIfActive(bool enable)
        {
            if (m_drawing)
            {
                SetPanelsTo(enable);
                if (enable)
                {
                    m_SwitchHud.m_pnlTopMenu.enabled = true;
                    m_SwitchHud.m_pnlOpenChat.gameObject.SetActive(true);
                    m_SwitchHud.m_pnlOpenChat.enabled = true;
                }

            }
             else
             {
                m_SwitchHud.m_pnlTopMenu.enabled = !enable;
                m_SwitchHud.m_pnlOpenChat.gameObject.SetActive(!enable);
                m_SwitchHud.m_pnlOpenChat.enabled = !enable;
                m_SwitchHud.m_pnlChatHistory.enabled = !enable;
             }

            

            
        }

        /// <summary>
        /// Toggle callback: a value of true opens the options screen after resetting the joypad and
        /// refreshing buttons, and false closes all screens.
        /// </summary>
        public void OptionsPressed()
        {
            if (BtnOptions.value == true)
            {
                ResetJoypad();
                setUpButtons();
                ChangeScreen(HUDScreen.Options);
                // Stops the menu button flashing once the options screen has been opened.
                m_HudCamera.GetComponentInChildren<GUIHighlightElements>().flash_menu = false;
                // Offers are requested now and again one second later through WHT_RBT; Invoke
                // finds that method by its name, so renaming WHT_RBT silently drops the second
                // request.
                CController.instance.m_networkManager.requestOffers();
    			Invoke("WHT_RBT", 1.0f);
            }
            else
            {
                ChangeScreen(HUDScreen.None);
            }
        }

        private void WHT_RBT()
        {
            CController.instance.m_networkManager.requestOffers();
        }

        /// <summary>
        /// Same pattern as OptionsPressed: reset the joypad and refresh buttons before opening, or
        /// close all screens when the toggle turns off.
        /// </summary>
        public void EmotesPressed()
        {
            if (BtnEmotes.value == true)
            {
                ResetJoypad();
                setUpButtons();
                ChangeScreen(HUDScreen.Emotes);
            }
            else
            {
                ChangeScreen(HUDScreen.None);
            }
        }
        public void SocialPressed()
        {
            if (BtnSocial.value == true)
            {
                ResetJoypad();
                setUpButtons();
                ChangeScreen(HUDScreen.Social);
            }
            else
            {
                ChangeScreen(HUDScreen.None);
            }
        }

        public void ChatPressed()
        {
            if (BtnChat.value == true)
            {
                ResetJoypad();
                setUpButtons();
                ChangeScreen(HUDScreen.Chat);
            }
            else
            {
                ChangeScreen(HUDScreen.None);
            }

        }

        /// <summary>
        /// Pressing the options background closes any open screen and clears SwitchHud's
        /// m_bNavButtonsEnabledPreMenu flag.
        /// </summary>
        public void OptionsBackgroundPressed()
        {
            ChangeScreen(HUDScreen.None);

            if (m_SwitchHud.m_bNavButtonsEnabledPreMenu)
            {
                m_SwitchHud.m_bNavButtonsEnabledPreMenu = false;
            }
        }

        /// <summary>
        /// Closes any HUD screen, stores the requested page on the game and asks for the social
        /// game screen; only a social UI that already exists is told of the change through
        /// pageChanged.
        /// </summary>
        internal void ChangeToSocialPage(SOCIAL_LIST newPage)
        {
            ChangeScreen(HUDScreen.None);
            m_game.m_lastSocial = newPage;
            m_game.setNextScreen(CGame.GameScreen.Social);
            if (m_game.m_UI_Social == null)
            {
                return;
            }
            m_game.m_UI_Social.pageChanged();
        }


        /// <summary>
        /// Keeps at most one HUD screen open. Every named screen shows the options background,
        /// turns on its own toggle, enables only its own screen, closes the chat window and chat
        /// toggle, moves the HUD to z = -1, disables the compass joypad and stops the player
        /// talking. None, or any other value, hides the background, clears every toggle and screen,
        /// moves the HUD back to z = 0 and re-enables the compass joypad, but leaves the chat
        /// window as it is.
        /// </summary>
        internal void ChangeScreen(HUDScreen newScreen)
        {

            switch (newScreen)
            {
                case HUDScreen.Options:
                    m_optionsBackground.SetActive(true);
                    BtnOptions.value = true;
                    optionsScreen.Enable(true);
                    socialScreen.Enable(false);
                    emoteScreen.Enable(false);
                    chatScreen.Enable(false);
                    m_SwitchHud.m_playerToPlayerConversation.showChatWindow(false);
                    m_SwitchHud.MBtnChatToggle.value = false;
                    moveHudForward(true);
                    m_compass.JoypadEnabled(false);
                    CancelPlayerTalking();
                    break;
                case HUDScreen.Social:
                    m_optionsBackground.SetActive(true);
                    BtnSocial.value = true;
                    optionsScreen.Enable(false);
                    socialScreen.Enable(true);
                    chatScreen.Enable(false);
                    emoteScreen.Enable(false);
                    m_SwitchHud.m_playerToPlayerConversation.showChatWindow(false);
                    m_SwitchHud.MBtnChatToggle.value = false;
                    moveHudForward(true);
                    m_compass.JoypadEnabled(false);
                    CancelPlayerTalking();
                    break;
                case HUDScreen.Chat:
                    m_optionsBackground.SetActive(true);
                    BtnChat.value = true;
                    optionsScreen.Enable(false);
                    socialScreen.Enable(false);
                    chatScreen.Enable(true);
                    emoteScreen.Enable(false);
                    m_SwitchHud.m_playerToPlayerConversation.showChatWindow(false);
                    m_SwitchHud.MBtnChatToggle.value = false;
                    moveHudForward(true);
                    m_compass.JoypadEnabled(false);
                    CancelPlayerTalking();
                    break;
                case HUDScreen.Emotes:
                    m_optionsBackground.SetActive(true);
                    BtnEmotes.value = true;
                    optionsScreen.Enable(false);
                    socialScreen.Enable(false);
                    chatScreen.Enable(false);
                    emoteScreen.Enable(true);
                    m_SwitchHud.m_playerToPlayerConversation.showChatWindow(false);
                    m_SwitchHud.MBtnChatToggle.value = false;
                    moveHudForward(true);
                    m_compass.JoypadEnabled(false);
                    CancelPlayerTalking();
                    break;
                default:
                    m_optionsBackground.SetActive(false);
                    BtnOptions.value = false;
                    BtnSocial.value = false;
                    BtnChat.value = false;
                    BtnEmotes.value = false;
                    optionsScreen.Enable(false);
                    socialScreen.Enable(false);
                    chatScreen.Enable(false);
                    emoteScreen.Enable(false);
                    moveHudForward(false);
                    m_compass.JoypadEnabled(true);
                    break;
            }

            // Stored after the switch, so getActiveHudScreen reports the screen just applied.
            m_activeScreen = newScreen;
        }

        /// <summary>
        /// Stops the player only when it is in the talking state, so opening a menu ends a
        /// conversation.
        /// </summary>
        private void CancelPlayerTalking()
        {
            if (m_game.GetPlayer().GetBehaviourState() == CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_TALKING )
            {
                m_game.GetPlayer().StopTalking();
            }
        }

        private void enablePanel(UIPanel panel, bool enabled)
        {
            panel.enabled = enabled;
            CUtilities.SetActiveRecursively(panel.gameObject, enabled);
        }

        /// <summary>
        /// Moves the HUD root to z = -1 while a screen is open and back to z = 0 when none is,
        /// keeping x and y; going back also unmarks all of SwitchHud's checks.
        /// </summary>
        private void moveHudForward(bool forward)
        {
            Vector3 hudPos = m_hudTransform.localPosition;
            if (forward)
            {
                m_hudTransform.localPosition = new Vector3(hudPos.x, hudPos.y, -1);
            }
            else
            {
                m_SwitchHud.setAllChecksToUnmarked();
                m_hudTransform.localPosition = new Vector3(hudPos.x, hudPos.y, 0); 
            }
        }

        #endregion

        /// <summary>
        /// Shows or hides the NPC status display and refreshes its status effects either way;
        /// HUDActionButton calls this on every mode change.
        /// </summary>
        internal void ActivateTargetDisplay(bool active)
        {
           
            npcStatus.gameObject.SetActive(active);
            npcStatus.UpdateTargetStatusEffect();
            
        }
        #region joypad management
        /// <summary>
        /// this causes the joypad to reset whenever you enter a menu. It's been done like this because
        /// we don't have that many options menus and if you select them you expect your joypad to reset
        /// even if the camera is the one moving you.
        /// 
        /// All Screen menus should reset when they open
        /// </summary>
        internal void ResetJoypad()
        {
            // m_game is set in Awake, so a call before Awake leaves the joypad as it is.
            if (m_game != null)
            {
                m_game.ClearJoypadValues();
            }
        }
        #endregion

        internal void enableCamera(bool active)
        {
            // The camera is changed before enableClickableLayer runs, because that method refuses
            // to activate the layer while the camera is off.
            m_HudCamera.enabled = active;
            enableClickableLayer(active);
        }

        internal void enableClickableLayer(bool active)
        {
            // Activation is ignored while the HUD camera is disabled; deactivation always goes
            // through.
            if (active && !m_HudCamera.enabled)
            {
                return;
            }
            m_clickableLayer.SetActive(active);
        }

        internal void SetHudActionMode()
        {
            m_actionButton.SetActionMode();
        }

        internal void ResetHud()
        {
            m_skillButtons.Reset();
            m_compass.RemoveAllMobsFromIcons();
        }

        /// <summary>
        /// Closes the open popup on whichever status grid, player or target, is not the one that
        /// just opened. The casts to object compare plain references, bypassing any overloaded
        /// equality on the grid type.
        /// </summary>
        internal void StatusPopupOpened(HUDStatusEffectGrid statusGrid)
        {
            if (playerStatus.m_playerStatusEffects != null &&
                (object)playerStatus.m_playerStatusEffects !=
                (object)statusGrid)
            {
                playerStatus.m_playerStatusEffects.CloseActivePopup();
            }
            if (
                npcStatus.m_targetStatusEffects != null &&
                (object)npcStatus.m_targetStatusEffects !=
                (object)statusGrid)
            {
                npcStatus.m_targetStatusEffects.CloseActivePopup();
            }
        }


        internal void ChatWindowShown(bool isBeingShown)
        {
        }

        /// <summary>
        /// Forwards the highlight flag to the matching widget.
        /// </summary>
        internal void Highlight(ElementID elementID, int elementIndex, bool highlight)
        {
            switch(elementID)
            {
                case ElementID.ActionButton:
                    m_actionButton.Highlight(highlight);
                    break;
                case ElementID.Compass:
                    m_compass.Highlight(highlight);
                    break;
                case ElementID.SkillButtons:
                    m_skillButtons.Highlight(highlight);
                    break;

                default:    // hide all
                    break;
            }

        }

    }
}
