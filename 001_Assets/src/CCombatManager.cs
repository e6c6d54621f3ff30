/*
 * Drives combat timing for every character registered through UseSkill or BeginAttacking. Each
 * Update walks that list and drops characters that are dead or have no data. For the rest, it
 * either advances a running action's timer through DoActionInProgress or, once the previous
 * action's time has passed, starts the next one in SetUpNextAction. The start priority is queued
 * skill, then finishing-blow target, then attack target. Starting an action sets the character's
 * attack timer; when the timer runs out, the skill or attack is carried out and the
 * action-in-progress flag is cleared. Actions by the local player also send skill, start-attack
 * and stop-attack messages through the network manager.
 */
using System.Collections.Generic;
using UnityEngine;

using Assets.Engine.Enums;

internal class CCombatManager
{
	/// <summary>
	/// Fallback wait used by StartAttack when attack speed gives zero or less.
	/// </summary>
	const float	HW_COMBAT_MANAGER_MIN_ATTACK_TIME = 0.1f;
	/// <summary>
	/// Distance from the player beyond which another character's skill completes without waiting
	/// for its status, as checked in DoActionInProgress.
	/// </summary>
	const float HW_COMBAT_SKILL_OTHER_CASTER_DISTANCE = 40;
	
	CGame	m_game;
	/// <summary>
	/// Characters currently in combat; each appears at most once, since UseSkill and BeginAttacking
	/// check before adding.
	/// </summary>
	List<CCharacter> m_attackingCharacters = new List<CCharacter>();
	
	public CCombatManager (CGame game)
	{
		m_game = game;
	}

	/// <summary>
	/// Extra time added to every attack wait in StartAttack; it starts at 0.
	/// </summary>
	internal static float ATTACK_DELAY = 0;

	internal void	Update (CGame theGame)
	{
		double		timeNow;
		CCharacter		currentCharacter = null;
		
		// The current time comes from m_game's controller, while the tick length used in
		// DoActionInProgress comes from theGame.
		timeNow = m_game.m_controller.SystemcurrentTimeSeconds ();
		
		if (m_attackingCharacters.Count > 0) {
			// Iterates backwards so that RemoveAt(i), here or inside SetUpNextAction, only shifts
			// entries already visited.
			for (int i = m_attackingCharacters.Count-1; i >= 0; i--) {
				currentCharacter = m_attackingCharacters [i];
				if (currentCharacter != null && currentCharacter.CharacterData != null) {
					if (currentCharacter.CharacterData.CharacterDetails.GetHealth () > 0) {
						if (currentCharacter.GetActionInProgress ()) {
							DoActionInProgress (theGame, currentCharacter);
						} else { 
							SetUpNextAction (currentCharacter, timeNow, i);
						}
					} else {
						// Characters with zero health leave combat and have their combat
						// references cleared.
						if(m_attackingCharacters[i] != null)
						{
							m_attackingCharacters[i].RemoveAllCombatReferences();
						}
						m_attackingCharacters.RemoveAt (i);
					}
				} else {
					// Entries that are null or have no CharacterData are dropped the same way.
					if(m_attackingCharacters[i] != null)
					{
						m_attackingCharacters[i].RemoveAllCombatReferences();
					}
					m_attackingCharacters.RemoveAt (i);
				}
			}
		}
	}

	/// <summary>
	/// Starts the next action only after the previous one's completion time has passed and nothing
	/// is pending. The index i is passed in so the character can be removed in place when it has
	/// nothing left to do.
	/// </summary>
	void	SetUpNextAction (CCharacter currentCharacter, double currentTime, int i)
	{
		// attacking and not doing anything, 
		if (currentCharacter.GetTimeTillActionWillComplete() < currentTime && 
				currentCharacter.CharacterData.CharacterDetails.GetHealth () > 0) { // check char isnt dead
			// check if action is pending
			if (currentCharacter.GetPendingAction () <= 0) {
				// A queued skill with a target wins over any attack.
				if (currentCharacter.GetNextSkill () >= 0 && currentCharacter.GetNextSkillTarget () != null) {
					StartNextSkill (currentCharacter);
				} else if (currentCharacter.GetFinishingBlowTarget () != null) {
					if (currentCharacter.IsEnemyOf (currentCharacter.GetFinishingBlowTarget ())) {
						StartAttack (currentCharacter, currentCharacter.GetFinishingBlowTarget ());
					} else {
						currentCharacter.SetFinishingBlowTarget (null);
					}
				} else if (currentCharacter.GetAttackTarget () != null) {
					// Non-player characters attack their target without the enemy check; the
					// player stops attacking a target that is no longer an enemy.
					if (currentCharacter.GetCharacterType () != CHARACTER_TYPE.CHARACTER_TYPE_THE_PLAYER || 
							currentCharacter.IsEnemyOf (currentCharacter.GetAttackTarget ())){
						// StartAttack's result is ignored; when the target is out of range nothing
						// changes, and the attempt repeats on the next Update.
						StartAttack (currentCharacter, currentCharacter.GetAttackTarget ());
					} else if (currentCharacter.GetCharacterType () == CHARACTER_TYPE.CHARACTER_TYPE_THE_PLAYER) {
						currentCharacter.StopAttacking ();
					}
				} else {
					// With nothing queued or targeted, the character leaves combat.
					if(m_attackingCharacters[i] != null)
					{
						m_attackingCharacters[i].RemoveAllCombatReferences();
					}
					m_attackingCharacters.RemoveAt (i);
				}
			}
		}
	}
	
