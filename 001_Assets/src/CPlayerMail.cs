/*
 * Represents one mail on the client, built either from a server header or from explicit values.
 * The header read fills the ID, sender, subject, gold, flags and days to expiry. ReadExtendedData
 * later adds the message body and the attached items; it loads the item templates in one batch and
 * then links each item to its template. MatchesInfo compares a draft with the details the server
 * echoes back when it checks a send.
 */
using System.Collections.Generic;
using System.Linq;

#region UnityEngine
using UnityEngine;
#endregion

#region Lidgren.Network
using Lidgren.Network;
#endregion


class CPlayerMail {
	int m_mailID;
	string m_senderName;
	int m_senderID;
	string m_subject;
	string m_message;
	bool m_itemsAttached;
	CInventory m_attachedInventory;
	int m_attachedGold;
	int m_daysToExpiry;
	bool m_read;

	internal  CPlayerMail()
	{
		NilAllPointers();
	}

	internal CPlayerMail(NetIncomingMessage buffer)
	{
		NilAllPointers();
		SetUp(buffer);
	}

	/// <summary>
	/// Resets the IDs to -1 and clears the counters, flags and references. m_read is not touched
	/// here and keeps the C# default of false in a new instance.
	/// </summary>
	void NilAllPointers()
	{
		m_mailID = -1;
		m_daysToExpiry = 0;
		m_attachedGold = 0;
		m_senderID = -1;
		m_itemsAttached =false;

		m_senderName = null;
		m_subject = null;
		m_message = null;
		m_attachedInventory = null;
	}


	/// <summary>
	/// The field order must match the server: mail ID, sender ID, sender name, subject, gold, items
	/// byte, read byte, days to expiry. Each flag byte counts as true only when it is exactly 1.
	/// </summary>
	void SetUp(NetIncomingMessage buffer)
	{
		m_mailID = buffer.ReadVariableInt32();
		m_senderID = buffer.ReadVariableInt32();

		string tempName = buffer.ReadString();
		m_senderName = tempName;

		string tempSubject = buffer.ReadString();
		m_subject = tempSubject;

		m_attachedGold = buffer.ReadVariableInt32();
		byte hasItems = buffer.ReadByte();
		m_itemsAttached = hasItems == 1;

		byte isRead = buffer.ReadByte();
		m_read = isRead == 1;

		m_daysToExpiry = buffer.ReadVariableInt32();
	}

	~CPlayerMail()
	{
	}

	/// <summary>
	/// expiryTime is truncated to whole days, so 2.9 becomes 2.
	/// </summary>
	internal void SetUpWithDetails(int mailID, int senderID, string senderName, string subject, string message, bool hasItems, CInventory attachedInventory, int attachedGold, double expiryTime, bool read)
	{
		m_mailID = mailID;
		m_senderID = senderID;
		m_senderName = senderName;
		m_subject = subject;
		m_message = message;
		m_itemsAttached = hasItems;
		m_attachedInventory = attachedInventory;
		m_attachedGold = attachedGold;
		m_daysToExpiry = (int)expiryTime;
		m_read = read;
	}
	internal int GetMailID()
	{
		return m_mailID;
	}

	internal string GetSenderName()
	{
		return m_senderName;
	}
	internal int GetSenderID()
	{
		return m_senderID;
	}

	internal string GetSubject()
	{
		return m_subject;
	}
	internal string GetMessage()
	{
		return m_message;
	}
	internal bool GetItemsAttached()
	{
		return m_itemsAttached;
	}
	internal CInventory GetAttachedInventory()
	{
		return m_attachedInventory;
	}
	internal int GetAttachedGold()
	{
		return m_attachedGold;
	}
	internal int GetDaysToExpiryTime()
	{
		return m_daysToExpiry;
	}

	internal bool GetRead()
	{
		return m_read;
	}

	internal void SetMailID(int newVal)
	{
		m_mailID = newVal;
	}

	internal void SetSenderID(int newVal)
	{
		m_senderID = newVal;
	}

	internal void SetSenderName(string newVal)
	{
		m_senderName = newVal;
	}

	internal void SetSubject(string newVal)
	{
		m_subject = newVal;
	}

	internal void SetMessage(string newVal)
	{
		m_message = newVal;
	}

