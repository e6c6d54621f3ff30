/*
 * Sends item shop and platinum receipt requests and decodes the server's item shop replies. Shop
 * messages are NetworkCommandType.ItemShop messages whose first field is an ITEM_SHOP_MESSAGE
 * subtype. processItemShopMessage routes each incoming subtype to the shop list reader, the
 * purchase reader or the mystery chest popup. A shop reply is handled in a fixed order: read the
 * status, empty the UI, read every entry while collecting stock-to-template pairs, ask the item
 * manager for those templates, link each item to its template, then refresh the display. The
 * command status on the network manager is written only at the end of that path or on the Unknown
 * early exit.
 */
using System;
using System.Collections.Generic;
using Lidgren.Network;
using System.Linq;
using Assets.Engine.Enums;

class CH_ItemShopNetworkHandler
{
    private CController m_controller;
    private NetworkManager m_networkManager;


    internal CH_ItemShopNetworkHandler(CController controller, NetworkManager networkManager)
    {
        m_controller = controller;
        m_networkManager = networkManager;
        
    }

    /// <summary>
    /// The numeric values are the wire values, 0 through 4 in declaration order, so reordering
    /// members changes the protocol.
    /// </summary>
    private enum ITEM_SHOP_MESSAGE
    {
        ITM_REQUEST_SHOP = 0,
        ITM_SHOP_REPLY,
        ITM_BUY_ITEM_REQUEST,
        ITM_BUY_ITEM_REPLY,
        ITM_OPEN_ITEM_SHOP_MYSTERY_CHEST,
    }
    //
    // FUNCTIONS :
    //
    #region FUNCTIONS

	internal void sendItemShopRequest()
	{
		NetOutgoingMessage buffer = m_networkManager.createMessage(NetworkCommandType.ItemShop);
        buffer.WriteVariableInt32((int)ITEM_SHOP_MESSAGE.ITM_REQUEST_SHOP);
		m_networkManager.m_client.SendMessage(buffer, NetDeliveryMethod.ReliableOrdered);
        buffer = null;
	}

	internal void requestBuyItemShopItem(int stockID, int number)
	{
		NetOutgoingMessage buffer = m_networkManager.createMessage(NetworkCommandType.ItemShop);
        buffer.WriteVariableInt32((int)ITEM_SHOP_MESSAGE.ITM_BUY_ITEM_REQUEST);
		// The stock ID goes first, then the quantity.
		buffer.WriteVariableInt32(stockID);
		buffer.WriteVariableInt32(number);
		m_networkManager.m_client.SendMessage(buffer, NetDeliveryMethod.ReliableOrdered);
        buffer = null;
	}

	internal void processItemShopMessage(NetIncomingMessage buffer)
	{
		int messageType = buffer.ReadVariableInt32();
		switch (messageType)
		{
				case (int)ITEM_SHOP_MESSAGE.ITM_SHOP_REPLY: processItemShopReply(buffer); break;
				case (int)ITEM_SHOP_MESSAGE.ITM_BUY_ITEM_REPLY: processItemShopPurchase(buffer); break;
				case (int)ITEM_SHOP_MESSAGE.ITM_OPEN_ITEM_SHOP_MYSTERY_CHEST: processOpenItemShop(); break;
				// Request subtypes and unknown values are ignored, and the rest of the buffer is
				// left unread.
				default:
				break;
		}
	}

    private void processOpenItemShop()
    {
        if (CGame.Instance != null)
        {
            // The player's server character ID is passed as the popup's integer argument.
            m_controller.AddConfirmPopup(string.Empty, PopupDataContainer.POPUP_TYPE.POPUP_MYSTERY_CHEST_ITEM_SHOP, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, (int)CGame.Instance.GetPlayer().CharacterData.m_ServerCharacter_id, 30, -1, 1);
        }
    }

