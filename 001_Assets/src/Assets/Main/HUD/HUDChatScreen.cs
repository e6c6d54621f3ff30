/*
 * Chat menu screen of the HUD: its buttons close the HUD screens and open the player chat window
 * with a prefilled entry line. SetupButtons, called by GameHUD before a screen opens, enables the
 * clan, group and reply buttons from the player's clan, party and last whisper. Init must run
 * before any button is pressed, because every handler uses the stored GameHUD and SwitchHud.
 */
using UnityEngine;

namespace Assets.Main.HUD
{
    public class HUDChatScreen : MonoBehaviour
    {
        private GameHUD hud;
        private SwitchHud switchHud;
        public UIButton clanButton;
        public UIButton groupButton;
        public UIButton replyButton;

        internal void Init(GameHUD _hud, SwitchHud _switchHud)
        {
            hud = _hud;
            switchHud = _switchHud;
        }

        internal void Resize()
        {
            CController.resizeObject(gameObject);
        }

        internal void Enable(bool enabled)
        {
            gameObject.SetActive(enabled);
        }

        /// <summary>
        /// Each button is disabled only when a player exists and its own check fails: a clan ID of
        /// -1, no party members, or an empty last whisper. With no player, all three are enabled.
        /// </summary>
        internal void SetupButtons()
        {        
            CPlayableCharacter player = CGame.Instance.GetPlayer();
            if (player != null && CGame.Instance.GetClan().GetClanID() == -1)
            {
                clanButton.isEnabled = false;
            }
            else
            {
                clanButton.isEnabled = true;
            }
            if (player != null && CGame.Instance.GetPartyMembers().Count == 0)
            {
                groupButton.isEnabled = false;
            }
            else
            {
                groupButton.isEnabled = true;
            }
            if (player != null && switchHud.m_playerToPlayerConversation.GetLastWhisper() == string.Empty)
            {
                replyButton.isEnabled = false;
            }
            else
            {
                replyButton.isEnabled = true;
            }
        }

        public void SayPressed()
        {
            // All HUD screens are closed first, then the chat window opens with an empty entry
            // line and the chat toggle is set to match.
            hud.ChangeScreen(GameHUD.HUDScreen.None);
            switchHud.m_playerToPlayerConversation.showChatWindow(true);
            switchHud.m_playerToPlayerConversation.showEntryWindow(string.Empty);
            switchHud.MBtnChatToggle.value = true ;
        }

        public void ShoutPressed()
        {
            hud.ChangeScreen(GameHUD.HUDScreen.None);
            switchHud.m_playerToPlayerConversation.showChatWindow(true);
            // These handlers differ only in the prefix put into the entry line.
            switchHud.m_playerToPlayerConversation.showEntryWindow("s ");
            switchHud.MBtnChatToggle.value = true;
        }

        public void ReplyPressed()
        {
            hud.ChangeScreen(GameHUD.HUDScreen.None);
            switchHud.m_playerToPlayerConversation.showChatWindow(true);
            // The entry line names the last whisper sender: a last whisper of X gives "w X, ".
            switchHud.m_playerToPlayerConversation.showEntryWindow("w " + switchHud.m_playerToPlayerConversation.GetLastWhisper() + ", ");
            switchHud.MBtnChatToggle.value = true;
        }
        public void GroupPressed()
        {
            hud.ChangeScreen(GameHUD.HUDScreen.None);
            switchHud.m_playerToPlayerConversation.showChatWindow(true);
            switchHud.m_playerToPlayerConversation.showEntryWindow("g ");
            switchHud.MBtnChatToggle.value = true;
        }
        public void ClanPressed()
        {
            hud.ChangeScreen(GameHUD.HUDScreen.None);
            switchHud.m_playerToPlayerConversation.showChatWindow(true);
            switchHud.m_playerToPlayerConversation.showEntryWindow("c ");
            switchHud.MBtnChatToggle.value = true;
        }

    }
}