	internal void SetItemsAttached(bool newVal)
	{
		m_itemsAttached = newVal;
	}

	internal void SetAttachedInventory(CInventory newVal)
	{
		m_attachedInventory = newVal;
	}

	internal void SetAttachedGold(int newVal)
	{
		m_attachedGold = newVal;
	}

	internal void SetDaysToExpiryTime(int newVal)
	{
		m_daysToExpiry = newVal;
	}

	internal void ReadExtendedData(NetIncomingMessage buffer, CItemManager itemManager)
	{
		string tempMessage = buffer.ReadString();

		m_message = tempMessage;
		// The inventory is created on first use. Later calls reuse it, and ReadAttachedItems
		// empties it first.
		if ( m_attachedInventory == null)
		{
			m_attachedInventory = new CInventory();
		}
		ReadAttachedItems(buffer, m_attachedInventory, itemManager);
	}

	protected void ReadAttachedItems(NetIncomingMessage buffer, CInventory attachedInvent, CItemManager itemManager)
	{
		if (attachedInvent != null)
		{
			attachedInvent.clearInventoryItems();
		}

		int itemCount = buffer.ReadVariableInt32();

		//We're going to kick off loads, lets build a list to fetch.
		//This stores item instead IDs and template IDs so we don't actually need to pull the items later.
		Dictionary<int,int> ItemIDListToFetch = new Dictionary<int, int>();

		for (int itemNo = 0; itemNo < itemCount; itemNo++)
		{
			// Each item arrives as server ID, template ID, count, bound byte and charges. All five
			// fields are read even without an inventory, which keeps the buffer aligned.
			int itemServerID = buffer.ReadVariableInt32();
			int itemTemplateID = buffer.ReadVariableInt32();
			int itemCount1 = buffer.ReadVariableInt32();
			byte isBound = buffer.ReadByte();
			int charges = buffer.ReadVariableInt32();

			if (attachedInvent != null)
			{
				// Keys are server IDs, so a server ID repeated in one message makes Dictionary.Add
				// throw an ArgumentException.
				ItemIDListToFetch.Add(itemServerID,itemTemplateID);

				bool bound = (isBound==1);

				// Items start with no template; it is attached after the batch load below.
				CItem newItem = new CItem(null, itemServerID, itemCount1);
				newItem.m_bound = bound;
				newItem.m_remainingCharges = charges;

				attachedInvent.addToInventory(newItem);
			}
		}

		List<int> itemTemplateIDs = new List<int>(ItemIDListToFetch.Values.ToList());

		// Every template ID is requested in this one call before any template is looked up.
		itemManager.LoadItemTemplateList(itemTemplateIDs, false);

		// This loop covers only the items added above, so when attachedInvent is null the
		// dictionary is empty and attachedInvent is never dereferenced.
		for (int itemNo = 0; itemNo < ItemIDListToFetch.Keys.Count; itemNo++)
		{
			KeyValuePair<int,int> item = ItemIDListToFetch.ElementAt(itemNo);

			CItemTemplate template = itemManager.GetItemTemplateForID(item.Value);

			//Get the item
			if (attachedInvent.getItemFromServerID(item.Key) != null)
			{
				attachedInvent.getItemFromServerID(item.Key).SetItemTemplate(template);
			}
		}
	}
	/// <summary>
	/// Every check must pass: message length, gold, item count, and m_senderName equal to the
	/// recipient argument. For example, message "Hi" with messageLen 2, gold 0 and no inventory
	/// against attachedItems 0 matches only if the names are equal. A null message or a null name
	/// never matches.
	/// </summary>
	internal bool MatchesInfo(string recipient, int messageLen,int attachedGold,int attachedItems)
	{
		bool matches = true;
		if (m_message == null || m_message.Length != messageLen)
		{
			matches = false;
		}

		if (m_attachedGold != attachedGold)
		{
			matches = false;
		}

		int itemsCount = 0;
		CInventory pInvent = m_attachedInventory;
		if ( pInvent != null)
		{
			itemsCount = pInvent.m_InventoryItems.Count;
		}
		if(itemsCount != attachedItems)
		{
			matches = false;
		}

		if ( m_senderName == null || recipient == null)
		{
			matches = false;
		}
		else
		{
			if ( m_senderName != recipient)
			{
				matches = false;
			}
		}

		return matches;
	}
};
