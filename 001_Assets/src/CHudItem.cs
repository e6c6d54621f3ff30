/*
 * Identifies a HUD item by icon type, slot number and server ID.
 */
using UnityEngine;
using Assets.Main.HUD;

public class CHudItem
{
	internal ICON_TYPE m_itemType;
	internal int m_slotNum;
	internal int m_serverID;
	
	public CHudItem( ICON_TYPE itemType, int slotNum, int serverID )
	{
		m_itemType = itemType;
		m_slotNum = slotNum;
		m_serverID = serverID;
	}
	
	/// <summary>
	/// Overloads rather than overrides object.Equals, so default-equality collections won't call
	/// it.
	/// </summary>
	public bool Equals( CHudItem item )
	{
		return  m_itemType == item.m_itemType &&
			    m_slotNum == item.m_slotNum &&
			    m_serverID == item.m_serverID;
	}
}
