/*
 * Records timestamped player events (quest and stage completion, deaths, skill use, named generic
 * events, camera movement), each with a float parameter list, and runs static queries over a list
 * the caller owns. The stage conditions pass the player's RecentEvents list to these helpers. The
 * lookups return the first matching event in list order, or null. GetNumDeathsForTime counts
 * deaths inside a time window, and ClearEventsOfType removes entries. The class keeps no list of
 * its own, so the caller decides the list's order and how long it lives.
 */
using System;
using System.Collections.Generic;
using Lidgren.Network;

namespace Assets.Main.Tutorial
{
	internal class CharacterEvent
	{
		internal enum EventType
		{
			None = 0,
			QuestComplete = 1,
			QuestStageComplete = 2,
			CharacterDied = 3,
			SkillUsed = 4,
			Generic = 5,
			CameraMovement = 6
		}
		
		/// <summary>
		/// Set once, when the event is constructed, from the network clock in seconds; the
		/// time-based queries compare against this value.
		/// </summary>
		private double m_actionedTime = NetTime.Now;
		private EventType m_eventType;
		private List<float> m_parameters;
		private string m_name = string.Empty;
		
		internal CharacterEvent(EventType eventType, List<float> parameters)
		{
			// The caller's list is kept by reference, so later changes to that list show through
			// Parameters.
			m_parameters = parameters;
			m_eventType = eventType;
		}

		internal double ActionedNetTime
		{
			get
			{
				return m_actionedTime;
			}
		}
		
		internal EventType Type
		{
			get
			{
				return m_eventType;
			}
		}

		internal List<float> Parameters
		{
			get
			{
				return m_parameters;
			}
		}

		internal string Name
		{
			get
			{
				return m_name;
			}
			set
			{
				m_name = value;
			}
		}

		internal static CharacterEvent GetQuestComplete(List<CharacterEvent> eventList, int questID)
		{
			CharacterEvent toReturn = null;
			
			for (int cycle=0; cycle<eventList.Count && toReturn == null; cycle++)
			{
				CharacterEvent eventTest = eventList[cycle];
				if (eventTest.m_eventType == CharacterEvent.EventType.QuestComplete)
				{
					// Events with no parameters are skipped rather than indexed out of range; the
					// float-to-int cast truncates, so both 12.0 and 12.7 match questID 12.
					if (eventTest.m_parameters.Count > 0 && (int)eventTest.m_parameters[0] == questID)
					{
						toReturn = eventTest;
					}
				}
			}
			
			return toReturn;
		}

		internal static CharacterEvent GetQuestStageComplete(List<CharacterEvent> eventList, int questID, int stageID)
		{
			CharacterEvent toReturn = null;
			
			for (int cycle=0; cycle<eventList.Count && toReturn == null; cycle++)
			{
				CharacterEvent eventTest = eventList[cycle];
				if (eventTest.m_eventType == CharacterEvent.EventType.QuestStageComplete)
				{
					if (eventTest.m_parameters.Count > 1 && (int)eventTest.m_parameters[0] == questID && (int)eventTest.m_parameters[1] == stageID)
					{
						toReturn = eventTest;
					}
				}
			}
			
			return toReturn;
		}

		internal static int GetNumDeathsForTime(List<CharacterEvent> eventList, float timeInSeconds)
		{
			bool eventTooOld = false;
			// This is the cutoff time: with timeInSeconds 10 and NetTime.Now 100, only events
			// stamped after 90 are counted.
			double currentTime = NetTime.Now - (double)timeInSeconds;
			
			int numDeaths = 0;
			
			// Scanning stops at the first event stamped at or before the cutoff, so the count
			// covers the whole window only when the list runs newest first; for example, deaths at
			// 98 and 89 with a cutoff of 90 give 1.
			for (int cycle=0; cycle<eventList.Count && !eventTooOld; cycle++)
			{
				CharacterEvent eventTest = eventList[cycle];
				
				if (eventTest.m_actionedTime > currentTime)
				{
					if (eventTest.m_eventType == CharacterEvent.EventType.CharacterDied)
					{
						numDeaths++;
					}
				}
				else
				{
					eventTooOld = true;
				}
			}
			
			return numDeaths;

		}

		internal static CharacterEvent GetSkillUsed(List<CharacterEvent> eventList, int skillID)
		{
			CharacterEvent toReturn = null;
			
			for (int cycle=0; cycle<eventList.Count && toReturn == null; cycle++)
			{
				CharacterEvent eventTest = eventList[cycle];
				if (eventTest.m_eventType == CharacterEvent.EventType.SkillUsed)
				{
					if (eventTest.m_parameters.Count > 0)
					{
						// A negative skillID works as a wildcard: any SkillUsed event with at
						// least one parameter matches.
						if (skillID < 0 || (int)eventTest.m_parameters[0] == skillID)
						{
							toReturn = eventTest;
						}
					}
				}
			}
			
			return toReturn;
		}

		internal static CharacterEvent GetGenericEvent(List<CharacterEvent> eventList, string eventName)
		{
			CharacterEvent toReturn = null;
			
			for (int cycle=0; cycle<eventList.Count && toReturn == null; cycle++)
			{
				CharacterEvent eventTest = eventList[cycle];
				if (eventTest.m_eventType == CharacterEvent.EventType.Generic)
				{
					if (eventTest.Name == eventName)
					{
						toReturn = eventTest;
					}
				}
			}
			
			return toReturn;
		}

		internal static CharacterEvent GetFirstEventOfType(List<CharacterEvent> eventList, CharacterEvent.EventType eventType)
		{
			CharacterEvent toReturn = null;
			
			for (int cycle=0; cycle<eventList.Count && toReturn == null; cycle++)
			{
				CharacterEvent eventTest = eventList[cycle];
				if (eventTest.m_eventType == eventType)
				{

					toReturn = eventTest;
					
				}
			}
			
			return toReturn;
		}

		internal static void ClearEventsOfType(List<CharacterEvent> eventList, CharacterEvent.EventType eventType, string name)
		{
			// Walking backwards stops a removal from shifting entries not yet visited; the name
			// filter applies only to Generic events, so every event of any other matching type is
			// removed.
			for (int cycle=eventList.Count - 1; cycle>=0; cycle--)
			{
				CharacterEvent eventTest = eventList[cycle];
				if (eventTest.m_eventType == eventType)
				{
					if (eventType != CharacterEvent.EventType.Generic || eventTest.Name == name)
					{
						eventList.Remove(eventTest);	
					}
				}
			}
		}

	}
}
