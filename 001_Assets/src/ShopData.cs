/*
 * Holds the item list for one NPC's shop, along with its shop and NPC IDs and a reply-pending
 * flag; SetUpForShop rebinds the IDs and clears the list before AddItem refills it.
 */
using System.Collections.Generic;
using UnityEngine;


internal class ShopData
{
    
    private List<CItem> m_shopItems = new List<CItem>();
    /// <summary>
    /// Both IDs stay -1 until SetUpForShop is called.
    /// </summary>
    private int m_shopID = -1;
    private int m_npcID = -1;

    private bool m_waitingForReply = false;

    public ShopData()
    {
    }

    internal List<CItem> ShopItems { get { return m_shopItems; } }
    internal int ShopID { get { return m_shopID; } }
    internal int NpcID { get { return m_npcID; } }

    internal bool WaitingForReply
    {
        get { return m_waitingForReply; }
        set { m_waitingForReply = value; }
    }

    internal void EmptyShop()
    {
        m_shopItems.Clear();
    }

    internal void AddItem(CItem newItem)
    {
        m_shopItems.Add(newItem);
    }

    internal void SetUpForShop(int npcID, int shopID)
    {
        m_shopID = shopID;
        m_npcID = npcID;
        EmptyShop();
    }
}
