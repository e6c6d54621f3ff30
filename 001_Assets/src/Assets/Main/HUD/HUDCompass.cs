/*
 * Drives a rotating minimap compass: it loads the current zone's map texture, slides the map under
 * a fixed player marker and places icons for NPCs, party members and a help target. Update does
 * nothing until LoadMapTexture has set currentMap; after that it rotates the compass and outer
 * ring by the camera angle and runs the party, compass-icon, outer-icon and arrow passes. Two icon
 * lists are kept: map icons under `icons`, and edge markers under m_outerHolder that appear only
 * when their target is beyond compassEdge. Icons are added, refreshed and removed by server ID,
 * with NPCs and party members looked up separately.
 */
using System.Collections.Generic;
using Assets.Main.HUD;
using UnityEngine;

namespace Assets.Main.HUD
{
    class HUDCompass : MonoBehaviour
    {
        const int minIconSize = 10;
        const int maxIconSize = 20;
        const int maxDistance = 8000;
        /// <summary>
        /// Bounds, in UI units, that LoadMapTexture clamps the map widget's width and height to, so
        /// any source map size ends up between 200 and 500.
        /// </summary>
        const int minMapSize = 200;
        const int maxMapSize = 500;


        [SerializeField]
        internal GameObject m_compassRoot;
        internal Transform m_compassRootTransform;

        [SerializeField]
        private Transform compassHub;

        [SerializeField]
        internal UISprite m_imgCompass;

        private Transform m_imgCompassTransform;

        [SerializeField]
        internal UISprite m_imgJoystick;
        private Transform m_imgJoystickTransform;

        [SerializeField]
        private GameObject icons;

        [SerializeField]
        private UITexture map;
        private Transform mapTransform;

        [SerializeField]
        private UISprite playerIcon;
        private Vector2 playerPosition;

        [SerializeField]
        private GameObject highlight;

        /// <summary>
        /// Map icons for NPCs and party members. An entry is matched by the server ID of its
        /// m_basicNPC or m_basicPC, and it is removed when that target reaches zero health.
        /// </summary>
        private List<CHUDIcon> m_compassIconsHUD;
        /// <summary>
        /// Animated icon for the current help target. It is kept outside both lists, so
        /// RemoveAllMobsFromIcons never destroys it; UpdateCompassIcons shows and hides it.
        /// </summary>
        private CHUDIcon m_helpIcon;

        [SerializeField]
        private GameObject m_outerHolder;
        /// <summary>
        /// Edge markers parented to m_outerHolder: quest-advancer NPCs and party members.
        /// UpdateOuterIconPosition pins each one to the compassEdge circle.
        /// </summary>
        private List<CHUDIcon> m_compassOuterIcons;

        /// <summary>
        /// Radius in map units. Beyond it, an outer icon is clamped to this distance from the
        /// centre and made opaque; within it, the outer icon is made fully transparent.
        /// </summary>
        [SerializeField]
        private float compassEdge = 50.0f;

        [SerializeField]
        private GameObject compassArrow;

        /// <summary>
        /// Set only by LoadMapTexture. While it is null, Update returns at once, and GetMapPosition
        /// and the icon passes cannot run.
        /// </summary>
        private CMap currentMap;

        private bool m_JoystickPosXEnabled = true;
        private bool m_JoystickPosYEnabled = true;
        private bool m_JoystickNegXEnabled = true;
        private bool m_JoystickNegYEnabled = true;
        /// <summary>
        /// These direction flags are only stored and exposed through the properties below;
        /// JoypadEnabled also dims the compass art.
        /// </summary>
        private bool m_JoystickEnabled = true;
        private UIAtlas m_compassAtlas;
        [SerializeField]
        private UIAtlas m_hudAtlas;

        /// <summary>
        /// Local offset applied to the joystick sprite every frame in Update, so whatever code
        /// writes it moves the visible stick.
        /// </summary>
        internal Vector3 m_joypadOffset = Vector3.zero;

        private Quaternion m_smoothRotation = Quaternion.identity;
        /// <summary>
        /// Passed to every list icon's constructor. The help icon receives maxMapSize in that slot
        /// instead.
        /// </summary>
        private int m_iconDepth = 3;
        internal UIAtlas CompassAtlas
        {
            get { return m_compassAtlas; }
        }
        internal bool JoystickPosXEnabled
        {
            get { return m_JoystickPosXEnabled; }
        }
        internal bool JoystickPosYEnabled
        {
            get { return m_JoystickPosYEnabled; }
        }
        internal bool JoystickEnabled
        {
            get { return m_JoystickEnabled; }
        }

