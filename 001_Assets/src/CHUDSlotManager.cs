/*
 * Keeps an ordered list of slot sets with a current index, which callers move by direct index or
 * by stepping one set forward or back, clamped at the ends. Sets are created through
 * AddSetWithIDAndCapacity and can be found by index or ID, and CheckSlotsStillValid passes an
 * inventory and the game to every set.
 */
using UnityEngine;
using System.Collections.Generic;

internal class CHUDSlotManager
{
	private List<CSlotSet> m_slotSets = new List<CSlotSet>();
	private int m_currentSetIndex;
	private bool bShowExtraSlots = false;
	private CGame m_game;
	private int m_numExtra;
	
	public CHUDSlotManager( CGame game )
	{
		m_game = game;
		m_numExtra = 0;
		m_currentSetIndex = 0;
	}
	
	internal int NumExtra { get { return m_numExtra; } set { m_numExtra = value; } }
	
	internal void SetCurrentSlotSet( int newSetIndex )
	{
		// Out-of-range indices are ignored and the previous selection stays.
		if( newSetIndex >= 0 && newSetIndex < m_slotSets.Count )
		{
			m_currentSetIndex = newSetIndex;
		}
	}
	
	internal CSlotSet GetCurrentSet()
	{
		if( m_currentSetIndex >= 0 && m_currentSetIndex < m_slotSets.Count )
		{
			return m_slotSets[ m_currentSetIndex ];
		}
		
		return null;
	}
	
	internal int setCount()
	{
		return m_slotSets.Count;
	}
	
	internal CSlotSet nextSet()
	{
		m_currentSetIndex++;
		// No wrap-around: with 3 sets and index 2, nextSet stays on index 2.
		if( m_currentSetIndex >= setCount() )
		{
			m_currentSetIndex = setCount() - 1;
		}
		
		return m_slotSets[ m_currentSetIndex ];
	}
	
	internal CSlotSet previousSet()
	{		
		m_currentSetIndex--;
		
		// Clamped at the first set; stepping back from 0 returns set 0 again.
		if( m_currentSetIndex < 0 )
		{
			m_currentSetIndex = 0;
		}
		
		return m_slotSets[ m_currentSetIndex ];
	}
	
	internal CSlotSet GetSetFromID( int setID )
	{
		for( int i=0; i<m_slotSets.Count; i++ )
		{
			CSlotSet set = m_slotSets[i];
			// Returns the first set with that ID in insertion order; later duplicates are not
			// reachable here.
			if( set.GetSetID() == setID )
			{
				return set;	
			}
		}
		
		return null;
	}
	
	internal CSlotSet AddSetWithIDAndCapacity( int setID, int setCapacity )
	{
		CSlotSet newSet = new CSlotSet( setID  ) ;
		
		m_slotSets.Add( newSet );
		newSet.SetCapacity( setCapacity ); 
		
		return newSet;
	}
	
	internal CSlotSet GetSetFromIndex( int setNum )
	{
		if( setNum >= 0 && setNum < m_slotSets.Count )
		{
			return m_slotSets[ setNum ];
		}
		
		return null;
	}
	
	internal void CheckSlotsStillValid( CInventory inv )
	{
		for( int i=0; i<m_slotSets.Count; i++ )
		{
			CSlotSet set = m_slotSets[i];
			set.CheckSlotsStillValid( inv, m_game );
		}
	}
}