	void	DoActionInProgress (CGame theGame, CCharacter currentCharacter)
	{
		// The attack timer counts down by the game tick, and the action resolves on the first
		// Update where it reaches zero or below.
		currentCharacter.SetAttackTimer (currentCharacter.GetAttackTimer () - theGame.GetGameTick ());
		if (currentCharacter.GetAttackTimer () <= 0) { // animation delay has finished
			if (currentCharacter.GetCurrentSkill () >= 0 && currentCharacter.GetCurrentSkillTarget () != null) {
				//Funny check to ensure that things such as "other casters" update their skill status.
				bool result = !(currentCharacter.GetCharacterType() == CHARACTER_TYPE.CHARACTER_TYPE_THE_PLAYER);
				if(result)
				{
					CHARACTER_SKILLS_STATUS status = currentCharacter.CurrentSkillStatus;
					// Example: a caster 50 units from the player exceeds 40, so its skill
					// completes regardless of status. Within 40 it waits until the status is
					// SUCCESS or NONE, re-checked every Update because the timer stays at or below
					// zero.
					result = ((currentCharacter.GetPos() - m_game.GetPlayer().GetPos()).magnitude > HW_COMBAT_SKILL_OTHER_CASTER_DISTANCE)
						|| (status == CHARACTER_SKILLS_STATUS.CHARACTER_SKILLS_STATUS_SUCCESS)
						|| (status == CHARACTER_SKILLS_STATUS.CHARACTER_SKILLS_STATUS_NONE);
					// FAILED overrides the distance rule: the skill fails and the action ends
					// without CarryOutSkill.
					if(status == CHARACTER_SKILLS_STATUS.CHARACTER_SKILLS_STATUS_FAILED)
					{
						result = false;
						currentCharacter.FailedSkill();
						currentCharacter.SetActionInProgress (false);
					}
				}
				else if(!result)
				{
					// Player branch, entered with result false. The action fails if the skill
					// stopped processing outside the charge state. It proceeds in the charge state
					// or when no skill instance exists, and otherwise keeps waiting.
					int skill_id = currentCharacter.GetCurrentSkill();
					CSkill skillInstance = m_game.GetPlayer().getSkillForID(skill_id);
					if(skillInstance != null)
					{
						bool interrupted = !skillInstance.GetIsProcessing();
						if(interrupted)
						{
							if(skillInstance.m_state != CSkill.SKILL_STATE.SKILL_STATE_CHARGE)
							{
								result = false;
								currentCharacter.FailedSkill();
								currentCharacter.SetActionInProgress (false);
							}
							else
							{
								result = true;
							}
								
						}
					}
					else
					{
						result = true;
					}
				}
				if (result && currentCharacter.GetCurrentSkill () >= 0 && currentCharacter.GetCurrentSkillTarget () != null) { //check for skill presence once more as it may have been canceled
					CarryOutSkill (currentCharacter);
					currentCharacter.SetActionInProgress (false);
				}
			}else if (currentCharacter.GetFinishingBlowTarget () != null) {
				CarryOutAttack (currentCharacter, currentCharacter.GetFinishingBlowTarget ());
				currentCharacter.SetActionInProgress (false);
			} else if (currentCharacter.GetAttackTarget () != null) {
				CarryOutAttack (currentCharacter, currentCharacter.GetAttackTarget ());
				currentCharacter.SetActionInProgress (false);
			} else {
				// With no skill or target left, only the in-progress flag is cleared;
				// SetUpNextAction handles removal on a later Update.
				currentCharacter.SetActionInProgress (false);
			}
		}
	}
	