        internal bool JoystickNegXEnabled
        {
            get { return m_JoystickNegXEnabled; }
        }
        internal bool JoystickNegYEnabled
        {
            get { return m_JoystickNegYEnabled; }
        }

        /// <summary>
        /// Caches transforms and the compass atlas, then creates the icon lists. It must run before
        /// any add, remove or lookup method, because those read the lists without null checks.
        /// </summary>
        internal void Awake()
        {
            m_imgCompassTransform = m_imgCompass.transform;
            m_imgJoystickTransform = m_imgJoystick.gameObject.transform;
            m_compassRootTransform = m_compassRoot.transform;
            m_compassIconsHUD = new List<CHUDIcon>();
            m_compassOuterIcons = new List<CHUDIcon>();
            mapTransform = map.transform;
            m_compassAtlas = m_imgCompass.atlas;
            // The help icon has no PC or NPC and type SII_NONE, so server ID lookups and the
            // health removal pass never touch it. It starts hidden.
            m_helpIcon = new CHUDIcon("charstat_help0", icons, null, null, SII_TYPE.SII_NONE, m_compassAtlas, maxMapSize);
            m_helpIcon.SetActive(false);
            // Animates the help icon by cycling sprites whose names start with the given prefix,
            // two frames per second.
            UISpriteAnimation icon = m_helpIcon.BackgroundObject.AddComponent<UISpriteAnimation>();
            icon.namePrefix = "charstat_help";
            icon.framesPerSecond = 2;
            Highlight(false);
        }

        /// <summary>
        /// Resolves the map for the current zone and swaps the widget's textures: the base map, its
        /// matching _mask texture and a shared minimap mask. It then sizes the widget from the
        /// map's dimensions.
        /// </summary>
        internal void LoadMapTexture()
        {
            currentMap = CGame.Instance.m_mapManager.GetMapFromZoneID(CGame.Instance.m_currentZoneID);
            string fileName = currentMap.m_mapFile;
            // Unloads the previous map texture before the new one is loaded, so repeated zone
            // changes do not keep old map textures resident.
            Resources.UnloadAsset(map.mainTexture);
            // Drops the last four characters of m_mapFile to form the Resources path. For example,
            // a name like "town.png" becomes "Maps/town", and the mask becomes "Maps/town_mask". A
            // name shorter than four characters makes Substring throw.
            map.material.mainTexture = (Texture2D)Resources.Load("Maps/" + fileName.Substring(0, fileName.Length - 4));
            map.material.SetTexture("_Mask", (Texture2D)Resources.Load("Maps/" + fileName.Substring(0, fileName.Length - 4) + "_mask"));
            map.material.SetTexture("_MinimapMask", (Texture2D)Resources.Load("Maps/minimapMask"));
            // For example, m_Width 1024 gives width 500 and m_Width 150 gives width 200.
            // GetMapPosition scales by these clamped sizes, not by the source size.
            map.width = (int)Mathf.Clamp(currentMap.m_Width, minMapSize, maxMapSize);
            map.height = (int)Mathf.Clamp(currentMap.m_Height, minMapSize, maxMapSize);
            // Refresh it here
            map.enabled = false;
            map.enabled = true;
        }

        internal void Highlight(bool highlighted)
        {
            highlight.SetActive(highlighted);
        }

        /// <summary>
        /// Runs once per frame. The map's position comes from the player position and must be set
        /// before the icon passes, because UpdateOuterIconPosition reads playerPosition.
        /// </summary>
        public void Update()
        {
            // Guards every dereference of currentMap below. Nothing moves until LoadMapTexture has
            // been called.
            if (currentMap == null)
                return;
            // The compass face and the outer-icon holder both spin with the camera's yaw, so edge
            // markers turn with the dial.
            m_imgCompassTransform.rotation = Quaternion.AngleAxis(CGame.Instance.m_yangle, Vector3.forward);
            m_outerHolder.transform.rotation = Quaternion.AngleAxis(CGame.Instance.m_yangle, Vector3.forward);
            m_imgJoystickTransform.localPosition = m_joypadOffset;
            playerPosition = GetMapPosition(CGame.ThePlayer.GetPos());
            // Moves the map by the negative of the player's map position, so the player's point on
            // the map stays at the widget's origin.
            mapTransform.localPosition = new Vector3(-playerPosition.x, -playerPosition.y, 0.0f);

            Vector2 direction = CGame.ThePlayer.GetDirection();
            // Unsigned angle from map-up, negated when facing right. For example, direction (1,0)
            // gives 90 * -1 = -90, and (-1,0) gives +90. Mathf.Sign(0) is 1, so (0,-1) gives -180.
            float z = Vector2.Angle(direction, new Vector2(0.0f, 1.0f)) * -Mathf.Sign(direction.x);
            playerIcon.transform.localRotation = Quaternion.AngleAxis(z, Vector3.forward);

            playerIcon.transform.localPosition = new Vector3(playerPosition.x, playerPosition.y, 0.0f);

            // Party icons are synced first, so a member added this frame is positioned by the
            // compass and outer passes that follow.
            UpdatePartyMemberIcons();
            UpdateCompassIcons();
            UpdateOuterIcons();
            UpdateMapArrow();
        }

