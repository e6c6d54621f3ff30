/*
 * Handles the client's side of mobs, entity selection and step-by-step zone loading inside the
 * main game class. Server updates arrive through AddMob, UpdateMobPatrol and RemoveMob. These keep
 * a light CBasicNPC record for every mob in m_basicMobs. A full CNonPlayerCharacter is built, kept
 * in m_theMobs with its CActor in m_Actors, only while the player is inside the minimum destroy
 * range, either at once or through the m_mobsToLoad queue. SelectEntityWithIndex decides whether a
 * tapped entity becomes the player's target and falls back to ResetSelection. LoadLVL calls
 * loadLevel repeatedly: the first call reads the zone's text file and starts an async scene load,
 * and later calls parse one level line each before finalising lighting, render quad tree and HUD.
 */
#region Using Statements
using UnityEngine;
using Lidgren.Network;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CelticHeroesGUI;
using Assets.Engine.Enums;
#endregion


//Main game class, other classes responsible for individual tasks in game, for example CUserInterface handles UI
internal partial class CGame : MonoBehaviour, IGameEventListener
{
	/// <summary>
	/// Applies a tap or pick on an entity: it updates double-tap tracking, decides whether the
	/// entity may become the player's character target, and then either marks it selected with a
	/// selection circle or clears the whole selection through ResetSelection.
	/// </summary>
	internal void SelectEntityWithIndex(C3DEntity entityToSelect, bool takeAction )
	{
		// Starts true; pickups, props and out-of-range mobs clear it, and the check further down
		// then drops the target and the selection circle.
		bHumanSelected = true;

		// The last and new selection are shifted before the conversation early return, so a tap
		// made while a conversation is open still counts as the previous tap for double-tap
		// detection.
		m_lastSelectedEntity = m_newSelectedEntity;
		m_newSelectedEntity = entityToSelect;

		if ( ConversationHUD.bShowWindow ) {
			return;
		}

		GameHUD.groupDisplay.SetAllPartyMemberIconsToFalse();

		if ( entityToSelect != null )
		{
			if ( m_selectedEntity != null )
				m_selectedEntity.m_selected = false;

			if ( takeAction ) {
				// A second selection of the same entity before the expiry time counts as a double
				// tap and presses the action button unless it is locked. Example: a tap at game
				// time 10.0 sets the expiry to 10.8, so a repeat tap at 10.5 fires the action. The
				// expiry then drops to -1, so a third tap opens a new window instead of firing
				// again.
				if ( m_lastGameTime < m_doubleTapSelectTimeExpired && m_lastSelectedEntity == m_newSelectedEntity ) {
					if ( GameHUD.m_actionButton.locked == false ) {
						ActionPressed();
					}

					m_doubleTapSelectTimeExpired = -1.0d;
				} else {
					m_doubleTapSelectTimeExpired = m_lastGameTime + 0.8f;
				}
			}

			if ( entityToSelect.m_EntityType == C3DEntity.ENTITY_TYPE.ENTITY_3DS_PICKUP || entityToSelect.m_EntityType == C3DEntity.ENTITY_TYPE.ENTITY_PROP )
			{
				bHumanSelected = false;
			}
			else if ( entityToSelect.m_EntityType == C3DEntity.ENTITY_TYPE.ENTITY_CHARACTER )
			{
				CCharacter SelectedCharacter = ((CMD5_ModelController)entityToSelect).Character;

				// A dead character stays selectable only if it is in the player's party and the
				// group display allows it. The permission is set back to true once a character has
				// been handled, so it lasts for one selection only.
				if ( SelectedCharacter.GetBehaviourState() == CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD )
				{
					if ( !ThePlayer.IsInPartyWith( SelectedCharacter ) || GameHUD.groupDisplay.DisallowSelectionOfDeadPlayer ) {
						ThePlayer.SetCharacterTarget( null );
						entityToSelect = null;
						SelectedCharacter = null;
					}
				}

				if ( SelectedCharacter != null)
				{
					Vector3 diffVec = SelectedCharacter.GetPos() - ThePlayer.GetPos();
					// Characters more than 20 units away are not targeted; nulling entityToSelect
					// sends the method into ResetSelection further down.
					if (diffVec.magnitude <= 20f)
					{
						ThePlayer.SetCharacterTarget(SelectedCharacter);
					}
					else
					{
						ThePlayer.SetCharacterTarget(null);
						entityToSelect = null;
					}
					GameHUD.groupDisplay.DisallowSelectionOfDeadPlayer = true;
				}
			}
			else if ( entityToSelect.m_Actor != null)
			{
				CActor Actor = entityToSelect.m_Actor;
				ACTOR_TYPE eActorType = Actor.getType();

				//are we on a mob - mobs with conversation will have an actor too, trap that
				if (eActorType == ACTOR_TYPE.ACTOR_TYPE_NONE || eActorType == ACTOR_TYPE.ACTOR_TYPE_MOB )
				{
					// Actors of type none or mob are treated as model controllers carrying a
					// character, so the same dead and 20-unit range rules as for characters apply
					// to them.
					CCharacter MobCharacter = ((CMD5_ModelController)entityToSelect).Character;
					if (MobCharacter.GetBehaviourState() == CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD)
					{
						ThePlayer.SetCharacterTarget(null);
						entityToSelect = null;
						MobCharacter = null;
					}

					if (MobCharacter != null)
					{
						Vector3 diffVec = MobCharacter.GetPos() - ThePlayer.GetPos();
						if (diffVec.magnitude <= 20f)
						{
							ThePlayer.SetCharacterTarget(MobCharacter);
							bHumanSelected = true;
						}
						else
						{
							entityToSelect = null;
							bHumanSelected = false;
							ThePlayer.SetCharacterTarget(null);
						}
					}
				}
			}
			else
			{
				// An entity with no actor that is neither a character, pickup nor prop loses any
				// pending action and target, but it is still marked selected below.
				ClearAction();
				ThePlayer.SetCharacterTarget(null);
			}

			if (!bHumanSelected)
			{
				ThePlayer.SetCharacterTarget(null);
				destroySelectionCircle();
			}

			if( entityToSelect == null )
			{
				ResetSelection();
			}
			else
			{		
				entityToSelect.m_selected = true;
				m_selectedEntity = entityToSelect;

				if (entityToSelect.m_EntityType == C3DEntity.ENTITY_TYPE.ENTITY_CHARACTER
						|| entityToSelect.m_EntityType == C3DEntity.ENTITY_TYPE.ENTITY_MOB
						|| entityToSelect.m_EntityType == C3DEntity.ENTITY_TYPE.ENTITY_NPC)
				{
					// Any earlier circle is destroyed first so only one exists. The new one is
					// parented to the model's primary transform, 0.1 above it, so it moves with
					// the model.
					if ( m_SelectionCircle != null ) {
						GameObject.Destroy(m_SelectionCircle);
					}
					m_SelectionCircle = (GameObject)GameObject.Instantiate( m_SelectionCircleMaster );
					m_SelectionCircle.transform.parent = ((CMD5_ModelController)m_selectedEntity).m_currentModel.m_primaryObjectTransform;
					m_SelectionCircle.transform.localPosition = new Vector3( 0, 0.1f, 0.0f );
				}

				GameHUD.SetHudActionMode();
			}
		}
		else
		{
			ResetSelection();
		}
	}

