/*
 * Loads one tutorial stage's conditions and actions from the tutorial_conditions and
 * tutorial_actions tables, filtered by the tutorial and stage ids given to the constructor, and
 * keeps them for evaluation and replay. ReadAllConditionsFromDatabase builds a tree. And/Or rows
 * hold their child ids in their params and are linked to those children after every row is read,
 * and the row whose id equals the base condition id becomes the root. TestConditions evaluates
 * only that root into a fresh TutorialStageContainer, so it gives a useful result only after the
 * condition load. TakeAction and UndoActions run the action list in stored order and do nothing
 * until ReadAllActionsFromDatabase has filled it.
 */
using System;
using System.Collections.Generic;
using Community.CsharpSqlite;

namespace Assets.Main.Tutorial
{
	// class for an individual stage in the Tutorial.  This is kept around to "undo" actions 
	// taken if a stage before it is undone ("out of order skil"), 
	//  and also identifies conditions for starting and skipping stages
	internal class TutorialStage 
	{
		/// <summary>
		/// Root of the condition tree. It stays null when no loaded row has the base condition id,
		/// and TestConditions then leaves the container at its default pass level.
		/// </summary>
		internal TutorialStageCondition m_baseCondition = null;
		
		internal List<TutorialAction> m_actions = new List<TutorialAction>();
		
		/// <summary>
		/// Matched against tutorial_condition_id while the conditions load, to pick the root.
		/// </summary>
		private int m_baseConditionID = -1;
		/// <summary>
		/// Set from the constructor's signpostID argument and used as tutorial_id in both queries
		/// and in each TutorialAction built here.
		/// </summary>
		private int m_tutorialtID = -1;
		private int m_stageID = -1;
		
		private int m_quantity = -1;
		
		private bool m_canStart = false;
		private bool m_canSkipTo = false;

		private bool m_complete = false;		
		
		internal TutorialStage(int signpostID, int baseConditionID, int stageID, bool canStart, bool canSkip)
		{
			m_baseConditionID = baseConditionID;
			m_tutorialtID = signpostID;
			m_stageID = stageID;
			m_canSkipTo = canSkip;
			m_canStart = canStart;
		}
		
		internal int StageID
		{
			get
			{
				return m_stageID;
			}
		}
		
		internal int SignpostID
		{
			get
			{
				return m_tutorialtID;
			}
		}
		
		internal List<TutorialAction> Actions
		{
			get
			{
				return m_actions;
			}
		}
		
		internal int Quantity
		{
			get
			{
				return m_quantity;
			}
		}
		
		internal bool CanStart
		{
			get
			{
				return m_canStart;
			}
			set
			{
				m_canStart = value;
			}
		}
		
		internal bool CanSkipTo
		{
			get
			{
				return m_canSkipTo;
			}
			set
			{
				m_canSkipTo = value;
			}
		}
		
		internal bool Complete
		{
			get
			{
				return m_complete;
			}
			set
			{
				m_complete = value;
			}
		}
		
