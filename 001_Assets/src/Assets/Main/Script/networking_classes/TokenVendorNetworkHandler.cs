/*
 * Handles the client side of token vendor traffic: it sends the two requests (open a vendor page,
 * buy a stock entry) and parses the server's replies into the open vendor window's
 * TokenVendorData. ProcessMessage reads a leading type varint and dispatches to a reply parser,
 * and each parser must consume fields in exactly the order the server writes them. Replies update
 * CGame.Instance.m_UI_Token_Vendor and the player's inventory, then call Layout on the vendor to
 * redraw it. Item templates referenced by stock and costs are loaded in one batch before CItem
 * objects are built from them.
 */
using System;
using System.Collections.Generic;
using Assets.Engine.Enums;
using Assets.Main.TokenVendors;
using Lidgren.Network;
using UnityEngine;

namespace Assets.Main.Script.networking_classes
{
	internal class TokenVendorNetworkHandler
	{
		/// <summary>
		/// The controller supplies the item template manager; the NetworkManager creates and sends
		/// messages and reads inventory blocks.
		/// </summary>
		private readonly CController m_controller;

		private readonly NetworkManager m_networkManager;

		internal TokenVendorNetworkHandler( CController controller, NetworkManager networkManager )
		{
			this.m_controller = controller;
			this.m_networkManager = networkManager;
		}

		internal void ProcessMessage( NetIncomingMessage msg )
		{
			// The type varint comes first; any value other than the two reply types falls through
			// the switch and the rest of the message is left unread.
			var type = (TokenVendorMessageType)msg.ReadVariableInt32();
			switch (type)
			{
				case TokenVendorMessageType.TokenVendorRequestReply:
					ProcessTokenVendorReply( msg );
					break;
				case TokenVendorMessageType.PurchaseItemRequestReply:
					ProcessPurchaseItemReply( msg );
					break;
			}
		}

		private void ProcessPurchaseItemReply( NetIncomingMessage msg )
		{
			// Convert.ToBoolean on a byte gives true for any nonzero value, so only 0 means
			// failure, and then the rest of the message is a single error string.
			var success = Convert.ToBoolean( msg.ReadByte() );
			if (!success)
			{
				var message = msg.ReadString();

				if (m_controller != null && CGame.Instance != null)
				{
					CGame.Instance.AddLine( message, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, -1, false );
				}
			}
			else
			{
				// On success the payload is the purchased stock id followed by the
				// inventory-with-money block that readInventoryWithMoney consumes.
				var tokenVendorStockId = msg.ReadVariableInt32();

				var vendor = CGame.Instance.m_UI_Token_Vendor;
				// With no vendor window open, the stock id is read but the inventory block is left
				// unread and nothing is updated.
				if(vendor != null)
				{
					var tokenData = CGame.Instance.m_UI_Token_Vendor.TokenVendorData;

					// The watch list is updated against the inventory before this reply's
					// inventory is read into it; the recently-purchased update runs after the
					// refresh.
					tokenData.AddItemToWatchList(CGame.Instance.m_playersInvent, tokenVendorStockId);

					m_networkManager.readInventoryWithMoney(msg, CGame.Instance.m_playersInvent);

					tokenData.AddItemToRecentlyPurchasedInventory(
						CGame.Instance.m_playersInvent,
						tokenVendorStockId);

					vendor.Layout(true);
				}
			}
		}

