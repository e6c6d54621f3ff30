/*
 * Emote menu panel: each button handler closes the HUD screen and asks the game to play the emote
 * with a fixed ID. Init must supply the GameHUD before any button is pressed, since every handler
 * calls hud.ChangeScreen.
 */
using UnityEngine;

namespace Assets.Main.HUD
{
    public class HUDEmotesScreen : MonoBehaviour
    {
        private GameHUD hud;


        internal void Init(GameHUD _hud)
        {
            this.hud = _hud;
        }

        internal void Resize()
        {
            // Rescales this panel's GameObject through the shared controller helper.
            CController.resizeObject(this.gameObject);
        }

        internal void Enable(bool enabled)
        {
            this.gameObject.SetActive(enabled);
        }

        #region screen_specific_UIButtonMessage

        /// <summary>
        /// The screen is closed before the emote starts. WavePressed and every other handler below
        /// follow the same two-step pattern, differing only in the ID.
        /// </summary>
        public void WavePressed()
        {
            this.hud.ChangeScreen(GameHUD.HUDScreen.None);
            CGame.Instance.activateEmote(10);
        }
        public void BowPressed()
        {
            this.hud.ChangeScreen(GameHUD.HUDScreen.None);
            CGame.Instance.activateEmote(11);
        }
        public void BlowKissPressed()
        {
            this.hud.ChangeScreen(GameHUD.HUDScreen.None);
            CGame.Instance.activateEmote(17);
        }
        public void CheerPressed()
        {
            this.hud.ChangeScreen(GameHUD.HUDScreen.None);
            CGame.Instance.activateEmote(18);
        }
        public void SadPressed()
        {
            this.hud.ChangeScreen(GameHUD.HUDScreen.None);
            CGame.Instance.activateEmote(19);
        }
        public void JumpPressed()
        {
            this.hud.ChangeScreen(GameHUD.HUDScreen.None);
            CGame.Instance.activateEmote(20);
        }
        public void SalutePressed()
        {
            this.hud.ChangeScreen(GameHUD.HUDScreen.None);
            CGame.Instance.activateEmote(21);
        }
        public void NoPressed()
        {
            this.hud.ChangeScreen(GameHUD.HUDScreen.None);
            CGame.Instance.activateEmote(22);
        }
        public void RollDicePressed()
        {
            this.hud.ChangeScreen(GameHUD.HUDScreen.None);
            CGame.Instance.activateEmote(28);
        }
        public void TapDancePressed()
        {
            this.hud.ChangeScreen(GameHUD.HUDScreen.None);
            CGame.Instance.activateEmote(29);
        }

		#endregion screen_specific_UIButtonMessage
	}
}