        /// <summary>
        /// Hub's local x and y scaled by the UI scale factor, with z dropped, giving the compass
        /// centre in scaled UI units.
        /// </summary>
        internal Vector3 GetCenterPoint()
        {
            Vector3 pos = new Vector3(compassHub.localPosition.x, compassHub.localPosition.y, 0.0f) * CController.m_uiScaling;
            return pos;
        }
        /// <summary>
        /// Rotates the arrow toward the help target and shows it only when HelpInfo sets
        /// showDirection. Unlike the help icon, it does not check GetHelpArrowOn.
        /// </summary>
        internal void UpdateMapArrow()
        {
            CPlayableCharacter player = CGame.Instance.GetPlayer();
            bool showDirection = false;
            Vector3 helpVec = HelpInfo.GetHelpPosition(CGame.Instance.m_controller, player, player.GetHelpType(), player.GetHelpMobID(), ref showDirection);
            Vector3 posPlayer = player.GetPos();
            // Vector from the help target to the player. Its Y angle is combined with the camera
            // yaw below, so the arrow stays correct as the dial rotates.
            Vector3 directionVector = posPlayer - helpVec;
            float rot = C3DMath.GetYAngleForDirection(directionVector);

            Quaternion playerInWorld = Quaternion.AngleAxis(rot, Vector3.back);
            Quaternion cameraInWorld = Quaternion.AngleAxis(CGame.Instance.m_yangle, Vector3.forward);

            // The target's heading about the back axis is composed with the camera yaw about the
            // forward axis, giving the arrow's world rotation.
            compassArrow.transform.rotation = playerInWorld * cameraInWorld;

            if (showDirection)
            {
               
                compassArrow.SetActive(true);
            }
            else
            {
                compassArrow.SetActive(false);
            }
            
        }

        /// <summary>
        /// Adds, removes or refreshes the compass icon of the mob depending on its connection type.
        /// </summary>
        /// <param name="basicNPC">The mob.</param>
        internal void UpdateMapIcon(CBasicNPC basicNPC)
        {
            // When the type is SII_NONE and no icon exists, none of the branches run and nothing
            // changes.
            int serverID = basicNPC.m_serverID;
            CHUDIcon existingIcon = GetIconForServerID(basicNPC.m_serverID, true);
            if (basicNPC.getActiveConnectionType() != SII_TYPE.SII_NONE && existingIcon == null)
            {
                AddMobToIcons(basicNPC);
            }
            else if (basicNPC.getActiveConnectionType() == SII_TYPE.SII_NONE && existingIcon != null)
            {
                RemoveMobFromIcons(serverID, true);
            }
            else if (basicNPC.getActiveConnectionType() != SII_TYPE.SII_NONE && existingIcon != null)
            {
                UpdateIcon(basicNPC);
            }
        }

		/// <summary>
		/// Setups the HUD compass icon with the passed icon
		/// </summary>
		/// <param name="iconImage"></param>
		/// <param name="basicPC"></param>
        private void CreateNewImageIcon(string iconImage, CBasicPC basicPC, SII_TYPE iconType)
        {
            // Both overloads put the icon under `icons` with the compass atlas. They differ only
            // in whether the target fills the PC slot or the NPC slot.
            CHUDIcon currentIcon = new CHUDIcon(iconImage, icons, basicPC, null, iconType, m_compassAtlas, m_iconDepth);
            m_compassIconsHUD.Add(currentIcon);
        }
        private void CreateNewImageIcon(string iconImage, CBasicNPC basicNPC, SII_TYPE iconType)
        {
			CHUDIcon currentIcon = new CHUDIcon( iconImage, icons, null, basicNPC, iconType, m_compassAtlas, m_iconDepth );
            m_compassIconsHUD.Add(currentIcon);
        }

