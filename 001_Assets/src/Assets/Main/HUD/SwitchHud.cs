/*
 * Runs a switch-style HUD overlay. The constructor looks up its widgets in the scene by name,
 * hides the three switch menu toggles, the in-menu chat toggle and the mail icon, and scales the
 * chat widgets from the saved chat text scale. ButtonPressed routes clicks among the chat toggle
 * and three mutually exclusive menu toggles (chat, options, social). Each turned-on toggle
 * switches the GameHUD screen and unchecks the other two. MBtnChatToggle points at whichever of
 * the two chat toggles is currently shown. A black overlay fade is started by boFadeIn or
 * boFadeOut and advanced each frame by update, timed against CController.m_UpdateLoopStart.
 */
using System;
using UnityEngine;

namespace Assets.Main.HUD {
    /// <summary>
    /// ButtonPressed compares the pressed object with this class's own toggles only, so a press
    /// from any other object does nothing here.
    /// </summary>
    public class SwitchHud : IButtonHandler {
        /// <summary>
        /// How bright the background panel should get.
        /// </summary>
        private const float maxfade = 1f;

        /// <summary>
        /// The camera used to render all of the switch hud's widgets.
        /// </summary>
        internal Camera m_SwitchCamera;

        /// <summary>
        /// Widget that covers the entire screen and fades to black during map
        /// transitions.
        /// </summary>
        private readonly UIPanel m_blackOverlay;

        /// <summary>
        /// Toggle used to open and close the chat window.
        /// </summary>
        private readonly GameObject m_btnOpenChat;

        /// <summary>
        /// Cached toggle of the main-HUD chat button; one of the two toggles MBtnChatToggle can
        /// refer to.
        /// </summary>
        private readonly UIToggle m_btnOpenChatToggle;

        /// <summary>
        /// The "talk" button.
        /// </summary>
        private readonly GameObject m_btnInMenuOpenChat;

        /// <summary>
        /// Cached toggle of the in-menu chat button; the other toggle MBtnChatToggle can refer to.
        /// </summary>
        private readonly UIToggle m_btnInMenuOpenChatToggle;

        /// <summary>
        /// Contains the chat history box and entry field
        /// </summary>
        public GameObject m_chatRoot;

        /// <summary>
        /// The master switch button that opens the entire switch menu.
        /// </summary>
        internal UIToggle m_toggleChatSwitch;

        /// <summary>
        /// Option in the switch menu that opens the options sub-menu.
        /// </summary>
        internal UIToggle m_toggleOptionsSwitch;

        /// <summary>
        /// Option in the switch menu that opens the social sub-menu.
        /// </summary>
        internal UIToggle m_toggleSocialSwitch;

        /// <summary>
        /// The entire switch menu.
        /// </summary>
        internal readonly UIPanel m_pnlTopMenu;

        /// <summary>
        /// The chat window.
        /// </summary>
        internal UIPanel m_pnlOpenChat;

        /// <summary>
        /// The "+n" in front of your currency when you gain currency.
        /// </summary>
        public GameObject m_lblFloatingTextRoot;

        /// <summary>
        /// The field where you enter chat messages and prefix them with e.g. "/w ".
        /// </summary>
        public GameObject chatInput;

        /// <summary>
        /// Contains the chat history box.
        /// </summary>
        internal UIPanel m_pnlChatHistory;

        /// <summary>
        /// Should the "new mail" notification be active?
        /// </summary>
        private bool m_bNotifyShouldBeActive;

        /// <summary>
        /// The "new mail" icon.
        /// </summary>
        internal UISprite m_imgHUDMail;

        /// <summary>
        /// Used by the chat history scroll bar.
        /// </summary>
        internal UIScrollView m_pnlChatHistoryScrollView;
        /// <summary>
        /// Time of the latest press or release on the clipped chat label. It starts at
        /// DateTime.MinValue, so the five-second check in resetChatHistoryPosition passes until the
        /// first press.
        /// </summary>
        private DateTime lastPressed;
        /// <summary>
        /// Cleared whenever a switch menu toggle is turned off and by CheckNavButtons; this class
        /// only ever writes false to it.
        /// </summary>
        internal bool m_bNavButtonsEnabledPreMenu;