	/// <summary>
	/// Clears the player's target, talking, attacking and walk-to state, then deselects the entity
	/// and returns the HUD to action mode. The player and HUD checks let it run when either is
	/// absent.
	/// </summary>
	internal void ResetSelection()
	{
		if ( ThePlayer != null )
		{
			ThePlayer.SetCharacterTarget(null);
			ThePlayer.StopTalking();
			ThePlayer.StopBehaviorState(CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_ATTACKING);
			ThePlayer.WalkTowardsObject(null);
		}
			
		deSelectSelectedEntity();
		
	    if(GameHUD != null) {
            GameHUD.SetHudActionMode();
        }

		// The previous-selection hit list and its index are reset together, so the index never
		// points past the emptied list.
		prevSelectedHitlist.Clear();
		prevSelectedIndex = 0;
	}

	public AnimationClip loadAnimationResource(string filename, string animationName)
	{
		// Loads the prefab at Character/Animations/filename from Resources and takes the named
		// clip from its legacy Animation component.
		var clipsObject = (GameObject)Resources.Load("Character/Animations/" + filename);
		AnimationClip clip = clipsObject.animation.GetClip(animationName);
		return clip;	
	}

	internal CPlayableCharacter GetPlayer()
	{
		return ThePlayer;
	}

	internal void setCharPos(Vector3 newPos)
	{
		// Example: an incoming position (5, 2, -3) puts the player at (-5, 2, 3).
		ThePlayer.transform.position = new Vector3(-newPos.x, newPos.y, -newPos.z);   //revert to 3ds coorids
	}

	//add a mob to the game
	//model creation will be sent to a background thread
	internal void AddMob( int serverID, int monsterID, Vector3 position, Vector2 direction, int opinion, int hitpoints, int energy, int conversation_id, int level, float aggroRange, float scale, CBGLoadingTask.Priority priority )
	{
		// Every mob announced by the server gets this light record, whether or not a model is ever
		// built for it.
		CBasicNPC basicNPC = new CBasicNPC( serverID, monsterID, position, direction, opinion, hitpoints, energy, conversation_id, level, aggroRange, scale, m_controller.m_networkManager.getServerTime() );
		basicNPC.m_SpawnIconInfoCollection = m_SpawnIconInfoManager.getSpawnIconInfoCollection(serverID, monsterID);
		basicNPC.updateConnectionToCharacter( this );
		m_basicMobs.Add( basicNPC );	//all mobs will be added to this
		// Keep mobs monobehaviours created till player leave radius
		if ( C3DMath.Magnitude2DSquared( ThePlayer.GetPos() - position ) < getNPCMinDestroyRange() )
		{
			double time = m_controller.SystemcurrentTimeSeconds();
			// Immediate priority goes onto the progressive load queue; any other priority builds
			// the mob straight away with that priority passed to the model loader.
			if ( priority == CBGLoadingTask.Priority.Immediate )
			{
				m_mobsToLoad.Enqueue( basicNPC );		//will be progressively loaded
			}
			else
			{
				// Returns null when the monster ID has no template, leaving the record without
				// model data until a later update creates it.
				CNonPlayerCharacter theMob = CreateMob( basicNPC, priority );
				if ( theMob != null )
				{
					basicNPC.m_mobData = theMob;
				}
			}
		}
		// The compass icon is added only when none exists for this server ID, so a repeated AddMob
		// does not duplicate it.
		if ( GameHUD.m_compass.GetIconForServerID( serverID, true ) == null ) {
			GameHUD.m_compass.AddMobToIcons( basicNPC );
		}
	}

	//will remove the mob from the game
	internal void RemoveMob( int serverID )
	{
		// Only the first record with the server ID is removed. It leaves both attacker lists and
		// the compass before its model, if one was built, is torn down.
		for (int i = 0; i < m_basicMobs.Count; i++ )
		{
			if ( m_basicMobs[i].m_serverID == serverID )
			{
				m_entitiesAttackingMobs.Remove( m_basicMobs[i] );
				m_entitiesAttackingPlayers.Remove( m_basicMobs[i] );
				GameHUD.m_compass.RemoveMobFromIcons( serverID, true );
				m_basicMobs.RemoveAt( i );
				DestroyMob( serverID );
				break;
			}
		}
	}

