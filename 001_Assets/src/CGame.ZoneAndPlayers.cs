/*
 * Handles the zone-level side of the running game: chat lines and system popups, ground items,
 * other players entering and leaving, zone-point triggers, server position corrections, level
 * unloading, draw distance, cameras and HUD back/menu navigation. Several lists are shared by
 * these methods: m_spawnedItems holds ground items, m_basicPCs holds the lightweight record of
 * each nearby player, m_otherPlayers holds the full characters built from those records, and
 * m_activeEntities holds the model controllers being culled and selected. A player record is added
 * first and may later gain a full character through CreateOtherPlayerCharacter. Removal goes the
 * other way: the record is dropped first and the character is destroyed after it.
 * unloadLevelResources empties all of these lists when a zone is left or the game is torn down.
 */
using Assets.Engine.Enums;
using Assets.Main.HUD;
using Lidgren.Network;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Xml.Serialization;
using Hashtable = System.Collections.Hashtable;

/*
  Game Class
 
  This object will control what is currently going on in the game.
  
  This class will hold a list of all scene objects that belong to the level.
 
  This class should also be the only object that calls these GameObject's Start(), Update() or any other of the standard Unity functions.
 
*/
internal partial class CGame : MonoBehaviour, IGameEventListener
{
    /// <summary>
    /// Writes one line to the HUD chat box when it exists, then deals with system popups and the
    /// chat history scroll. With fewer than 6 lines the clipped scroll view is reset to its start;
    /// from the sixth line on, the text collider is set to auto-resize and refreshed so that it
    /// keeps covering the growing text.
    /// </summary>
    internal void AddLine(string theName, string theText, HW_CHAT_BOX_CHANNEL textChannel, int textID)
    {
        if (GameHUD.GetTextBox() != null)
        {
            if (GameHUD.GetTextBox().GetTextCount() < 6)
            {
                GameHUD.m_SwitchHud.m_playerToPlayerConversation.m_pnlClippedChatWindowScrollView.ResetPosition();
            }
            else
            {
                GameHUD.m_SwitchHud.m_playerToPlayerConversation.m_txtClippedChat.autoResizeBoxCollider = true;
				GameHUD.m_SwitchHud.m_playerToPlayerConversation.RefreshChatBoxCollider();
            }

            GameHUD.GetTextBox().AddLine(theName, theText, textChannel, textID, false);
        }

        // On the system channel, theName holds a numeric message type, not a speaker name, and
        // int.Parse turns it into SYSTEM_MESSAGE_TYPE. A popup type also raises an alert that
        // shows the same text.
        if (textChannel == HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM && theName != null)
        {
            SYSTEM_MESSAGE_TYPE message_type = (SYSTEM_MESSAGE_TYPE)int.Parse(theName);
            if (message_type == SYSTEM_MESSAGE_TYPE.SYSTEM_MESSAGE_TYPE_POPUP)
            {
                m_controller.CreateAlert(string.Empty, theText);
            }
        }
        // The scroll button is hidden when the line came from the local player's own character
        // name, so the player's own messages reset the history position without showing it.
        bool bHideScrollButton = ThePlayer.CharacterData.GetName() == theName;
        GameHUD.m_SwitchHud.resetChatHistoryPosition(bHideScrollButton);
    }

    /// <summary>
    /// Picks up a ground item only when the player stands within 1.0 units of it in the 2D plane.
    /// For example, an item 0.8 away sends the request, and one 1.5 away only prints "&lt;item
    /// name&gt; is too far away" on the system channel.
    /// </summary>
    internal void PickupObject(CClickableObjectLoc objectToPickUp)
    {
        if (objectToPickUp == null)
        {
            return;
        }

        CClickableObjectLoc theObject = objectToPickUp;
        float mag = C3DMath.Magnitude2D(theObject.m_location - ThePlayer.GetPos());

        if (mag <= 1.0f)
        {
            // The server identifies the item by its spawn ID, written as a variable-length int.
            // ReliableOrdered delivery keeps this request in order with the player's other
            // commands.
            NetOutgoingMessage pickupMessage = m_controller.m_networkManager.createMessage(NetworkCommandType.PickupItem);
            pickupMessage.WriteVariableInt32(theObject.m_itemSpawnID);
            m_controller.m_networkManager.m_client.SendMessage(pickupMessage, NetDeliveryMethod.ReliableOrdered);

            // Clearing the selection and the action button here means the item stays unselected
            // while the server replies; the item only leaves the world when despawnItem is called.
            this.ResetSelection();
            GameHUD.m_actionButton.ActionInUse(false);
        }
        else
        {
            string name = theObject.m_itemTemplate.getName();
            this.AddLine(name + " is too far away", HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0, false);
        }
    }

    /// <summary>
    /// Removes the first spawned item whose spawn ID matches and stops there. An unknown ID does
    /// nothing. Before it removes the item, it stops the player walking towards it, drops any
    /// selection of it, and destroys its clickable object in m_activeEntities.
    /// </summary>
    internal void despawnItem(int spawnID)
    {
        for (int i = 0; i < m_spawnedItems.Count; i++)
        {
            if (m_spawnedItems[i].m_itemSpawnID == spawnID)
            {
                // The player's walk-to-pickup target has to be cleared here, or the player would
                // keep walking towards an item that no longer exists.
                if (ThePlayer.GetObjectToPickUp() == m_spawnedItems[i])
                {
                    ThePlayer.WalkTowardsObject(null);
                }

                if (m_spawnedItems[i].m_clickableObject != null)
                {
                    CClickableObject theObject = m_spawnedItems[i].m_clickableObject;
                    if (theObject.m_selected)
                    {
                        deSelectSelectedEntity();
                    }
                    for (int j = 0; j < m_activeEntities.Count; j++)
                    {
                        if (theObject == m_activeEntities[j])
                        {
                            theObject.destroyObjects();
                            this.m_activeEntities.RemoveAt(j);
                        }
                    }
                }

                m_spawnedItems.RemoveAt(i);
                break;
            }
        }
    }

