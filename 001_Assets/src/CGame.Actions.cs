using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Assets.Main.SkillsPage;
using Assets.Engine.Enums;

/// <summary>
/// CGame contains the game itself
/// </summary>
partial class CGame : MonoBehaviour, IGameEventListener
{
	/// <summary>
	/// Determines if any UI screen is open
	/// </summary>
	/// <returns>
	///  True if any UI screen open. False otherwise
	/// </returns>
	bool uiScreenOpen()
	{	
		if (m_examineScreen != null)
		return true;
		
		if (m_UI_Character != null)
		return true;
		
		if (m_UI_SkillsPage != null)
		return true;
		
		if (m_UI_Inventory != null)
		return true;
		
		if (m_UI_HelpPage != null)
		return true;
		
		if (m_UI_QuestPage != null)
		return true;
		
		if (m_UI_IG_SupportRequest != null)
		return true;

		if (m_UI_Abilities != null)
		return true;

		if (m_UI_Map != null)
		return true;

		if (m_UI_ItemShop != null)
		return true;

		if (m_UI_Social != null)
		return true;
		
		if (m_UI_GameOptionsPage != null)
		return true;

		if (m_UI_Bank != null)
		return true;

		if (m_UI_SocialNetworkPage != null)
		return true;

		if (m_UI_Shop != null)
		return true;

		if (m_UI_MailInbox != null)
		return true;

		if (m_UI_MailOpen != null)
		return true;

		if (m_UI_MailCompose != null)
		return true;

		if (m_UI_Trade != null)
		return true;
		
		return false;
	}
	
	
	/// <summary>
	/// 	resets the lagging indication in the UI to false
	/// </summary>
	internal void ResetLaggingStatus()
	{
	    // Null entries in the PC list are skipped.
	    for(int i = 0; i < m_basicPCs.Count; i++)
	    {
	        CBasicPC tmpChar = m_basicPCs[i];
	        if(tmpChar != null)
	        {
	            tmpChar.SetLagging(false);
	        }
	    }
	}
	
	/// <summary>
	///     Returns a basic PC from the given server ID
	/// </summary>
	/// <param name = "serverID">
	///     server ID of the character
	/// </param>
	/// <returns>
	///     CBasicPC - basic PC
	/// </returns>
	internal CBasicPC getBasicPC(int serverID)
	{
	    for(int i = 0; i < m_basicPCs.Count; i++)
	    {
	        // Entries are assumed non-null here, unlike in the other loops over this list.
	        if(m_basicPCs[i].m_serverID == serverID)
	        {
	            return m_basicPCs[i];
	        }
	    }
	    return null;
	}
	
	/// <summary>
	/// 	Gets the social player character from the party list
	/// </summary>
	/// <param name="serverID">
	/// The server ID of the character
	/// </param>
	/// <returns>
	/// The social PC for the given ID
	/// </returns>
	internal CSocialPlayerCharacter GetPartyPC(int serverID)
	{
		for (int i = 0; i < m_partyMembers.Count; i++)
			if (m_partyMembers[i].m_serverID == serverID)
				return m_partyMembers[i];
		return null;
	}

	/// <summary>
	/// 	Lets all intelligent entities know that an entity has died
	/// </summary>
	/// <param name="deadEntity">
	/// The dead entity's object
	/// </param>
	internal void InformAllEntitiesOfEntityDeath( CCharacter deadEntity )
	{
	    // Every loaded character, including the player, gets the death event so it can drop
	    // references or targets aimed at the dead entity.
	    if( ThePlayer != null )
	    {
	        ThePlayer.ReactToEntityDeath( deadEntity );
	    }
	
	    for( int i = 0; i < m_otherPlayers.Count; i++ )
	    {
	        CCharacter character = m_otherPlayers[i];
	        if( character != null )
	        {
	            character.ReactToEntityDeath( deadEntity );
	        }
	    }
	
	    for( int i = 0; i < m_theMobs.Count; i++ )
	    {
	        CCharacter mob = m_theMobs[i];
	        if( mob != null )
	        {
	            mob.ReactToEntityDeath( deadEntity );
	        }
	    }
	}
	
	/// <summary>
	/// 	Returns a social player character for the given server ID
	/// </summary>
	/// <param name="serverID">
	/// The server ID of the character
	/// </param>
	/// <returns>
	/// CSocialPlayerCharacter - the social PC for the given ID
	/// </returns>
	internal CSocialPlayerCharacter GetSocialPC(int serverID)
	{
	    // Search order sets priority when an ID is in several lists: nearby PCs, then party, clan,
	    // friends, and finally the account's own characters.
	    for (int i = 0; i < m_basicPCs.Count; i++)
	        if (m_basicPCs[i].m_serverID == serverID)
	            return m_basicPCs[i];
	
	    for (int i = 0; i < m_partyMembers.Count; i++)
	        if (m_partyMembers[i].m_serverID == serverID)
	            return m_partyMembers[i];
	
	    if (m_playersClan != null)
	    {
	        CSocialPlayerCharacter theLink = null;
	        theLink = m_playersClan.GetLinkForID(serverID);
	        if (theLink != null)
	            return theLink;
	    }
	
	    for (int i = 0; i < m_friendsList.Count; i++)
	        if (m_friendsList[i].m_serverID == serverID)
	            return m_friendsList[i];
	
	    // The own-character list is fetched again on every pass and on every comparison.
	    for (int i = 0; i < m_controller.getOwnCharacterList().Count; i++)
	        if (m_controller.getOwnCharacterList()[i].m_serverID == serverID)
	            return m_controller.getOwnCharacterList()[i];
	
	    return null;
	}
    internal void ExamineNPC(CNonPlayerCharacter examinedCharacter)
    {
        if(examinedCharacter == null)
        {
        return;
        }
		
		string name = null;
		int opinion = 0;
		int obj_level = 0;
		int p_level = 0;
		
        name = examinedCharacter.CharacterData.GetName();
        opinion = examinedCharacter.GetActor().GetOpinion();
        obj_level = (int)examinedCharacter.CharacterData.m_level;
        p_level = (int)GetPlayer().CharacterData.m_level;
		
        // An opinion of 50 or more counts as friendly. Hostile targets are graded by level
        // difference: more than 5 above is very strong, 1 to 5 above strong, more than 5 below
        // very weak, 1 to 5 below weak, and the same level an even match.
        if(opinion >= 50)
        {
            AddLine(name + " looks friendly", HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0);
        }
        else
        {
            if(obj_level > p_level + 5)
            {
                AddLine(name + " looks hostile. Looks like a very strong opponent.", HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0);
            }
            else if(obj_level > p_level)
            {
                AddLine(name + " looks hostile. Looks like a strong opponent.", HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0);
            }
            else if(obj_level < p_level - 5)
            {
                AddLine(name + " looks hostile. Looks like a very weak opponent.", HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0);
            }
            else if(obj_level < p_level)
            {
                AddLine(name + "  looks hostile. Looks like a weak opponent.", HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0);
            }
            else
            {
                AddLine(name + " looks hostile. Looks like an even match.", HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0);
            }
        }
    }
	