	private void OnMouseUpAsButton()
	{
		CUtilities.logDebug("mouse fdfd fd ");
	}

	internal CHUDSlotManager GetSlotManager()
	{
		return m_hudSlotManager;
	}

	//will destroy the mob object for the given ID - this in turn will call destroy on the mob model
	private void DestroyMob( int serverID )
	{
		// Works only on built mobs; a mob known only as a CBasicNPC record returns here without
		// changes.
		CNonPlayerCharacter theMob = null;

		//withdraw from world
		theMob = (CNonPlayerCharacter)GetMobForID( serverID );
		if ( theMob != null )
		{
			//remove reference to actor
			CActor theActor = theMob.GetActor();
			if ( theActor != null )
			{
				// The actor is matched by reference and removed once, undoing the m_Actors.Add
				// made when the mob was built.
				for ( int i = 0; i < m_Actors.Count; i++)
				{
					if ( m_Actors[i] == theActor )
					{
						m_Actors.RemoveAt( i );
						break;
					}
				}
			}

			//the player removes the references of itself from any mob it attacked
			theMob.RemoveAllCombatReferences();
			// Combat links are broken in both directions before the model is destroyed, so neither
			// side keeps a reference to the removed mob.
			ThePlayer.RemoveCombatReferencesTo( theMob );
		
			for ( int i = 0; i < m_theMobs.Count; i++)
			{
				if ( theMob == m_theMobs[i] )
				{
					m_theMobs[i].DestroyModel();
					m_theMobs.RemoveAt(i);
					break;
				}
			}
		}
	}	

	///////////////////////////////////////////////////////////////////////////////////////
	private CNonPlayerCharacter CreateMob( int serverID, int monsterID, Vector3 position, int opinion, int hitpoints, int energy, int conversation_id, int level, float scale, int currentHealth, CBGLoadingTask.Priority priority )
	{
		// With no direction given, the mob faces (0, 1) in the x/z plane, which is +z.
		Vector2 direction = new Vector2( 0f, 1f );
		return CreateMob( serverID, monsterID, position, direction, opinion, hitpoints, energy, conversation_id, level, scale, currentHealth, priority );
	}

	/// <summary>
	/// Builds a full mob from its monster template. It returns null when there is no template; a
	/// missing appearance template only skips the appearance setup. It registers the model
	/// controller in m_activeEntities, the character in m_theMobs and a new actor in m_Actors.
	/// </summary>
	private CNonPlayerCharacter CreateMob( int serverID, int monsterID, Vector3 position, Vector2 direction, int opinion, int hitpoints, int energy, int conversation_id, int level, float scale, int currentHealth, CBGLoadingTask.Priority priority )
	{
		//first fetch a template for the mob we want to create
		CMobTemplate theTemplate = m_mobTemplateManager.GetTemplateForID( monsterID );
		CMobAppearanceTemplate theAppearance = null;
		if ( theTemplate != null )
		{
			//from the template get the required model information
			theAppearance = m_controller.m_ModelIDTemplateManager.getMobAppearanceTemplate( theTemplate.GetTemplateID() );
		}
		else
		{
			//let's stop here if there's no template to base our mob off
			return null;
		}
		//wrap it all up in a character
		CNonPlayerCharacter newMob = new CNonPlayerCharacter( m_controller, monsterID );

		//if there's an appearance for the character grab its details
		if ( theAppearance != null )
		{
			//setup the character2
			newMob.CharacterData.SetupFromMobTemplate( theAppearance );
			newMob.SetDeathDropDuration( theAppearance.m_deathDropDuration );
		}
		
		//at this point we can get on with creating a model for the mob
		
		newMob.CharacterData.m_level = (uint)level;
		newMob.CharacterData.GetAppearance().SetScale( scale );
		newMob.CharacterData.m_ServerCharacter_id = (uint)serverID;
		newMob.CharacterData.CharacterYOffset = theTemplate.OffsetY;

		string strName = theTemplate.Name;
		string prof = string.Empty;
		int power = 0;
		
		// A bracketed prefix is split off the template name. "[Warrior]Bob" gives the profession
		// "Warrior" and the name "Bob". "[***]Bob" gives a power level of 3 and no profession,
		// since a prefix starting with '*' counts only by its length. A ']' at index 0 is ignored,
		// and index 0 itself is always skipped as the opening bracket.
		if ( strName.LastIndexOf("]") > 0 )
		{
			prof = strName.Substring(1, strName.LastIndexOf("]") - 1);
			if ( prof.IndexOf("*") == 0 ) {
				power = prof.Length;
				prof = string.Empty;
			}
			strName = strName.Substring(strName.LastIndexOf("]") + 1);
		}
		
		newMob.CharacterData.SetName(strName);
		newMob.CharacterData.m_characterProfession = prof;
		newMob.CharacterData.m_powerLevel = power;
		// The combat manager is set here before the model loads, and set again further down after
		// the actor is attached.
		newMob.SetCombatManager( m_combatManager );
	
		newMob.LoadModel( m_MobsAndPlayersRoot, m_ResourceManager, CHARACTER_TYPE.CHARACTER_TYPE_MOB, priority );
		newMob.SetRadius( theTemplate.GetRange() );
		
		newMob.CharacterData.CharacterDetails.SetAttackRange( theTemplate.GetAttackRange() );
		newMob.CharacterData.CharacterDetails.SetAttackSpeed( theTemplate.GetAttackSpeed() );
		newMob.CharacterData.SetNameType(theTemplate.NameType);
		newMob.SetSubType( theTemplate.GetWeaponSubtype(), false );

		newMob.GetModelBase().setRootLayer( 16 );
		newMob.GetModelBase().setDefaultSelectionSize( theTemplate.m_selectRadius, theTemplate.m_selectHeight );

		//add the mob race from the template instead of parsing its name
		newMob.CharacterData.m_mobRace = theTemplate.GetMobRace();

		//grab the weapon being held (if any) and its sub weapon type
		CItem wep = newMob.CharacterData.GetInventory().m_EquipedItems[ (int)EQUIPPING_POSITIONS.EQUIP_POS_RIGHT_FINGER ];
		CItemTemplate wepTemplate = null;
		int subWeaponType = 0;

		if(wep != null) {
			wepTemplate = wep.m_itemTemplate;
			if(wepTemplate != null) {
				subWeaponType = wepTemplate.m_subtype;
			}
		}
		
		//if the mob has a ranged attack setup its missile
		newMob.m_missile_id = theTemplate.m_missile_id;
		newMob.m_missile_speed = theTemplate.m_missile_speed;
		
		m_activeEntities.Add( newMob.GetModelController() );			//don't add directional lights and and backface quads to the render queue

		//setup the mob position - carefully
		Vector3 correctedMoborPosition = newMob.GetModelController().setPos( position, 0.0f ); // use the returned position to pick up any corrections made due to position errors
		newMob.SetPos( correctedMoborPosition );
		// The destination is the spawn point with time 0, so the mob holds still there until a
		// patrol update moves it.
		newMob.SetDestination(position, direction, 0);
		newMob.SetDirection(direction.x, direction.y);
		m_theMobs.Add( newMob );

		//setup thier hitpoints - they are spawning so this could probably be trimmed to a 4 way assignment
		newMob.CharacterData.CharacterDetails.SetMaxHealth( hitpoints );
		newMob.CharacterData.CharacterDetails.SetHealth( hitpoints );
		
		//okay now we need to create an actor around the mob - the actor will have the dialogue tree and will be usable
		CActor theActor = new CActor( theTemplate.Name, conversation_id );
		theActor.entity = newMob.GetModelController();
		theActor.opinion = opinion;
		newMob.GetModelController().m_Actor = theActor;
		newMob.SetActor( theActor );
		newMob.SetCombatManager( m_combatManager );
		newMob.changeNameSize();

		m_Actors.Add( theActor );

		return newMob;
	}	
	///////////////////////////////////////////////////////////////////////////////////////