        /// <summary>
        /// The time the current map transition began.
        /// </summary>
        private double m_boFadeStart;

        /// <summary>
        /// How long the current map transition should last.
        /// </summary>
        private double m_boFadeTime;

        /// <summary>
        /// Is the current map transition fading out? Otherwise, fading in.
        /// </summary>
        private bool m_boFadeOut;

        /// <summary>
        /// The chat window the player currently has open.
        /// </summary>
        internal CInGameTextBox m_playerToPlayerConversation;

        /// <summary>
        /// Is the chat window currently pressed?
        /// </summary>
        internal bool m_bChatPanelPressed;

        /// <summary>
        /// Reset the chat window's scroll bar?
        /// </summary>
        internal bool m_bResetChatTimer;

        internal double m_dChatTimer = -1;

        /// <summary>
        /// C#'s "master" object.
        /// </summary>
        private readonly CGame m_game;

        /// <summary>
        /// Contains the first player's status, HUD navigation buttons
        /// and chat history.
        /// </summary>
        private GameObject m_buttonContainingObject;

        /// <summary>
        /// Loads the switch HUD.
        /// </summary>
        /// <param name="game">C#'s "master" object.</param>
        internal SwitchHud(CGame game) {
            // Stored first because the chat box built below reads m_game.m_controller.
            m_game = game;

            // Each lookup below assumes its object exists; GameObject.Find returns null otherwise,
            // and the chained GetComponent then throws.
            m_SwitchCamera =
                GameObject.Find("Switch Camera").GetComponent <Camera>();
            // Activates the "Switch" hierarchy before the name lookups, because GameObject.Find
            // only returns active objects.
            CUtilities.SetActiveRecursively(
                ButtonContainingObject,
                true);
            /* The chat toggle on the main HUD. */
            m_btnOpenChat = GameObject.Find("btnChatToggle");
            m_btnOpenChatToggle = m_btnOpenChat.GetComponent<UIToggle>();
            // The chat toggle starts as the main-HUD one; SwitchChatHistoryButtons swaps it later.
            this.MBtnChatToggle = m_btnOpenChatToggle;
            /* The chat toggle inside the switch menu. */
            m_btnInMenuOpenChat = GameObject.Find("btnChatSwitchToggle");
            m_btnInMenuOpenChatToggle = m_btnInMenuOpenChat.GetComponent<UIToggle>();
            // The in-menu chat toggle stays hidden until the switch menu is shown.
            m_btnInMenuOpenChat.SetActive(false);

            m_chatRoot = GameObject.Find("chatRoot");

            m_lblFloatingTextRoot = GameObject.Find("floatingTextRoot");

            chatInput = GameObject.Find("chatInput");

            m_toggleChatSwitch =
                GameObject.Find("btnChatSwitch").GetComponent<UIToggle>();
            m_toggleOptionsSwitch =
                GameObject.Find("btnOptionsSwitch").GetComponent<UIToggle>();
            m_toggleSocialSwitch =
                GameObject.Find("btnSocialSwitch").GetComponent<UIToggle>();
            // The three menu toggles stay hidden until setSwitchMenuToActive or
            // setChatSwitchMenuToActive shows them.
            m_toggleChatSwitch.gameObject.SetActive(false);
            m_toggleOptionsSwitch.gameObject.SetActive(false);
            m_toggleSocialSwitch.gameObject.SetActive(false);

            m_blackOverlay =
                GameObject.Find("pnlBlackOverlay").GetComponent<UIPanel>();

            m_pnlTopMenu =
                GameObject.Find(
                "Switch/Switch Camera/pnlTopMenu").GetComponent<UIPanel>();
            m_pnlOpenChat =
                GameObject.Find(
                "Switch/Switch Camera/pnlChatToggle").GetComponent <UIPanel>();
            
            // Searched for under the switch camera's hierarchy rather than by a global name.
            m_pnlChatHistory = m_SwitchCamera.gameObject.RecursiveFind(
                "pnlChatHistory").GetComponent<UIPanel>();
            m_pnlChatHistoryScrollView = m_pnlChatHistory.GetComponentInChildren<UIScrollView>();

            m_imgHUDMail = GameObject.Find("imgHUDMail").GetComponent<UISprite>();
            // Hidden until MailNotification finds unread mail.
            m_imgHUDMail.gameObject.SetActive(false);

            // The object initializer sets m_txtClippedChat right after the chat box is
            // constructed.
            m_playerToPlayerConversation = new CInGameTextBox(
                m_game.m_controller) {
                    m_txtClippedChat = m_SwitchCamera.gameObject.RecursiveFind(
                        "txtClippedChat").GetComponent<UILabel>()
                };
            // NGUI raises onPress both on press (true) and on release (false); ChatPanelPressed
            // records both.
            UIEventListener.Get(m_playerToPlayerConversation.m_txtClippedChat.gameObject).
                    onPress += this.ChatPanelPressed;

            resize();
            CUtilities.SetUpButtonManager(this);
            m_bNavButtonsEnabledPreMenu = false;

            // Passing true jumps the history to its end at once, whatever lastPressed holds.
            resetChatHistoryPosition(true);

            if (CController.instance != null) {
                var settings = CController.instance.m_settings;
                 // A saved scale below 1 becomes 1.5, and the result is then clamped to 1–2.2. For
                 // example, 0.8 becomes 1.5, 3.0 becomes 2.2, and 1.2 is kept.
                 float scale = settings.GetChatTextScale();
                 if (scale < 1.0f) {
                     scale = 1.5f;
                 }
                scale = Mathf.Clamp(scale, 1.0f, 2.2f);
                // The same uniform scale goes on the floating text, the chat root and the chat
                // input.
                m_lblFloatingTextRoot.transform.localScale = new Vector3(scale, scale, scale);
                m_chatRoot.transform.localScale = new Vector3(scale, scale, scale);
                chatInput.transform.localScale = new Vector3(scale, scale, scale);
            }
        }