    /// <summary>
    /// Adds a newly spawned item and at once tests its visibility against the player's current
    /// position at the current network time, so an item that is already close does not wait for the
    /// next update to appear.
    /// </summary>
    internal void spawnItem(CClickableObjectLoc newSpawn)
    {
        m_spawnedItems.Add(newSpawn);
        checkSpawnedItemVisibility(ThePlayer.GetPos(), newSpawn, NetTime.Now);
    }    

    /// <summary>
    /// Clears the selection circle and both pending selection fields every time it runs. The HUD
    /// party icons and action mode are only reset when an entity was actually selected.
    /// </summary>
    private void deSelectSelectedEntity()
    {
        destroySelectionCircle();
        m_lastSelectedEntity = null;
        m_newSelectedEntity = null;
        if (m_selectedEntity != null)
        {
            m_selectedEntity.m_selected = false;
            m_selectedEntity = null;
            GameHUD.groupDisplay.SetAllPartyMemberIconsToFalse();
            GameHUD.SetHudActionMode();
        }
    }

    private void destroySelectionCircle()
    {
        if (m_SelectionCircle != null)
        {
            Destroy(m_SelectionCircle);
            m_SelectionCircle = null;
        }
    }

    /// <summary>
    /// Maps a damage type to its display word. Any type not listed, including future enum values,
    /// gives null, so callers that print the result must handle null.
    /// </summary>
    internal string getDamageTypeName(DAMAGE_TYPE damageType)
    {
        switch (damageType)
        {
            case DAMAGE_TYPE.PIERCING_DAMAGE:
                {
                    return "Piercing";
                }
            case DAMAGE_TYPE.SLASHING_DAMAGE:
                {
                    return "Slashing";
                }
            case DAMAGE_TYPE.CRUSHING_DAMAGE:
                {
                    return "Crushing";
                }
            case DAMAGE_TYPE.HEAT_DAMAGE:
                {
                    return "Heat";
                }
            case DAMAGE_TYPE.COLD_DAMAGE:
                {
                    return "Cold";
                }
            case DAMAGE_TYPE.MAGIC_DAMAGE:
                {
                    return "Magic";
                }
            case DAMAGE_TYPE.POISON_DAMAGE:
                {
                    return "Poison";
                }
            case DAMAGE_TYPE.DIVINE_DAMAGE:
                {
                    return "Divine";
                }
            case DAMAGE_TYPE.CHAOS_DAMAGE:
                {
                    return "Chaos";
                }
        }
        return null;
    }
    
    /// <summary>
    /// Chooses one of three colour tags for the player's stat compared with another stat: one tag
    /// for greater, another for smaller, and a third for equal values.
    /// </summary>
    internal string getStatTextColour(int playerStat, int otherStat)
    {
        if (playerStat > otherStat)
        {
            return "[FF0000]";
        }
        else if (playerStat < otherStat)
        {
            return "[00FF00]";
        }
        return "[FFFFFF]";
    }

    /// <summary>
    /// Does nothing when the player has no clan, so it can be called before clan data arrives.
    /// </summary>
    internal void SortClan()
    {
        if (m_playersClan != null)
        {
            m_playersClan.SortClan();
        }
    }

    /// <summary>
    /// Only raises the flag; no social list is touched here.
    /// </summary>
    internal void SocialListsUpdated()
    {
        this.m_socialListsUpdated = true;
    }

    /// <summary>
    /// Registers a player who has entered the region. The record passed in is swapped for the one
    /// the global social list returns, so m_basicPCs and the social list share one instance.
    /// </summary>
    internal void AddOtherPlayerCharacter(CBasicPC basicPC, CBGLoadingTask.Priority priority)
    {
        basicPC = (CBasicPC)m_controller.m_networkManager.addToGlobalSocialList(basicPC, CSocialPlayerCharacter.Flags.Regional);

        m_basicPCs.Add(basicPC);
        basicPC.Online = true;

        this.SetRelationshipToPlayer(basicPC);

        // The squared 2D distance to the player is compared with getNPCMinDestroyRange(). Only
        // players inside that range get a full character, either queued for immediate loading or
        // built at once.
        float mag = C3DMath.Magnitude2DSquared(ThePlayer.GetPos() - basicPC.m_position);
        if (mag < this.getNPCMinDestroyRange())
        { 
            if (priority == CBGLoadingTask.Priority.Immediate)
            {
                m_playersToLoad.Enqueue(basicPC);
            }
            else
            {
                // Non-immediate players are only built once the zone has finished loading.
                // Otherwise they stay as basic records with no model, and m_FullCharacter is left
                // unset.
                if (m_ZoneLoadingComplete)
                {
                    COtherPlayerCharacter newCharacter = CreateOtherPlayerCharacter(basicPC, priority);
                    basicPC.m_FullCharacter = newCharacter;
                    basicPC.m_visible = true;
                }
            }
        }
        
        // Any party member with the same server ID is linked to this record, which lets the party
        // display reach the nearby player's live data.
        for (int i = 0; i < m_partyMembers.Count; i++)
        {
            if (basicPC.m_serverID == m_partyMembers[i].m_serverID)
            {
                m_partyMembers[i].m_basicPCLink = basicPC;
            }
        }

        if (m_UI_Social != null)
        {
            m_UI_Social.GlobalListChanged = true;
        }
    }