		private void ProcessTokenVendorReply( NetIncomingMessage msg )
		{
			// Both branches walk the same stock and cost layout so the fields are consumed; values
			// are kept only when a vendor window exists.
			var thisTokenVendorFound = CGame.Instance.m_UI_Token_Vendor != null;

			if (thisTokenVendorFound)
			{
				var tokenVendor = CGame.Instance.m_UI_Token_Vendor;
				var tokenVendorData = CGame.Instance.m_UI_Token_Vendor.TokenVendorData;
				var neededItems = new List<int>();

				// Previous stock is cleared first, so the window holds only this reply's entries.
				tokenVendorData.EmptyShop();

				var numStockItems = msg.ReadVariableInt32();
				// A zero count signals failure and is followed by a reason string; the stock loop
				// then runs zero times and the cost section is still read.
				if (numStockItems == 0)
				{
					var message = msg.ReadString();
					tokenVendor.FailedToOpenShop(message);
				}

				for (var i = 0; i < numStockItems; i++)
				{
					var tokenVendorId = msg.ReadVariableInt32();
					var itemId = msg.ReadVariableInt32();

					var itemsRemainingCacheId = msg.ReadVariableInt32();
					var tokenVendorStock = new TokenVendorStock( tokenVendorId, itemId, itemsRemainingCacheId );

					tokenVendorData.AddItem(tokenVendorStock);

					// neededItems keeps each template id once, e.g. stock item ids 7, 7, 9 give
					// [7, 9], so the batch load asks for each template only once.
					if (!neededItems.Contains(itemId))
					{
						neededItems.Add(itemId);
					}
				}

				// Cost section: per stock id, a count and that many (item id, cost) pairs, stored
				// keyed by stock id; Dictionary.Add throws if a stock id repeats.
				var itemsNeededToPurchase = msg.ReadVariableInt32();
				var tokenVendorCosts = new Dictionary<int, List<TokenVendorCost>>();
				for (var i = 0; i < itemsNeededToPurchase; i++)
				{
					var tokenVendorId = msg.ReadVariableInt32();
					var numCostForVendor = msg.ReadVariableInt32();
					var itemCosts = new List<TokenVendorCost>();
					for (var j = 0; j < numCostForVendor; j++)
					{
						var itemId = msg.ReadVariableInt32();
						var stockCost = msg.ReadVariableInt32();

						var itemTemplate = m_controller.m_masterItemsManager.GetItemTemplateForID( itemId );
						if (!neededItems.Contains(itemId))
						{
							neededItems.Add(itemId);
						}
						if (!tokenVendorData.TokenVendorCostItemTemplateIds.Contains(itemId))
						{
							tokenVendorData.TokenVendorCostItemTemplateIds.Add(itemId);
						}
						itemCosts.Add( new TokenVendorCost( itemTemplate, stockCost ) );
					}

					tokenVendorCosts.Add(tokenVendorId, itemCosts);
				}

				tokenVendorData.TokenVendorCosts = tokenVendorCosts;

				// One call loads templates for both stock and cost items before the loop below
				// looks them up.
				m_controller.m_masterItemsManager.LoadItemTemplateList( neededItems, true );

				for (var i = 0; i < tokenVendorData.TokenVendorStock.Count; i++)
				{
					var itemTemplate =
						m_controller.m_masterItemsManager.GetItemTemplateForID(
							tokenVendorData.TokenVendorStock[i].ItemTemplateId );

					// Each stock entry gets a CItem of quantity 1 whose id is the stock id rather
					// than the template id.
					var item = new CItem(itemTemplate, tokenVendorData.TokenVendorStock[i].TokenVendorStockId, 1);

					tokenVendorData.TokenVendorStock[i].SetItem( item );
				}

				tokenVendor.WaitingForReply = false;

				if (tokenVendor != null)
				{
					tokenVendor.Layout( false );
				}
			}else
			{
				// No vendor window: three varints per stock entry and then the nested cost pairs
				// are read and discarded.
				var numVendors = msg.ReadVariableInt32();
				for (var i = 0; i < numVendors; i++)
				{
					msg.ReadVariableInt32();
					var tokenVendorId =
						msg.ReadVariableInt32();
					var tokenVendorType =
						msg.ReadVariableInt32();
				}
				var numVendorCosts = msg.ReadVariableInt32();
				for (var i = 0; i < numVendorCosts; i++)
				{
					var tokenVendorId =
						msg.ReadVariableInt32();
					var numCostForVendor =
						msg.ReadVariableInt32();
					for (var j = 0; j < numCostForVendor; j++)
					{
						var itemId =
							msg.ReadVariableInt32();
						var stockCost =
							msg.ReadVariableInt32();

					}
				}
			}
		}

		internal void SendTokenVendorPageRequest( int tokenVendorId )
		{
			NetOutgoingMessage buffer =
				m_networkManager.createMessage(NetworkCommandType.TokenVendorMessage);

			// Request layout is type 1 then the vendor id; the reply arrives as type 2 and is
			// parsed by ProcessTokenVendorReply.
			buffer.WriteVariableInt32( (int)TokenVendorMessageType.TokenVendorRequest );
			buffer.WriteVariableInt32( tokenVendorId );

			// ReliableOrdered makes Lidgren deliver the message and keep it in order with the
			// other reliable ordered sends.
			m_networkManager.m_client.SendMessage(buffer, NetDeliveryMethod.ReliableOrdered);

		}

		internal void SendPurchaseItemRequest( int tokenVendorId, int tokenVendorStockId, int quantity )
		{
			NetOutgoingMessage buffer =
				m_networkManager.createMessage(NetworkCommandType.TokenVendorMessage);

			// Purchase layout: type, vendor id, stock id, quantity; ProcessPurchaseItemReply
			// parses the answer.
			buffer.WriteVariableInt32( (int)TokenVendorMessageType.PurchaseItemRequest );
			buffer.WriteVariableInt32( tokenVendorId );
			buffer.WriteVariableInt32( tokenVendorStockId );
			buffer.WriteVariableInt32( quantity );

			m_networkManager.m_client.SendMessage(buffer, NetDeliveryMethod.ReliableOrdered);
		}

		/// <summary>
		/// Wire values for the type varint: requests use odd numbers and their replies the next
		/// even one, and ProcessMessage handles only the even ones.
		/// </summary>
		private enum TokenVendorMessageType
		{
			TokenVendorRequest = 1,
			TokenVendorRequestReply = 2,
			PurchaseItemRequest = 3,
			PurchaseItemRequestReply = 4,
		}
	}
}
