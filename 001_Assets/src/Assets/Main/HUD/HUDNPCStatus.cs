/*
 * Shows the panel for the player's current target: health bar, name with level, star rating, a
 * locked or owned badge for mobs, and blinking status effect icons. Awake builds the status effect
 * grid from the serialized parent object. Update runs every frame and reads CGame's selected
 * entity and the player's character target. For a pickup it shows only the item name.
 * UpdateTargetStatusEffect pushes the target's effects into the grid, and the fade then matches
 * each effect to its icon by server id.
 */
using Assets.Engine.Enums;
using Assets.Main;
using System.Collections.Generic;
using System;

namespace Assets.Main.HUD
{
	using UnityEngine;

	internal class HUDNPCStatus : MonoBehaviour
	{
	    private GameHUD hud;
	    /// <summary>
	    /// Set only by Lock, which also shows a locked panel at full alpha and an unlocked one at
	    /// half alpha.
	    /// </summary>
	    internal bool locked = false;

		[SerializeField]
		private UISprite highlight;

		// status effects
		[SerializeField]
		private GameObject parentForTargetStatusEffects;
		
		[SerializeField]
		private UISlider m_pbNPCHealth;
		
		[SerializeField]
		private UILabel m_lblNPCHealth;

        [SerializeField]
        private UISprite m_imgNPCStars;

        [SerializeField]
        private UISprite m_imgNPCLock;

        internal HUDStatusEffectGrid m_targetStatusEffects;
        // End status effects

		internal void Awake()
		{
			// The HUD comes from CGame rather than an Init call, and Update needs it to drive the
			// action button.
			hud = CGame.GameHUD;

			// status effects
			m_targetStatusEffects = new HUDStatusEffectGrid(false, parentForTargetStatusEffects, CController.instance, gameObject);
			m_targetStatusEffects.SetUpForTargetEffects();
			// End status effects
		}

		internal void Lock(bool _locked)
		{
			GetComponent<UIWidget>().alpha = _locked ? 1f : 0.5f;
			locked = _locked;
		}

		internal void Highlight(bool highlighted)
		{
			highlight.enabled = highlighted;
		}

        private void Update()
        {
			if (CGame.Instance.m_selectedEntity != null) 
			{
				// For a selected pickup, the entity is cast to CClickableObject and its item name
				// replaces the health text, with the bar at zero and stars and badge hidden.
				if( CGame.Instance.m_selectedEntity.m_EntityType == C3DEntity.ENTITY_TYPE.ENTITY_3DS_PICKUP )
				{
					m_pbNPCHealth.value = 0;
					m_lblNPCHealth.text = ((CClickableObject)CGame.Instance.m_selectedEntity).m_itemTemplate.getName();
					m_imgNPCStars.enabled = false;
					m_imgNPCLock.enabled = false;
				}
				else
				{
					// For other entities, every value comes from the player's character target,
					// not from the selected entity.
					if (CGame.ThePlayer.GetCharacterTarget() != null)
	                {
	                    // Health
						m_pbNPCHealth.value = ((float)CGame.ThePlayer.GetCharacterTarget().CharacterData.CharacterDetails.GetHealth() / (float)CGame.ThePlayer.GetCharacterTarget().CharacterData.CharacterDetails.GetMaxHealth());

	                    // Name
						String texttodisplay;
						// Level 0 shows the bare name; otherwise the level is appended, e.g. "Name
						// (7)".
						if (CGame.ThePlayer.GetCharacterTarget().GetLevel() != 0)
						{
							texttodisplay = CGame.ThePlayer.GetCharacterTarget().CharacterData.GetName() + " (" + CGame.ThePlayer.GetCharacterTarget().GetLevel() + ")";
						}
						else
						{
							texttodisplay = CGame.ThePlayer.GetCharacterTarget().CharacterData.GetName();
						}
						m_lblNPCHealth.text = texttodisplay;

                        // Stars
                        int stars = CGame.ThePlayer.GetCharacterTarget().CharacterData.m_powerLevel;
					    if (stars == 0)
						{
							m_imgNPCStars.enabled = false;
						}
						else
						{
							m_imgNPCStars.enabled = true;
						}
						// The sprite name is built from the count, so 3 gives "3_star". It is set
						// even when the sprite is hidden for zero stars.
						m_imgNPCStars.spriteName = stars + "_star";

                        // Locked or owned for non co-op NPCs
                        if (CGame.ThePlayer.GetCharacterTarget().GetCharacterType() == CHARACTER_TYPE.CHARACTER_TYPE_MOB)
                        {
                            // Mobs are looked up by their server character id. Lock status 2 shows
                            // the locked sprite, 3 shows the owned sprite, and any other value or
                            // a missing mob hides the badge.
                            CNonPlayerCharacter mob = (CNonPlayerCharacter)CGame.Instance.GetMobForID((int)CGame.ThePlayer.GetCharacterTarget().CharacterData.m_ServerCharacter_id);
                            if (mob != null && mob.GetLockStatus() == 2)
                            {
                                m_imgNPCLock.enabled = true;
                                m_imgNPCLock.spriteName = "charstat_locked";
                            }
                            else if (mob != null && mob.GetLockStatus() == 3)
                            {
                                m_imgNPCLock.enabled = true;
                                m_imgNPCLock.spriteName = "charstat_owned";
                            }
                            else
                                m_imgNPCLock.enabled = false;
                        }
                        else
                            m_imgNPCLock.enabled = false;

                        // Incase targeted by a quest
                        if (CGame.ThePlayer.GetBehaviourState() == CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_TALKING)
						{
							// The action button counts as in use while the player is talking, or
							// while the player's attack target is the current character target.
							hud.m_actionButton.ActionInUse(true);
						}
						else if(CGame.ThePlayer.GetAttackTarget() != null && CGame.ThePlayer.GetAttackTarget() == CGame.ThePlayer.GetCharacterTarget())
						{
							hud.m_actionButton.ActionInUse(true);
						}
						else
						{
							hud.m_actionButton.ActionInUse(false);
						}
	                }
	                else
	                {
	                    // Set empty health bar
						m_pbNPCHealth.value = 0f;
                        m_imgNPCStars.enabled = false;
                        m_imgNPCLock.enabled = false;
	                }
				}
            }	

			// status effects
			if (m_targetStatusEffects.getListOfStatusIcons().Count != 0)
			{
				// Runs whenever the grid holds icons, even with nothing selected; in that case the
				// fade method returns at once.
				fadeTargetsStatusEffects();
			}
			// End status effects
        }