	/// <summary>
	/// Queues theSkill against theTarget and registers the caster for Update; a null target is
	/// ignored. For the player, range and energy are checked first. A passing check sends the
	/// use-skill request to the server at queue time, while the local cast starts later in
	/// StartNextSkill.
	/// </summary>
	internal void	UseSkill (CCharacter theCaster, CCharacter theTarget, int theSkill)
	{
		bool	 alreadyInList = false;
		if (theTarget == null) {
			return;
		}
		
		theCaster.SetNextSkillTarget (theTarget);
		theCaster.SetNextSkill (theSkill);

		// First we check whether this is the player
		// and whether it is in range
		if( (theCaster.GetCharacterType() == CHARACTER_TYPE.CHARACTER_TYPE_THE_PLAYER) )
		{
			//Then get the relevant positional details
			Vector3 tempCasterPos = theCaster.GetPos();
			Vector3 tempTargetPos = theTarget.GetPos();
			// Only x and z count: a caster at (0,0) and a target at (6,8) are 10 apart, and with
			// radii of 1 and 1 the gap is 8, within a range of 8.
			Vector3 locationOffset	= new Vector3 (tempCasterPos.x - tempTargetPos.x, 0, tempCasterPos.z - tempTargetPos.z);
			float heightAdjust = locationOffset.magnitude - theCaster.GetNextSkillTarget().GetRadius() - theCaster.GetRadius();
			
			//Now we can get the target details
			CHARACTER_TYPE characterType = theTarget.GetCharacterType();
			
			//And finally grab the size and range of the skill.
			CPlayableCharacter player = m_game.GetPlayer ();
			CSkill skill = player.getSkillForID(theCaster.GetNextSkill());
			
			// An unknown skill clears the queued skill and target and leaves the caster out of the
			// list.
			if(skill == null)
			{
				theCaster.SetNextSkillTarget(null);
				theCaster.SetNextSkill(-1);
				return;
			}
			
			CSkillTemplate template = skill.GetTemplate();
			CSkillTemplateLevelComponent skillLevel = skill.GetTemplateLevel(false);
			
			float skillRange = template.GetRange();
			int casterEnergy = theCaster.CharacterData.CharacterDetails.GetEnergy ();
			int skillCost = skillLevel.m_energyCost;
			
			if((heightAdjust <= skillRange) && (casterEnergy >= skillCost) && (player == theCaster)) {		
				m_game.m_controller.m_networkManager.sendUseSkill((int)theTarget.CharacterData.m_ServerCharacter_id, theSkill, (int)characterType);
				
			} else if(player == theCaster) {
				//Error message should be shown if this is the player who tried to cast a skill we couldn't.
				if(heightAdjust > skillRange)
				{
					m_game.AddLine ("Target is out of range", HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0, false);
				}
				else if(casterEnergy < skillCost)
				{
					m_game.AddLine ("Not enough energy to cast this skill", HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0, false);
				}
				// Failed checks clear the queue and return before registration, so Update never
				// tries the skill.
				theCaster.SetNextSkillTarget(null);
				theCaster.SetNextSkill(-1);
				return;
			}
		}
		
		// Registration still happens after the server request, because Update is what starts the
		// local cast.
		for (int i = 0; i < m_attackingCharacters.Count; i++) {
			if (m_attackingCharacters [i] == theCaster) {
				alreadyInList = true;
				break;
			}
		}
		if (!alreadyInList) {	// add it if not already added
			m_attackingCharacters.Add (theCaster);
		}
	}

	/// <summary>
	/// Sets the attack target on the caster and adds the caster to the list if absent. Only the
	/// player with a non-null target sends the start-attack message.
	/// </summary>
	internal void	BeginAttacking (CCharacter theCaster, CCharacter theTarget)
	{
		bool	 alreadyInList = false;
		for (int i = 0; i < m_attackingCharacters.Count; i++) {
			if (m_attackingCharacters [i] == theCaster) {
				m_attackingCharacters [i].SetAttackTarget (theTarget);
				alreadyInList = true;
				break;
			}
		}
		if (!alreadyInList) {	// add it if not already added
			theCaster.SetAttackTarget (theTarget);
			m_attackingCharacters.Add (theCaster);
		}
		
		if (theCaster == m_game.GetPlayer () && theTarget != null) {
			m_game.m_controller.m_networkManager.sendStartAttackingMessage 
				(theTarget.CharacterData.m_ServerCharacter_id, theTarget.GetCharacterType ());
		}
	}
	