        /// <summary>
        /// Outer markers use the HUD atlas rather than the compass atlas and sit under
        /// m_outerHolder, which Update rotates.
        /// </summary>
        private void CreateNewOuterIcon(string iconImage, CBasicPC basicPC, CBasicNPC basicNPC, SII_TYPE iconType)
        {
            CHUDIcon currentIcon = new CHUDIcon(iconImage, m_outerHolder, basicPC, basicNPC, iconType, m_hudAtlas, m_iconDepth);
            m_compassOuterIcons.Add(currentIcon);
        }

        /// <summary>
        /// Takes live positions from m_mobData or m_FullCharacter when they exist, and otherwise
        /// the cached m_position. Null entries are skipped.
        /// </summary>
        private void UpdateOuterIcons()
        {
            for (int i = 0; i < m_compassOuterIcons.Count; i++)
            {
                if (m_compassOuterIcons[i] == null) continue;
                CBasicNPC basicNPC = m_compassOuterIcons[i].m_basicNPC;
                CBasicPC basicPC = m_compassOuterIcons[i].m_basicPC;
                // If an icon has both targets set, the NPC's position is used.
                if (basicNPC != null)
                {
                    Vector3 pos = basicNPC.m_position;
                    if (basicNPC.m_mobData != null) pos = basicNPC.m_mobData.GetPos();
                    UpdateOuterIconPosition(m_compassOuterIcons[i], pos);
                }
                else if (basicPC != null)
                {
                    Vector3 pos = basicPC.m_position;
                    if (basicPC.m_FullCharacter != null) pos = basicPC.m_FullCharacter.GetPos();
                    UpdateOuterIconPosition(m_compassOuterIcons[i], pos);
                }
            }
        }