    /// <summary>
    /// Builds the full, visible character for a player record and registers it in m_otherPlayers
    /// and m_activeEntities. The local player's own ID returns null. Any existing character with
    /// the same ID is destroyed first, so the lists never hold two characters for one player.
    /// </summary>
    internal COtherPlayerCharacter CreateOtherPlayerCharacter(CBasicPC basicPC, CBGLoadingTask.Priority priority)
    {
        int newCharID = basicPC.m_serverID;

        if (newCharID == ThePlayer.CharacterData.m_ServerCharacter_id)
        {
            return null;
        }

        DestroyOtherPlayerCharacter(newCharID);

        COtherPlayerCharacter newChar = new COtherPlayerCharacter(m_controller);

        CCharacterData newCharData = new CCharacterData(m_controller, basicPC);
        newChar.SetInCombat(basicPC.m_inCombat);
        newChar.SetCombatManager(m_combatManager);
        newChar.SetConnectionToPlayer(basicPC.GetConnectionToPlayer());

        // When player impostors are enabled, the data goes through CopyCharacterData before it is
        // copied into the new character.
        bool bLoadImpostor = m_controller.m_settings.GetPlayerImpostors();

        if (bLoadImpostor)
        {
            newCharData = CopyCharacterData(newCharData);
        }

        newChar.CharacterData.CopyCharacterData(newCharData);

        newChar.SetPos(basicPC.m_position);

        // The sine and cosine of the stored direction make the facing vector, with the z component
        // first. The same vector becomes both the desired orientation and the current direction,
        // so the character does not turn on arrival.
        float dirz = (float)Math.Sin(basicPC.m_direction / 180 * Math.PI);
        float dirx = (float)Math.Cos(basicPC.m_direction / 180 * Math.PI);

        // Status effects are rebuilt from the record with their level, expiry, caster ability
        // level and stat modifier, so the new character starts with the same effect timers.
        for (int i = 0; i < basicPC.m_statusEffects.Count; i++)
        {
            CCharacterStatusEffect tempEffect = basicPC.m_statusEffects[i];
            newChar.AddStatusEffect(tempEffect.m_statusEffectTemplate, tempEffect.GetEffectLevel(), tempEffect.GetExpiryTime(), tempEffect.getCasterAbilityLevel(), tempEffect.getStatModifier());
        }

        // The main-hand item sets the weapon subtype and attack speed. A missing off-hand item is
        // passed on as subtype -1.
        CItemTemplate mainHand = m_controller.m_masterItemsManager.GetItemTemplateForID(basicPC.GetIDForSlot((int)SLOT_TYPE.MAIN_HAND));
        CItemTemplate offHand = m_controller.m_masterItemsManager.GetItemTemplateForID(basicPC.GetIDForSlot((int)SLOT_TYPE.OFF_HAND));
        if (mainHand != null)
        {
            CCharacterDetails charDetails = newChar.CharacterData.CharacterDetails;
            newChar.SetSubType(mainHand.m_subtype);
            int attackSpeed = mainHand.getAttackSpeed();
            charDetails.SetAttackSpeed(attackSpeed);
        }

        if (offHand != null)
        {
            newChar.SetOffHandType(offHand.m_subtype);
        }
        else
        {
            newChar.SetOffHandType(-1);
        }

        newChar.m_DesiredDestination = basicPC.m_position;
        newChar.m_DesiredOrientation = new Vector2(dirz, dirx);

        newChar.SetDirection(dirz, dirx);
        // The character starts standing still at its record position. SetPos is called again after
        // LoadModel so that the character and its freshly loaded model agree on position.
        newChar.SetMovementSpeed(0);
        newChar.LoadModel(m_MobsAndPlayersRoot, m_ResourceManager, CHARACTER_TYPE.CHARACTER_TYPE_OTHER_PLAYER, priority);
        newChar.GetModelBase().setRootLayer(16);
        newChar.SetPos(basicPC.m_position);
        newChar.GetModelBase().setPosition(basicPC.m_position);

        m_activeEntities.Add(newChar.GetModelController());
        m_otherPlayers.Add(newChar);

        newChar.changeNameSize();
        newChar.shouldDrawName(m_controller.m_settings.GetShowNames());
        newChar.shouldDrawOverheadSymbol(m_controller.m_settings.GetShowSymbols());

        // An AttackTargetID of -1 or less means no target. Otherwise the record is first removed
        // from both attacking lists and then registered again, so it is never listed twice.
        if (basicPC.AttackTargetID > -1)
        {
            this.EntitiesAttackingMobs.Remove(basicPC);
            this.EntitiesAttackingPlayers.Remove(basicPC);
            this.SetEntityAttackingEntity(false, basicPC.ServerID, (basicPC.AttackTargetType == CHARACTER_TYPE.CHARACTER_TYPE_MOB), basicPC.AttackTargetID);
        }

        return newChar;
    }

