/*
 * Evaluates one tutorial stage condition against the live game and player, and reports a PassType
 * graded from a lasting pass to a lasting fail. Each condition carries a type, a float parameter
 * list whose meaning depends on the type, an optional string used as an event name, and an
 * inverted flag. PassesConditions reads game, quest and target state and the player's RecentEvents
 * through the CharacterEvent helpers. It then applies inversion and, when asked, records
 * CurrentPass or CurrentFail in the caller's TutorialStageContainer. TutorialLogicCondition
 * overrides it to combine child conditions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Assets.Engine.Enums;

namespace Assets.Main.Tutorial
{
	internal class TutorialStageCondition
	{
		internal enum ConditionType
		{
			None = 0,
			And = 1,
			Or = 2,
			InZone = 3,
			QuestAvailable = 4,
			OnQuestStage = 5,
			QuestComplete = 6,
			LevelGreaterThan = 7,
			InRangeOfPosition = 11,
			TargetSelected = 12,
			CharacterIsDead = 16,
			StageComplete = 30,
			PlayerIsAttackingTarget = 31,
			HasCastSkill = 32,
			TimeSinceEvent = 33,
			CamDragYOver = 34,
			CamDragXOver = 35,
			OnPage = 36,
			InConversation = 37
		}

		/// <summary>
		/// Ordered from strongest pass (0) to strongest fail (5). Logic conditions compare these
		/// values numerically, and inversion mirrors them: 0 with 5, 1 with 4, 2 with 3.
		/// </summary>
		internal enum PassType
		{
			CompletePass = 0,
			PassesCondition = 1,
			CurrentPass = 2,
			CurrentFail = 3,
			FailsCondition = 4,
			CompleteFail = 5
		}

		internal enum CharacterCheckType
		{
			None = 0,
			SpawnID = 1,
			MobTemplateID = 2
		}
		
		protected bool m_inverted;
		protected DateTime m_paramDate;

		protected TutorialStageCondition.ConditionType m_conditionType;
		protected List<float> m_parameters;
		
		protected int m_conditionID = -1;
		/// <summary>
		/// TimeSinceEvent uses this string as the name of the generic event to look up.
		/// </summary>
		protected string m_conditionString = string.Empty;

		internal TutorialStageCondition(int conditionID, TutorialStageCondition.ConditionType conditionType, bool inverted, List<float> parameters)
		{
			m_conditionType = conditionType;
			m_inverted = inverted;
			m_parameters = parameters;
			
			m_conditionID = conditionID;
		}

		internal bool Inverted
		{
			get
			{
				return m_inverted;
			}
		}

		internal TutorialStageCondition.ConditionType Type
		{
			get
			{
				return m_conditionType;
			}
		}
		
		internal List<float> Parameters
		{
			get
			{
				return m_parameters;
			}
		}
		
		internal int ConditionID
		{
			get
			{
				return m_conditionID;
			}
		}

		internal DateTime ParamDate
		{
			get
			{
				return m_paramDate;
			}
			set
			{
				m_paramDate = value;
			}
		}

		internal string ConditionString
		{
			get
			{
				return m_conditionString;
			}
			set
			{
				m_conditionString = value;
			}
		}

		internal virtual TutorialStageCondition.PassType PassesConditions(CController controller, TutorialStageContainer resultContainer, bool addToResults)
		{
			// A case whose test comes out false without setting a Current result leaves this
			// FailsCondition in place.
			TutorialStageCondition.PassType passType = TutorialStageCondition.PassType.FailsCondition;
			CGame game = controller.m_game;
			CPlayableCharacter player = null;
			
			if (controller.m_game != null)
			{
				player = controller.m_game.GetPlayer();
			}
			switch(m_conditionType)
			{
				case ConditionType.QuestAvailable:
				{
					if (m_parameters.Count > 0)
					{
						int questID = (int)m_parameters[0];
						if (game.m_quests.IsAvailable(questID))
						{
							passType = PassType.PassesCondition;							
						}
					}
					else
					{
						// Too few parameters returns FailsCondition at once, skipping inversion
						// and recording, so even an inverted condition with missing parameters
						// fails.
						return passType;
					}
					break;
				}
				case ConditionType.QuestComplete:
				{
					if (m_parameters.Count > 0)
					{
						int questID = (int)m_parameters[0];
						if (game.m_quests.IsCompleted(questID))
						{
							// Quest completion gives CompletePass, unlike the PassesCondition
							// returned by the availability and stage checks.
							passType = PassType.CompletePass;						
						}
					}
					else
					{
						return passType;
					}
					break;
				}
				case ConditionType.OnQuestStage:
				{
					if (m_parameters.Count > 1)
					{
						int questID = (int)m_parameters[0];
						int stage = (int)m_parameters[1];
						
						if (game.m_quests.IsStageAvailable(questID, stage))
						{
							passType = PassType.PassesCondition;							
						}
					}
					else
					{
						return passType;
					}
					break;
				}
				case ConditionType.LevelGreaterThan:
				{
					if (m_parameters.Count > 0)
					{
						int level = (int)m_parameters[0];
						
						if (player.GetLevel() > level)
						{
							passType = PassType.CompletePass;
						}
					}
					else
					{
						return passType;
					}
					break;
				}
				case ConditionType.InZone:
				{
					if (m_parameters.Count > 0)
					{
						int zoneID = (int) m_parameters[0];
						if (game.m_zone == zoneID)
						{
							passType = PassType.PassesCondition;
						}
					}
					else
					{
						return passType;
					}
					break;
				}
				case ConditionType.InRangeOfPosition:
				{
					if (m_parameters.Count > 3) // need 4 params for distance, x, y, z.
					{
						float radiusSquared = m_parameters[0];
						float x = m_parameters[1];
						float y = m_parameters[2];
						float z = m_parameters[3];
						
						Vector3 testPosition = new Vector3(x,y,z);
						
						// The first parameter is squared so it can be compared with a squared
						// distance without taking a square root. A value of 5 becomes 25, and a
						// squared distance of exactly 25 is not strictly inside, giving
						// CurrentFail.
						radiusSquared *= radiusSquared;
						double distanceSquared = C3DMath.Magnitude2DSquared(player.GetPos() - testPosition);
						if (radiusSquared > distanceSquared)
						{
							// Positional and state checks produce Current results, and only
							// Current results are recorded in the container further down.
							passType = PassType.CurrentPass;
						}
						else
						{
							passType = PassType.CurrentFail;
						}
					}
					else
					{
						return passType;
					}
				}
				break;
				case ConditionType.CharacterIsDead:
				{
					if (player.GetBehaviourState() == CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD)
					{
						passType = PassType.CurrentPass;
					}
					else
					{
						passType = PassType.CurrentFail;
					}
					break;
				}
				case ConditionType.TargetSelected:
				{
					if (m_parameters.Count >  2)
					{
						// The target comes from the player's current selection; with nothing
						// selected the result is CurrentFail.
						CCharacter currentTarget = player.GetCharacterTarget();
						
						if (currentTarget != null)
						{
							// Parameter 0 is the character type, 1 the skill target relation
							// checked by CheckTargetConnection, 2 how the target ID is matched,
							// and the optional 3 the ID itself, defaulting to -1.
							CHARACTER_TYPE characterType = (CHARACTER_TYPE)(int)m_parameters[0];
							CSkillTemplate.SKILL_TARGET targetType = (CSkillTemplate.SKILL_TARGET)(int)m_parameters[1];
							TutorialStageCondition.CharacterCheckType idCheckType = (TutorialStageCondition.CharacterCheckType)(int)m_parameters[2];
							int targetID = -1;
							if (m_parameters.Count > 3)
							{
								targetID = (int)m_parameters[3];
							}
							
							bool targetIDChecksOut = this.TargetPassesIDCheck(currentTarget, idCheckType, targetID);

							if (currentTarget != null && currentTarget.GetCharacterType() == characterType &&
							    CSkillTemplate.CheckTargetConnection(player, currentTarget, targetType) &&
							    targetIDChecksOut)
							{
								passType = PassType.CurrentPass;
							}
							else
							{
								passType = PassType.CurrentFail;
							}
						}
						else
						{
							passType = PassType.CurrentFail;
						}
					}
					else
					{
						return passType;
					}
				}
				break;
				case ConditionType.PlayerIsAttackingTarget:
				{
					if (player.GetCharacterTarget() == player.GetAttackTarget() && player.GetCharacterTarget() != null)
					{
						passType = PassType.CurrentPass;
					}
					else
					{
						passType = PassType.CurrentFail;
					}
					break;
				}
				case ConditionType.HasCastSkill:
				{
					if (m_parameters.Count > 0)
					{
						int skillID = (int)m_parameters[0];
						
						// Any SkillUsed event in RecentEvents for this skill counts; through
						// GetSkillUsed, a negative skill ID accepts any skill.
						CharacterEvent useSkillEvent = CharacterEvent.GetSkillUsed(player.RecentEvents, skillID);
						
	
						if (useSkillEvent != null)
						{
							passType = PassType.CurrentPass;
						}
						else
						{
							passType = PassType.CurrentFail;
						}
					}
					
					
					
					// Unlike most cases, missing parameters do not return early here: passType
					// stays FailsCondition and still goes through inversion and recording.
					break;
				}
				case ConditionType.TimeSinceEvent:
				{
					if (m_parameters.Count > 0)
					{
						// The event is found by the name in m_conditionString; if it is absent,
						// the result stays CurrentFail.
						CharacterEvent timeEvent = CharacterEvent.GetGenericEvent(player.RecentEvents, m_conditionString);
						
						passType = PassType.CurrentFail;
						
						if (timeEvent != null)
						{						
							 double timeSinceEvent = Lidgren.Network.NetTime.Now - timeEvent.ActionedNetTime;
							
							 // Parameter 0 is a threshold in seconds on the network clock. An
							 // event stamped at 100 and checked at 105.5 has 5.5 seconds elapsed,
							 // which passes a threshold of 5. A pass gives PassesCondition, which
							 // is not recorded.
							 if (timeSinceEvent > m_parameters[0])
							{
								passType = PassType.PassesCondition;
							}
						}
					}

					break;
				}
				case ConditionType.CamDragYOver:
				{
					if (m_parameters.Count > 0)
					{
						float vertAmount = m_parameters[0];
						
						CharacterEvent camMoveEvent = CharacterEvent.GetFirstEventOfType(player.RecentEvents, CharacterEvent.EventType.CameraMovement);
						
						// With no camera event the value stays 0, so only a negative threshold can
						// pass. This case reads parameter 1 of the first CameraMovement event,
						// while CamDragXOver reads parameter 0. For example, a threshold of 0.2
						// against a value of 0.5 gives CurrentPass.
						float currentVertValue = 0.0f;
						
						if (camMoveEvent != null)
						{						
							currentVertValue = camMoveEvent.Parameters[1];
						}
			
						if (vertAmount < currentVertValue)
						{
							passType = PassType.CurrentPass;
						}
						else
						{
							passType = PassType.CurrentFail;
						}
					}
					else
					{
						return passType;
					}
					
					break;
				}
				case ConditionType.CamDragXOver:
				{
					if (m_parameters.Count > 0)
					{
						float horzAmount = m_parameters[0];
						
						CharacterEvent camMoveEvent = CharacterEvent.GetFirstEventOfType(player.RecentEvents, CharacterEvent.EventType.CameraMovement);
						
						float currentHorzValue = 0.0f;
						
						if (camMoveEvent != null)
						{						
							 currentHorzValue = camMoveEvent.Parameters[0];
						}
			
						if (horzAmount < currentHorzValue)
						{
							passType = PassType.CurrentPass;
						}
						else
						{
							passType = PassType.CurrentFail;
						}
					}
					else
					{
						return passType;
					}
					break;
				}
				case ConditionType.OnPage:
				{
					if (m_parameters.Count > 0)
					{
						// Parameter 0 is a GameScreen enum value, compared with the game's active
						// screen.
						CGame.GameScreen gameScreen = (CGame.GameScreen)(int)m_parameters[0];
						if (gameScreen == controller.m_game.m_activeScreen)
						{
							passType = PassType.PassesCondition;
						}
					}
					else
					{
						return passType;
					}

					break;
				}
				case ConditionType.InConversation:
				{
					// Passes while the conversation window is showing; a missing HUD or a hidden
					// window leaves FailsCondition.
					if (CGame.ConversationHUD != null && CGame.ConversationHUD.bShowWindow)
					{
						passType = PassType.PassesCondition;
					}
					break;
				}
				default:
				{
					// Types not handled here, including And, Or and StageComplete, return
					// FailsCondition with no inversion or recording.
					return passType;
				}
			}
			if (m_inverted)
			{
				passType = InvertPassType(passType);
			}

			// Only Current results are recorded, one condition per call, flagged true for a pass
			// and false for a fail; lasting passes and fails are only returned.
			if (addToResults)
			{
				if (passType == PassType.CurrentPass)
				{
					List<TutorialStageCondition> passList = new List<TutorialStageCondition>();
					passList.Add(this);
					resultContainer.AddConditions(passList, true);
				}
				else if (passType == PassType.CurrentFail)
				{
					List<TutorialStageCondition> failList = new List<TutorialStageCondition>();
					failList.Add(this);
					resultContainer.AddConditions(failList, false);
				}
			}

			
			return passType;
		}

		/// <summary>
		/// Decides whether the selected target matches targetID. None always matches. SpawnID and
		/// MobTemplateID match only mob targets whose server ID or template number equals targetID,
		/// so any other kind of target fails.
		/// </summary>
		private bool TargetPassesIDCheck(CCharacter currentTarget, TutorialStageCondition.CharacterCheckType checkType, int targetID)
		{
			bool toReturn = false;
			
			switch(checkType)
			{
				case TutorialStageCondition.CharacterCheckType.None:
				{
					toReturn = true;
					break;
				}
				case TutorialStageCondition.CharacterCheckType.SpawnID:
				{
					if (currentTarget.GetCharacterType() == CHARACTER_TYPE.CHARACTER_TYPE_MOB)
					{
						CNonPlayerCharacter mob = (CNonPlayerCharacter)currentTarget;
					
						if (mob != null && mob.m_basicNPC.m_serverID == targetID)
						{
							toReturn = true;
						}
					}
					break;
				}
				case TutorialStageCondition.CharacterCheckType.MobTemplateID:
				{
					if (currentTarget.GetCharacterType() == CHARACTER_TYPE.CHARACTER_TYPE_MOB)
					{
						CNonPlayerCharacter mob = (CNonPlayerCharacter)currentTarget;
					
						if (mob != null && mob.m_basicNPC.m_templateNumber == targetID)
						{
							toReturn = true;
						}
					}
					break;
				}
			}
			
			return toReturn;
		}

		/// <summary>
		/// Maps each PassType to its mirror, for example CurrentPass to CurrentFail and
		/// PassesCondition to FailsCondition; any other value becomes FailsCondition.
		/// </summary>
		internal TutorialStageCondition.PassType InvertPassType(TutorialStageCondition.PassType passType)
		{
			TutorialStageCondition.PassType invertedPassType = PassType.FailsCondition;
			
			switch(passType)
			{
				case PassType.CompleteFail:
				{
					invertedPassType = PassType.CompletePass;
					break;
				}
				case PassType.CurrentFail:
				{
					invertedPassType = PassType.CurrentPass;
					break;
				}
				case PassType.CurrentPass:
				{
					invertedPassType = PassType.CurrentFail;
					break;
				}
				case PassType.FailsCondition:
				{
					invertedPassType = PassType.PassesCondition;
					break;
				}
				case PassType.PassesCondition:
				{
					invertedPassType = PassType.FailsCondition;
					break;
				}
				case PassType.CompletePass:
				{
					invertedPassType = PassType.CompleteFail;
					break;
				}
				default:
				{
					invertedPassType = PassType.FailsCondition;
					break;
				}
			}
			
			return invertedPassType;
		}

	}
}