	/// <summary>
	///     Returns an opinion level for the currently selected entity relative to the player.
	/// </summary>
	/// <returns>
	///     int - The opinion level
	/// </returns>
	internal int GetSelectedOpinion()
	{
	    // Selection opinion codes: 0 enemy, -5 ally, -10 pickup object, -1 neutral or no
	    // selection. Other entities return the actor's own opinion value.
	    const int ALLY = -5;
	    const int OTHER_PLAYER_3DS = -10;
	    const int NEUTRAL = -1;
	    const int ENEMY = 0;
	
	    if(m_selectedEntity != null && ThePlayer != null)
	    {
	        CCharacter target = ThePlayer.GetCharacterTarget();
	        // For characters the player's current target is checked, not the selected entity
	        // itself; the two are expected to be the same.
	        if(m_selectedEntity.m_EntityType == C3DEntity.ENTITY_TYPE.ENTITY_CHARACTER && target != null)
	        {
	            if(ThePlayer.IsEnemyOf(target))
				{
	                return ENEMY;
				}
				else
				{
	                return ALLY;
				}
	        }
	        else if(m_selectedEntity.m_EntityType == C3DEntity.ENTITY_TYPE.ENTITY_3DS_PICKUP)
	        {
	            return OTHER_PLAYER_3DS;
	        }
	        else
	        {
	            // Any entity type that is not a character or a pickup is assumed to be a model
	            // controller; another type would make this cast throw.
	            CMD5_ModelController controller = (CMD5_ModelController) m_selectedEntity;
	            if(controller.m_Actor != null && ThePlayer.GetCharacterTarget() != null)
	            {
	                return controller.m_Actor.opinion;
	            }
	        }
	    }
	    return NEUTRAL;
	}
	internal static UnityEngine.Vector3 getPointerPos()
	{
	    // On iOS and Android the first touch is used when one exists; otherwise, and on every
	    // other platform, the mouse position is returned.
	    if(Application.platform == RuntimePlatform.IPhonePlayer ||
	        Application.platform == RuntimePlatform.Android)
	    {
	        if(Input.touches.Length > 0)
	        {
	            return new Vector3(Input.touches[0].position.x, Input.touches[0].position.y, 0);
	        }
	    }
	    return(Input.mousePosition);
	}
	internal static UnityEngine.Vector3 getPointerUpPos()
	{
	    if(Application.platform == RuntimePlatform.IPhonePlayer ||
	        Application.platform == RuntimePlatform.Android)
	    {
	        // Prefers the first touch in the Ended phase so the release position is used; if none
	        // has ended, falls back to the first touch.
	        if(Input.touches.Count() > 0)
	        {
	            Touch thisTouch = Input.touches[0];
	            bool ended = false;
	            for(int i = 0; i < Input.touches.Count() && !ended; i++)
	            {
	                Touch touch = Input.touches[i];
	                if(touch.phase == TouchPhase.Ended)
	                {
	                    thisTouch = touch;
	                    ended = true;
	                }
	            }
	            return new Vector3(thisTouch.position.x, thisTouch.position.y, 0);
	        }
	    }
	    return(Input.mousePosition);
	}
	
	
	
	
	