    /// <summary>
    /// Tears down the full character for a server ID but leaves the m_basicPCs record in place. The
    /// local player's ID is ignored. Combat references, the m_otherPlayers entry and the active
    /// model controller are removed before the model is destroyed.
    /// </summary>
    private void DestroyOtherPlayerCharacter(int characterToRemove)
    {
        if (ThePlayer.CharacterData.m_ServerCharacter_id != characterToRemove)
        {
            CCharacter tempChar = null;
            tempChar = GetCharacterForID(characterToRemove);

            if (tempChar != null)
            {
                if (ThePlayer != null)
                {
                    ThePlayer.RemoveCombatReferencesTo(tempChar);
                }

                //Remove the character from m_otherPlayers since it will no longer be a valid character
                int foundPlayerIndex = -1;
                // The search stops at the first match, so only one entry is removed. This relies
                // on CreateOtherPlayerCharacter never adding duplicates.
                for (int j = 0; j < m_otherPlayers.Count && foundPlayerIndex < 0; j++)
                {
                    if (tempChar == m_otherPlayers[j])
                    {
                        foundPlayerIndex = j;
                    }
                }
                if (foundPlayerIndex >= 0)
                {
                    m_otherPlayers.RemoveAt(foundPlayerIndex);
                }

                //Check to make sure you are not removing yourself
                if (tempChar != ThePlayer)
                {
                    //Remove from m_activeEntities so it is no longer part of the culling group
                    CMD5_ModelController theModelController = tempChar.GetModelController();
                    // A character with no model controller skips the m_activeEntities search but
                    // still has DestroyModel called.
                    if (theModelController != null)
                    {
                        int entityIndex = -1;
                        for (int activeIndex = 0; activeIndex < m_activeEntities.Count && entityIndex < 0; activeIndex++)
                        {
                            if (m_activeEntities[activeIndex] == theModelController)
                            {
                                entityIndex = activeIndex;
                            }
                        }
                        if (entityIndex >= 0)
                        {
                            //Deselect the player if they were selected and being destroyed
                            if (m_selectedEntity == theModelController)
                            {
                                this.deSelectSelectedEntity();
                            }
                            m_activeEntities.RemoveAt(entityIndex);
                        }
                    }
                    tempChar.DestroyModel();
                }
            }
        }
    }

    //The long version of removing an OtherPlayerCharacter, so it removes them from the partylist, and to refresh the social panel
    internal void RemoveOtherPlayerCharacter(uint characterToRemove)
    {
        //See if this player is one of our party memberes, and update their link accordingly
        for (int i = 0; i < m_partyMembers.Count; i++)
        {
            // Only the party member's live link is cleared; the member stays in the party list.
            if (characterToRemove == m_partyMembers[i].m_serverID)
            {
                m_partyMembers[i].m_basicPCLink = null;
                CUtilities.logDebug("party member " + m_partyMembers[i].m_name + " left the zone");
            }
        }

        // An open trade with the departing player has its trading partner ID set to -1.
        if (m_UI_Trade != null && m_UI_Trade.GetTradingCharacterID() == characterToRemove)
        {
            m_UI_Trade.SetTradingCharacterID(-1);
        }

        //Need to remove from both lists -- the other characters and the basicPC list
        for (int i = 0; i < m_basicPCs.Count; i++)
        {
            if (m_basicPCs[i].m_serverID == characterToRemove)
            {
                //Tell our socialStorage that this guy is no longer around
                m_controller.m_networkManager.removeFromGlobalSocialList(m_basicPCs[i], CSocialPlayerCharacter.Flags.Regional);

                //Need to remove the character from the mobs combat list
                m_entitiesAttackingMobs.Remove(m_basicPCs[i]);
                m_entitiesAttackingPlayers.Remove(m_basicPCs[i]);
                // The loop breaks after the first matching record, which is enough because records
                // are added once per player.
                m_basicPCs.RemoveAt(i);

                break;
            }
        }

        // The full character is destroyed after its record is gone; the uint ID is cast to int to
        // match the server ID type.
        DestroyOtherPlayerCharacter((int)characterToRemove);

        if (m_UI_Social != null)
        {
            m_UI_Social.GlobalListChanged = true;
        }
    }

