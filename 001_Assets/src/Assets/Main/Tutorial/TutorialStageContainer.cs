/*
 * Holds the outcome of one stage evaluation: the stage it belongs to, its overall PassLevel, and
 * the conditions that passed or failed. Those conditions are sorted into buckets by the kind of
 * game event that can change them. TutorialStage.TestConditions creates the container and sets
 * PassLevel, and AddConditions fills the buckets from a passed or a failed list. The five event
 * checks (time, position, death, selection, camera) each re-test only their own pair of buckets.
 * Each returns true as soon as a condition stored as failed now passes, or one stored as passed
 * now fails, signalling that the stored result no longer matches the game state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Main.Tutorial
{
	internal class TutorialStageContainer
	{
		/// <summary>
		/// The stage this result belongs to. The event checks also build their scratch containers
		/// around it.
		/// </summary>
		private TutorialStage m_signpost = null;
		
		internal TutorialStageContainer(TutorialStage signpost)
		{
			m_signpost = signpost;
		}
		
		/// <summary>
		/// Paired failed and passed buckets for each event kind. Each bucket is filled only by
		/// AddConditions and read only by the matching event check.
		/// </summary>
		private List<TutorialStageCondition> m_failedPositionConditions = new List<TutorialStageCondition>();
		private List<TutorialStageCondition> m_passedPositionConditions = new List<TutorialStageCondition>();
		
		private List<TutorialStageCondition> m_failedTimeConditions = new List<TutorialStageCondition>();
		private List<TutorialStageCondition> m_passedTimeConditions = new List<TutorialStageCondition>();
		
		private List<TutorialStageCondition> m_failedDeathConditions = new List<TutorialStageCondition>();
		private List<TutorialStageCondition> m_passedDeathConditions = new List<TutorialStageCondition>();
		
		private List<TutorialStageCondition> m_failedSelectConditions = new List<TutorialStageCondition>();
		private List<TutorialStageCondition> m_passedSelectConditions = new List<TutorialStageCondition>();
		
		private List<TutorialStageCondition> m_failedCameraConditions = new List<TutorialStageCondition>();
		private List<TutorialStageCondition> m_passedCameraConditions = new List<TutorialStageCondition>();
		
		private TutorialStageCondition.PassType m_passLevel = TutorialStageCondition.PassType.FailsCondition; // - the current state of the signpost
		
		internal TutorialStageCondition.PassType PassLevel
		{
			get
			{
				return m_passLevel;
			}
			set
			{
				m_passLevel = value;
			}
		}
		
		internal TutorialStage BaseSignpost
		{
			get
			{
				return m_signpost;
			}
		}
		
		// split conditions into internal lists so that we can test just the relevant conditions at certain times, to save processing time
		internal void AddConditions(List<TutorialStageCondition> conditionslist, bool passed)
		{
			// Pick the passed or the failed set of buckets once, then route each condition into it
			// by type.
			List<TutorialStageCondition> timeConditionsList = null;
			List<TutorialStageCondition> positionConditionsList = null;
			
			List<TutorialStageCondition> deathConditionsList = null;
			List<TutorialStageCondition> selectConditionsList = null;
			
			List<TutorialStageCondition> cameraConditionsList = null;

			
			if(passed)
			{
				timeConditionsList = m_passedTimeConditions;
				positionConditionsList = m_passedPositionConditions;
				
				deathConditionsList = m_passedDeathConditions;
				selectConditionsList = m_passedSelectConditions;
				
				cameraConditionsList = m_passedCameraConditions;
			}
			else
			{
				timeConditionsList = m_failedTimeConditions;
				positionConditionsList = m_failedPositionConditions;
				
				deathConditionsList = m_failedDeathConditions;
				selectConditionsList = m_failedSelectConditions;
				
				cameraConditionsList = m_failedCameraConditions;
			}
	
			// A type with no case here, such as the And/Or logic conditions, lands in no bucket
			// and is never re-tested by the event checks. HasCastSkill is grouped with the time
			// conditions.
			for(int i = 0; i < conditionslist.Count; i++)
			{
				TutorialStageCondition cond = conditionslist[i];
				
				switch(cond.Type)
				{
				case TutorialStageCondition.ConditionType.InRangeOfPosition:
						positionConditionsList.Add(cond);
						break;
				case TutorialStageCondition.ConditionType.HasCastSkill:
				case TutorialStageCondition.ConditionType.TimeSinceEvent:
						timeConditionsList.Add(cond);
						break;
				case TutorialStageCondition.ConditionType.CharacterIsDead:
						deathConditionsList.Add(cond);
						break;
				case TutorialStageCondition.ConditionType.TargetSelected:
				case TutorialStageCondition.ConditionType.PlayerIsAttackingTarget:
						selectConditionsList.Add(cond);
						break;
				case TutorialStageCondition.ConditionType.CamDragYOver:
					case TutorialStageCondition.ConditionType.CamDragXOver:
						cameraConditionsList.Add(cond);
						break;
				}
			}
		}
		
		// if we tuned the time, test for presence of these conditions in this stage
		// if they are present and fail, or pass (when one wants to fail), say that this stage has been updated
		internal bool TimeUpdated(CController controller)
		{
			// The result short-circuits: both loops stop at the first changed condition, and the
			// passed bucket is scanned only if no failed condition now passes.
			bool updated = false;
			
			// make a bogus class so that we can detect Current pass complete pass, etc, but not store our passes
			TutorialStageContainer container = new TutorialStageContainer(m_signpost); 
			
			// A condition stored as failed counts as changed if it now reports any passing state:
			// CurrentPass, PassesCondition or CompletePass.
			for(int i = 0; i < m_failedTimeConditions.Count && !updated; i++)
			{
				TutorialStageCondition cond = m_failedTimeConditions[i];
				
				TutorialStageCondition.PassType passType = cond.PassesConditions(controller, container, false);
				
				if(passType == TutorialStageCondition.PassType.CurrentPass  || 
					passType == TutorialStageCondition.PassType.PassesCondition ||
					passType == TutorialStageCondition.PassType.CompletePass)
				{
					updated = true;
				}
			}
			
			// A condition stored as passed counts as changed if it now reports any failing state.
			// For example, one passed condition now returning CompleteFail makes this return true
			// even if every other condition is unchanged.
			for(int i = 0; i < m_passedTimeConditions.Count && !updated; i++)
			{
				TutorialStageCondition cond = m_passedTimeConditions[i];
				
				TutorialStageCondition.PassType passType = cond.PassesConditions(controller, container, false);
				
				if(passType == TutorialStageCondition.PassType.CurrentFail  || 
					passType == TutorialStageCondition.PassType.FailsCondition || 
					passType == TutorialStageCondition.PassType.CompleteFail)
				{
					updated = true;
				}
			}
			
			return updated;
		}
		
		// if we tuned the position, do the same check
		internal bool PositionUpdated(CController controller)
		{
			// Same flip test as TimeUpdated, applied to the InRangeOfPosition buckets only.
			bool updated = false;
			
			// The scratch container is shared by both loops and dropped on return, so the buckets
			// of this container are left as they were.
			TutorialStageContainer container = new TutorialStageContainer(m_signpost);
			
			for(int i = 0; i < m_failedPositionConditions.Count && !updated; i++)
			{
				TutorialStageCondition cond = m_failedPositionConditions[i];
				
				TutorialStageCondition.PassType passType = cond.PassesConditions(controller, container, false);
				
				if(passType == TutorialStageCondition.PassType.CurrentPass  || 
					passType == TutorialStageCondition.PassType.PassesCondition||
					passType == TutorialStageCondition.PassType.CompletePass)
				{
					updated = true;
				}
			}
			
			for(int i = 0; i < m_passedPositionConditions.Count && !updated; i++)
			{
				TutorialStageCondition cond = m_passedPositionConditions[i];
				
				TutorialStageCondition.PassType passType = cond.PassesConditions(controller, container, false);
				
				if(passType == TutorialStageCondition.PassType.CurrentFail  || 
					passType == TutorialStageCondition.PassType.FailsCondition || 
					passType == TutorialStageCondition.PassType.CompleteFail)
				{
					updated = true;
				}
			}
			
			return updated;
		}
		
		// if our character died,do the same check
		internal bool CharacterDied(CController controller)
		{
			// Re-tests only the CharacterIsDead conditions. When both death buckets are empty it
			// returns false without testing anything.
			bool updated = false;
			
			TutorialStageContainer container = new TutorialStageContainer(m_signpost);
			for(int i = 0; i < m_failedDeathConditions.Count && !updated; i++)
			{
				TutorialStageCondition cond = m_failedDeathConditions[i];
				
				TutorialStageCondition.PassType passType = cond.PassesConditions(controller, container, false);
				
				if(passType == TutorialStageCondition.PassType.CurrentPass  || 
					passType == TutorialStageCondition.PassType.PassesCondition ||
					passType == TutorialStageCondition.PassType.CompletePass)
				{
					updated = true;
				}
			}
			
			for(int i = 0; i < m_passedDeathConditions.Count && !updated; i++)
			{
				TutorialStageCondition cond = m_passedDeathConditions[i];
				
				TutorialStageCondition.PassType passType = cond.PassesConditions(controller, container, false);
				
				if(passType == TutorialStageCondition.PassType.CurrentFail  || 
					passType == TutorialStageCondition.PassType.FailsCondition || 
					passType == TutorialStageCondition.PassType.CompleteFail)
				{
					updated = true;
				}
			}
			
			return updated;
		}
		
		// if our character has changed selection, do the same check
		internal bool CharacterSelectionChanged(CController controller)
		{
			// Re-tests the TargetSelected and PlayerIsAttackingTarget conditions with the same
			// failed-then-passed order.
			bool updated = false;
			
			TutorialStageContainer container = new TutorialStageContainer(m_signpost);
			for(int i = 0; i < m_failedSelectConditions.Count && !updated; i++)
			{
				TutorialStageCondition cond = m_failedSelectConditions[i];
				
				TutorialStageCondition.PassType passType = cond.PassesConditions(controller, container, false);
				
				if(passType == TutorialStageCondition.PassType.CurrentPass  || 
					passType == TutorialStageCondition.PassType.PassesCondition ||
					passType == TutorialStageCondition.PassType.CompletePass)
				{
					updated = true;
				}
			}
			
			for(int i = 0; i < m_passedSelectConditions.Count && !updated; i++)
			{
				TutorialStageCondition cond = m_passedSelectConditions[i];
				
				TutorialStageCondition.PassType passType = cond.PassesConditions(controller, container, false);
				
				if(passType == TutorialStageCondition.PassType.CurrentFail  || 
					passType == TutorialStageCondition.PassType.FailsCondition || 
					passType == TutorialStageCondition.PassType.CompleteFail)
				{
					updated = true;
				}
			}
			return updated;
		}	
		
		// if our character has changed camera rotation, do the same check
		internal bool CharacterCameraChanged(CController controller)
		{
			// Re-tests the CamDragXOver and CamDragYOver conditions with the same
			// failed-then-passed order.
			bool updated = false;
			
			TutorialStageContainer container = new TutorialStageContainer(m_signpost);
			for(int i = 0; i < m_failedCameraConditions.Count && !updated; i++)
			{
				TutorialStageCondition cond = m_failedCameraConditions[i];
				
				TutorialStageCondition.PassType passType = cond.PassesConditions(controller, container, false);
				
				if(passType == TutorialStageCondition.PassType.CurrentPass  || 
					passType == TutorialStageCondition.PassType.PassesCondition ||
					passType == TutorialStageCondition.PassType.CompletePass)
				{
					updated = true;
				}
			}
			
			for(int i = 0; i < m_passedCameraConditions.Count && !updated; i++)
			{
				TutorialStageCondition cond = m_passedCameraConditions[i];
				
				TutorialStageCondition.PassType passType = cond.PassesConditions(controller, container, false);
				
				if(passType == TutorialStageCondition.PassType.CurrentFail  || 
					passType == TutorialStageCondition.PassType.FailsCondition || 
					passType == TutorialStageCondition.PassType.CompleteFail)
				{
					updated = true;
				}
			}
			return updated;
		}
	}
}