        internal void setNotifyShouldBeActive(Boolean newActive) {
            m_bNotifyShouldBeActive = newActive;
        }

        /// <summary>
        /// Finds "Switch" on first use and caches it. While the lookup returns null, each later
        /// call searches again.
        /// </summary>
        public GameObject ButtonContainingObject {
            get {
                if (m_buttonContainingObject == null) {
                    m_buttonContainingObject =
                        GameObject.Find("Switch");
                }
                return m_buttonContainingObject;
            }
        }

        /// <summary>
        /// Holds either m_btnOpenChatToggle or m_btnInMenuOpenChatToggle, depending on whether the
        /// switch menu is showing.
        /// </summary>
        public UIToggle MBtnChatToggle { get; set; }

        /// <summary>
        /// Not used.
        /// </summary>
        private void resize() {
        }

        /// <summary>
        /// True while a fade runs; boUpdate sets m_boFadeTime back to 0 when the fade ends, so a
        /// fade started with time 0 reports false at once.
        /// </summary>
        internal bool isBOFading() {
            if (m_boFadeTime == 0)
                return false;
            return true;
        }

        /// <summary>
        /// lastPressed is updated on the release as well, so the five-second hold in
        /// resetChatHistoryPosition counts from the last release.
        /// </summary>
        internal void ChatPanelPressed(GameObject go, bool state) {
            lastPressed = DateTime.Now;
            m_bChatPanelPressed = state;
        }