    /// <summary>
    /// Reacts to trigger enter and exit events for zone points. Collisions of anything other than
    /// the player's own model root are ignored.
    /// </summary>
    internal void ZonePointCollisionUpdate(Collider collider, GameObject collisionObject, bool entered)
    {
        if (collider.gameObject != ThePlayer.GetModelBase().m_rootObject)
        {
            return;
        }

        ConfirmPopup_HUD theGUI = m_controller.m_popupHUD;

        if (m_zonePointManager != null)
        {
            CZonePointObject zonePointFound = m_zonePointManager.testZonePointObjects(collisionObject);

            // For an entered zone point, three cases are checked in order. First, a required quest
            // that is not yet completed (m_quest_completed of -1 means none is required). Second,
            // a player level at or above m_min_level. Otherwise, a too-low-level message. Only the
            // second case stores the destination for travel.
            if (zonePointFound != null && entered == true)
            {
                if (zonePointFound.m_quest_completed != -1 && !m_quests.IsCompleted(zonePointFound.m_quest_completed))
                {
                    string destination = m_controller.getZoneName(zonePointFound.m_destinationZone);


                    string questName = m_quests.GetQuestName(zonePointFound.m_quest_completed);
                    string message;
                    // A quest name starting with "%OMIT%" is used as the whole message with the
                    // marker removed. For example, "%OMIT%The gate is sealed" shows only "The gate
                    // is sealed".
                    if (questName.StartsWith("%OMIT%"))
                    {
                        message = questName.Substring("%OMIT%".Length);
                    }
                    else
                    {
                        message = "You need to have completed the quest '" + questName + "' to travel to " + destination;
                    }

                    m_controller.AddConfirmPopup(message, PopupDataContainer.POPUP_TYPE.POPUP_NO_ZONE, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, -1, 0, -1);
                }
                else if (ThePlayer.GetLevel() >= zonePointFound.m_min_level)
                {
                    m_nextZone = zonePointFound.m_destinationZone;
                    m_nextZonePoint = zonePointFound.m_zonePointObject_id;

                    string destination = m_controller.getZoneName(m_nextZone);
                    m_controller.AddConfirmPopup(destination, PopupDataContainer.POPUP_TYPE.POPUP_ZONE, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, -1, 0, -1);
                }
                else
                {
                    string destination = m_controller.getZoneName(zonePointFound.m_destinationZone);
                    m_controller.AddConfirmPopup("You are too low level to travel to " + destination, PopupDataContainer.POPUP_TYPE.POPUP_NO_ZONE, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, -1, 0, -1);
                }
                bFoundZoneLastTick = true;
            }
            else
            {
                // Entering something that is not a zone point, or a zone-point exit, removes both
                // kinds of zone popup so that no stale travel prompt stays on screen.
                bFoundZoneLastTick = false;

                //Remove any popups
                theGUI.RemovePopupType(PopupDataContainer.POPUP_TYPE.POPUP_ZONE);
                theGUI.RemovePopupType(PopupDataContainer.POPUP_TYPE.POPUP_NO_ZONE);
            }
        }

        if (!entered)
        {
            bFoundZoneLastTick = false;
            //Remove any popups
            theGUI.RemovePopupType(PopupDataContainer.POPUP_TYPE.POPUP_ZONE);
            theGUI.RemovePopupType(PopupDataContainer.POPUP_TYPE.POPUP_NO_ZONE);
        }
    }

    /// <summary>
    /// Replaces the quest holder with a new empty one bound to this game. Anyone still holding the
    /// old QuestHolder keeps the old object.
    /// </summary>
    internal QuestHolder DestroyAndCreateQuestHolder()
    {
        m_quests = null;
        m_quests = new QuestHolder(this);

        return m_quests;
    }

    /// <summary>
    /// Applies a server-authoritative position and facing to a character. The angle is in degrees
    /// and becomes a direction vector of sin(180 - angle) and -cos(180 - angle). For example, 0
    /// gives (0, 1) and 90 gives (1, 0). If the character is not known, nothing changes.
    /// </summary>
    internal void CorrectPlayerData(int ZoneID, Vector3 position, float angle, int characterID)
    {
        float angle_in_radians;
        float direction_x, direction_z;
        angle_in_radians = angle;
        direction_x = (float)Math.Sin((Math.PI / 180) * (180 - angle));
        direction_z = -(float)Math.Cos((Math.PI / 180) * (180 - angle));

        CCharacter playerChar = null;
        playerChar =  GetCharacterForID(characterID);

        if (playerChar != null)
        {
            Vector3 correctedPosition = position;
            // With a model controller, the position passes through setPos, and the value it
            // returns is the one the character keeps.
            if (playerChar.GetModelController() != null)
            {
                correctedPosition = playerChar.GetModelController().setPos(position, playerChar.GetModelController().m_yAngle);
            }

            playerChar.SetPos(correctedPosition);
            playerChar.SetDirection(angle);
        }
        else
        {
            return;
        }

        // The local player is stopped and its joypad reset so that input does not carry over the
        // correction. m_yangle stores the angle as it was passed in.
        if (ThePlayer != null && characterID == ThePlayer.CharacterData.m_ServerCharacter_id)
        {
            if (GameHUD != null)
            {
                GameHUD.ResetJoypad();
            }
            ThePlayer.SetMovementSpeed(0);

            m_yangle = angle_in_radians;

			bFoundZoneLastTick = true;

            // A correction into another zone starts a zone change: it sets the pending zone, shows
            // a level-load screen unless one is already up, stores the new zone ID and known zone
            // point, and resets the game clock and correction time.
            if (ZoneID != m_zone)
            {
                m_controller.m_zonePending = ZoneID;

                if (m_controller.ControllerLoadingScreen == null || m_controller.ControllerLoadingScreen.getLoadingScreenMode() != ControllerLoadingScreen.LoadingScreenMode.LevelLoad)
                {
                    m_controller.setupLoadingScreen();
                }

                ThePlayer.CharacterData.m_zone_id = Convert.ToUInt32(ZoneID);
    			if (ThePlayer.KnownZonePoint(ZoneID) == false)
                {
                    ThePlayer.AddZoneID(ZoneID);
                }

                m_lastGameTime = 0.0d;
                double currentTime = m_controller.timeSinceAppStarted();
                this.SetTimeAtLastServerPositionCorrection(currentTime);
            }
            else
            {
                // A correction inside the current zone moves the model at once. It then forces the
                // nearby mobs and players, and the render quad tree, to be rebuilt around the new
                // position.
                ThePlayer.GetModelController().m_currentModel.setPosition(position);
                
                //This will cause us to start updating mobs and player positions (if they are close enough)
                ZoneLoadingComplete = false;
                updateMobsAndPlayers(position, true);

                //Force update the dici-based culling system
                resetRenderers(m_rootRenderQuadTree);
            }

            //Inform the game manager that we might need to zone
            GameEventManager.instance.QueueGameEvent(new GameEvent(GameEventType.ZoneMessageLoadingCheck, null));
        }
        else
        {
            // Any other character is moved smoothly through setDestination. The cast requires that
            // every non-local character GetCharacterForID returns is a COtherPlayerCharacter.
            COtherPlayerCharacter otherPlayerChar;
            otherPlayerChar = (COtherPlayerCharacter)playerChar;
            otherPlayerChar.setDestination(position, new Vector2(direction_x, direction_z), true, 0.0d);
        }
    }