	/// <summary>
	/// 	Performs actions if the screen is pressed
	/// </summary>
	internal void screenPressed()
	{
	
		// While the chat entry box is showing, taps belong to it and must not change the selected
		// target.
		if(GameHUD.m_SwitchHud.m_playerToPlayerConversation.getDisplayEntryBoxShowing())
		{
			return;
		}
		
		// A touch that moved more than 10 units is treated as a drag (camera or scroll) rather
		// than a selection tap.
		if(m_dragDistance > 10)
		{
			return;
		}
	    RaycastHit theHit = new RaycastHit();
	    Ray ray = Camera.main.ScreenPointToRay(CGame.getPointerUpPos());
	
	    // Layer mask 34816 selects two physics layers; only colliders on those layers are hit, and
	    // the name prefixes below narrow the list further.
	    RaycastHit[] targets = Physics.RaycastAll(ray, float.PositiveInfinity, 34816);
	
	    this.currSelectedHitlist.Clear();
	    // When the setting is on, "opc" colliders are left out of the hit list so only mobs and
	    // objects can be selected.
	    if(!CController.instance.GetSettings().ignoreOtherPlayersWhenSelecting)
	    {
	        foreach(RaycastHit t in targets)
	        {
	            if(t.collider.name.StartsWith("mob") ||
	                t.collider.name.StartsWith("obj") ||
	                t.collider.name.StartsWith("opc"))
	            {
	                this.currSelectedHitlist.Add(t);
	            }
	        }
	    }
	    else
	    {
	        foreach(RaycastHit t in targets)
	        {
	            if(t.collider.name.StartsWith("mob") ||
	                t.collider.name.StartsWith("obj"))
	            {
	                this.currSelectedHitlist.Add(t);
	            }
	        }
	    }
	
	    //deselect the character if the player clicks on an empty piece of world
	    if(this.currSelectedHitlist.Count == 0)
	    {
	        SelectEntityWithIndex(null, true);
	        this.prevSelectedHitlist.Clear();
	    }
	
	
	    if(this.currSelectedHitlist.Count == 1)
	    {
	        theHit = currSelectedHitlist[0];
	        this.prevSelectedHitlist.Clear();
	    }
	
	    if(this.currSelectedHitlist.Count > 1)
	    {
	        //if same as last hit list, move to next in the list
	        if(this.prevSelectedHitlist.Equals(this.currSelectedHitlist))
	        {
	            this.prevSelectedIndex++;
	            // The index wraps to zero once it passes the end, so repeated taps on the same
	            // stack of overlapping targets cycle through them; with 3 hits the index goes 1,
	            // 2, 0.
	            if(prevSelectedIndex >= this.prevSelectedHitlist.Count)
	            {
	                prevSelectedIndex = 0;
	            }
	            theHit = currSelectedHitlist[this.prevSelectedIndex];
	        }
	        //if not the same, cycle to from beginning of list
	        else if(!this.prevSelectedHitlist.Equals(this.currSelectedHitlist))
	        {
	            // After this both fields point at the same list, so the next Clear of
	            // currSelectedHitlist also empties prevSelectedHitlist and the next tap's equality
	            // check compares the list with itself.
	            this.prevSelectedHitlist = this.currSelectedHitlist;
	            this.prevSelectedIndex = 0;
	            theHit = currSelectedHitlist[this.prevSelectedIndex];
	        }
	    }
	
	
	
	    if(theHit.collider != null)
	    {
	        if(theHit.collider.name.StartsWith("mob"))
	        {
	            CCharacter selectedMob = null;
	
	            // Collider names carry a three-letter prefix and one separator character, so the
	            // numeric ID starts at index 4; a name that is not numeric from there makes Parse
	            // throw.
	            selectedMob = GetMobForID(Int32.Parse(theHit.collider.name.Substring(4)));
	
	
	            // GetMobForID may return null for a mob that has already left, and then the
	            // selection is cleared.
	            SelectEntityWithIndex(selectedMob != null ? selectedMob.GetModelController() : null, true);
	        }
	        else if(theHit.collider.name.StartsWith("obj"))
	        {
	            // Object colliders use the same prefix-plus-separator layout; the number is
	            // matched against m_itemSpawnID, not a list index.
	            int selectedObject = int.Parse(theHit.collider.name.Substring(4));
	
	            for(int i = 0; i < this.m_spawnedItems.Count; i++)
	            {
	                if(m_spawnedItems[i].m_clickableObject != null)
	                {
	                    if(m_spawnedItems[i].m_itemSpawnID == selectedObject)
	                    {
	                        SelectEntityWithIndex(m_spawnedItems[i].m_clickableObject, true);
	                        break;
	                    }
	                }
	            }
	        }
	        else if(theHit.collider.name.StartsWith("opc"))
	        {
	            CUtilities.logDebug("Hit " + theHit.collider.name);
	            CCharacter selectedMob = null;
	
	            selectedMob = GetCharacterForID(Int32.Parse(theHit.collider.name.Substring(4)), false);
	
	            SelectEntityWithIndex(selectedMob != null ? selectedMob.GetModelController() : null, true);
	        }
	        //sometimes events start on a clickable object but end on something not clickable
	        else
	        {
	            SelectEntityWithIndex(null, true);
	        }
	    }
	    //this will deselect clickable objects as well
	    else
	    {
	        SelectEntityWithIndex(null, true);
	    }
	}
	
	
	/// <summary>
	/// 	Performs actions triggered by the action button
	/// </summary>
	internal void ActionPressed()
	{
		// Actions are ignored while there is no player, the player is dead, or the player is
		// frozen.
		if(CGame.ThePlayer == null || 
			CGame.ThePlayer.GetBehaviourState() == CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD || 
			CGame.ThePlayer.getFrozen())
		{
		return;
		}
	    switch(CGame.GameHUD.m_actionButton.currentMode)
	    {
	    case Assets.Main.HUD.HUDActionButton.Mode.Attack:
	        AttackPlayerTarget();
	        break;
	    case Assets.Main.HUD.HUDActionButton.Mode.Inspect:
	        ExaminePlayerTarget();
	        break;
	    case Assets.Main.HUD.HUDActionButton.Mode.Talk:
	        TalkToPlayerTarget();
	        break;
	    case Assets.Main.HUD.HUDActionButton.Mode.Pickup:
	        if(m_selectedEntity != null && m_selectedEntity.m_EntityType == C3DEntity.ENTITY_TYPE.ENTITY_3DS_PICKUP)
	        {
	            CClickableObject theObject = (CClickableObject) m_selectedEntity;
	            // The loop does not stop at the first match, so if several spawn locations share
	            // the object, the player ends up walking to the last one.
	            for(int i = 0; i < this.m_spawnedItems.Count; i++)
	            {
	                CClickableObjectLoc theLocation = this.m_spawnedItems[i];
	                if(theLocation != null)
	                {
	                    if(theLocation.m_clickableObject == theObject)
	                    {
	                        CGame.ThePlayer.WalkTowardsObject(theLocation);
	                        CGame.GameHUD.m_actionButton.ActionInUse(true);
	                    }
	                }
	            }
	        }
	        break;
	    default:
	        break;
	    }
	}
	
