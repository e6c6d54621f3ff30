/*
 * Keeps a column of party-member rows in step with the game's party list and mirrors changes into
 * the compass's icons. Init builds rows and compass icons for the current party.
 * UpdatePartyMemberHUDGroupIcons later diffs the party against the rows by server ID, adding
 * missing rows and destroying stale ones. Rows are laid out top-down, one partyButtonHeight apart.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Main.HUD
{
    class HUDGroupDisplay : MonoBehaviour
    {
        #region PUBLIC MEMBER VARIABLES
        /// <summary>
        /// The width of the HUDGroupDisplay
        /// </summary>
        [SerializeField]
        internal float width = 50.0f;

        /// <summary>
        /// Prefab for a row, the highlight object and the talking indicator.
        /// </summary>
        [SerializeField]
        private GameObject
        /// <summary>
        /// Player Icon for the group HUD.
        /// </summary>
        groupMemberPrefab,
        /// <summary>
        /// The highlight of the group HUD
        /// </summary>
        highlight,
        /// <summary>
        /// The Talking icon.
        /// </summary>
        talkImage;

        /// <summary>
        /// The height of the Group members on the group HUD
        /// </summary>
        [SerializeField]
        private float partyButtonHeight;

        #endregion
        #region PUBLIC PROPERTIES
        /// <summary>
        /// Counts party members in the last fetched list, not rows; a member whose row was not
        /// created is still counted.
        /// </summary>
        internal int NumberInGroup
        {
            get { return m_partyMembers.Count; }
        }

        internal bool DisallowSelectionOfDeadPlayer
        {
            get;
            set;
        }
        #endregion
        #region PRIVATE MEMBER VARIABLES
        private GameHUD hud;
        internal bool locked;

        /// <summary>
        /// Party list as last fetched from the game. Init and UpdatePartyMemberHUDGroupIcons
        /// refresh it.
        /// </summary>
        private List<CSocialPlayerCharacter> m_partyMembers;
        /// <summary>
        /// Row components, in display order. A row's index sets its vertical position.
        /// </summary>
        internal List<CUI_PartyMember> m_groupMembers;

        #endregion

        /// <summary>
        /// The GameHUD must be set before the rows are built, because building them adds icons
        /// through hud.m_compass.
        /// </summary>
        internal void Init(GameHUD _hud)
        {
            hud = _hud;
            m_groupMembers = new List<CUI_PartyMember>();
            m_partyMembers = CGame.Instance.GetPartyMembers();
            CreatePartyMemberHUDGroupIcons();
            UpdatePartyMemberHudGroupIconPositions();
        }

        /// <summary>
        /// Locked shows the panel at full alpha and unlocked shows it at half alpha.
        /// </summary>
        internal void Lock(bool _locked)
        {
            GetComponent<UIWidget>().alpha = _locked ? 1.0f : 0.5f;
            locked = _locked;
        }

        internal void Highlight(bool highlighted)
        {
            highlight.SetActive(highlighted);
        }

        internal void SetAllPartyMemberIconsToFalse()
        {
            for (int i = 0; i < m_groupMembers.Count; i++)
            {
                m_groupMembers[i].ResetSelection();
            }
        }

        /// <summary>
        /// Clears selection on every row with this server ID, and also clears the game's selection
        /// for each match.
        /// </summary>
        internal void SetAPartyMemberIconToFalse(int serverID)
        {
            for (int i = 0; i < m_groupMembers.Count; i++)
            {
                if (m_groupMembers[i].GetServerID() == serverID)
                {
                    m_groupMembers[i].ResetSelection();
                    CGame.Instance.ResetSelection();
                }
            }
        }
        /// <summary>
        /// Adds one row per party member. A compass icon is added only for members with a PC link.
        /// </summary>
        internal void CreatePartyMemberHUDGroupIcons()
        {
            for (int i = 0; i < m_partyMembers.Count; i++)
            {
                SetupPartyIconGameObject(m_partyMembers[i].m_serverID, groupMemberPrefab, this.gameObject);
                if (m_partyMembers[i].m_basicPCLink != null)
                {
                    hud.m_compass.AddPartyMemberToIcons(m_partyMembers[i].m_serverID, m_partyMembers[i].m_basicPCLink.m_position);
                }
            }
        }
        /// <summary>
        /// positionInGroup is not used for placement. The row is appended, and the layout pass
        /// positions it.
        /// </summary>
        internal void CreatePartyMemberHudGroupIcon(int positionInGroup, CSocialPlayerCharacter partyMember)
        {
            SetupPartyIconGameObject(partyMember.m_serverID, groupMemberPrefab, this.gameObject);
            if (partyMember.m_basicPCLink != null)
            {
                hud.m_compass.AddPartyMemberToIcons(partyMember.m_serverID, partyMember.m_basicPCLink.m_position);
            }
        }

        /// <summary>
        /// Adds rows for new party members, then removes rows whose server ID is no longer in the
        /// party. The layout runs only if something changed.
        /// </summary>
        internal void UpdatePartyMemberHUDGroupIcons()
        {
            m_partyMembers = CGame.Instance.GetPartyMembers();

            bool needsUpdate = false;
            // Nested scan by server ID. For example, for 4 members and 3 rows it does at most 12
            // comparisons.
            for (int i = 0; i < m_partyMembers.Count; i++)
            {
                bool isPartyMemberOnGroupHUD = false;
                for (int j = 0; j < m_groupMembers.Count; j++)
                {
                    if (m_partyMembers[i].m_serverID == m_groupMembers[j].GetServerID())
                    {
                        isPartyMemberOnGroupHUD = true;
                        break;
                    }
                }
                if (!isPartyMemberOnGroupHUD)
                {
                    needsUpdate = true;
                    CreatePartyMemberHudGroupIcon(i, m_partyMembers[i]);
                }
            }

            // Destroy
            List<CUI_PartyMember> removeMembersList = new List<CUI_PartyMember>();
            // Stale rows are collected first and removed afterwards, so m_groupMembers is not
            // modified while it is being iterated.
            bool removed = false;
            for (int i = 0; i < m_groupMembers.Count; i++)
            {
                bool snsMemberStillInGroup = false;
                for (int j = 0; j < m_partyMembers.Count; j++)
                {
                    if (m_partyMembers[j].m_serverID == m_groupMembers[i].GetServerID())
                    {
                        snsMemberStillInGroup = true;
                        break;
                    }
                }
                if (!snsMemberStillInGroup)
                {
                    removeMembersList.Add(m_groupMembers[i]);
                }
            }
            // For each stale row, its compass icons and outer marker are removed, the row's
            // GameObject is destroyed and the component is dropped from the list.
            foreach (CUI_PartyMember remove in removeMembersList)
            {
                CHUDIcon iconToRemove = hud.m_compass.GetIconForServerID(remove.GetServerID(), false);
                if (iconToRemove != null)
                {
                    iconToRemove.Destroy();
                }
                hud.m_compass.RemoveMobFromIcons(remove.GetServerID(), false);
                if (remove.gameObject != null)
                {
                    Destroy(remove.gameObject);
                }
                m_groupMembers.Remove(remove);
                removed = true;
            }
            if (removed || needsUpdate)
            {
                UpdatePartyMemberHudGroupIconPositions();
            }
        }

        /// <summary>
        /// This will update the party members positions.
        /// </summary>
        internal void UpdatePartyMemberHudGroupIconPositions()
        {
            // Relays out every row by its current index, so the remaining rows close up after
            // removals.
            for (int i = 0; i < m_groupMembers.Count; i++)
            {
                UpdatePartyMemberHudGroupIconPosition(i);
            }
        }

        /// <summary>
        /// This will update the party member's position at specific index.
        /// </summary>
        /// <param name="index">The index of the party member in the playerIconArray.</param>
        internal void UpdatePartyMemberHudGroupIconPosition(int index)
        {
            // Rows stack downward. For example, with partyButtonHeight 40, index 2 sits at y =
            // -80.
            float yOffset = index * -partyButtonHeight;
            m_groupMembers[index].gameObject.transform.localPosition = new Vector3(0.0f, yOffset, 0.0f);
        }

        /// <summary>
        /// This will show or hide the party member icons.
        /// </summary>
        /// <param name="show">The boolean that shows or hides the icons.</param>
        internal void ShowPartyMemberHUDGroupIcons(bool show)
        {
            gameObject.SetActive(show);
        }

        /// <summary>
        /// Sets up party icon game object.
        /// </summary>
        /// <param name="serverID">The passed in serverID number of the mob.</param>
        /// <param name="template">The passed in GameObject template.</param>
        /// <param name="parent">The passed in parent to attach the player icon to.</param>
        internal virtual void SetupPartyIconGameObject(int serverID, GameObject template, GameObject parent)
        {
            // Instantiates the row under the parent and resets its local scale to 1, since
            // reparenting through transform.parent keeps the world scale.
            GameObject newPlayerIcon = (GameObject)Instantiate(template);
            newPlayerIcon.transform.parent = parent.transform;
            newPlayerIcon.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

            CUI_PartyMember partyMember = newPlayerIcon.GetComponent<CUI_PartyMember>();
            // Only rows with a nonzero server ID and a CUI_PartyMember component are set up and
            // tracked. Any other instantiated object is never positioned or removed by this class.
            if (serverID != 0 && partyMember != null)
            {
                partyMember.SetUp(serverID);
                m_groupMembers.Add(partyMember);
            }
        }
    }
}
