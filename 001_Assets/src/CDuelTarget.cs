/*
 * Tracks one duel against a target ID and drives the duel HUD labels. Update runs with the server
 * and client times and shows one of three things: the start countdown, the end result, or the
 * remaining time. DuelEnded records the result along with the client time. ReadyToBeDestroyed
 * tells the owner when the duel may be dropped: five seconds after the client-side end, or five
 * seconds after the server end time.
 */
using UnityEngine;

public class CDuelTarget 
{
	/// <summary>
	/// Grace period added in both checks of ReadyToBeDestroyed so the result label stays visible
	/// for a while.
	/// </summary>
	private const int DUEL_COMPLETION_REMAIN_ALIVE_TIME = 5; // seconds
	
	// Enums
	internal enum DUEL_END_CONDITIONS
	{
		DEC_NONE = 0,
		DEC_DRAW,
		DEC_VICTORY,
		DEC_DEFEAT,
		DEC_TIME_OUT,
		DEC_RANGE_OUT,
		DEC_UNKNOWN
	};
	
	private uint m_targetID;
	/// <summary>
	/// Stored as an int and cast back to the enum in Update.
	/// </summary>
	private int m_endCondition;
	
	private string m_targetName;
	
	// Data
	private double m_serverStartTime;
	private double m_serverEndTime;
	private double m_clientDuelEndedTime;
	
	private bool m_hasStarted;
	private bool m_hasEnded;
	
	
	internal CDuelTarget(uint targetID, double serverStartTime, double serverEndTime, CGame game)
	{
		m_targetID = targetID;
		m_endCondition = (int)DUEL_END_CONDITIONS.DEC_NONE;
		
		m_serverStartTime = serverStartTime;
		m_serverEndTime = serverEndTime;
		m_clientDuelEndedTime = 0;
		
		m_hasStarted = false;
		m_hasEnded = false;
		
		if(game != null)
		{
			CBasicPC player = game.getBasicPC((int)targetID);
			// m_targetName stays null when there is no game, no such player, or no name.
			if(player != null && player.m_name != null)
			{
				m_targetName = player.m_name;
			}
		}
	}
	
	internal void DuelEnded(int endCondition, uint characterID, CController controller, double currentTime)
	{
		m_endCondition = endCondition;
		m_hasEnded = true;
		
		m_clientDuelEndedTime = currentTime;
		// Also marks the duel as started, so Update shows the result instead of a countdown even
		// if the start was never seen.
		m_hasStarted = true;
	}
	
	internal bool ReadyToBeDestroyed(double currentTime, CController controller)
	{
		// Example: a duel that ended at client time 100.0 becomes removable once the current time
		// passes 105.0.
		if(m_hasEnded && currentTime > (m_clientDuelEndedTime + DUEL_COMPLETION_REMAIN_ALIVE_TIME))
		{
			return true;
		}
		
		
		// This server-time check applies even when DuelEnded never arrived.
		if(controller.m_networkManager.getServerTime() > (m_serverEndTime + DUEL_COMPLETION_REMAIN_ALIVE_TIME))
		{
			return true;
		}
		
		return false;
	}
	
	internal void Update(CController controller, double serverTime, double currentTime, CPlayableCharacter thePlayer)
	{
		CGame.GameHUD.m_lblCountdownToStart.SetActive(true);
		CGame.GameHUD.m_lblTimer.SetActive(true);
		
		// Both labels are blanked each call before a branch fills in the one it needs.
		CGame.GameHUD.m_lblTimer.GetComponent<UILabel>().text = string.Empty;
		CGame.GameHUD.m_lblCountdownToStart.GetComponent<UILabel>().text = string.Empty;
		
		// The duel counts as started once the target is on the player's hate list; the HUD
		// switches to action mode only on that first change.
		if(!m_hasStarted && thePlayer.IsOnHateList((int) m_targetID))
		{
			m_hasStarted = true;
			CGame.GameHUD.SetHudActionMode();
		}
		
		if(!m_hasStarted)
		{
			double timeTillStart = m_serverStartTime - serverTime;
			string timerString = string.Empty;
			// Above three seconds a text message is shown; otherwise the value is rounded up, so
			// 2.1 seconds displays as "3".
			if(timeTillStart > 3)
			{
				timerString = "Preparing To Duel";
			}
			else
			{
				int timeInSeconds = Mathf.CeilToInt((float)timeTillStart);
				timerString =  string.Empty +timeInSeconds;
			}
			
			CGame.GameHUD.m_lblCountdownToStart.GetComponent<UILabel>().text = timerString;
		}else
			if(m_hasEnded)
			{
				string endStatus = string.Empty;
				// Time-out, range-out, unknown and none all fall through to the generic "Duel
				// Ended".
				switch((DUEL_END_CONDITIONS)m_endCondition)
				{
				case DUEL_END_CONDITIONS.DEC_DRAW:
					endStatus = "Draw!";
					break;
				case DUEL_END_CONDITIONS.DEC_VICTORY:
					endStatus = "Victory!";
					break;
				case DUEL_END_CONDITIONS.DEC_DEFEAT :
					endStatus= "Defeated!";	
					break;
				default:
					endStatus = "Duel Ended";
					break;
				}	

				CGame.GameHUD.m_lblCountdownToStart.GetComponent<UILabel>().text = endStatus;
			}
			else
			{
				// Show remaining time
				double timeTillDuelEnd = m_serverEndTime - serverTime;
				if(timeTillDuelEnd > 0)
				{
					// Example: 125.3 seconds rounds up to 126, which gives 2 minutes and 6 seconds
					// and displays as "2:06". Only seconds get a leading zero.
					int timeInSeconds = Mathf.CeilToInt((float)timeTillDuelEnd);
					int minutes = timeInSeconds / 60;
					int seconds = timeInSeconds % 60;
					
					string secondsString = null;
					string minutesString = null;
					
					if(minutes < 10)
					{
						minutesString = string.Empty + minutes;
					}
					else
					{
						minutesString = string.Empty + minutes;
					}
					
					if(seconds < 10)
					{
						secondsString = "0" + seconds;
					}
					else
					{
						secondsString = string.Empty + seconds;
					}
					
					CGame.GameHUD.m_lblTimer.GetComponent<UILabel>().text = minutesString + ":" + secondsString;
				}
				else
				{
					// After the server end time passes with no result yet, the timer is left
					// blank.
					CGame.GameHUD.m_lblTimer.GetComponent<UILabel>().text = string.Empty;
				}
				
				CGame.GameHUD.m_lblCountdownToStart.GetComponent<UILabel>().text = string.Empty;
			}
	}
}