	/// <summary>
	/// 	clears the action button and command that was applied to
	/// 	the player character
	/// </summary>
	private void ClearAction()
	{
	    if(ThePlayer.GetTalkingState())
	    {
	        ThePlayer.StopTalking();
	    }
	    if(ThePlayer.GetAttackState())
	    {
	        ThePlayer.StopAttacking();
	    }
	
	    ThePlayer.WalkTowardsObject(null);
	}
	
	
	/// <summary>
	///     toggles attacking the player's current target
	/// </summary>
	private void AttackPlayerTarget()
	{
	    // A second press on the same target stops the attack unless the setting forbids cancelling
	    // in combat; a press on any other target starts a new attack.
	    if(!m_controller.GetSettings().GetPreventCancelAttackInCombat() &&
	        ThePlayer.GetAttackState() != false &&
	        ThePlayer.GetAttackTarget() == ThePlayer.GetCharacterTarget())
	    {
	        GameHUD.m_actionButton.ActionInUse(false);
	        ThePlayer.StopAttacking();
	    }
	    else
	    {
	        GameHUD.m_actionButton.ActionInUse(true);
	        AttackTarget();
	    }
	}
	
	private void AttackTarget()
	{
	    CCharacter target = ThePlayer.GetCharacterTarget();
	    // Attacks start only on targets the player counts as enemies; otherwise the button is
	    // marked in use but nothing starts.
	    if( target != null && ThePlayer.IsEnemyOf(target))
	    {
	        ThePlayer.StartAttacking(target);
	    }
	}
	
	private void TalkToPlayerTarget()
	{
	    if(ThePlayer.GetTalkingState())
	    {
	        ThePlayer.StopTalking();
	        CGame.GameHUD.m_actionButton.ActionInUse(false);
	    }
	    else
	    {
	        MoveToTarget();
	        CGame.GameHUD.m_actionButton.ActionInUse(true);
	    }
	}
	
	private void MoveToTarget()
	{
	    CCharacter target = ThePlayer.GetCharacterTarget();
	    // Talking is only started with mob-type characters; for other targets the button is still
	    // marked in use.
	    if( target != null && target.GetCharacterType() == CHARACTER_TYPE.CHARACTER_TYPE_MOB)
	    {
	        ThePlayer.StartTalking(target);
	    }
	}
	
	
	
	
	
	/// <summary>
	/// 	handle the socket message for a mob deal damage action
	/// </summary>
	/// <param name="casterID">
	/// caster ID
	/// </param>
	/// <param name="targetID">
	/// target ID
	/// </param>
	/// <param name="damage">
	/// damage amount being dealt
	/// </param>
	/// <param name="targetHealth">
	/// health remaining for the target after the damage is taken
	/// </param>
	/// <param name="messageType">
	/// type of damage message. 0 = player to mob; 1 = mob to player; 2 = mob to mob;
	/// 3 = player to player.
	/// </param>
	/// <param name="skillID">
	///     ID of a skill
	/// </param>
	/// <param name="attackType">
	///     type of attack. Standard, critical, miss, or a status effect
	/// </param>
	/// <param name="reaction">
	///     reaction message back from the server
	/// </param>
	/// <param name="damageID">
	///     ID of the damage to be dealt
	/// </param>
	internal void DealDamage(int casterID, int targetID, int damage, int targetHealth, int messageType,
	                            int skillID, ATTACK_TYPE attackType, int reaction, int damageID)
	{
	    // Damage messages that arrive before loading finishes are dropped, because the character
	    // lists are not yet filled.
	    if(!this.m_loadComplete)
	    {
	        return;
	    }
	
	    CCharacter theCaster = null;
	    CCharacter theTarget = null;
	
	    bool criticalHit = false;
	    bool splashDamageFromTarget = false;
	
	    // messageType picks which lookup each ID goes through: 0 player to mob, 1 mob to player, 2
	    // mob to mob, 3 player to player. Any other value leaves both null, so only the
	    // status-effect branch can act, and it needs a target.
	    if(messageType == 2)
	    {
	        theCaster = GetMobForID(casterID);
	        theTarget = GetMobForID(targetID);
	        // Critical hits are only reported when a mob is the target (types 0 and 2); splash
	        // damage is only flagged when a mob is the caster (types 1 and 2).
	        criticalHit = true;
	        splashDamageFromTarget = true;
	    }
	    else if(messageType == 0)
	    {
	        theCaster = GetCharacterForID(casterID);
	        theTarget = GetMobForID(targetID);
	        criticalHit = true;
	    }
	    else if(messageType == 1)
	    {
	        theCaster = GetMobForID(casterID);
	        theTarget = GetCharacterForID(targetID);
	        splashDamageFromTarget = true;
	    }
	    else if(messageType == 3)
	    {
	        theCaster = GetCharacterForID(casterID);
	        theTarget = GetCharacterForID(targetID);
	    }
	
	    double rTime = m_controller.timeSinceAppStarted();
	    if(theCaster != null && theTarget != null)
	    {
	        theCaster.ReportDamage(targetID, criticalHit, attackType, skillID, damage, rTime, targetHealth, theTarget, reaction, damageID);
	    }
	    else if(attackType == ATTACK_TYPE.ATTACK_TYPE_STATUS_EFFECT)
	    {
			if( theTarget != null && skillID >= 0 )
			{
				CDamageReport newDamage = new CDamageReport(targetID, criticalHit, attackType, skillID, damage, rTime, targetHealth, reaction, casterID, splashDamageFromTarget, damageID);
		        theTarget.TakeDamage(newDamage, true);
			}
	    }
	    // This condition only holds for type 2 with the same mob as caster and target, that is, a
	    // mob damaging itself; its pending final-damage info is then dropped.
	    if(criticalHit && splashDamageFromTarget && theCaster == theTarget && theCaster != null)
	    {
	        theCaster.FinalDamageInfoDiscarded();
	    }
	}
	