        /// <summary>
        /// With ownMessage, the history always jumps to its end. Otherwise it jumps only if more
        /// than 5 seconds have passed since the chat label was last pressed or released, so history
        /// the player just touched stays put.
        /// </summary>
        internal void resetChatHistoryPosition(bool ownMessage) {
            if (m_pnlChatHistoryScrollView == null) {
                return;
            }
            if (ownMessage) {
                // NGUI's relativePositionOnReset of (1, 1) makes ResetPosition move to the far end
                // on both axes.
                m_pnlChatHistoryScrollView.relativePositionOnReset = new Vector2(1, 1);
                m_pnlChatHistoryScrollView.ResetPosition();
            } else {
                if ((DateTime.Now - lastPressed).TotalSeconds > 5) {
                    m_pnlChatHistoryScrollView.relativePositionOnReset = new Vector2(1, 1);
                    m_pnlChatHistoryScrollView.ResetPosition();
                }
            }
        }

        internal void CheckNavButtons() {
            if (this.m_bNavButtonsEnabledPreMenu) {
                this.m_bNavButtonsEnabledPreMenu = false;
            }
        }

        #region IButtonHandler Members

        public void ButtonPressed(GameObject button) {
            if (button == MBtnChatToggle.gameObject) {
                // The chat window follows the toggle's value. On the Trade screen, closing chat
                // also unchecks the switch menu's chat toggle.
                m_playerToPlayerConversation.showChatWindow(
                       MBtnChatToggle.value);
                if (m_game.m_activeScreen == CGame.GameScreen.Trade) {
                    if (!MBtnChatToggle.value) {
                        this.m_toggleChatSwitch.value = false;
                    }
                }
            } else if (button == m_toggleChatSwitch.gameObject) {
                    // Turning the chat switch on has two outcomes. On the Trade screen, it opens
                    // the chat window and pre-fills the entry with "w <partner name>, ". On other
                    // screens, it moves the GameHUD to the Chat screen, closes the chat window and
                    // unchecks options and social.
                    if (m_toggleChatSwitch.value) {
                        if (m_game.m_activeScreen == CGame.GameScreen.Trade) {
                            MBtnChatToggle.value = true;
                            m_playerToPlayerConversation.showChatWindow(true);
                            // The trade UI is needed to find the partner's ID. Without it, the
                            // chat window opens with an empty entry.
                            if ((m_game != null) && (m_game.m_UI_Trade != null)) {
                                string partnerName = m_game.getBasicPC(
                                    m_game.m_UI_Trade.GetTradingCharacterID()).m_name;
                                m_playerToPlayerConversation.showEntryWindow("w " + partnerName + ", ");
                            }
                        } else {
                            CGame.GameHUD.ChangeScreen(GameHUD.HUDScreen.Chat);
                            CGame.GameHUD.setUpButtons();
                            MBtnChatToggle.value = false;
                            m_playerToPlayerConversation.showChatWindow(false);
                            m_toggleOptionsSwitch.value = false;
                            m_toggleSocialSwitch.value = false;
                        }
                    } else {
                        // Turning the chat switch off returns the GameHUD to no screen. On the
                        // Trade screen, it also hides the entry box and chat window.
                        if (this.m_bNavButtonsEnabledPreMenu) {
                            this.m_bNavButtonsEnabledPreMenu = false;
                        }
                        CGame.GameHUD.ChangeScreen(GameHUD.HUDScreen.None);
                        if (m_game.m_activeScreen == CGame.GameScreen.Trade) {
                            m_playerToPlayerConversation.hideEntryWindow();
                            m_playerToPlayerConversation.showChatWindow(false);
                        }
                        MBtnChatToggle.value = false;
                    }

            } else if (button == m_toggleOptionsSwitch.gameObject) {
                // Options works like the chat switch outside Trade: its screen is shown and chat
                // and social are unchecked, so at most one of the three menu toggles stays
                // checked.
                if (m_toggleOptionsSwitch.value) {
                    CGame.GameHUD.ChangeScreen(GameHUD.HUDScreen.Options);
                    CGame.GameHUD.setUpButtons();
                    MBtnChatToggle.value = false;
                    m_playerToPlayerConversation.showChatWindow(false);
                    m_toggleChatSwitch.value = false;
                    this.m_toggleSocialSwitch.value = false;
                } else {
                    if (this.m_bNavButtonsEnabledPreMenu) {
                        this.m_bNavButtonsEnabledPreMenu = false;
                    }
                    CGame.GameHUD.ChangeScreen(GameHUD.HUDScreen.None);
                }
            } else if (button == m_toggleSocialSwitch.gameObject) {
                    // Social mirrors options: it shows the Social screen and unchecks chat and
                    // options.
                    if (m_toggleSocialSwitch.value) {
                        CGame.GameHUD.ChangeScreen(GameHUD.HUDScreen.Social);
                        CGame.GameHUD.setUpButtons();
                        MBtnChatToggle.value = false;
                        m_playerToPlayerConversation.showChatWindow(false);
                        m_toggleChatSwitch.value = false;
                        this.m_toggleOptionsSwitch.value = false;
                    } else {
                        if (this.m_bNavButtonsEnabledPreMenu) {
                            this.m_bNavButtonsEnabledPreMenu = false;
                        }
                        CGame.GameHUD.ChangeScreen(GameHUD.HUDScreen.None);
                    }
            }
        }