    /// <summary>
    /// Announces a newly discovered teleport location in chat and in the map notifications. An ID
    /// with no known name skips the announcement but is still added to the player's teleport
    /// points.
    /// </summary>
    internal void TeleportLocationDiscovered(int teleportLocationID)
    {
        //Make some noise if you tell us about a new waypoint
        string theName = m_mapManager.GetTeleportLocationNameForID(teleportLocationID);

        if (theName != null)
        {
            string discoveryMessage = theName + " discovered";
            AddLine(discoveryMessage, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0, true);
            GameHUD.m_notifications.AddNotification(Assets.Main.HUD.HUDNotificationType.Map, discoveryMessage, string.Empty);
        }
        if (ThePlayer != null)
        {
            ThePlayer.AddTeleportationPointID(teleportLocationID);
        }
    }
    /// <summary>
    /// Prepares a switch to a new zone. Combats are cleared and the load flags are reset before the
    /// old level is unloaded. The loading stage then moves from network to level loading with
    /// progress at 0.
    /// </summary>
    internal void LoadUpZone(int zoneNumber)
    {
        m_zone = zoneNumber;
        this.m_combatManager.ClearAllCombats();

        m_controller.setGameZone(zoneNumber);

        m_controller.m_loaded = false;
        m_loadComplete = false;
        m_controller.m_loadingStage = Assets.Engine.Enums.LOADING_STATE.LOADING_STATE_NETWORK;
        m_gameCamera.useOcclusionCulling = false;

        // Clear up whatever was previously loaded
        unloadLevelResources();

        m_controller.m_loadingStage = Assets.Engine.Enums.LOADING_STATE.LOADING_STATE_LOADING_LVL;
        m_controller.m_loadingProgress = 0.0f;

        GameHUD.ResetJoypad();
    }

    /// <summary>
    /// Full teardown of the game. Event listeners are removed before anything is destroyed, so no
    /// events arrive while the rest is torn down. The HUD button containers are destroyed last.
    /// </summary>
    internal void destroy()
    {
        RemoveEventListeners();
        unloadPreviousScreen(); // Will also destroy the HUD

        unloadLevelResources();

        Destroy(GameHUD.ButtonContainingObject);
        Destroy(GameHUD.m_SwitchHud.ButtonContainingObject);
    }

    /// <summary>
    /// Releases everything that belongs to the current zone while keeping the player object itself.
    /// Models of mobs, other players and spawned items are destroyed before their lists are
    /// cleared. Basic mob and player records are cleared without any destroy step. CleanupAssets
    /// runs last, after references have been dropped.
    /// </summary>
    private void unloadLevelResources()
    {
        CUtilities.logDebug("unload level resources");
        setNextScreen(GameScreen.Game);

        if (ThePlayer != null)
        {
            // The player is respawned and its model destroyed, but ThePlayer stays set, so it can
            // be reloaded in the next zone.
            ThePlayer.Respawn();
            ThePlayer.DestroyModel();
        }

        if (this.m_combatManager != null)
        {
            this.m_combatManager.ClearAllCombats();
        }

        this.ResetSelection();
        
        // Zone render tree
        m_rootRenderQuadTree = null;
        if (m_FloorRenderChildren != null)
        {
            m_FloorRenderChildren.Clear();
        }
        if (m_LEFloorRenderChildren != null)
        {
            m_LEFloorRenderChildren.Clear();
        }

        if (m_ZoneRoot != null)
        {
            Destroy(m_ZoneRoot);
            m_ZoneRoot = null;
        }

        if (ConversationHUD != null)
        {
            ConversationHUD.StopCurrentConversation();
        }

        // Party members stay in the party; only their links to records of this zone are cleared.
        if (m_partyMembers != null)
        {
            for (int i = 0; i < m_partyMembers.Count();i++)
            {
                m_partyMembers[i].m_basicPCLink = null;
            }
        }

        if (m_spawnedItems != null)
        {
            for (int i = 0; i < m_spawnedItems.Count(); i++)
            {
                if (m_spawnedItems[i].m_clickableObject != null)
                {
                    m_spawnedItems[i].m_clickableObject.destroyObjects();
                }
            }
            m_spawnedItems.Clear();
        }

        if (m_DirectionalLightObject != null)
        {
            Destroy(m_DirectionalLightObject);
            m_DirectionalLight = null;
            m_DirectionalLightObject = null;
        }

        if (m_lights != null)
        {
            m_lights.Clear();
        }

        if (m_activeEntities != null)
        {
            m_activeEntities.Clear();
        }

        if (m_Actors != null)
        {
            m_Actors.Clear();
        }

        m_currentExaminedChar = null;

        if (m_theMobs != null)
        {
            for (int i = 0; i < m_theMobs.Count(); i++)
            {
                m_theMobs[i].DestroyModel();
            }
            m_theMobs.Clear();
        }

        if (m_basicMobs != null)
        {
            m_basicMobs.Clear();
        }

        if (m_otherPlayers != null)
        {
            for (int i = 0; i < m_otherPlayers.Count; i++)
            {
                m_otherPlayers[i].DestroyModel();
            }
            m_otherPlayers.Clear();
        }
        
        if (m_basicPCs != null)
        {
            m_basicPCs.Clear();
        }

        // Zone-point objects are destroyed and the manager is set to null, so
        // ZonePointCollisionUpdate skips the zone-point checks until a new manager exists.
        if (m_zonePointManager != null)
        {
            m_zonePointManager.DestroyObjects();
            m_zonePointManager = null;
        }

        if (GameHUD != null)
        {
            GameHUD.ResetHud();
        }

        //Clear the cache of references to items (so that we don't hold on to them and prevent them from being garbage collected)
        if (CController.m_AnimationCache != null)
        {
            CController.m_AnimationCache.clearCache();
        }

        CleanupAssets();
	}