		// status effects
		internal void UpdateTargetStatusEffect() 
		{
			// update our status effect grid for our target
			var targetCharacter = CGame.ThePlayer.GetCharacterTarget();
			// A missing target passes null to the grid.
			m_targetStatusEffects.UpdateStatusEffects(targetCharacter != null ? targetCharacter.GetStatusEffects() : null);
		}
		
		private void fadeTargetsStatusEffects()
		{
			if (CGame.Instance.m_selectedEntity == null)
			{
				return;
			}

			var clickableEntity = CGame.Instance.m_selectedEntity as CClickableObject;
			if (clickableEntity != null)
			{
				return;
			}

			var systemTimeSeconds = CController.instance.SystemcurrentTimeSeconds();

			// Take the fractional part of seconds/4, then the absolute sine of 2π times it, giving
			// a peak every 2 seconds. At 1 s, step is 0.25 and alpha is 1; at 2 s it is 0.
			double t = systemTimeSeconds / 4;
			var step = (float)(t - Math.Floor(t));
			var alpha = (float)Math.Sin(Math.PI*2*step);

			if (alpha < 0)
			{
				alpha *= -1;
			}

			// Any selected entity that is not a pickup is cast to CMD5_ModelController.
			CMD5_ModelController model = (CMD5_ModelController)CGame.Instance.m_selectedEntity;
			
			List<CCharacterStatusEffect> listOfEffects = model.Character.GetStatusEffects();
			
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
				
				// Every icon is scanned and the last one with the effect's server id wins.
				for (int j=0; j<m_targetStatusEffects.getListOfStatusIcons().Count; j++)
				{
					if (m_targetStatusEffects.getListOfStatusIcons()[j] != null && 
                            m_targetStatusEffects.getIconForStatusEffect(effect) != null &&
							m_targetStatusEffects.getIconForStatusEffect(effect).m_server_id == m_targetStatusEffects.getListOfStatusIcons()[j].m_server_id ) 
					{
						matchingIcon = m_targetStatusEffects.getListOfStatusIcons()[j].getButton();
					}
				}
				
				if (matchingIcon == null)
					continue;
				
				float newAlpha = 1.0f;
				double timeLeft = (effect.GetExpiryTime() - systemTimeSeconds);

				// if we have less than 30 seconds left
				if (totatDuration > 0 && timeLeft < 30 && timeLeft < totatDuration/4)
				{
					newAlpha = alpha;
				}
                // The colour is rewritten every frame, so an icon outside the blink window returns
                // to full opacity.
                matchingIcon.defaultColor = new Color(1, 1, 1, newAlpha);
				matchingIcon.UpdateColor(true, true);
			}
		}
		// End status effects
	}
}