        #endregion  

        /// <summary>
        /// Fades the overlay from transparent up to maxfade. The start time uses the same clock
        /// that boUpdate reads, and the overlay stays active after the fade-in ends.
        /// </summary>
        public void boFadeIn(double time) {
            m_boFadeTime = time;
            m_boFadeOut = false;
            m_blackOverlay.gameObject.SetActive(true);
            m_boFadeStart = CController.m_UpdateLoopStart;
        }
        /// <summary>
        /// Fades the overlay from maxfade down to transparent; boUpdate deactivates it when the
        /// fade ends.
        /// </summary>
        public void boFadeOut(double time) {
            m_boFadeTime = time;
            m_boFadeOut = true;
            m_blackOverlay.gameObject.SetActive(true);
            m_boFadeStart = CController.m_UpdateLoopStart;
        }

        /// <summary>
        /// Must run every frame for a fade to advance.
        /// </summary>
        public void update() {
            this.boUpdate();
        }

        internal void boUpdate() {
            // alpha is the fraction of the fade that has elapsed. With a 2 s fade, 0.5 s in gives
            // 0.25. Once it passes 1 it is capped, the fade stops, and a fade-out also hides the
            // overlay.
            if (m_boFadeTime > 0) {
                float alpha;
                alpha = (float)(
                    (CController.m_UpdateLoopStart - m_boFadeStart) / m_boFadeTime);
                if (alpha > 1.0f) {
                    alpha = 1.0f;
                    // Zeroing the time ends the fade. The capped alpha is still applied on this
                    // pass, so the last frame lands exactly on maxfade or 0.
                    m_boFadeTime = 0;
                    if (m_boFadeOut)
                        boRemove();
                }
                // A fade-out inverts the elapsed fraction: 0.25 elapsed gives an alpha of 0.75.
                if (m_boFadeOut)
                    m_blackOverlay.alpha = (1 - alpha) * maxfade;
                else
                    m_blackOverlay.alpha = alpha * maxfade;
            }
        }
        /// <summary>
        /// Only deactivates the overlay. A fade already in progress keeps setting its alpha until
        /// its time runs out.
        /// </summary>
        public void boRemove() {
            m_blackOverlay.gameObject.SetActive(false);
        }

        /// <summary>
        /// Shows or hides all three menu toggles together. The GameHUD notifications take the
        /// opposite state, and the chat toggle is swapped to match.
        /// </summary>
        public void setSwitchMenuToActive(bool active) {
            m_toggleChatSwitch.gameObject.SetActive(active);
            m_toggleOptionsSwitch.gameObject.SetActive(active);
            m_toggleSocialSwitch.gameObject.SetActive(active);
            CGame.GameHUD.m_notifications.gameObject.SetActive(!active);
            SwitchChatHistoryButtons(active);
        }