    /// <summary>
    /// The resource manager's assets are disposed first so that UnloadUnusedResources finds them
    /// unreferenced.
    /// </summary>
    internal void CleanupAssets()
    {
        m_ResourceManager.DisposeAssets();
        ResourceLocator.UnloadUnusedResources();
    }

    internal void RefreshSkillPage(bool isSkillUpdate, bool isItemUpdate)
    {
        if (m_UI_SkillsPage != null)
        {
            m_UI_SkillsPage.Refresh(isSkillUpdate, isItemUpdate, false);
        }
    } 

    /// <summary>
    /// The HUD page is only rebuilt when a current slot set exists.
    /// </summary>
    internal void RefreshSkillHud()
    {
        if (GameHUD != null && m_hudSlotManager != null && m_hudSlotManager.GetCurrentSet() != null)
        {
            GameHUD.m_skillButtons.buildCurrentHudPage();
        }
    }

    /// <summary>
    /// Sends every changed HUD slot set to the server while the game is loaded. The HUD page is
    /// rebuilt once, and only if at least one set was sent.
    /// </summary>
    internal void sendHudSlots()
    {
        if (m_controller.m_loaded)
        {
            bool bNewSlots = false;
            for (int i = 0; i < m_hudSlotManager.setCount(); i++)
            {
                CSlotSet set = m_hudSlotManager.GetSetFromIndex(i);
                if (set != null && set.GetChanged())
                {
                    m_controller.m_networkManager.sendHudSlots(set);
                    bNewSlots = true;
                }
            }

            if (bNewSlots)
            {
                GameHUD.m_skillButtons.buildCurrentHudPage();
            }
        }
    }

    /// <summary>
    /// Occlusion culling is only used when the camera is enabled and either the device always
    /// occludes or occlusion is not optional. The switch camera is toggled on its own.
    /// </summary>
    internal void enableCameras(bool enable, bool enableSwitch)
    {
        m_gameCamera.enabled = enable;
        m_gameCamera.useOcclusionCulling = enable & (CController.m_SelectedDeviceSpecification.m_alwaysOcclude | !m_occlusionOptional);
        GameHUD.enableCamera(enable);
        GameHUD.m_SwitchHud.m_SwitchCamera.enabled = enableSwitch;
    }

    /// <summary>
    /// Derives the visible distance for mobs and other players as (10 + detailDistance × 45) ×
    /// m_detailDistanceModifier, stored squared and capped by getNPCMaxDestroyRange(). For example,
    /// a detail distance of 1 with a modifier of 1 gives 55, stored as 3025. A detail distance of 0
    /// gives 100.
    /// </summary>
    internal void setDrawDistance(float drawDistance, float detailDistance)
    {
        m_mobVisibleDistanceSQR = (10.0f + detailDistance * 45.0f) * m_detailDistanceModifier;
        m_mobVisibleDistanceSQR *= m_mobVisibleDistanceSQR;

        m_otherPlayerVisibleDistanceSQR = (10.0f + detailDistance * 45.0f) * m_detailDistanceModifier;
        m_otherPlayerVisibleDistanceSQR *= m_otherPlayerVisibleDistanceSQR;

        m_mobVisibleDistanceSQR = Mathf.Min(m_mobVisibleDistanceSQR, getNPCMaxDestroyRange());
        m_otherPlayerVisibleDistanceSQR = Mathf.Min(m_otherPlayerVisibleDistanceSQR, getNPCMaxDestroyRange());

        AtmosphericManager.UpdateDrawDistance(drawDistance, detailDistance);

        // Something is causing a bunch of mobs to disappear when the detail distance increases, doing this (which is a expensive) appears to fix the problem?
        resetRenderers(m_rootRenderQuadTree);
    }

