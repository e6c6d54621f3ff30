/*
 * Records the outcome of one kill: the killer, the mob's template and server IDs, and the
 * experience and coins won. Item rewards are appended one at a time after construction.
 */
using UnityEngine;
using System.Collections.Generic;

public class CDeathReport
{
	private int m_killerID;
	private int m_mobTemplateID;
	private int m_mobServerID;
	private int m_expWon;
	private int m_coinsWon;
	List<CItemReward> m_itemRewards = new List<CItemReward>();

	public CDeathReport(int killerID, int mobTemplateID, int mobServerID,  int expWon, int coinsWon)
	{
		// Every field is first reset to -1 and then overwritten by SetUp, so -1 only survives as
		// the default in between.
		NilAllPointers();
		SetUp(killerID, mobTemplateID, mobServerID, expWon, coinsWon);
	}
	private void NilAllPointers()
	{
		m_killerID = -1;
		m_mobTemplateID = -1;
		m_mobServerID = -1;
		m_expWon = -1;
		m_coinsWon = -1;
	}
	private void SetUp(int killerID, int mobTemplateID, int mobServerID,  int expWon, int coinsWon)
	{
		
		m_killerID = killerID;
		m_mobTemplateID = mobTemplateID;
		m_mobServerID = mobServerID;	
		m_expWon = expWon;
		m_coinsWon = coinsWon;
	}
	public void AddRewardItem(int itemTemplateID, int quantity)
	{
		CItemReward reward = new CItemReward(itemTemplateID, quantity);
		m_itemRewards.Add(reward);
	}
	public List<CItemReward> GetItemRewards()
	{
		// Returns the live list rather than a copy, so changes made by callers show up in this
		// report.
		return m_itemRewards;
	}
	
	public int GetKillerID()
	{
		return m_killerID;
	}
	public  int GetMobTemplateID()
	{
		return m_mobTemplateID;
	}
	public int GetMobServerID()
	{
		return m_mobServerID;
	}
	public int GetExpWon()
	{
		return m_expWon;
	}
	public int GetCoinsWon()
	{
		return m_coinsWon;
	}
}
