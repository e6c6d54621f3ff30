/*
 * Records one trade or duel request tied to another character's ID, with an expiry time. The owner
 * passes the current time to expire it and matches requests by character and type.
 */
using UnityEngine;

public class CPendingRequest 
{
	public enum REQUEST_TYPE
	{
		RT_NONE = 0,
		RT_TRADE,
        RT_DUEL
	}
	
	
	internal int m_pendingTargetID; //id of character in question (sender / receiver)
	internal REQUEST_TYPE m_requestType; //act (trade, duel..)
	internal double m_timeToBeDestroyed;
	
	
	public CPendingRequest(int targetID, REQUEST_TYPE requestType, double timeToDestroy)
	{
		m_requestType = requestType;
		m_pendingTargetID = targetID;
		m_timeToBeDestroyed = timeToDestroy;
	}
	
	public bool shouldBeDestroyed(double currentTime)
	{
		// Expiry is strict: at exactly m_timeToBeDestroyed the request is still live.
		if (currentTime > m_timeToBeDestroyed)
		{
			return true;
		}
		return false;
	}
	
	public bool IsRequestFor(int characterID, REQUEST_TYPE type)
	{
		bool output = false;
		if (type == m_requestType && m_pendingTargetID == characterID)
		{
			output = true;
		}
		return output;
	}
}