	private CNonPlayerCharacter CreateMob( CBasicNPC theNPC, CBGLoadingTask.Priority priority )
	{
		if ( m_mobsToLoad != null && m_mobsToLoad.Contains( theNPC ) )
		{
			// We are loading that mob already
			return null;
		}
		CNonPlayerCharacter theMob = CreateMob( theNPC.m_serverID, theNPC.m_templateNumber, theNPC.m_position, theNPC.m_direction, theNPC.m_opinion,
												theNPC.m_hitpoints, theNPC.m_energy, theNPC.m_conversation_id, theNPC.m_level, theNPC.m_scale, theNPC.m_currentHealth, priority );
		if ( theMob != null )
		{			
			// The record is linked to the new mob here; the callers store the reverse link in
			// m_mobData.
			theMob.SetInCombat( theNPC.m_inCombat );
			theMob.SetAggroRange( theNPC.m_aggroRange );
			theMob.m_basicNPC = theNPC;
			theMob.changeNameSize();
			theMob.shouldDrawName( m_controller.m_settings.GetShowNames() );
			theMob.shouldDrawOverheadSymbol( m_controller.m_settings.GetShowSymbols() );

			//add assigned status effects to the mob
			for ( int i = 0; i < theNPC.m_statusEffects.Count; i++ )
			{
				CCharacterStatusEffect theEffect = theNPC.m_statusEffects[i];
				theMob.AddStatusEffect( theEffect.m_statusEffectTemplate, theEffect.GetEffectLevel(), theEffect.GetExpiryTime(), theEffect.getCasterAbilityLevel(), theEffect.getStatModifier() );
			}
			
			// The record is taken off both attacker lists before being registered again, so it is
			// listed only once, under its current target type.
			if ( theNPC.AttackTargetID > -1 )		//we are assigned an attack target
			{
				EntitiesAttackingMobs.Remove( theNPC );
				EntitiesAttackingPlayers.Remove( theNPC );
				SetEntityAttackingEntity( true, theNPC.ServerID, theNPC.AttackTargetType == CHARACTER_TYPE.CHARACTER_TYPE_MOB, theNPC.AttackTargetID );
			}

			// Resumes the leg toward m_endPos by m_endTime, so a mob built partway through a
			// patrol keeps moving instead of standing at its spawn point.
			theMob.SetDestination( theNPC.m_endPos, theNPC.m_direction, theNPC.m_endTime );
		}
		return theMob;
	}

	internal void chatFinish()
	{
		GameHUD.GetTextBox().DidFinishEditingText();
	}