	/// <summary>
	/// Clears the attack target, but keeps the caster in combat while a skill is queued or being
	/// cast or a finishing-blow target remains.
	/// </summary>
	internal void	StopAttacking (CCharacter theCaster)
	{
		bool	madeChange = false;
		
		for (int i = m_attackingCharacters.Count-1; i >= 0; i--) {
			if (m_attackingCharacters [i] == theCaster) {
				CCharacter test = m_attackingCharacters[i];
				test.SetAttackTarget(null);
				
				if(test.GetNextSkill() < 0 && test.GetCurrentSkill() < 0 && test.GetFinishingBlowTarget() == null)
				{
					if(m_attackingCharacters[i] != null)
					{
						m_attackingCharacters[i].RemoveAllCombatReferences();
					}
					m_attackingCharacters.RemoveAt (i);
				}
				
				// The in-progress flag stays set while a skill cast is running, so
				// DoActionInProgress can still finish it.
				if(test.GetCurrentSkill() < 0)
				{
					theCaster.SetActionInProgress(false);
				}
				
				madeChange = true;
			
				break;
			}
		}
		
		// Also clears the target when the caster was not in the list.
		theCaster.SetAttackTarget (null);
		
		// The stop message goes out only when the player was actually found in the list.
		if (theCaster == m_game.GetPlayer() && madeChange) {
			m_game.m_controller.m_networkManager.sendStopAttackingMessage ();
		}
	}
	
	/// <summary>
	/// Every remaining attacker drops its combat references to removedCharacter, and that
	/// character's own entry is removed with all of its references cleared.
	/// </summary>
	internal void	RemoveReferencesTo (CCharacter removedCharacter)
	{
		if (removedCharacter == null) {
			return;
		}
		
		for (int i = m_attackingCharacters.Count-1; i >= 0; i--) {
			m_attackingCharacters[i].RemoveCombatReferencesTo(removedCharacter);
			if (m_attackingCharacters [i] == removedCharacter) {
				if(m_attackingCharacters[i] != null)
				{
					m_attackingCharacters[i].RemoveAllCombatReferences();
				}
				m_attackingCharacters.RemoveAt (i);

			}
		}
		
		removedCharacter.SetActionInProgress (false);
	}

	/// <summary>
	/// Empties the list without calling RemoveAllCombatReferences on the members, unlike the other
	/// removal paths.
	/// </summary>
	public void	ClearAllCombats()
	{
		m_attackingCharacters.Clear();
	}

