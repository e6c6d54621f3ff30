/*
 * Shows one party member's name, a health bar and a selection toggle in the HUD, and lets a press
 * on the toggle make that member the player's target. Awake registers the button handler and hides
 * the entry. SetUp then stores the server ID, fills in the name and does a startup refresh that
 * snaps the bar's alpha instead of fading it, and shows the entry. On each frame, Update looks up
 * the party entry and the character by that ID again. It matches the toggle to the player's
 * current target and fades the bar in or out depending on the member's distance from the player.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Assets.Main.HUD
{
    internal class CUI_PartyMember : MonoBehaviour, IButtonHandler
    {
        private const float DISTANCE_TO_FADEOUT_HEALTHBAR = 2.0f;

        [SerializeField]
        private UILabel nameLabel;

        [SerializeField]
        private UISlider healthSlider;

        [SerializeField]
        private UIToggle selectedIcon;

        [SerializeField]
        private float lowHealthThreshold = 50.0f;

        [SerializeField]
        private float criticalHealthThreshold = 10.0f;

        [SerializeField]
        private UIWidget healthBar;

        [SerializeField]
        private UIWidget healthBarForeground;

        [SerializeField]
        private Color fullHealthColor;

        [SerializeField]
        private Color lowHealthColor;

        [SerializeField]
        private Color criticalHealthColor;

        /// <summary>
        /// Filled from the party member's current percent health on each refresh while the member
        /// is in range; it stays on the 0–100 scale, and the slider divides it by 100.
        /// </summary>
        private float m_fHealth;
        private float m_fTotalHealth;
        private float m_fPercentageHealth;
        private List<CSocialPlayerCharacter> m_partyMemberList;
        private int m_serverID;

        internal bool m_AwakeComplete = false;
        internal bool m_SetUpDepenanciesComplete = false;

        internal int GetServerID()
        {
            return m_serverID;
        }

        /// <summary>
        /// Must run after Awake, which deactivates the object; the last step here switches it back
        /// on. If no party entry exists for the ID, the name label keeps its previous text.
        /// </summary>
        internal void SetUp(int serverID)
        {
            m_serverID = serverID;
            CSocialPlayerCharacter socialPlayer = CGame.Instance.GetPartyPC(m_serverID);

            if ( socialPlayer != null )
            {
                nameLabel.text = socialPlayer.m_name;
            }

            UpdateHealthBarAndBackground(true);
            gameObject.SetActive(true);
        }

        internal void Awake()
        {
            CUtilities.SetUpButtonManager(this);

            m_AwakeComplete = true;
            selectedIcon.value = false;
            // Stays hidden until SetUp supplies a server ID.
            gameObject.SetActive(false);
        }

        internal void Update()
        {
            UpdateHealthBarAndBackground(false);
        }

        /// <summary>
        /// When startUp is true, alpha jumps straight to 0 or 1. Otherwise each call moves it one
        /// fade step, so the bar changes gradually over several frames.
        /// </summary>
        public void UpdateHealthBarAndBackground(bool startUp)
        {
            CSocialPlayerCharacter socialPlayer = CGame.Instance.GetPartyPC(m_serverID);

            CCharacter character = CGame.Instance.GetCharacterForID(m_serverID);

            // this accounts for the potential for multiple members of the group to be selected at the same time (should not be possible, but whatever)
            // also accounts for selection changes elsewhere in-game
            if (CGame.ThePlayer.GetCharacterTarget() != null && character != null && CGame.ThePlayer.GetCharacterTarget() == character)
            {
                selectedIcon.value = true;
			}
			else if (CGame.ThePlayer.GetCharacterTarget() != null && character != null && CGame.ThePlayer.GetCharacterTarget() != character)
			{
				selectedIcon.value = false;
			}

            if (socialPlayer == null)
            {
                return;
            }

            // A party entry with no linked basic PC gets a hidden bar and a cleared selection.
            if (socialPlayer.m_basicPCLink == null )
            {
                if (startUp)
                {
                    healthBar.alpha = 0.0f;
                }
                else
                {
                    FadeOutHealthBar();
                }

                if ( selectedIcon.value == true )
                {
                    selectedIcon.value = false;
                }

                return;
            }

            CBasicPC basicPC = socialPlayer.m_basicPCLink;

            if (character != null)
            {
				Vector3 distancePlayerVector = character.GetPos() - CGame.ThePlayer.GetPos();

                // The bar shows at 20 units or less and hides at 22 or more. Between the two,
                // neither branch runs, so the bar keeps its current alpha and colour and a member
                // near the edge does not flicker.
                if ( distancePlayerVector.magnitude <= 20.0f )
                {
                    if (startUp)
                    {
                        healthBar.alpha = 1.0f;
                    }
                    else
                    {
                        FadeInHealthBar();
                    }

                    m_fPercentageHealth = basicPC.m_currentPercentHealth;

                    healthSlider.value = m_fPercentageHealth / 100;

                    // With the default thresholds of 50 and 10, 75% health gives the full colour,
                    // 30% gives the low colour, and exactly 10% gives the critical colour, since
                    // both tests are strict.
                    if (m_fPercentageHealth > lowHealthThreshold)
                    {
                        healthBarForeground.color = fullHealthColor;
                    }
                    else if (m_fPercentageHealth > criticalHealthThreshold)
                    {
                        healthBarForeground.color = lowHealthColor;
                    }
                    else
                    {
                        healthBarForeground.color = criticalHealthColor;
                    }
                }
                else if (distancePlayerVector.magnitude >= 22.0f)
                {
                    if (startUp)
                    {
                        healthBar.alpha = 0.0f;
                    }
                    else
                    {
                        FadeOutHealthBar();
                    }
                    selectedIcon.value = false;
                }
            }
            else
            {
                if (startUp)
                {
                    healthBar.alpha = 0.0f;
                }
                else
                {
                    FadeOutHealthBar();
                }
                selectedIcon.value = false;
            }
         }

        /// <summary>
        /// Lowers alpha by 0.02 per call, so going from fully visible to hidden takes about 50
        /// frames.
        /// </summary>
        private void FadeOutHealthBar()
        {
            if (healthBar.alpha >= 0.0f)
            {
                healthBar.alpha = healthBar.alpha - 0.02f;
            }
        }

        /// <summary>
        /// Raises alpha by 0.01 per call, half the fade-out step, so fading in takes about 100
        /// frames.
        /// </summary>
        private void FadeInHealthBar()
        {
            if (healthBar.alpha <= 1.0f)
            {
                healthBar.alpha = healthBar.alpha + 0.01f;
            }
        }

        internal void ResetSelection()
        {
            selectedIcon.value = false;
        }

        public GameObject ButtonContainingObject
        {
            get
            {
                return gameObject;
            }
        }

        public void ButtonPressed(GameObject button)
        {
            if (CGame.Instance != null && button == selectedIcon.gameObject)
            {
                // The toggle is set first and then cleared below if the character is missing or
                // more than 20 units away.
                selectedIcon.value = true;

                CCharacter character = CGame.Instance.GetCharacterForID(m_serverID);

                if (character == null)
                {
                    selectedIcon.value = false;
                    return;
                }

                if (character != null)
                {
					if ((character.GetPos() - CGame.ThePlayer.GetPos()).magnitude <= 20.0f)
                    {
                        if (CGame.ThePlayer.GetCharacterTarget() != character )
                        {
                            CGame.ThePlayer.SetCharacterTarget(character);
                        }

                        CGame.ThePlayer.SetCharacterTarget(character);
                        // After this, later Update calls set this entry's toggle back to true for
                        // as long as the player's target is this character.
                        CGame.GameHUD.groupDisplay.SetAllPartyMemberIconsToFalse();
                        CGame.GameHUD.groupDisplay.DisallowSelectionOfDeadPlayer = false;
                        CGame.Instance.SelectEntityWithIndex(character.GetModelController(), false);
                        CGame.GameHUD.SetHudActionMode();
                    }
                    else
                    {
                        selectedIcon.value = false;
                    }
                }
            }
        }
    }
}