	/// <summary>
	/// Applies a server patrol leg. It updates the stored record, creates the model if the player
	/// is close and nothing is queued, then snaps or steers the model toward endPos, arriving at
	/// serverETA.
	/// </summary>
	internal void UpdateMobPatrol( int serverMobID, double serverETA, Vector3 startPos, Vector3 endPos, bool returning )
	{
		CBasicNPC theNPC = GetBasicNPC( serverMobID );
		CNonPlayerCharacter theMob = (CNonPlayerCharacter)GetMobForID( serverMobID );
		bool doMove = false;

		// The facing is taken from start to end in x/z. Example: start (0,0,0) and end (3,0,4)
		// give a length of 5 and a facing of (0.6, 0.8). If start and end coincide, the mob's
		// current position is tried, then the record's stored position; doMove stays false when
		// all of these are zero.
		Vector2 direction = new Vector2( endPos.x - startPos.x, endPos.z - startPos.z );
		float magn = direction.magnitude;
		Vector2 normalized = direction;

		if ( magn > 0.0f )
		{
			doMove = true;
			normalized = direction.normalized;
		}
		else if ( theMob != null )
		{
			Vector3 moveFrom = theMob.GetPos();
			direction = new Vector2( endPos.x - moveFrom.x, endPos.z - moveFrom.z );
			magn = direction.magnitude;
			normalized = direction;
			if ( magn > 0.0f )
			{
				doMove = true;
				normalized = direction.normalized;
			}
			else if ( theNPC != null )
			{
				direction = new Vector2( endPos.x - theNPC.m_position.x, endPos.z - theNPC.m_position.z );
				magn = direction.magnitude;
				normalized = direction;
				if ( magn > 0.0f )
				{
					doMove = true;
					normalized = direction.normalized;
				}
			}
		}
				
		// The record is updated even when no model exists, so a model created later starts from
		// this leg. The stored direction changes only when a real facing was found.
		if( theNPC != null )
		{
			theNPC.m_position = startPos;
			theNPC.m_startPos = startPos;
			theNPC.m_endPos = endPos;
			theNPC.m_startTime = m_controller.m_networkManager.getServerTime();
			theNPC.m_endTime = serverETA;
			if ( doMove )
				theNPC.m_direction = normalized;
		}

		if ( theMob == null )
		{
			if ( theNPC == null )
			{
				return;
			}
			
			// The model is created lazily at low priority, and only while the progressive load
			// queue is empty.
			float modDist = GetModifiedDistanceSquared( startPos, ThePlayer.GetPos(), theNPC.m_scale );
			
			if ( modDist < getNPCMinDestroyRange() && m_mobsToLoad.Count == 0 )
			{
				theMob = CreateMob( theNPC, CBGLoadingTask.Priority.Low );
				if ( theMob != null )
				{
					theNPC.m_mobData = theMob;
				}
			}
		}

		if ( theMob != null )
		{
			// A model more than 10 units off the leg's start in 2D is snapped there; smaller gaps
			// are left to normal movement.
			if ( C3DMath.Magnitude2D(startPos - theMob.GetPos()) > 10f )
			{
				theMob.SetPos2D(startPos);
			}
			
			if ( doMove )
			{
				theMob.SetDestination(endPos, normalized, serverETA);
				theMob.SetDesiredOrientation( normalized );
			}
			else if ( theNPC != null )
			{
				// With no usable facing, the mob keeps the direction stored on its record.
				theMob.SetDestination(endPos, theNPC.m_direction, serverETA);
			}
			
			// A returning mob drops its attack.
			if ( returning )
			{
				theMob.StopAttacking();
			}
		}
	}
	
	/// <summary>
	/// Player IDs are checked against the player first, then against other players, skipping null
	/// entries; mob IDs are checked against built mobs only. The ulong casts mean a negative ID
	/// matches nothing: -1 becomes 18446744073709551615, which no uint ID reaches.
	/// </summary>
	internal CCharacter GetCharacterForID( int theID, bool isMob )
	{
		if ( !isMob )
		{
			if ( (ulong)GetPlayer().CharacterData.m_ServerCharacter_id == (ulong)theID )
			{
				return GetPlayer();
			}
			else
			{
				for ( int i = 0; i < m_otherPlayers.Count; i++ )
				{
					CCharacter otherPlayer = m_otherPlayers[i];
					if ( otherPlayer != null && (ulong)otherPlayer.CharacterData.m_ServerCharacter_id == (ulong)theID )
					{
						return m_otherPlayers[i];
					}
				}
			}
		}
		else
		{
			for ( int i = 0; i < m_theMobs.Count; i++ )
			{
				CCharacter mob = m_theMobs[i];
				if ( (ulong)mob.CharacterData.m_ServerCharacter_id == (ulong)theID )
				{
					return mob;
				}
			}
		}
		return null;
	}
	
	internal CBasicNPC GetBasicNPC( int serverID )
	{
		// Linear scan that returns the first record with the ID, or null.
		for ( int i = 0; i < m_basicMobs.Count; i++ )
		{
			if ( m_basicMobs[i].m_serverID == serverID )
			{
				return m_basicMobs[i];
			}
		}
		return null;
	}
	
	internal void UpdateBasicNPCForBountyBoard( int conversationId )
	{
		for ( int i = 0; i < m_basicMobs.Count; i++ )
		{
			CBasicNPC theNPC = m_basicMobs[i];
			// The compass icon and floating info are refreshed only when
			// updateConnectionToCharacter reports true for a record with this conversation.
			if ( theNPC.m_conversation_id == conversationId && theNPC.updateConnectionToCharacter(this))
			{
				GameHUD.m_compass.UpdateMapIcon( theNPC );
				if ( theNPC.m_mobData != null )
				{
					theNPC.m_mobData.m_refreshFloatyInfo = true;
				}
			}
		}
	}
	
	internal IBasicEntity GetBasicEntity( int serverID, bool isMob )
	{
		if ( isMob )
		{
			return GetBasicNPC( serverID );
		}
		else
		{
			return getBasicPC( serverID );
		}
	}
	