	/// <summary>
	/// Handle the http request for respawning a character.
	/// </summary>
	/// <param name="characterID">
	/// The character ID.
	/// </param>
	/// <param name="position">
	/// The position. 
	/// </param>
	/// <param name="characterHealth">
	/// The character health. 
	/// </param>
	internal void RespawnPlayer(int characterID, Vector3 position, int characterHealth)
	{
	    CCharacter theCharacter = null;
	
	    theCharacter = GetCharacterForID(characterID);
	    if(theCharacter != null)
	    {
	        theCharacter.CharacterData.CharacterDetails.SetHealth(characterHealth);
	        // The model controller may adjust the requested position, for example to the ground,
	        // so the adjusted value is what gets stored on the character.
	        Vector3 updPos = theCharacter.GetModelController().setPos(position, 0);
	        theCharacter.SetPos(updPos);
			theCharacter.Respawn();
	        // Combat links to the respawned character are removed after the respawn so nothing
	        // keeps attacking or targeting its earlier life.
	        m_combatManager.RemoveReferencesTo(theCharacter);
			if( CGame.ThePlayer != null )
			{
				CGame.ThePlayer.RemoveCombatReferencesTo(theCharacter);
			}
	    }
	
	    CBasicPC thePC = getBasicPC(characterID);
	    if(thePC != null)
	    {
	        thePC.m_position = position;
	    }
	
	    // Respawning the local player sets bFoundZoneLastTick.
	    if(theCharacter == CGame.ThePlayer)
	    {
	        bFoundZoneLastTick = true;
	    }
	}
	
	/// <summary>
	/// 	Gets a character with the given ID
	/// </summary>
	/// <param name="theID">
	///		ID of the character
	/// </param>
	/// <returns>
	/// CCharacter - character with the given ID, or null if none were found
	/// </returns>
	internal CCharacter GetCharacterForID(int theID)
	{
	    if(CGame.ThePlayer != null)
	    {
	        if(GetPlayer().CharacterData.m_ServerCharacter_id == theID)
	        {
	            return(GetPlayer());
	        }
	    }
	
	    for(int i = 0; i < m_otherPlayers.Count; i++)
	    {
	        CCharacter m_anotherPlayer = m_otherPlayers[i];
	        if(m_anotherPlayer != null)
	        {
	            if(m_anotherPlayer.CharacterData.m_ServerCharacter_id == theID)
	                return(m_anotherPlayer);
	        }
	    }
	
	    return(null);
	}
	
	
	/// <summary>
	/// 	Examines the player target
	/// </summary>
	internal void ExaminePlayerTarget()
	{
		m_currentExaminedChar = null;
		if(this.m_selectedEntity != null)
		{
			if(this.m_selectedEntity.GetEntityType() == C3DEntity.ENTITY_TYPE.ENTITY_CHARACTER)
			{
				m_currentExaminedChar = ((CMD5_ModelController)m_selectedEntity).Character;
			}
			else if(this.m_selectedEntity.GetEntityType() == C3DEntity.ENTITY_TYPE.ENTITY_NPC)
			{
				// NPCs are described in the chat log instead of opening the examine screen.
				ExamineNPC((CNonPlayerCharacter)GetPlayer().GetCharacterTarget());
                return;
			}
		}
		
		if(m_currentExaminedChar != null)
		{
			
			CBasicPC thePlayer = getBasicPC((int)m_currentExaminedChar.CharacterData.m_ServerCharacter_id);
			// The examine screen only opens when the nearby PC entry still points at this same
			// full character.
			if(thePlayer != null && thePlayer.m_FullCharacter == m_currentExaminedChar)
			{
				this.setNextScreen(CGame.GameScreen.Examine);
			}
		}
	}
	
	/// <summary>
	/// 	handle the socket message to cancel the damage target
	/// </summary>
	/// <param name="casterID">
	/// caster ID
	/// </param>
	/// <param name="targetID">
	/// target ID
	/// </param>
	/// <param name="messageType">
	/// type of damage message. 0 = player to mob; 1 = mob to player; 2 = mob to mob;
	/// 3 = player to player.
	/// </param>
	/// <param name="damageID">
	///     id of the damage to be cancelled
	/// </param>
	internal void CancelDamage(int casterID, int targetID, int messageType, int damageID)
	{
	    if(!this.m_loadComplete)
	    {
	        return;
	    }
	
	    CCharacter theCaster = null;
	    CCharacter theTarget = null;
	
	    // mobToX is set when the target is a mob (types 0 and 2) and tells the caster which list
	    // the target ID belongs to.
	    bool mobToX = false;
	
	    CBasicPC thePC = null;
	    CBasicNPC theNPC = null;
	    if(messageType == 2)
	    {
	        theCaster = GetMobForID(casterID);
	        theTarget = GetMobForID(targetID);
	        mobToX = true;
	
	        theNPC = GetBasicNPC(targetID);
	    }
	    else if(messageType == 0)
	    {
	        theCaster = GetCharacterForID(casterID);
	        theTarget = GetMobForID(targetID);
	        mobToX = true;
	
	        theNPC = GetBasicNPC(targetID);
	    }
	    else if(messageType == 1)
	    {
	        theCaster = GetMobForID(casterID);
	        theTarget = GetCharacterForID(targetID);
	
	        thePC = getBasicPC(targetID);
	    }
	    else if(messageType == 3)
	    {
	        theCaster = GetCharacterForID(casterID);
	        theTarget = GetCharacterForID(targetID);
	
	        thePC = getBasicPC(targetID);
	    }
	
	    bool foundDamage = false;
	    // The caster's pending damage is cancelled first; only if the caster does not hold it is
	    // the already displayed number pulled from the target.
	    if(theCaster != null)
	    {
	        foundDamage = theCaster.AttemptToCancelDamage(mobToX, targetID, damageID);
	    }
	    if(!foundDamage && theTarget != null)
	    {
	        theTarget.PullDamageFromDisplay(casterID, damageID);
	    }
	}
	
	
	
	
	
	
	
	
	