	/// <summary>
	/// Begins a basic attack when the horizontal gap between edges is within the caster's attack
	/// range, or when the caster ignores distance for this target. The range falls back to 1 when
	/// details are missing. Returns whether the attack started.
	/// </summary>
	private bool	StartAttack (CCharacter theCaster, CCharacter theTarget)
	{
			Vector3 tempCasterPos = theCaster.GetPos();
			Vector3 tempTargetPos = theTarget.GetPos();
			Vector3 locationOffset	= new Vector3 (tempCasterPos.x - tempTargetPos.x, 0, tempCasterPos.z - tempTargetPos.z);
			float heightAdjust = locationOffset.magnitude - theTarget.GetRadius() - theCaster.GetRadius();


		float distanceBetweenNPCs = 1f;
		if (theCaster.CharacterData != null && theCaster.CharacterData.CharacterDetails != null) {
			distanceBetweenNPCs = theCaster.CharacterData.CharacterDetails.GetAttackRange ();
		}
		if ( heightAdjust <= distanceBetweenNPCs || theCaster.IgnoreAttackDistance(theTarget)) {
			float attackSpeed = theCaster.CharacterData.CharacterDetails.GetAttackSpeed ();
			
			// Attack speed is divided by 1000: 1500 gives a wait of 1.5 plus ATTACK_DELAY, and
			// zero or less falls back to 0.1.
			float attackWait = attackSpeed / 1000;
			if (attackWait <= 0) {
				attackWait = HW_COMBAT_MANAGER_MIN_ATTACK_TIME;
			}
			
			attackWait += ATTACK_DELAY;
			
			theCaster.SetAttackTimer (attackWait);
			
			if (theCaster.GetCharacterType () == CHARACTER_TYPE.CHARACTER_TYPE_THE_PLAYER)
			{
				theCaster.StartAttack (true);
			}
			else
			{
				theCaster.StartAttack (false);
			}
			
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Calls EndAttack on the caster when a target exists; the result is always false.
	/// </summary>
	private bool	CarryOutAttack (CCharacter theCaster, CCharacter theTarget)
	{
		if (theTarget != null) {
			theCaster.EndAttack ();
		}
		return false;
	}
	
	/// <summary>
	/// Moves the queued skill into the current slot and starts casting, with the attack timer set
	/// to the cast time. Non-player casters take their template from the skill template manager and
	/// skip the range and energy checks. Their cast time is 0, so their skill resolves on the next
	/// DoActionInProgress. The player uses its own skill instance and must pass both checks.
	/// </summary>
	internal bool	StartNextSkill (CCharacter theCaster)
	{
		Vector3 tempCasterPos = theCaster.GetPos();
		CCharacter nextTarget = theCaster.GetNextSkillTarget();
		Vector3 tempTargetPos = nextTarget.GetPos();
		Vector3 locationOffset	= new Vector3 (tempCasterPos.x - tempTargetPos.x, 0, tempCasterPos.z - tempTargetPos.z);
		float heightAdjust = locationOffset.magnitude - theCaster.GetNextSkillTarget().GetRadius() - theCaster.GetRadius();
		
		CPlayableCharacter player = m_game.GetPlayer ();
		CSkill skill = player.getSkillForID(theCaster.GetNextSkill());
		CSkillTemplate template = null;
		if(theCaster != player)
		{
			template = m_game.GetSkillTemplateManager().GetSkillTemplateForID(theCaster.GetNextSkill());
		}
		else if(skill != null)
		{
			template = skill.GetTemplate();
		}
		
		// No template means nothing is started.
		if(template == null)
		{
			return false;
		}
		
		CSkillTemplateLevelComponent skillLevel = null;
		
		float skillRange = 0;
		float skillCasting = 0;
		int casterEnergy = theCaster.CharacterData.CharacterDetails.GetEnergy ();
		int skillCost = 0;
		
		// For the player, skill is non-null here, since a null skill left template null above.
		if(skill != null && theCaster == player)
		{
			template = skill.GetTemplate();
			skillLevel = skill.GetTemplateLevel(false);
			
			skillRange = template.GetRange();
			skillCasting = skill.getCastingTime(false);
			casterEnergy = theCaster.CharacterData.CharacterDetails.GetEnergy ();
			skillCost = skillLevel.m_energyCost;
		}
		
		if((theCaster != player) || ((heightAdjust <= skillRange) && (casterEnergy >= skillCost))) {
			theCaster.SetAttackTimer (skillCasting);
			theCaster.SetCurrentSkillTarget (theCaster.GetNextSkillTarget ());
			theCaster.SetCurrentSkill (theCaster.GetNextSkill ());
			theCaster.SetNextSkill (-1);
			theCaster.SetNextSkillTarget (null);
			theCaster.SetActionInProgress (true);
			theCaster.StartCasting();
			
			// For the player's processing skill, the timeout is stamped with the current time and
			// the HUD skill button enters the cast state.
			if(player == theCaster && CGame.Ready && skill.GetIsProcessing())
			{
				skill.SetTimeout(m_game.m_controller.SystemcurrentTimeSeconds());
				
				CGame.GameHUD.m_skillButtons.StartSkillProcess(skill, CSkill.SKILL_STATE.SKILL_STATE_CAST);
			}
			
		} else if(player == theCaster) {
			//Error message should be shown if this is the player who tried to cast a skill we couldn't.
			if(heightAdjust > skillRange)
			{
				m_game.AddLine ("Target is out of range", HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0, false);
			}
			else if(casterEnergy < skillCost)
			{
				m_game.AddLine ("Not enough energy to cast this skill", HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0, false);
			}
		}
		
		// The queue is cleared whether or not casting began, so a failed attempt is not retried.
		theCaster.SetNextSkill (-1);
		theCaster.SetNextSkillTarget (null);
		
		return false;
	}
	
	/// <summary>
	/// Applies the skill through the caster, then clears the current skill and target so
	/// SetUpNextAction can pick the next action.
	/// </summary>
	internal bool	CarryOutSkill (CCharacter theCaster)
	{
		theCaster.CarryOutSkill ();
		theCaster.SetCurrentSkill (-1);
		theCaster.SetCurrentSkillTarget (null);
		return false;
	}
}