	/// <summary>
	/// isMob chooses the attacker list: entities attacking mobs or entities attacking players. The
	/// search is by the attacker's own server ID.
	/// </summary>
	internal IBasicEntity GetBasicEntityAttacking( int serverID, bool isMob )
	{
		if ( isMob )
		{
			for ( int i = 0; i < m_entitiesAttackingMobs.Count; i++ )
			{
				if ( m_entitiesAttackingMobs[i].ServerID == serverID )
				{
					return m_entitiesAttackingMobs[i];
				}
			}
		}
		else
		{
			for ( int i = 0; i < m_entitiesAttackingPlayers.Count; i++ )
			{
				if ( m_entitiesAttackingPlayers[i].ServerID == serverID )
				{
					return m_entitiesAttackingPlayers[i];
				}
			}
		}
		return null;
	}
	
	/// <summary>
	/// Finds the nearest living mob of a template by squared 2D distance. A built mob's live
	/// position is used, otherwise the stored one. On a tie the earlier record is kept, and the
	/// result is null when none match.
	/// </summary>
	internal CBasicNPC GetClosestBasicNPCForTemplateID( int templateID, Vector3 position )
	{
		CBasicNPC closestNPC = null;
		float closestDist = 0f;
		for ( int i = 0; i < m_basicMobs.Count(); i++ )
		{
			CBasicNPC theNPC = m_basicMobs[i];
			if ( theNPC.m_templateNumber == templateID && theNPC.m_currentHealth > 0 )
			{
				Vector3 mobPos = theNPC.m_position;
				if ( theNPC.m_mobData != null )
				{
					mobPos = theNPC.m_mobData.GetPos();
				}
				if ( closestNPC == null )
				{
					closestNPC = theNPC;
					closestDist = C3DMath.Magnitude2DSquared( mobPos - position );
				}
				else
				{
					float mobDist = C3DMath.Magnitude2DSquared( mobPos - position );
					if ( mobDist < closestDist )
					{
						closestNPC = theNPC;
						closestDist = mobDist;
					}
				}
			}
		}
		return closestNPC;
	}
	
	/// <summary>
	/// Same nearest search over spawned pickups; items with no template are skipped and the result
	/// is null when none match.
	/// </summary>
	internal CClickableObjectLoc GetClosestPickupForTemplateID( int templateID, Vector3 position )
	{
		CClickableObjectLoc closestObject = null;
		float closestDist = 0f;
		for ( int i = 0; i < m_spawnedItems.Count; i++ )
		{
			CClickableObjectLoc clickObject = m_spawnedItems[i];
			if( clickObject.m_itemTemplate != null && clickObject.m_itemTemplate.GetID() == templateID )
			{
				if ( closestObject == null )
				{
					closestObject = clickObject;
					
					closestDist = C3DMath.Magnitude2DSquared( clickObject.m_location - position );
				}
				else
				{
					float mobDist = C3DMath.Magnitude2DSquared( clickObject.m_location - position );
					if ( mobDist < closestDist )
					{
						closestObject = clickObject;
						closestDist = mobDist;
					}
				}
			}
		}
		return closestObject;
	}
				
