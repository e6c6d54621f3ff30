/*
 * Combines child conditions with And or Or into one PassType, relying on the enum's numeric order,
 * where lower values are stronger passes. Children are evaluated with addToResults false, so they
 * do not record themselves. Instead, this method collects which children are currently failing or
 * passing and hands both lists to the result container at the end. Condition types other than And
 * and Or return CompleteFail and hand over empty lists.
 */
using System.Collections.Generic;
using Assets.Engine.Enums;
using UnityEngine;

namespace Assets.Main.Tutorial
{
	internal class TutorialLogicCondition : TutorialStageCondition
	{
		private List<TutorialStageCondition> m_internalConditions = new List<TutorialStageCondition>();

		internal TutorialLogicCondition(int conditionID, TutorialStageCondition.ConditionType conditionType, bool inverted, List<float> parameters) : base (conditionID, conditionType, inverted, parameters)
		{

		}

		internal List<TutorialStageCondition> InternalConditions
		{
			get
			{
				return m_internalConditions;
			}
		}

		internal override TutorialStageCondition.PassType PassesConditions(CController controller, TutorialStageContainer resultContainer, bool addToResults)
		{
			TutorialStageCondition.PassType returnType = TutorialStageCondition.PassType.CompleteFail;

			List<TutorialStageCondition> internalFailedConditions = new List<TutorialStageCondition>();
			List<TutorialStageCondition> internalPassedConditions = new List<TutorialStageCondition>();
			
			switch(m_conditionType)
			{
				case ConditionType.Or:
				{
					// Or starts at FailsCondition and stops at the first passing child. Among
					// failures, only CurrentFail lowers the result, so CompleteFail children never
					// change it, and an empty child list yields FailsCondition.
					returnType = PassType.FailsCondition;
					bool conditionSuceeded = false;

					for (int cycle=0; cycle<m_internalConditions.Count && !conditionSuceeded; cycle++)
					{
						TutorialStageCondition condition = m_internalConditions[cycle];
						TutorialStageCondition.PassType type = condition.PassesConditions(controller, resultContainer, false);
						
						switch(type)
						{
							case PassType.CurrentFail:
							{
								if (returnType > TutorialStageCondition.PassType.CurrentFail)
								{
									returnType = type;
								}
								internalFailedConditions.Add(condition);
								break;
							}
							case PassType.FailsCondition:
							{
								if (returnType > TutorialStageCondition.PassType.FailsCondition)
								{
									returnType = type;
								}
								break;
							}
							case PassType.CompleteFail:
							{
								break;
							}							
							case PassType.CurrentPass:
							{
								returnType = type;
								conditionSuceeded = true;
								internalPassedConditions.Add(condition);

								internalFailedConditions.Clear();
								break;
							}
							case PassType.CompletePass:
							case PassType.PassesCondition:
							{
								returnType = type;
								internalFailedConditions.Clear();
								conditionSuceeded = true;
								break;
							}
						}

					}
				break;
				}
				case ConditionType.And:
				{
					// And starts at CompletePass and stops at the first failing child, returning
					// that failure and discarding the passes collected so far; otherwise the
					// result becomes the weakest pass seen. Example: children giving CompletePass,
					// PassesCondition and CurrentPass move the result from 0 to 1 to 2, so it ends
					// as CurrentPass; an empty child list yields CompletePass.
					returnType = PassType.CompletePass;
					bool failEncountered = false;
					
					for (int cycle=0; cycle<m_internalConditions.Count && !failEncountered; cycle++)
					{
						TutorialStageCondition condition = m_internalConditions[cycle];
						TutorialStageCondition.PassType type = condition.PassesConditions(controller, resultContainer, false);
						
						switch(type)
						{
							case PassType.CurrentFail:
							{
								internalFailedConditions.Add(condition);
								internalPassedConditions.Clear();
								failEncountered = true;
								returnType = type;
								break;
							}
							case PassType.FailsCondition:
							case PassType.CompleteFail:
							{
								internalPassedConditions.Clear();
								failEncountered = true;
								returnType = type;
								break;
							}
							case PassType.CurrentPass:
							{
								// Assigned outright because CurrentPass has the highest pass
								// value, and the check below only moves returnType upward, so a
								// later stronger pass leaves CurrentPass in place.
								returnType = PassType.CurrentPass;
								internalPassedConditions.Add(condition);

								break;
							}
							case PassType.PassesCondition:
							case PassType.CompletePass:
							{
								if (returnType < type)
								{
									returnType = type;
								}
								break;
							}
						}
					}
					break;
				}
			}
			
			// Both lists are handed over whatever addToResults is, so a logic condition nested
			// inside another still records its own children.
			resultContainer.AddConditions(internalFailedConditions, false);
			resultContainer.AddConditions(internalPassedConditions, true);
			
			return returnType;

		}
	}
}
