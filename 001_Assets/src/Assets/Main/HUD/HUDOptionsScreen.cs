/*
 * Shows the HUD options menu. Its button handlers mostly ask CGame to switch screens. Init stores
 * the HUD and SwitchHud references that the handlers use. SetupButtons turns five buttons off
 * while the player is dead. Some handlers also clear a highlight flash flag. Others close the HUD
 * screen and send a network request to open an offers page.
 */
using Assets.Engine.Enums;

namespace Assets.Main.HUD
{
	using UnityEngine;

	public class HUDOptionsScreen : MonoBehaviour
	{
		private GameHUD hud;
		private SwitchHud switchHud;
		public UIButton inventoryButton;
		public UIButton abilitiesButton;
		public UIButton questsButton;
		public UIButton skillsButton;
		public UIButton mapButton;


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

		internal void SetupButtons()
		{
			CPlayableCharacter player = CGame.Instance.GetPlayer();
			// A missing player counts as following, so the buttons stay enabled.
			CHARACTER_BEHAVIOUR_STATE behaviourState = player == null ? CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_FOLLOWING : player.GetBehaviourState();

			// Only the five referenced buttons are toggled; the other handlers stay reachable.
			if (behaviourState == CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD)
			{
				inventoryButton.isEnabled = false;
				abilitiesButton.isEnabled = false;
				questsButton.isEnabled = false;
				skillsButton.isEnabled = false;
				mapButton.isEnabled = false;
			}
			else
			{
				inventoryButton.isEnabled = true;
				abilitiesButton.isEnabled = true;
				questsButton.isEnabled = true;
				skillsButton.isEnabled = true;
				mapButton.isEnabled = true;
			}

		}


		public void InventoryPressed()
		{
			CGame.Instance.setNextScreen(CGame.GameScreen.Inventory);
			// Clears the inventory highlight flash on the GUIHighlightElements under the HUD
			// camera; stats and skills do the same for their flags.
			hud.m_HudCamera.GetComponentInChildren<GUIHighlightElements>().flash_inventory = false;
		}

		public void StatsPressed()
		{
			CGame.Instance.setNextScreen(CGame.GameScreen.Character);
			hud.m_HudCamera.GetComponentInChildren<GUIHighlightElements>().flash_stats = false;
		}

		public void AbilitiesPressed()
		{
			CGame.Instance.setNextScreen(CGame.GameScreen.Abilities);
		}

		public void QuestsPressed()
		{
			CGame.Instance.setNextScreen(CGame.GameScreen.Quest);
		}

		public void SkillsPressed()
		{
			CGame.Instance.setNextScreen(CGame.GameScreen.SkillTree);
			hud.m_HudCamera.GetComponentInChildren<GUIHighlightElements>().flash_skills = false;
		}

		public void ItemShopPressed()
		{
			CGame.Instance.setNextScreen(CGame.GameScreen.ItemShop);
		}

		public void SupportPressed()
		{	
			// A registered email disables the switch camera and opens support. Otherwise, a stored
			// last login name shows the open-mail popup, and if there is none the register-account
			// popup appears.
			if (CController.instance.getEmailRegistered())
			{
				switchHud.m_SwitchCamera.enabled = false;
				CGame.Instance.setNextScreen(CGame.GameScreen.Support);
			}
			else if (CController.instance.m_settings.GetLastLoginUserName() != string.Empty)
			{
				CController.instance.AddConfirmPopup(string.Empty, PopupDataContainer.POPUP_TYPE.POPUP_OPEN_MAIL, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, -1, 30);
			}
			else
			{
				CController.instance.AddConfirmPopup(string.Empty, PopupDataContainer.POPUP_TYPE.POPUP_REGISTER_ACCOUNT, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, 2, 30);
			}
		}

		public void MapPressed()
		{
			CGame.Instance.setNextScreen(CGame.GameScreen.Map);
		}

		public void OptionsPressed()
		{
			CGame.Instance.setNextScreen(CGame.GameScreen.Options);
		}

        public void NativeXPressed()
        {
            // The HUD screen is closed before the page request is sent; the next two handlers
            // follow the same order.
            hud.ChangeScreen(GameHUD.HUDScreen.None);
            CController.instance.m_networkManager.SendOpenW3iPage();
        }

        public void SpecialOffersPressed()
        {
            hud.ChangeScreen(GameHUD.HUDScreen.None);
            CController.instance.m_networkManager.SendOpenSpecialOffersPage();
        }

        public void SupersonicPressed()
        {
            hud.ChangeScreen(GameHUD.HUDScreen.None);
            CController.instance.m_networkManager.SendOpenSuperSonicOffersPage();
        }
    }
}