	/// <summary>
	/// Searches built mobs only, so a mob that exists only as a record returns null.
	/// </summary>
	internal CCharacter GetMobForID( int theID )
	{
		for ( int i = 0; i < m_theMobs.Count; i++ )
		{
			CCharacter mob = m_theMobs[i];
			if ( (ulong)mob.CharacterData.m_ServerCharacter_id == (ulong)theID )
			{
				return mob;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Returns -1 when the ID is not in the player's clan list.
	/// </summary>
	internal int GetClanRankFromID( int in_ID )
	{
		//loop through our clan list
		CSocialPlayerCharacter clanLink = m_playersClan.GetLinkForID( in_ID );
		if ( clanLink != null )
		{
			return clanLink.m_clanRank;
		}
		//not found
		return -1; 
	}
	
	public void RequestHighlightHack()
	{
		// The flag is only ever set here, never cleared.
		if ( !tutorialHighlightHack )
		{
			tutorialHighlightHack = true;
		}
	}
	
	/// <summary>
	/// Adds the tutorial highlight component to the player's root object once. It returns true only
	/// on the call that adds it, and false when there is no player or the component already exists.
	/// </summary>
	public bool AddTutorialHackHighlight()
	{
		if ( GetPlayer() != null && GetPlayer().GetModelBase().m_rootObject.GetComponent<CelticHeroesGUI.TutorialHighlightHack>() == null )
		{
			CUtilities.logDebug("added hack highlighting for tutorial");
			
			CelticHeroesGUI.TutorialHighlightHack hack = GetPlayer().GetModelBase().m_rootObject.AddComponent<TutorialHighlightHack>();
			hack.Initialize();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Callers compare this against squared 2D distances.
	/// </summary>
	private float getNPCMinDestroyRange()
	{
		return HW_C_GAME_CHARACTER_MIN_DELETION_VAL;
	}

	private float getNPCMaxDestroyRange()
	{
		return HW_C_GAME_CHARACTER_MAX_DELETION_VAL;
	}

	internal void SetPlayerInfo( CCharacterData theData )
	{
		ThePlayer.CharacterData.CopyCharacterData( theData );
	}

	internal void LoadLVL( bool firstTime )
	{
		double startTime = m_controller.SystemcurrentTimeSeconds();
		if ( firstTime )
		{
			enableCameras( false, false );
		}

		// After the first call, level steps repeat until 0.1 seconds have passed, loading is
		// complete, or the line index is negative. The index stays at -2 while the scene load is
		// still running, so waiting costs one step per call.
		while ( true )
		{
			loadLevel( m_currentZone.m_fileName, firstTime );
			if ( firstTime || m_controller.SystemcurrentTimeSeconds() - startTime > 0.1f || m_controller.m_loadingStage == LOADING_STATE.LOADING_STATE_COMPLETE || m_levelLoadingLine < 0 )
				break;
		}

		m_lastSkillPopup = -2;
	}

	private void loadLevel(string filename, bool beginLoading)
	{
		// Loads one step of a zone per call: with beginLoading it sets up the load, otherwise it
		// advances only once the async scene load is done.
		bFoundZoneLastTick = true;
		if ( beginLoading )
		{
			ZoneLoadingComplete = false;
			m_loadComplete = false;
			m_occlusionOptional = false;
			// Example: zone 3 with file "forest" reads Resources path Zones/Zone3/forest_lvl.
			string filepath = "Zones/Zone" + m_zone + "/" + filename + "_lvl";
			CUtilities.logDebug("fname=" + filepath);
			TextAsset levelinfo = (TextAsset)Resources.Load( filepath );
			using (System.IO.StringReader sr = new System.IO.StringReader(levelinfo.text)) 
			{
				string file = sr.ReadToEnd();
				// Splitting on both CR and LF with empty entries removed drops blank lines and
				// handles either line-ending style.
				m_levelLoadingBuffer = file.Split(new char[]{'\r','\n'}, StringSplitOptions.RemoveEmptyEntries);
				
				if ( m_levelLoadingBuffer == null )
				{
					throw new Exception("Problem loading level text file");
				}
			}
			
			// -2 marks a new zone: the first step after the scene loads builds the player model,
			// and line parsing starts two steps later at index 0.
			m_levelLoadingLine = -2;

			string loadLevel = "Zone" + m_zone;
			
			bool lowEndZoneAvailable = UnityEngine.Application.CanStreamedLevelBeLoaded (loadLevel + "_LowEnd");
			if (lowEndZoneAvailable) {
				CUtilities.logDebug ("Low End Zone Available for Zone: " + loadLevel);
			} else {
				CUtilities.logDebug ("No Low End Zone for Zone: " + loadLevel);
			}

			// The low-end scene is used only when low-memory mode is on, the low-end scene exists
			// and the global flag allows it.
			if (m_controller.m_settings.GetLowMemory() && lowEndZoneAvailable && CController.memoryOptimisationGlobablFlag) {
				loadLevel = loadLevel + "_LowEnd";
				CUtilities.logDebug ("Low End Specification & Low End Zone Detected - Switching To Low End Zone: " + loadLevel);

			} else {
				if(!m_controller.m_settings.GetLowMemory()){
					CUtilities.logDebug("Low memory spec not detected");
				}
				if(!CController.memoryOptimisationGlobablFlag){
					CUtilities.logDebug("Low end globally disabled");
				}

			}
			
			const bool async = true;
			if (async == true)
			{
            	m_loadLevelOperation = UnityEngine.Application.LoadLevelAsync(loadLevel);
			}

            m_lastGameTime = 0.0f;
			m_detailDistanceModifier = 1.0f;		
		}
		else if (m_loadLevelOperation.isDone)
		{
			// CleanupAssets runs on each of the first steps after the scene loads, while the index
			// is -2, -1 or 0, and once more at finalisation.
			if ( m_levelLoadingLine <= 0 )
			{
				CleanupAssets();
			}

			if (m_levelLoadingLine == -2 )		// we are loading a new zone
			{
				// A failure loading the player model is logged and loading carries on.
				try
				{
					ThePlayer.LoadModel(m_MobsAndPlayersRoot, m_ResourceManager, CHARACTER_TYPE.CHARACTER_TYPE_THE_PLAYER, CBGLoadingTask.Priority.Immediate );
					ThePlayer.GetModelBase().setRootLayer( (int)LAYER.LAYER_CHARACTER_RENDERER_ONLY );		//use the player collision layer
					charController = ThePlayer.GetModelController().m_currentModel.m_CharacterController;
					charController.gameObject.AddComponent<CharacterControllerCollide>();
					
					ThePlayer.GetModelController().m_currentModel.setPosition(ThePlayer.GetPos());
					CUtilities.logDebug("player model loading complete");
				}
				catch (System.Exception e)
				{
					CUtilities.logDebug("Exception loading player models...");
					CUtilities.logDebug( e.ToString() );
				}
			}
			
			m_levelLoadingLine++;
			
		}
	
		if ( m_levelLoadingLine >= 0 )
		{
			if( m_levelLoadingLine < m_levelLoadingBuffer.Length )
			{
				// Each line is a space-separated keyword and value; unknown keywords are ignored.
				string[] lvlLine = m_levelLoadingBuffer[ m_levelLoadingLine ].Split(' ');
				if( lvlLine.Length > 0 )
				{
					if( lvlLine[0].Equals("AREA_MUSIC") )
					{
						m_controller.SoundManager.SetAreaMusicFilename( lvlLine[ 1 ] );					
					}
					else if( lvlLine[0].Equals("ZONE_POINTS") )
					{
						m_controller.m_loadingFeedBack = "Loading level:loading Zone Points";
						m_zonePointManager = new CZonePointManager( this );
						m_zonePointManager.loadZonePointObjects( "Zones/Zone" + m_zone + "/" + lvlLine[ 1 ] );
					}
					else if( lvlLine[0].Equals("LIGHT_WEIGHTS") )
					{
						m_lightWeights = int.Parse( lvlLine[ 1 ] );
					}
					else if( lvlLine[0].Equals("OCCLUSION_OPTIONAL") )
					{
						// Only an exact "Y" turns optional occlusion on.
						m_occlusionOptional = lvlLine[ 1 ] == "Y";
					}
					else if( lvlLine[0].Equals("DETAIL_DISTANCE_MODIFIER") )
					{
						// Invariant culture makes a value such as "1.5" parse the same under every
						// device locale.
						m_detailDistanceModifier = float.Parse( lvlLine[ 1 ], CultureInfo.InvariantCulture );
					}
				}
			}
			else
			{
				// Finalisation runs once every line has been parsed, and it needs a ZoneRoot
				// object in the loaded scene.
				m_controller.m_loadingFeedBack = "Loading level:Finalising Level";
				m_levelLoadingBuffer = null;
				m_lastGameTime = 0.0f;
				m_ZoneRoot = GameObject.Find("ZoneRoot");
				if ( m_ZoneRoot == null )
				{
					throw new Exception("Zone root is null!");
				}
	
				m_lastUpdateSentTime = 0d;
	
				// Without realtime lighting every light in the scene is switched off and no
				// directional light is kept.
				if ( CController.m_SelectedDeviceSpecification.m_realtimeLighting == false )
				{
					m_DirectionalLightObject = null;
					m_DirectionalLight = null;
					
					Light[] lightsInScene = GameObject.FindObjectsOfType<Light>();
					foreach (Light light in lightsInScene)
					{
						light.gameObject.SetActive( false );
					}					
				}
				else if ( !CController.m_SelectedDeviceSpecification.m_use_deferred )
				{
					m_DirectionalLightObject = GameObject.Find( "Directional light" );
			
					if ( m_DirectionalLightObject == null )
					{
						CUtilities.logDebug( "No directional light in scene, instantiating programatically..." );
						m_DirectionalLightObject = (GameObject)Instantiate( Resources.Load( "prefabs/Default light" ) );
					}
					
					m_DirectionalLight = m_DirectionalLightObject.GetComponent<Light>();
					
					// On the forward path lightmaps use single mode, and each near lightmap is
					// destroyed and cleared.
					LightmapSettings.lightmapsMode = LightmapsMode.Single;
					
					for ( int i = 0; i < LightmapSettings.lightmaps.Length; i++ )
					{
						GameObject.DestroyImmediate( LightmapSettings.lightmaps[i].lightmapNear, true );
						LightmapSettings.lightmaps[i].lightmapNear = null;			
					}
	
					// The light's original shadow type and strength are stored before anything
					// changes them.
					shadowOriginalSetting = m_DirectionalLight.shadows;
					shadowOriginalStrength = m_DirectionalLight.shadowStrength;
					shadowCurrentStrength = shadowOriginalStrength;
				}
						
				scanColliders( m_ZoneRoot );
				
				if ( !CController.m_SelectedDeviceSpecification.m_use_deferred )
				{
					// this function assigns shadow castes to renderers when they exceed a certain threshhold - this is performed so that cheap devices can skip shadow calculation
					CUtilities.scanForShadowCasters( m_ZoneRoot );	
					scanForLights();
					m_gameCamera.renderingPath = RenderingPath.UsePlayerSettings;
				}
				else
				{
					m_gameCamera.renderingPath = RenderingPath.DeferredLighting;
				}
				
				removeCharacterInspectionLayerFromZoneLights();

				Bounds rootRenderBounds = CUtilities.getBounds( m_ZoneRoot );
				
				//we create a quad tree for zone render enteties, that enables us to limit out drawcalls for shadows and reflections i.e geometry that won't be seen by the camera, for testing to see if something should be shadowed or reflected
				m_rootRenderQuadTree = new CRendererQuadTreeNode( new Vector2( rootRenderBounds.center.x, rootRenderBounds.center.z ), Math.Max( rootRenderBounds.extents.x + 5.0f, rootRenderBounds.extents.z + 5.0f ) );
				
				//we need to create a list of floor render entities - these should be excluded from the quad tree to avoid having to compare them against the frustum
				findRenderChildren( m_FloorRenderChildren, "ZoneRoot/terrain root", 0.0f, false );
				findRenderChildren( m_LEFloorRenderChildren, "ZoneRoot/terrain root le", 0.0f, false );
				
				// add buildings, mid ground things like tall trees and lower.. bridgee.. roofs etc.
				addToRenderQuadTree( "ZoneRoot/building root", 10.0f, false );
				addToRenderQuadTree( "ZoneRoot/details root", 10.0f, true );
				addToRenderQuadTree( "ZoneRoot/props root", 10.0f, false );
				addToRenderQuadTree( "ZoneRoot/particles root", 10.0f, true );
				
				audioRoot = GameObject.Find("ZoneRoot/audio");
				SwitchEnvironmentAudio(GameSettings.instance.GetSoundOn());
				
				//quad tree done
	
				m_loadComplete = true;
				Vector3 sorted = ThePlayer.GetPos();
				ThePlayer.GetModelController().setPos( sorted, 0.0f ); // don't assign return value, we throw away correction for the player.
				
				AtmosphericManager.Setup( ThePlayer.transform, m_gameCamera, CController.m_SelectedDeviceSpecification.m_realtimeLighting );
	
				setDrawDistance( m_controller.m_settings.GetDrawDistance(), m_controller.m_settings.GetDetailDistance() );
				
				CleanupAssets();
				m_controller.LoadingGameLVLComplete();

        		GameHUD.m_SwitchHud.boRemove();
				GameHUD.m_compass.LoadMapTexture();
			}
		}
	}
	
	/// <summary>
	/// Does nothing until a zone has set audioRoot, or when the zone has no ZoneRoot/audio object.
	/// </summary>
	public void SwitchEnvironmentAudio(bool on) {
		if(audioRoot != null) {
			audioRoot.SetActive(on);	
		}
	}
}