	/// <summary>
	/// 	refresh everyone else's targets
	/// </summary>
	internal void nullOthersAttackTargets()
	{
	    for(int i = 0; i < m_theMobs.Count; i++)
	    {
	        CNonPlayerCharacter currMob = m_theMobs[i];
	        if(currMob != null)
	        {
	            currMob.SetAttackTarget(null);
	        }
	    }
	
	    for(int i = 0; i < m_otherPlayers.Count; i++)
	    {
	        COtherPlayerCharacter anotherPlayer = m_otherPlayers[i];
	        if(anotherPlayer != null)
	        {
	            anotherPlayer.SetAttackTarget(null);
	        }
	    }
	}
	
	/// <summary>
	/// 	resets the number of extra head slots
	/// </summary>
	/// <param name="_newSize">
	/// number of extra slots player is entitled to
	/// </param>
	internal void setNumExtraSlots(int _newSize)
	{
	    this.m_hudSlotManager.NumExtra = _newSize;
	}
	
	/// <summary>
	/// 	Sets the updated health value for an entity
	/// </summary>
	/// <param name="entityType">
	/// Type of entity (player, mob)
	/// </param>
	/// <param name="serverID">
	/// ID of the entity on the server
	/// </param>
	/// <param name="newHealthValue">
	/// New percentage health remaining
	/// </param>
	internal void SetUpdatedHealthValue(int entityType, int serverID, int newHealthValue)
	{
	    CCharacter theCharacter = null;
	    // entityType 0 is a player character and 1 is a mob; other values are ignored.
	    if(entityType == 0)
	    {
	        CBasicPC thePC = getBasicPC(serverID);
	        if(thePC != null)
	        {
	            thePC.m_currentPercentHealth = newHealthValue;
	        }
	
	        theCharacter = GetCharacterForID(serverID);
	        // The local player's health is stored as a raw value while other players only get a
	        // percentage, so the two use different setters.
	        if(ThePlayer != null && 
				serverID == ThePlayer.CharacterData.m_ServerCharacter_id)
	        {
	            ThePlayer.CharacterData.CharacterDetails.SetHealth(newHealthValue);
	        }
	        else if(theCharacter != null)
	        {
	            theCharacter.CharacterData.CharacterDetails.SetHealthByPercent(newHealthValue);
	        }
	    }
	    else if(entityType == 1)
	    {
	        CBasicNPC theNPC = GetBasicNPC(serverID);
	        if(theNPC != null)
	        {
	            theNPC.m_currentHealth = newHealthValue;
	        }
	
	        theCharacter = GetMobForID(serverID);
	        if(theCharacter != null)
	        {
	            theCharacter.CharacterData.CharacterDetails.SetHealth(newHealthValue);
	        }
	    }
	}
	