		// read all of the conditions for this tutorial
		internal void ReadAllConditionsFromDatabase(SQLiteDB db)
		{
			// Holds every row read, including logic rows, so that children can be found by id
			// after the loop. logicConditionCache holds only the And/Or rows that still need
			// linking.
			List<TutorialStageCondition> tempConditionCache = new List<TutorialStageCondition>();
			List<TutorialLogicCondition> logicConditionCache = new List<TutorialLogicCondition>();
			
			SQLiteQuery query = new SQLiteQuery(db, "select * from tutorial_conditions where tutorial_id = " + m_tutorialtID + " and tutorial_stage_id =" + m_stageID);
			while (query.Step())
			{
				int conditionID = query.GetInteger("tutorial_condition_id");
				bool inverted = query.GetInteger("inverted") == 1;
				string paramsString = query.GetString("params");
				string conditionString = query.GetString("condition_string");
				
				// Taken once per row, and TimeSinceEvent conditions are stamped with it as their
				// ParamDate, so their reference time is the moment this stage's conditions were
				// loaded.
				DateTime dateTime = DateTime.Now;
				
				TutorialStageCondition.ConditionType type = (TutorialStageCondition.ConditionType)query.GetInteger("condition_type_id");
				
				List<float> parametersList = new List<float>();
				// Params are semicolon-separated floats read with the invariant culture. Empty
				// entries are dropped and unparsable ones are skipped silently, so "3;x;;5" yields
				// [3, 5].
				string[] paramsStrings = paramsString.Split(new char[]{';'}, StringSplitOptions.RemoveEmptyEntries);
				
				for(int i = 0; i < paramsStrings.Length; i++)
				{
					float ret = 0;
					if(float.TryParse(paramsStrings[i], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out ret))
					{
						parametersList.Add(ret);
					}
				}

				TutorialStageCondition condition = null;
				
				if(type == TutorialStageCondition.ConditionType.And || 
					type == TutorialStageCondition.ConditionType.Or)
				{
					TutorialLogicCondition logicCondition = new TutorialLogicCondition(conditionID, type, inverted, parametersList);
					logicConditionCache.Add(logicCondition);
					condition = logicCondition;
				}
				else
				{
					condition = new TutorialStageCondition(conditionID, type, inverted, parametersList);

					if(type == TutorialStageCondition.ConditionType.TimeSinceEvent)
					{
						condition.ParamDate = dateTime;
					}
				}
				condition.ConditionString = conditionString;
				tempConditionCache.Add(condition);
				// If several rows share the base id, the last one read becomes the root.
				if(conditionID == m_baseConditionID)
				{
					m_baseCondition = condition;
				}
			}
			query.Release();
			
			
			// first link all the child conditions to the logic conditions in the list
			for(int i = 0; i < logicConditionCache.Count; i++)
			{
				TutorialLogicCondition logicCondition = logicConditionCache[i];
				
				// go through the paramaters of the condition, which contains the ids of the child conditions
				for(int j = 0; j < logicCondition.Parameters.Count; j++)
				{
					float condID = logicCondition.Parameters[j];
					
					// find the condition with that id, and add it to the list
					TutorialStageCondition condition = null;
					// This is a linear search that stops at the first match, so with duplicate ids
					// the earliest row read becomes the child.
					for(int k = 0; k < tempConditionCache.Count && condition == null; k++)
					{
						TutorialStageCondition cond = tempConditionCache[k];
						if(cond.ConditionID == condID)
						{
							condition = cond;
						}
					}
					
					if(condition != null)
					{
						logicCondition.InternalConditions.Add(condition);
					}
				}
				
			}
		}
		
		// read all actions into the structure for fast processing
		internal void ReadAllActionsFromDatabase(SQLiteDB db)
		{
			// The list is replaced rather than appended to, so calling this again reloads the
			// actions.
			m_actions = new List<TutorialAction>();
			SQLiteQuery query = new SQLiteQuery(db, "select * from tutorial_actions where tutorial_id = " + m_tutorialtID + " and tutorial_stage_id =" + m_stageID);
			while (query.Step())
			{
				int actionID = query.GetInteger("tutorial_action_id");
				string paramsString = query.GetString("params");
				TutorialAction.Type type = (TutorialAction.Type)query.GetInteger("action_type_id");
				string actionString = query.GetString("message");

				List<float> parametersList = new List<float>();
				// The params use the same semicolon format as condition params, but float.Parse
				// throws on a malformed entry instead of skipping it.
				string[] paramsStrings = paramsString.Split(new char[]{';'}, StringSplitOptions.RemoveEmptyEntries);
				
				for(int i = 0; i < paramsStrings.Length; i++)
				{
					float ret = float.Parse(paramsStrings[i], System.Globalization.CultureInfo.InvariantCulture);
					parametersList.Add(ret);
				}
				
				TutorialAction condition = new TutorialAction(m_tutorialtID, m_stageID, actionID, type, parametersList, actionString);
				m_actions.Add(condition);
			}
			query.Release();
		}
		
		// test the conditions and return a container with the state they are in
		internal TutorialStageContainer TestConditions(CController controller)
		{
			// A new container is made per call, so results from earlier tests are not carried
			// over. With no root, PassLevel stays at the container's default of FailsCondition.
			TutorialStageContainer container = new TutorialStageContainer(this);
			
			if(m_baseCondition != null)
			{
				TutorialStageCondition.PassType passesTutorial = m_baseCondition.PassesConditions(controller, container, true);
				container.PassLevel = passesTutorial;	
			}
			
			return container;
		}
		
		// undo the actions as though this tutorial stage didnt exist
		internal void UndoActions(CController controller)
		{
			// Actions are undone in the same forward order TakeAction runs them, not in reverse.
			for(int i = 0; i < m_actions.Count; i++)
			{
				TutorialAction action = m_actions[i];
				action.UndoAction(controller);
			}
		}		
		
		// take this stage's actions
		internal void TakeAction(CController controller, Tutorial signpostManager)
		{
			CUtilities.logDebug("TutorialID: " + m_tutorialtID + ", stageID: " + m_stageID);
			
			for(int i = 0; i < m_actions.Count; i++)
			{
				TutorialAction action = m_actions[i];
				action.TakeAction(controller);
			}
		}
	}
}