	internal void processItemShopReply(NetIncomingMessage buffer)
	{
		//get the CItemShop
		CUI_ItemShop itemShopUI = null;
		if (CGame.Instance != null)
		{
			itemShopUI = CGame.Instance.m_UI_ItemShop;
		}
		// The status is a single byte.
		NetworkCommandStatus errorCode = (NetworkCommandStatus)buffer.ReadByte();
		if (errorCode == NetworkCommandStatus.Unknown)
		{
			// On Unknown, the method stores the status, switches to the Game screen and returns
			// before the item count is read, so the shop UI is not emptied.
			m_networkManager.m_currentCommandStatus = errorCode;
            if (CGame.Instance != null)
            {
                CGame.Instance.setNextScreen(CGame.GameScreen.Game);
            }
			return;
		}
		int itemCount = buffer.ReadVariableInt32();
		if (itemShopUI != null)
		{
			// The shop is emptied before entries are added, so repeated replies do not pile up.
			itemShopUI.emptyShop();
		}
		CItemManager masterItemManager = null;
		if (m_controller != null)
		{
            masterItemManager = m_controller.m_masterItemsManager;
		}
		//get the list of item references
		Dictionary<int, int> stockItemRefs = new Dictionary<int, int>();
		// Each entry has seven fields in this order: stock ID, template ref, cost, number, name,
		// icon and type.
		for (int index = 0; index < itemCount; index++)
		{
			//note: the server lists uses ServerID as the index for the itemShop
			int stockID = buffer.ReadVariableInt32();
			int itemTemplateRef = buffer.ReadVariableInt32();
			// A duplicate stockID in one reply makes Dictionary.Add throw ArgumentException, which
			// stops the read partway.
			stockItemRefs.Add(stockID, itemTemplateRef);
			int platinumCost = buffer.ReadVariableInt32();
			int number = buffer.ReadVariableInt32();
			string itemName = buffer.ReadString();
			string iconRef = buffer.ReadString();
            Int32 itemType = buffer.ReadVariableInt32();
			if (masterItemManager != null && itemShopUI!=null)
			{
				// An entry is shown only when both the item manager and the shop UI exist, but it
				// is still read so the buffer stays aligned.
				itemShopUI.AddItem(stockID, -1, platinumCost, number, itemName, iconRef, itemType);
			}
		}
		//ask for the downloading of the specific item templates
		List<int> templatesToGet = new List<int>(stockItemRefs.Values.ToList());
		m_controller.m_masterItemsManager.LoadItemTemplateList(templatesToGet, true);
		//now add the templates to the 
        for (int index = 0; index < stockItemRefs.Count; index++)
        {
            // Each stock ID is linked to its template only after LoadItemTemplateList has been
            // called for the whole list.
            KeyValuePair<int, int> thisStockAndTemplate = stockItemRefs.ElementAt(index);
            if(itemShopUI!=null)
                itemShopUI.SetItemsItemTemplate(thisStockAndTemplate.Key, thisStockAndTemplate.Value);
        }
		//refresh the item shop display 
		if (masterItemManager != null && itemShopUI!=null)
		{
			itemShopUI.ShopDataReceived();
		}
		// On the normal path, the status is published only after the UI has been filled.
		m_networkManager.m_currentCommandStatus = errorCode;
	}

	internal void processItemShopPurchase(NetIncomingMessage buffer)
	{
		// Reply layout: status byte, item name, new platinum, then an inventory section that is
		// present only when the status is Accepted.
		NetworkCommandStatus currentCommandStatus = (NetworkCommandStatus)buffer.ReadByte();
		string itemName = buffer.ReadString();
        
		int newPlatinum = buffer.ReadVariableInt32();
		if (currentCommandStatus == NetworkCommandStatus.Accepted)
		{
			//get the new inventory
			if (CGame.Instance != null)
			{
				// Without a game instance, the inventory is read with a null target.
				m_networkManager.readInventoryWithMoney(buffer, CGame.Instance.m_playersInvent);
			}
			else
			{
				m_networkManager.readInventoryWithMoney(buffer, null);
			}
		}
		//tell the player what he has bought
		if (itemName != null)
		{
			if(CGame.Instance!=null)
			{
				CGame.Instance.AddLine(itemName, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM);
				
					if(CGame.Instance.GetPlayer() !=null)
					{
						CGame.Instance.GetPlayer().SetPlatinum(newPlatinum);
						if(CGame.Instance.m_UI_ItemShop !=null)
							CGame.Instance.m_UI_ItemShop.layout ();
					}
			}
		}
	}
    #endregion

    internal void RequestVerifyPlatinumPurchase(string productIdentifier, string transactionId, string purchaseDateTime)
    {
        // Google Play receipt fields: product, transaction and purchase date strings.
        NetOutgoingMessage buffer = m_networkManager.createMessage(NetworkCommandType.PlatinumReceiptGooglePlay);
        buffer.Write(productIdentifier);
        buffer.Write(transactionId);
        buffer.Write(purchaseDateTime);
        m_networkManager.m_client.SendMessage(buffer, NetDeliveryMethod.ReliableOrdered);
        buffer = null;
    }

    internal void RequestProcessPlatinumPurchase(string productIdentifier, string transactionIdentifier, string base64EncodedTransactionReceipt)
    {
        NetOutgoingMessage buffer = m_networkManager.createMessage(NetworkCommandType.PlatinumReceipt);
        buffer.Write(productIdentifier);
        buffer.Write(transactionIdentifier);
        buffer.Write(base64EncodedTransactionReceipt);
        // A fourth field holds the local time in the current culture's format;
        // RequestVerifyPlatinumPurchase sends no such field.
        buffer.Write(DateTime.Now.ToString());
        m_networkManager.m_client.SendMessage(buffer, NetDeliveryMethod.ReliableOrdered);
        buffer = null;
    }
}