    /// <summary>
    /// Opens the chat entry with a command prefix for the channel last used. A last whisper takes
    /// priority and gives "w " plus the target name and ", ". Guild, zone and team give "c ", "s "
    /// and "g ". Local, and any channel not listed, give no prefix.
    /// </summary>
    internal void menuCheck()
    {
        PreviousChatChannel = GameHUD.m_SwitchHud.m_playerToPlayerConversation.GetLastUsedChannel();

        string chatOption = string.Empty;

        // We should check to see which chat channel we were last using and open what we were last in
        if (GameHUD.m_SwitchHud.m_playerToPlayerConversation.GetLastWhisper() != string.Empty)
        {
            chatOption = "w " + GameHUD.m_SwitchHud.m_playerToPlayerConversation.GetLastWhisper() + ", ";
        }
        else if (PreviousChatChannel == HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_LOCAL)
        {
            // local channel is done by default
            chatOption = string.Empty;
        }
        else if (PreviousChatChannel == HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_GUILD)
        {
            chatOption = "c ";
        }
        else if (PreviousChatChannel == HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_ZONE)
        {
            chatOption = "s ";
        }
        else if (PreviousChatChannel == HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_TEAM)
        {
            chatOption = "g ";
        }
        else if (PreviousChatChannel == HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_WHISPER_OUTGOING &&
                 GameHUD.m_SwitchHud.m_playerToPlayerConversation.GetWhisperTarget() != string.Empty)
        {
            chatOption = "w " + GameHUD.m_SwitchHud.m_playerToPlayerConversation.GetWhisperTarget() + ", ";
        }

        GameHUD.m_SwitchHud.m_playerToPlayerConversation.showChatWindow(true);
        GameHUD.m_SwitchHud.MBtnChatToggle.value = true;
        GameHUD.m_SwitchHud.m_playerToPlayerConversation.showEntryWindow(chatOption);
    }

    /// <summary>
    /// Handles the back action. After closing any HUD screen, it first closes a text input or
    /// keyboard and returns; screen navigation only happens when there was nothing to close.
    /// </summary>
    internal void backCheck()
    {
        GameHUD.ChangeScreen(Assets.Main.HUD.GameHUD.HUDScreen.None);

        if (!CController.useOnScreenKeyboard)
        {
            UIInput[] textInputs = FindObjectsOfType<UIInput>();
            // Only the first selected input is cleared and deselected on each call, and its native
            // keyboard is closed and detached.
            for (int i = 0; i < textInputs.Count(); i++)
            {
                if (textInputs[i].isSelected)
                {
                    // Clear the text
                    textInputs[i].value = string.Empty;

                    // Deselect it
                    textInputs[i].isSelected = false;

                    // Close the keyboard
                    if (textInputs[i].GetKeyboard() != null)
                    {
                        textInputs[i].GetKeyboard().text = string.Empty;
                        textInputs[i].GetKeyboard().active = false;
                        textInputs[i].SetKeyboard(null);
                    }

                    return;
                }
            }
        }
        else if (CController.onScreenKeyboard != null)
        {
            CController.onScreenKeyboard.Close();
            return;
        }


        // Navigation moves from the game to options, from options to a leave-game confirmation,
        // and from composed or opened mail to the inbox. Any other screen returns to the game.
        if (m_activeScreen == GameScreen.Game)
        {
            m_nextScreen = GameScreen.Options;
        }
        else if (m_activeScreen == GameScreen.Options)
        {
            m_controller.AddConfirmPopup(string.Empty, PopupDataContainer.POPUP_TYPE.POPUP_LEAVE_GAME, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, 0, 0, 0);
        }
        else if (m_activeScreen == GameScreen.ComposeMail || m_activeScreen == GameScreen.OpenMail)
        {
            m_nextScreen = GameScreen.MailInbox;
        }
        else
        {
            m_nextScreen = GameScreen.Game;
        }
    }

    /// <summary>
    /// Lets every character react to one entity playing dead: first the local player, then other
    /// players, then mobs. Null entries are skipped.
    /// </summary>
    internal void InformAllEntitiesOfPlayingDead(CCharacter deadEntity, CCharacterStatusEffect theEffect)
    {
        if (ThePlayer != null)
        {
            ThePlayer.ReactToPlayDead(deadEntity, theEffect);
        }

        for (int i = 0; i < m_otherPlayers.Count; i++)
        {
            CCharacter entity = m_otherPlayers[i];
            if (entity != null)
            {
                entity.ReactToPlayDead(deadEntity, theEffect);
            }
        }

        for (int i = 0; i < m_theMobs.Count; i++)
        {
            CCharacter entity = m_theMobs[i];
            if (entity != null)
            {
                entity.ReactToPlayDead(deadEntity, theEffect);
            }
        }
    }

    //---------------------------------------------------------------------
    //
    //  buttonPressed
    //
    //  Called whenever a gui button or widget is pressed
    //
    //---------------------------------------------------------------------
    public void buttonPressed(GameObject button)
    {
        // Only the abilities, help and map screens receive button presses; presses on any other
        // screen are ignored.
        switch (m_activeScreen)
        {
            case GameScreen.Abilities:
                {
                    m_UI_Abilities.buttonPressed(button);
                    break;
                }

            case GameScreen.Help:
                {
                    m_UI_HelpPage.buttonPressed(button);
                    break;
                }
            case GameScreen.Map:
                {
                    m_UI_Map.buttonPressed(button);
                    break;
                }
        }
    }

    /// <summary>
    /// Lays out again whichever mail views are currently open after the mail data has changed.
    /// </summary>
    internal void MailDataChanged()
    {
        if (m_UI_MailInbox != null)
        {
            m_UI_MailInbox.Layout();
        }

        if (m_UI_MailOpen != null)
        {
            m_UI_MailOpen.Layout();
        }
    }

    internal CMailbox GetPlayerMail()
    {
        return this.m_playerMail;
    }

    /// <summary>
    /// True only while a conversation HUD exists and its window is shown.
    /// </summary>
    internal bool showingConversation()
    {
        if (ConversationHUD != null && ConversationHUD.bShowWindow)
        {
            return true;
        }

        return false;
    }

    internal COpenPageInfo GetOpeningPageData()
    {
        return this.m_openingPageData;
    }
}