        /// <summary>
        /// Keeps the current chat toggle's checked state, then hides and unchecks both chat
        /// toggles. It shows the one that matches the menu state and restores the kept value onto
        /// it. For example, chat open on the main HUD, then switching to the menu, leaves the
        /// in-menu toggle shown and checked.
        /// </summary>
        public void SwitchChatHistoryButtons(Boolean isSwitchMenu) {
            bool previous = MBtnChatToggle.value;
            m_btnOpenChat.SetActive(false);
            m_btnOpenChatToggle.value = false;
            m_btnInMenuOpenChat.SetActive(false);
            m_btnInMenuOpenChatToggle.value = false;
            MBtnChatToggle = isSwitchMenu ? m_btnInMenuOpenChatToggle : m_btnOpenChatToggle;
            MBtnChatToggle.gameObject.SetActive(true);
            MBtnChatToggle.value = previous;
        }

        /// <summary>
        /// Unlike setSwitchMenuToActive, this shows only the chat switch toggle, not options or
        /// social. The chat history panel is enabled when active, but is left as it was when
        /// inactive.
        /// </summary>
        public void setChatSwitchMenuToActive(bool active) {
            m_pnlTopMenu.enabled = active;
            m_btnInMenuOpenChatToggle.enabled = true;
            SwitchChatHistoryButtons(active);
            if (active) {
                m_pnlChatHistory.enabled = active;
            }
            m_toggleChatSwitch.gameObject.SetActive(active);
            CGame.GameHUD.m_notifications.gameObject.SetActive(!active);
        }

        /// <summary>
        /// Unchecks the three menu toggles without touching the chat toggle or changing the GameHUD
        /// screen.
        /// </summary>
        public void setAllChecksToUnmarked() {
            m_toggleSocialSwitch.value = false;
            m_toggleChatSwitch.value = false;
            m_toggleOptionsSwitch.value = false;
        }

        /// <summary>
        /// The mail icon stays hidden whenever the chat switch toggle is visible, including through
        /// its parents. Otherwise it shows only if a mailbox exists and reports unread mail.
        /// </summary>
        internal void MailNotification() {
            if (m_toggleChatSwitch.gameObject.activeInHierarchy) {
                m_imgHUDMail.gameObject.SetActive(false);
                return;
            }
            CMailbox playerMail = m_game.GetPlayerMail();
            if (playerMail != null && playerMail.GetUnreadMail()) {
                m_imgHUDMail.gameObject.SetActive(true);
            } else {
                m_imgHUDMail.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Greys out the menu buttons through UIButton.isEnabled while leaving them active; the
        /// main-HUD chat toggle is not affected.
        /// </summary>
        internal void DisableNavigation() {
            this.EnableOrDisableButton(this.m_toggleChatSwitch.gameObject, false);
            this.EnableOrDisableButton(this.m_toggleOptionsSwitch.gameObject, false);
            this.EnableOrDisableButton(this.m_toggleSocialSwitch.gameObject, false);
            this.EnableOrDisableButton(this.m_btnInMenuOpenChat, false);
        }

        internal void EnableNavigation() {
            this.EnableOrDisableButton(this.m_toggleChatSwitch.gameObject, true);
            this.EnableOrDisableButton(this.m_toggleOptionsSwitch.gameObject, true);
            this.EnableOrDisableButton(this.m_toggleSocialSwitch.gameObject, true);
            this.EnableOrDisableButton(this.m_btnInMenuOpenChat, true);
        }

        /// <summary>
        /// Expects a UIButton on the object; GetComponent returns null otherwise and the assignment
        /// throws.
        /// </summary>
        private void EnableOrDisableButton(GameObject buttonGameObject, bool enable) {
            UIButton button = buttonGameObject.GetComponent<UIButton>();
            button.isEnabled = enable;
        }
    }
}
