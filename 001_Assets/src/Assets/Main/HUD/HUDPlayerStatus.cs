/*
 * Shows the player's own status panel: experience, energy arc, health bar and status effect icons,
 * refreshed every frame from CGame.ThePlayer. Init stores the HUD and builds the status effect
 * grid, so it must run before Update. When icons exist, each one flashes as its effect nears
 * expiry, using the same pulse and threshold as the target panel.
 */
#region

using Assets.Engine.Enums;
using Assets.Main;
using System;
using System.Collections.Generic;
using UnityEngine;

#endregion

namespace Assets.Main.HUD
{
	using UnityEngine;

	internal class HUDPlayerStatus : MonoBehaviour
	{
	    private GameHUD hud;
	    internal bool locked = false;

		[SerializeField]
		private UISprite highlight;

        // status effects
		[SerializeField]
		private GameObject parentForPlayerStatusEffects;

        // arc of the clock face
		[SerializeField]
		private UISlider energy;
		
		[SerializeField]
		private UISlider m_pbHealth;
		
		[SerializeField]
		private UISlider m_pbExperience;

        internal HUDStatusEffectGrid m_playerStatusEffects;
        // End status effects

		internal void Init(GameHUD _hud)
		{
			hud = _hud;

			// status effects
			m_playerStatusEffects = new HUDStatusEffectGrid(true, parentForPlayerStatusEffects, CController.instance, gameObject);
			m_playerStatusEffects.SetUpForPlayerEffects();
			// End status effects
		}

		internal void Lock(bool _locked)
		{
			// A locked panel shows at full alpha and an unlocked one at half alpha.
			GetComponent<UIWidget>().alpha = _locked ? 1f : 0.5f;
			locked = _locked;
		}

		internal void Highlight(bool highlighted)
		{
			highlight.enabled = highlighted;
		}

        private void Update()
        {
			// Experience bar
			m_pbExperience.value = (CGame.ThePlayer.CharacterData.CharacterDetails.GetExperience() / 100.0f);
			// Casting both values to float keeps the fraction, e.g. 40 of 80 energy gives 0.5.
			energy.value = (float)CGame.ThePlayer.CharacterData.CharacterDetails.GetEnergy() / (float)CGame.ThePlayer.CharacterData.CharacterDetails.GetMaxEnergy();

			m_pbHealth.value = (float)CGame.ThePlayer.CharacterData.CharacterDetails.GetHealth() / (float)CGame.ThePlayer.CharacterData.CharacterDetails.GetMaxHealth();

			// status effects
			if (m_playerStatusEffects.getListOfStatusIcons().Count != 0)
			{
				fadeCharactersStatusEffects();
			}
			// End status effects
        }


		// status effects
		private void fadeCharactersStatusEffects()
		{
			if (CGame.ThePlayer == null)
			{
				return;
			}
			
			var systemTimeSeconds = CController.instance.SystemcurrentTimeSeconds();

			// Take the fractional part of seconds/4, then the absolute sine of 2π times it, giving
			// a peak every 2 seconds.
			double t = systemTimeSeconds / 4;
			var step = (float)(t - Math.Floor(t));
			var alpha = (float)Math.Sin(Math.PI*2*step);
			
			if (alpha < 0)
			{
				alpha *= -1;
			}
			
			List<CCharacterStatusEffect> listOfEffects = CGame.ThePlayer.GetStatusEffects();
			
			int numOfEffects = listOfEffects.Count;
			
			for (int i=0; i< numOfEffects; ++i)
			{
				CCharacterStatusEffect effect = listOfEffects[i];
				
				CStatusEffectLevel effectLevel = effect.GetEffectLevel();
				
				double totatDuration = 0;
				if (effectLevel != null)
				{
					totatDuration = effectLevel.m_duration;
				}
				
				// now find the ui component for this effect
				UIButton matchingIcon = null;
				
				// The last icon whose server id matches the effect's icon is used.
				for (int j=0; j<m_playerStatusEffects.getListOfStatusIcons().Count; j++)
				{
					if (m_playerStatusEffects.getIconForStatusEffect(effect).m_server_id == m_playerStatusEffects.getListOfStatusIcons()[j].m_server_id) 
					{
						matchingIcon = m_playerStatusEffects.getListOfStatusIcons()[j].getButton();
					}
				}
				
				if (matchingIcon == null)
					continue;
				
				float newAlpha = 1.0f;
				double timeLeft = (effect.GetExpiryTime() - systemTimeSeconds);
				
				// if we have less than 30 seconds and less than a quarter of the duration left
				if (totatDuration > 0 && timeLeft < 30 && timeLeft < totatDuration/4)
				{
					newAlpha = alpha;
				}
				
				// The colour is set every frame, so an icon outside the window returns to full
				// opacity.
				matchingIcon.defaultColor = new Color(1, 1, 1, newAlpha);
				matchingIcon.UpdateColor(true, true);
			}
		}
		// End status effects
	}
}
