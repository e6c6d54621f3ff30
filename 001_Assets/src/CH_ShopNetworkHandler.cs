/*
 * Client side of NPC shop traffic: opening a shop, buying and selling. Each outgoing request
 * writes the NPC and shop ids and then the inventory's distinct template list, and SendShopRequest
 * also sets WaitingForReply on the ShopData until ProcessShopRequestReply clears it. The reply
 * handler refreshes the player's inventory and money, rebuilds CGame.Instance.CurrentShopData from
 * the listed items, loads their templates in one batch, applies prices, drops items without a sell
 * price, and lays out the shop page if one exists.
 */
using System.Collections.Generic;
using UnityEngine;
using Lidgren.Network;
using Assets.Engine.Enums;

	internal class CH_ShopNetworkHandler
	{
		private CController m_controller;
		private NetworkManager m_networkManager;

		internal CH_ShopNetworkHandler( CController controller, NetworkManager networkManager )
		{
			m_controller = controller;
			m_networkManager = networkManager;
		}

		//request a shop. this doesn't take a message buffer, it just sends an entire request along with the 
		//shop and npc id.
		
		internal void SendShopRequest( ShopData shopData  )
		{
			CUtilities.logDebug( "SendShopRequest" );

			if (CGame.Instance == null)
			{
				CUtilities.logDebug("Attempt To Send ShopRequest with no game");
				return;
			}

			// RequestShop carries no sub-type varint: just npc id, shop id, then the template
			// list.
			NetOutgoingMessage buffer = m_networkManager.createMessage(NetworkCommandType.RequestShop);

			buffer.WriteVariableInt32(shopData.NpcID);
			buffer.WriteVariableInt32(shopData.ShopID);

			CGame.Instance.m_playersInvent.writeDistinctTemplateList(buffer);

			m_networkManager.m_client.SendMessage(buffer, NetDeliveryMethod.ReliableOrdered);
			shopData.WaitingForReply = true;
		}

		internal void ProcessShopRequestReply( NetIncomingMessage buffer )
		{
			CUtilities.logDebug( "ProcessShopRequestReply" );



		    ShopPage shop = null;
			ShopData thisShopData = null;

			// The status byte comes first and is read before the game check; a non-Ok status is
			// followed by an error string.
			NetworkCommandStatus stat = (NetworkCommandStatus)buffer.ReadByte();

			if (CGame.Instance == null)
			{
				return;
			}

			thisShopData = CGame.Instance.CurrentShopData;

			shop = CGame.Instance.m_UI_Shop;
			if (stat != NetworkCommandStatus.Ok)
			{
				string s = buffer.ReadString();   
				CUtilities.logDebug( "ProcessShopRequestReply errorString:" + s );
				// Only the exact string "shop not found" leaves the shop for the game screen;
				// other errors go to chat and the rest of the reply is still parsed.
				if (s == "shop not found")
				{
					CGame.Instance.setNextScreen(CGame.GameScreen.Game);
					return;
				}
				CGame.Instance.AddLine( s, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, -1, false );
			}

			

            CInventory inventory = CGame.Instance.m_playersInvent;
            // Inventory and money come before the shop item list in the reply.
            m_networkManager.readInventoryWithMoney(buffer, inventory);
			
			thisShopData.EmptyShop();

			int numItemsInShop = buffer.ReadVariableInt32();
			CItemManager itemManager = m_controller.m_masterItemsManager;
			List<int> neededItems = new List<int>();

			for (int i = 0; i < numItemsInShop; i++)
			{
				int itemID = buffer.ReadVariableInt32();
				int templateID = buffer.ReadVariableInt32();
				int quant = buffer.ReadVariableInt32();

				// One template id is added per shop item in the same order, so index i of the
				// saved copy pairs with the i-th item added.
				neededItems.Add(templateID);

				// Items start without a template; it is attached after the batch load below.
				CItem item = new CItem( null, itemID, quant );
				thisShopData.AddItem( item );

			}
			
			// The copy drives the pairing loop, so it does not depend on what LoadItemTemplateList
			// does with the list it is given.
			List<int> savedNeededItems = new List<int>( neededItems );

			itemManager.LoadItemTemplateList(neededItems, true);

			for (int i = 0; i < savedNeededItems.Count; i++)
			{
				CItemTemplate template = itemManager.GetItemTemplateForID(savedNeededItems[i]);
				thisShopData.ShopItems[i].SetItemTemplate( template );
			}

			// Prices are set on the item template found by id, and ids with no template are
			// skipped.
			int numPrices = buffer.ReadVariableInt32();
			for (int i = 0; i < numPrices; i++)
			{
				int itemID = buffer.ReadVariableInt32();
				int sell_price = buffer.ReadVariableInt32();
				int buy_price = buffer.ReadVariableInt32();
				CItemTemplate templ = itemManager.GetItemTemplateForID(itemID);
				if (templ != null)
				{
					templ.setShopPrices(sell_price, buy_price);
				}


			}

			// Walks backwards so RemoveAt does not shift items still to be visited; items whose
			// template sells for 0 are removed, and items with no template stay.
			for (int item = thisShopData.ShopItems.Count-1; item >= 0; item--)
			{
				if( thisShopData.ShopItems[item].m_itemTemplate != null && thisShopData.ShopItems[item].m_itemTemplate.m_currentShopSellPrice == 0)
				{
					thisShopData.ShopItems.RemoveAt(item);
				}
			}
			thisShopData.WaitingForReply = false;
			
		    if (shop != null)
		    {
		        shop.layout();
            }
		}
		
		
		
		

		internal void requestBuyItem(int templateID, int npc_id, int shop_id, int number)
		{
			CUtilities.logDebug( "requestBuyItem");

			if (CGame.Instance == null)
			{
				return;
			}
			CInventory inventory = CGame.Instance.m_playersInvent;

			NetOutgoingMessage buffer = m_networkManager.createMessage(NetworkCommandType.PurchaseItem);

			// Buy layout: npc id, shop id, template id, count, then the distinct template list.
			buffer.WriteVariableInt32(npc_id);
			buffer.WriteVariableInt32(shop_id);
			buffer.WriteVariableInt32(templateID);
			buffer.WriteVariableInt32(number);

			inventory.writeDistinctTemplateList(buffer);
			
			m_networkManager.m_client.SendMessage(buffer, NetDeliveryMethod.ReliableOrdered);

		}
		internal void requestSellItem(CItem item, int npc_id, int shop_id, int number)
		{
			CUtilities.logDebug( "requestSellItem");

			if (CGame.Instance == null)
			{
				return;
			}

			ShopData shopData = CGame.Instance.CurrentShopData;


			CInventory inventory = CGame.Instance.m_playersInvent;
			NetOutgoingMessage buffer = m_networkManager.createMessage(NetworkCommandType.SellItem);

			buffer.WriteVariableInt32(npc_id);
			buffer.WriteVariableInt32(shop_id);
			// Sell names the item by both its template id and its server inventory id.
			buffer.WriteVariableInt32(item.GetTemplateID());
			buffer.WriteVariableInt32(item.m_ServerInventoryID);
			buffer.WriteVariableInt32(number);

			inventory.writeDistinctTemplateList(buffer);

			m_networkManager.m_client.SendMessage(buffer, NetDeliveryMethod.ReliableOrdered);
			
		}
	}