	/// <summary>
	/// 	plays a message stating that a mob has died
	/// </summary>
	internal void PlayMobDeathReport(CDeathReport theReport)
	{
	    string screenString = String.Empty;
	    StringBuilder lineBuilder = new StringBuilder();
	
	    int mobID = theReport.GetMobTemplateID();
	    int killerID = theReport.GetKillerID();
	    int expWon = theReport.GetExpWon();
	    int coinsWon = theReport.GetCoinsWon();
	
	    string theSuffix = "killed a";
	    string deathSuffix = m_mobTemplateManager.GetDeathStringForID(mobID);
	    if(deathSuffix != null)
	    {
	        theSuffix = deathSuffix;
	    }
	
	    CMobTemplate myMobTemplate = m_mobTemplateManager.GetTemplateForID(mobID);
	    if(GetPlayer().CharacterData.m_ServerCharacter_id == killerID)
	    {
	        if(myMobTemplate != null)
	        {
	            lineBuilder.Append("You " + theSuffix + " " + CommonValues.getNameNoPrefixes(myMobTemplate.Name));
	        }
	    }
	    else
	    {
	        CBasicPC basicKiller = getBasicPC(killerID);
	        if(basicKiller != null)
	        {
	            string keepName = CommonValues.getNameNoPrefixes(basicKiller.m_name);
	            if(myMobTemplate != null)
	            {
	                lineBuilder.Append(keepName + " " + theSuffix + " " + CommonValues.getNameNoPrefixes(myMobTemplate.Name));
	            }
	        }
	    }
	    string notificationString = string.Empty;
	    if(expWon > 0)
	    {
	        lineBuilder.Append(". Experience gained: " + expWon);
	        // The notification text is built on its own, for example "120 XP  45 gold".
	        notificationString += expWon + " XP  ";
	    }
	    if(coinsWon > 0)
	    {
	        lineBuilder.Append(". Gold won: " + coinsWon);
	        notificationString += coinsWon + " gold";
	    }
	
	    List<CItemReward> itemRewards = theReport.GetItemRewards();
	    // The notification title is empty when myMobTemplate is null, as the chat line above
	    // allows it to be null.
	    if(itemRewards != null)
	    {
	        int itemRewardCount = itemRewards.Count;
	        List<string> imageList = new List<string>();
	        List<string> nameList = new List<string>();
	        for(int i = 0; i < itemRewardCount; i++)
	        {
	            CItemReward currReward = itemRewards[i];
	            if(currReward == null)
	            {
	                continue;
	            }
	            int tempItemID = currReward.GetItemTemplateID();
	            int itemAmount = currReward.GetQuantity();
	            CItemTemplate itemTemplate = m_controller.m_masterItemsManager.GetItemTemplateForID(tempItemID);
	            if(itemTemplate != null)
	            {
	                string itemName = itemTemplate.getName();
	                
	                
	                // The first item gets the "Item(s) found" lead-in; later items are joined with
	                // commas. Plurals just add "s", so 3 items named Ring become "3 Rings".
	                if(i > 0)
	                {
	                    if(itemAmount == 1)
	                    {
	                        lineBuilder.Append(", " + itemAmount + " " + itemName);
	                    }
	                    else
	                    {
	                        lineBuilder.Append(", " + itemAmount + " " + itemName + "s");
	                    }
	                }
	                else
	                {
	                    if(itemAmount == 1)
	                    {
	                        lineBuilder.Append(". Item found: " + itemAmount + " " + itemName);

	                    }
	                    else
	                    {
	                        lineBuilder.Append(". Items found: " + itemAmount + " " + itemName + "s");
	                    }
	                }
	                
				// Below level 10 the menu and inventory buttons flash to point new players at
				// their loot.
				if(m_controller.m_game.GetPlayer().GetLevel() < 10)
				{
					GameHUD.m_HudCamera.GetComponentInChildren<GUIHighlightElements>().flash_menu = true;
					GameHUD.m_HudCamera.GetComponentInChildren<GUIHighlightElements>().flash_inventory = true;
				}
	
	                string newName = itemTemplate.getIconImage(ThePlayer.GetGender());
	
	
	                if(itemAmount < 2)
	                {
	                    imageList.Add(newName);
	
	
	                    nameList.Add(itemName);
	                }
	                else
	                {
	                    imageList.Add(newName);
	
	
	
	                    nameList.Add(itemAmount + " " + itemName + "s");
	                }
	            }
	        }
	        GameHUD.m_notifications.CreateNotification(Assets.Main.HUD.HUDNotificationType.Inventory,
	            myMobTemplate != null ? CommonValues.getNameNoPrefixes(myMobTemplate.Name) : string.Empty, notificationString, nameList, imageList);
	    }
	
	    screenString = lineBuilder.ToString();
	    AddLine(screenString, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_BATTLE, 0, true);
	}
	
	/// <summary>
	/// 	Sets up social connections to the player for each of the basic PCs
	/// </summary>
	private void SetUpSocialConnectionsToPlayer()
	{
	    for(int i = 0; i < m_basicPCs.Count; i++)
	    {
	        CBasicPC currentBasicPC = m_basicPCs[i];
	        if(currentBasicPC != null)
	        {
	            this.SetRelationshipToPlayer(currentBasicPC);
	        }
	    }
	}
	
	
	/// <summary>
	/// 	Sets the relationship to the player for a given basic PC
	/// </summary>
	/// <param name="currentPC">
	/// character to set the relationship
	/// </param>
	private void SetRelationshipToPlayer(CBasicPC currentPC)
	{
	    if(currentPC == null)
	    {
	        return;
	    }
	
	    HW_PC_CONNECTION_TO_PLAYER connection = HW_PC_CONNECTION_TO_PLAYER.HW_PC_CONNECTION_TO_PLAYER_NONE;
	    int IDToCheck = currentPC.m_serverID;
	
	    // Party membership wins over friendship; the friends list is only checked when no party
	    // link was found.
	    for(int i = 0; i < m_partyMembers.Count; i++)
	    {
	        CSocialPlayerCharacter partyMember = m_partyMembers[i];
	        if(partyMember != null)
	        {
	            if(partyMember.m_serverID == IDToCheck)
	            {
	                connection = HW_PC_CONNECTION_TO_PLAYER.HW_PC_CONNECTION_TO_PLAYER_PARTY;
	            }
	        }
	    }
	
	    if(connection == HW_PC_CONNECTION_TO_PLAYER.HW_PC_CONNECTION_TO_PLAYER_NONE)
	    {
	        for(int i = 0; i < m_friendsList.Count; i++)
	        {
	            CSocialPlayerCharacter friend = m_friendsList[i];
	            if(friend != null)
	            {
	                if(friend.m_serverID == IDToCheck)
	                {
	                    connection = HW_PC_CONNECTION_TO_PLAYER.HW_PC_CONNECTION_TO_PLAYER_FRIEND;
	                }
	            }
	        }
	    }
	
	
	    currentPC.SetConnectionToPlayer(connection);
	
	    if(currentPC.m_FullCharacter != null)
	    {
	        // Floating name info is flagged for a redraw so the new connection shows up.
	        currentPC.m_FullCharacter.m_refreshFloatyInfo = true;
	    }
	}
	
	
	
	
	