        /// <summary>
        /// Positions every map icon from its target's live or cached position, removes icons whose
        /// targets have zero health, then updates the help icon.
        /// </summary>
        private void UpdateCompassIcons()
        {
            for (int i = 0; i < m_compassIconsHUD.Count; i++)
            {
                CBasicNPC basicNPC = null;
                CBasicPC basicPC = null;
                if (m_compassIconsHUD[i] != null)
                {
                    if (m_compassIconsHUD[i].m_basicNPC != null)
                    {
                        basicNPC = m_compassIconsHUD[i].m_basicNPC;
                    }
                    if (m_compassIconsHUD[i].m_basicPC != null)
                    {
                        basicPC = m_compassIconsHUD[i].m_basicPC;
                    }
                }
                if (basicNPC != null)
                {
                    Vector3 pos = basicNPC.m_position;
                    if (basicNPC.m_mobData != null)
                    {
                        pos = basicNPC.m_mobData.GetPos();
                    }
                    SetUpIconForPosition(m_compassIconsHUD[i], pos);
                    // Removal is by server ID through RemoveMobFromIcons, so the matching outer
                    // marker is destroyed too.
                    if (basicNPC.m_currentHealth == 0)
                    {
                        RemoveMobFromIcons(basicNPC.ServerID, true);
                    }
                }
                else if (basicPC != null)
                {
                    Vector3 pos = basicPC.m_position;
                    if (basicPC.m_FullCharacter != null)
                    {
                        pos = basicPC.m_FullCharacter.GetPos();
                    }
                    SetUpIconForPosition(m_compassIconsHUD[i], pos);

                    // Party members are checked on percent health and removed with isMob false, so
                    // only PC-keyed icons are matched.
                    if (basicPC.m_currentPercentHealth == 0)
                    {
                        RemoveMobFromIcons(basicPC.ServerID, false);
                    }
                }
            }
            CPlayableCharacter player = CGame.Instance.GetPlayer();
            // The help icon is shown only when the help arrow is on and HelpInfo reports a
            // direction. In every other case it is hidden. SetActive is called only when the state
            // actually changes.
            if (m_helpIcon != null && player != null)
            {
                if (player.GetHelpArrowOn())
                {
                    bool showDirection = false;
                    Vector3 helpVec = HelpInfo.GetHelpPosition(CGame.Instance.m_controller, player, player.GetHelpType(), player.GetHelpMobID(), ref showDirection);
                    if (showDirection)
                    {
                        SetUpIconForPosition(m_helpIcon, helpVec);
                        // Target scale is the current x scale divided by the sprite height. For
                        // example, x scale 1 and height 20 give 0.05. setScale is skipped when the
                        // two are already equal.
                        float currentScale = m_helpIcon.RootObjectTransform.localScale.x;
                        float targetScale = 1.0f / (float)m_helpIcon.IconSprite.height;
                        targetScale *= currentScale;
                        if (currentScale != targetScale)
                            m_helpIcon.setScale(targetScale);

                        if (!m_helpIcon.IsActive())
                            m_helpIcon.SetActive(true);
                    }
                    else
                    {
                        if (m_helpIcon.IsActive())
                            m_helpIcon.SetActive(false);
                    }
                }
                else
                {
                    if (m_helpIcon.IsActive())
                        m_helpIcon.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Places an icon at its target's map position, gives it a fixed size of 15 and resets its
        /// world rotation so it stays upright whatever its parents' rotation.
        /// </summary>
        private void SetUpIconForPosition(CHUDIcon icon, Vector3 objectPosition)
        {
            Vector2 position = GetMapPosition(objectPosition);
            icon.SetLiteralPosition(position);
            icon.setIconSize(15.0f);
            // World rotation is reset after positioning, so inherited rotation never tilts the
            // sprite.
            icon.RootObjectTransform.rotation = Quaternion.identity;
        }

        /// <summary>
        /// Edge-marker logic. A target farther than compassEdge from the player is shown on the
        /// rim. A closer target's marker stays at its true map position but is fully transparent.
        /// </summary>
        private void UpdateOuterIconPosition(CHUDIcon icon, Vector3 objectPosition)
        {
            Vector2 position = GetMapPosition(objectPosition);
            Vector2 relativeToPlayer = position - playerPosition;
            Color col = icon.IconSprite.color;
            // For example, if the target is (80,60) from the player, the magnitude is 100, which
            // exceeds 50. Normalised, that is (0.8,0.6), scaled to (40,30) on the rim. That point
            // is relative to the player, not the map.
            if (relativeToPlayer.magnitude > compassEdge)
            {
                col.a = 1.0f;
                relativeToPlayer = relativeToPlayer.normalized * compassEdge;
                position = relativeToPlayer;
            }
            else
                col.a = 0.0f;
            icon.IconSprite.color = col;
            icon.SetLiteralPosition(position);
            icon.setIconSize(15.0f);
            icon.RootObjectTransform.rotation = Quaternion.identity;
        }

        /// <summary>
        /// Converts a world position to map-widget coordinates with the map centre at the origin.
        /// World x maps to map x and world z maps to map y.
        /// </summary>
        private Vector2 GetMapPosition(Vector3 position)
        {
            Vector2 worldPosition = new Vector2(position.x, position.z);
            Vector2 mapPosition = new Vector2();
            // InverseLerp clamps to the range 0 to 1, so targets outside the zone bounds sit on
            // the map's edge. If left equals right, it returns 0.
            float u = Mathf.InverseLerp(currentMap.m_left, currentMap.m_right, worldPosition.x);
            float v = Mathf.InverseLerp(currentMap.m_bottom, currentMap.m_top, worldPosition.y);
            // For example, left 0, right 1000 and x 750 give u 0.75. With width 400 that is (0.75
            // - 0.5) * 400 = 100.
            mapPosition.x = (u - 0.5f) * map.width;
            mapPosition.y = (v - 0.5f) * map.height;
            return mapPosition;
        }

        #region exclaims_and_questions
        /// <summary>
        /// This will add a new mob to the icons arrary and thus the compass. 
        /// </summary>
        /// <param name="currentMob">The mob.</param>
        internal void AddMobToIcons(CBasicNPC currentMob)
        {
            // Does not check for an existing icon itself; UpdateMapIcon calls it only when the
            // lookup returns none. Dead or null mobs are ignored.
            SII_TYPE iconType = SII_TYPE.SII_NONE;
            if (currentMob == null || currentMob.m_currentHealth <= 0)
                return;

            // Find the correct tab, icon, title and description for this type of mob
            string iconImage = null;
            string activeQuestLogTab = null;

            int opinion = currentMob.m_opinion;

			bool addQuestToIcons = false;



            // Maps the connection type to a sprite name. Types without a case get no sprite, so no
            // icon is created for them.
            switch (currentMob.getActiveConnectionType())
            {
                case SII_TYPE.SII_QUEST_GIVER:
					iconImage = "map_quest";
                    iconType = SII_TYPE.SII_QUEST_GIVER;
                    break;
                // This case sets a sprite but leaves iconType as SII_NONE.
                case SII_TYPE.SII_QUEST_GIVER_NOT_YET:
					iconImage = "map_quest_grey";
                    break;
                case SII_TYPE.SII_QUEST_ADVANCER:
					// Opinion below 50 chooses the enemy quest sprite and the mob tracking marker.
					// 50 or more chooses the quest-advance pair.
					if ( opinion < 50 ) {
						iconImage = "map_enemy_quest";
                    iconType = SII_TYPE.SII_QUEST_ADVANCER;
						activeQuestLogTab = "quest_track_mob";
					} else {
						iconImage = "map_quest_advance";
						iconType = SII_TYPE.SII_QUEST_ADVANCER;
						activeQuestLogTab = "quest_track_quest"; 
					}

					addQuestToIcons = true;


                    break;
                case SII_TYPE.SII_TRAINER:
					iconImage = "map_trainer";
                    iconType = SII_TYPE.SII_TRAINER;
                    break;
                case SII_TYPE.SII_SHOP:
					iconImage = "map_vendor";
                    iconType = SII_TYPE.SII_SHOP;
                    break;
                case SII_TYPE.SII_MAIL:
					iconImage = "map_mail";
                    iconType = SII_TYPE.SII_MAIL;
                    break;
                case SII_TYPE.SII_BOUNTYBOARD:
					iconImage = "map_bountyboard";
                    iconType = SII_TYPE.SII_BOUNTYBOARD;
                    break;
                case SII_TYPE.SII_BOUNTYBOARD_NOT_YET:
					iconImage = "map_bountyboard_grey";
                    iconType = SII_TYPE.SII_BOUNTYBOARD_NOT_YET;
                    break;
                default:
                    iconType = SII_TYPE.SII_NONE;
                    break;
            }

            // If any type is present then create the icon
            if (iconImage != null)
                CreateNewImageIcon(iconImage, currentMob, iconType);

            // Only quest advancers get an outer marker here, keyed to the NPC.
            if (addQuestToIcons)
            {
                CreateNewOuterIcon(activeQuestLogTab, null, currentMob, iconType);
            }
        }

        /// <summary>
        /// This will add a new party member to the icons arrary and thus the compass. 
        /// </summary>
        /// <param name="serverID">The serverID of the party member.</param>
        /// <param name="position">The position of the party member.</param>
        internal void AddPartyMemberToIcons(int serverID, Vector3 position)
        {
            // Removing first means a call for a member who already has icons replaces them rather
            // than duplicating them. A missing or dead member ends with no icons at all.
            CBasicPC basicPCPlayer = CGame.Instance.getBasicPC(serverID);

            RemoveMobFromIcons(serverID, false);

            if (basicPCPlayer == null || basicPCPlayer.m_currentPercentHealth <= 0)
                return;
            CreateNewImageIcon("map_ingroup", basicPCPlayer, SII_TYPE.SII_GROUP);
			CreateNewOuterIcon( "quest_track_group", basicPCPlayer, null, SII_TYPE.SII_GROUP );
        }
        /// <summary>
        /// This will remove the mob or player with the serverID. 
        /// </summary>
        /// <param name="serverID">The passed in serverID.</param>
        /// <param name="isMob">The passed in boolean.</param>
        internal void RemoveMobFromIcons(int serverID, bool isMob)
        {
            // Destroys the looked-up icon and its outer marker, then removes the first list entry
            // with that server ID from the map-icon list.
            CHUDIcon icon = GetIconForServerID(serverID, isMob);
            if (icon != null)
            {
                icon.Destroy();
            }
            RemoveMobFromOuterIcons(serverID, isMob);
            // isMob chooses whether entries are matched on the NPC or the PC server ID. The loop
            // returns after the first match, so later duplicates stay.
            for (int i = 0; i < m_compassIconsHUD.Count; i++)
            {
                if (isMob == false)
                {
                    if (m_compassIconsHUD[i].m_basicPC != null && m_compassIconsHUD[i].m_basicPC.m_serverID == serverID)
                    {
                        m_compassIconsHUD[i].Destroy();
                        m_compassIconsHUD.RemoveAt(i);
                        return;
                    }
                }
                else
                {
                    if (m_compassIconsHUD[i].m_basicNPC != null && m_compassIconsHUD[i].m_basicNPC.m_serverID == serverID)
                    {
                        m_compassIconsHUD[i].Destroy();
                        m_compassIconsHUD.RemoveAt(i);
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Same pattern as RemoveMobFromIcons, applied to the outer-marker list.
        /// </summary>
        internal void RemoveMobFromOuterIcons(int serverID, bool isMob)
        {
            CHUDIcon icon = GetOuterIconForServerID(serverID, isMob);
            if (icon != null)
            {
                icon.Destroy();
            }
            for (int i = 0; i < m_compassOuterIcons.Count; i++)
            {
                if (isMob == false)
                {
                    if (m_compassOuterIcons[i].m_basicPC != null && m_compassOuterIcons[i].m_basicPC.m_serverID == serverID)
                    {
                        m_compassOuterIcons[i].Destroy();
                        m_compassOuterIcons.RemoveAt(i);
                        return;
                    }
                }
                else
                {
                    if (m_compassOuterIcons[i].m_basicNPC != null && m_compassOuterIcons[i].m_basicNPC.m_serverID == serverID)
                    {
                        m_compassOuterIcons[i].Destroy();
                        m_compassOuterIcons.RemoveAt(i);
                        return;
                    }
                }
            }
        }
        #endregion exclaims_and_questions

        /// <summary>
        /// This will update the party members icons, used at initialisation for
        /// games controlled by this player.
        /// </summary>
        internal void UpdatePartyMemberIcons()
        {
            // Called from Update every frame. It adds icons for party members with a loaded
            // character and no icon yet, and removes icons for members with no PC link.
            List<CSocialPlayerCharacter> partyMembers = CGame.Instance.GetPartyMembers();
            int numPartyMembers = partyMembers.Count;
            for (int i = 0; i < numPartyMembers; ++i)
            {
                CSocialPlayerCharacter currentPlayer = partyMembers[i];
                if (currentPlayer == null)
                {
                    continue;
                }
                // Get the current player's basicPC
                CBasicPC basicPCPlayer = currentPlayer.m_basicPCLink;
                if (basicPCPlayer != null)
                {
                    // A member whose PC has no full character is skipped, so any existing icons
                    // are neither added nor removed.
                    if (basicPCPlayer.m_FullCharacter == null)
                    {
                        continue;
                    }
                    if (GetIconForServerID(currentPlayer.m_serverID, false) == null)
                    {
                        AddPartyMemberToIcons(currentPlayer.m_serverID, basicPCPlayer.m_position);
                    }
                }
                else
                {
                    // No PC link means the member is not present, so both the map icon and the
                    // outer marker are removed.
                    RemoveMobFromIcons(currentPlayer.m_serverID, false);
                }
            }

        }
        /// <summary>
        /// Linear search returning the first map icon whose NPC (isMob true) or PC (false) has this
        /// server ID, or null. The NPC and PC spaces are searched separately.
        /// </summary>
        internal CHUDIcon GetIconForServerID(int serverID, bool isMob)
        {
            for (int i = 0; i < m_compassIconsHUD.Count; i++)
            {
                CHUDIcon currentIcon = m_compassIconsHUD[i];
                if (isMob)
                {
                    if (currentIcon.m_basicNPC != null && currentIcon.m_basicNPC.m_serverID == serverID)
                    {
                        return currentIcon;
                    }
                }
                else
                {
                    if (currentIcon.m_basicPC != null && currentIcon.m_basicPC.m_serverID == serverID)
                    {
                        return currentIcon;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Same search as GetIconForServerID, over the outer-marker list.
        /// </summary>
        internal CHUDIcon GetOuterIconForServerID(int serverID, bool isMob)
        {
            for (int i = 0; i < m_compassOuterIcons.Count; i++)
            {
                CHUDIcon currentIcon = m_compassOuterIcons[i];
                if (isMob)
                {
                    if (currentIcon.m_basicNPC != null && currentIcon.m_basicNPC.m_serverID == serverID)
                    {
                        return currentIcon;
                    }
                }
                else
                {
                    if (currentIcon.m_basicPC != null && currentIcon.m_basicPC.m_serverID == serverID)
                    {
                        return currentIcon;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// This will remove all mobs from the HUD Compass. 
        /// </summary>
        internal void RemoveAllMobsFromIcons()
        {
            // Destroys and clears both lists; the help icon is not in either list and survives.
            for (int i = 0; i < m_compassIconsHUD.Count; i++)
            {
                m_compassIconsHUD[i].Destroy();
            }
            m_compassIconsHUD.Clear();
            for (int i = 0; i < m_compassOuterIcons.Count; i++)
            {
                m_compassOuterIcons[i].Destroy();
            }
            m_compassOuterIcons.Clear();
        }

		/// <summary>
        /// This updates the specified mob to the icons list.
        /// </summary>
        /// <param name="basicNPC">The mob.</param>
        internal void UpdateIcon(CBasicNPC basicNPC)
        {
            // Assumes an icon already exists, as UpdateMapIcon guarantees; with none, currentIcon
            // is null and the assignment below throws.
            CHUDIcon currentIcon = GetIconForServerID(basicNPC.m_serverID, true);

            // Find the correct tab, icon, title and description for this type of mob
            string iconImage = string.Empty;
            // Uses the same type-to-sprite table as AddMobToIcons, except that unmatched types get
            // an empty sprite name instead of no icon.
            SII_TYPE iconType = SII_TYPE.SII_NONE;

            int opinion = basicNPC.m_opinion;

            switch (basicNPC.getActiveConnectionType())
            {
                case SII_TYPE.SII_QUEST_GIVER:
					iconImage = "map_quest";
                    iconType = SII_TYPE.SII_QUEST_GIVER;
                    break;
                case SII_TYPE.SII_QUEST_GIVER_NOT_YET:
                    {
						iconImage = "map_quest_grey";
                        break;
                    }
                case SII_TYPE.SII_QUEST_ADVANCER:
					if ( opinion < 50 ) {
						iconImage = "map_enemy_quest";
						iconType = SII_TYPE.SII_QUEST_ADVANCER;
					} else {
						iconImage = "map_quest_advance";
						iconType = SII_TYPE.SII_QUEST_ADVANCER;
					}

                    break;
                case SII_TYPE.SII_TRAINER:
					iconImage = "map_trainer";
                    iconType = SII_TYPE.SII_TRAINER;
                    break;
                case SII_TYPE.SII_SHOP:
					iconImage = "map_vendor";
                    iconType = SII_TYPE.SII_SHOP;
                    break;
                case SII_TYPE.SII_MAIL:
					iconImage = "map_mail";
                    iconType = SII_TYPE.SII_MAIL;
                    break;
                case SII_TYPE.SII_BOUNTYBOARD:
					iconImage = "map_bountyboard";
                    iconType = SII_TYPE.SII_BOUNTYBOARD;
                    break;
                case SII_TYPE.SII_BOUNTYBOARD_NOT_YET:
					iconImage = "map_bountyboard_grey";
                    iconType = SII_TYPE.SII_BOUNTYBOARD_NOT_YET;
                    break;
                default:
                    iconType = SII_TYPE.SII_NONE;
                    break;
            }
            // The existing icon is retyped and reskinned in place, keeping its position and list
            // slot.
            currentIcon.m_iconType = iconType;
            currentIcon.SetIconImageTo(iconImage);
            // The outer marker is always dropped, then rebuilt only for quest advancers, so it
            // follows type and opinion changes.
            RemoveMobFromOuterIcons(basicNPC.m_serverID, true);
            if (iconType == SII_TYPE.SII_QUEST_ADVANCER)
                CreateNewOuterIcon(opinion < 50 ? "quest_track_mob" : "quest_track_quest", null, basicNPC, iconType);
        }
        /// <summary>
        /// Dims both the joystick and compass sprites to half alpha when disabled, and records the
        /// state for JoystickEnabled.
        /// </summary>
        internal void JoypadEnabled(bool enabled)
        {
            if (enabled)
            {
                m_imgJoystick.alpha = 1.0f;
                m_imgCompass.alpha = 1.0f;
            }
            else
            {
                m_imgJoystick.alpha = 0.5f;
                m_imgCompass.alpha = 0.5f;
            }
            m_JoystickEnabled = enabled;
        }
        /// <summary>
        /// These four setters only store flags; in this class they are read only through the
        /// matching properties.
        /// </summary>
        internal void JoypadEnablePosX(bool enabled)
        {
            m_JoystickPosXEnabled = enabled;
        }
        internal void JoypadEnablePosY(bool enabled)
        {
            m_JoystickPosYEnabled = enabled;
        }
        internal void JoypadEnableNegX(bool enabled)
        {
            m_JoystickNegXEnabled = enabled;
        }
        internal void JoypadEnableNegY(bool enabled)
        {
            m_JoystickNegYEnabled = enabled;
        }
    }
}