	internal void AddLine(string theText, HW_CHAT_BOX_CHANNEL textChannel, int textID = 0, bool suppress = false)
	{
		if (GameHUD.GetTextBox() != null)
		{
			// update the chatbox window on if we have scrolling or not
			if( GameHUD.GetTextBox().GetTextCount() < 6 )
			{ 
				// no scrolling
				GameHUD.m_SwitchHud.m_playerToPlayerConversation.m_pnlClippedChatWindowScrollView.ResetPosition();
			}
			else
			{
				// we have a scrolling box
				GameHUD.m_SwitchHud.m_playerToPlayerConversation.m_txtClippedChat.autoResizeBoxCollider = true;
				GameHUD.m_SwitchHud.m_playerToPlayerConversation.RefreshChatBoxCollider();
				
			}
			
				// The line is added after the scroll state is set, and the history position is
				// reset afterwards so the view follows the new line.
				GameHUD.GetTextBox().AddLine(theText, textChannel, textID, suppress);
			
			GameHUD.m_SwitchHud.resetChatHistoryPosition(false);
		}
	}
	
	internal void UpdateChatLog()
	{
		if (GameHUD.GetTextBox() != null)
		{
			GameHUD.GetTextBox().setChatHistory();
		}
	}
	
	
	
	
	
	/// <summary>
	/// 	Sets the updated entity data for an entity on the interest list
	/// </summary>
	/// <param name="entityType">
	/// Type of entity (player, mob)
	/// </param>
	/// <param name="serverID">
	/// ID of the entity on the server
	/// </param>
	/// <param name="newHealthValue">
	/// New percentage health remaining
	/// </param>
	/// <param name="inCombat">
	/// Whether entity is in combat with something
	/// </param>
	/// <param name="newX">
	/// New x value on map of the entity
	/// </param>
	/// <param name="newY">
	/// New y value on the map of the entity
	/// </param>
	/// <param name="newZ">
	/// New z value on the map of the entity
	/// </param>
	internal void SetUpdatedDataForInterestList(int entityType, int serverID, int newHealthValue, 
	                                            bool inCombat, float newX, float newY, float newZ)
	{
	    CCharacter theCharacter = null;
	    if(entityType == 0)
	    {
	        CBasicPC thePC = getBasicPC(serverID);
	        if(thePC != null)
	        {
	            thePC.m_currentPercentHealth = newHealthValue;
	            thePC.m_inCombat = inCombat;
	            thePC.m_position.x = newX;
	            thePC.m_position.y = newY;
	            thePC.m_position.z = newZ;
	            // Getting an interest-list update marks the PC as visible.
	            thePC.m_visible = true;
	        }
	
	        theCharacter = GetCharacterForID(serverID);
	        if(ThePlayer != null && 
				serverID == ThePlayer.CharacterData.m_ServerCharacter_id)
	        {
	            ThePlayer.CharacterData.CharacterDetails.SetHealth(newHealthValue);
	            ThePlayer.SetInCombat(inCombat);
	        }
	        else if(theCharacter != null)
	        {
	            theCharacter.CharacterData.CharacterDetails.SetHealthByPercent(newHealthValue);
	            theCharacter.SetInCombat(inCombat);
	
                // thePC is dereferenced here without a check; this branch expects a basic PC entry
                // for every loaded other player.
                Vector3 theVect = thePC.m_position;
                if(theCharacter.GetModelController() != null)
                {
                    // Positions go through the model controller, which keeps the current yaw and
                    // may correct the height before the character takes the value.
                    theVect = theCharacter.GetModelController().setPos(theVect, theCharacter.GetModelController().m_yAngle);
                }
                theCharacter.SetPos(theVect);
	        }
	    }
	    else if(entityType == 1)
	    {
	        CBasicNPC theNPC = GetBasicNPC(serverID);
	        if(theNPC != null)
	        {
	            theNPC.m_currentHealth = newHealthValue;
	            theNPC.m_inCombat = inCombat;
	            theNPC.m_position.x = newX;
	            theNPC.m_position.y = newY;
	            theNPC.m_position.z = newZ;
	        }
	
	        theCharacter = GetMobForID(serverID);
	        if(theCharacter != null)
	        {
	            theCharacter.CharacterData.CharacterDetails.SetHealth(newHealthValue);
	            theCharacter.SetInCombat(inCombat);

                // Like above, theNPC is expected to exist whenever the mob itself is loaded.
                Vector3 thePos = theNPC.m_position;
                if(theCharacter.GetModelController() != null)
                {
                    thePos = theCharacter.GetModelController().setPos(thePos, theCharacter.GetModelController().m_yAngle);
                }
                theCharacter.SetPos(thePos);
	        }
	    }
	}
	
	/// <summary>
	/// 	Sets whether an entity is in combat
	/// </summary>
	/// <param name="entityType">
	/// Type of entity (player, mob)
	/// </param>
	/// <param name="serverID">
	/// ID for the entity on server
	/// </param>
	/// <param name="inCombat">
	/// Whether entity is in combat with something
	/// </param>
	internal void SetInCombatForEntity(int entityType, int serverID, bool inCombat)
	{
	    CCharacter theCharacter = null;
	    if(entityType == 0)
	    {
	        CBasicPC thePC = getBasicPC(serverID);
	        if(thePC != null)
	        {
	            thePC.m_inCombat = inCombat;
	        }
	
	        theCharacter = GetCharacterForID(serverID);
	        if(ThePlayer != null && 
				serverID == ThePlayer.CharacterData.m_ServerCharacter_id)
	        {
	            ThePlayer.SetInCombat(inCombat);
	        }
	        else if(theCharacter != null)
	        {
	            theCharacter.SetInCombat(inCombat);
	        }
	    }
	    else if(entityType == 1)
	    {
	        CBasicNPC theNPC = GetBasicNPC(serverID);
	        if(theNPC != null)
	        {
	            theNPC.m_inCombat = inCombat;
	        }
	
	        theCharacter = GetMobForID(serverID);
	        if(theCharacter != null)
	        {
	            theCharacter.SetInCombat(inCombat);
	        }
	    }
	}
}
