// Stand-in for the game's server: the token vendors (TokenVendorMessage; TokenVendorNetworkHandler.cs),
// the platinum item shop (ItemShop; CH_ItemShopNetworkHandler.cs) and the store receipts for
// platinum. The stand-in has no store to ask, so no receipt is ever confirmed and no platinum comes
// of one.
using Assets.Engine.Enums;
using Lidgren.Network;

namespace GameServer
{
	internal class PremiumHandlers
	{
		// TokenVendorNetworkHandler.TokenVendorMessageType.
		const int VENDOR_REQUEST = 1, VENDOR_REPLY = 2, VENDOR_PURCHASE = 3, VENDOR_PURCHASE_REPLY = 4;
		// CH_ItemShopNetworkHandler.ITEM_SHOP_MESSAGE.
		const int SHOP_REQUEST = 0, SHOP_REPLY = 1, SHOP_BUY = 2, SHOP_BUY_REPLY = 3;
		const int MAX_VENDOR_PURCHASE = 100;

		readonly GameProtocol m_protocol;

		internal PremiumHandlers(GameProtocol protocol)
		{
			m_protocol = protocol;
		}

		World World
		{
			get { return m_protocol.World; }
		}

		internal void Register()
		{
			m_protocol.Register(NetworkCommandType.TokenVendorMessage, TokenVendorMessage);
			m_protocol.Register(NetworkCommandType.ItemShop, ItemShop);
			m_protocol.Register(NetworkCommandType.PlatinumReceiptGooglePlay, PlatinumReceiptGooglePlay);
			m_protocol.Register(NetworkCommandType.PlatinumReceipt, PlatinumReceipt);
		}

		void TokenVendorMessage(Session session, NetIncomingMessage msg)
		{
			if (session.m_character == null)
				return;
			int type = msg.ReadVariableInt32();
			if (type == VENDOR_REQUEST)
				VendorPage(session, msg.ReadVariableInt32());
			else if (type == VENDOR_PURCHASE)
				VendorPurchase(session, msg.ReadVariableInt32(), msg.ReadVariableInt32(), msg.ReadVariableInt32());
		}

		/// <summary>
		/// 2: VI n (0: S reason) × (VI stock id, VI template, VI cost id), then VI n × (VI cost id,
		/// VI n × (VI token template, VI tokens each)). Each stock entry has its own cost id, its
		/// stock id.
		/// </summary>
		void VendorPage(Session session, int vendorID)
		{
			System.Collections.Generic.List<TokenVendorStock> stock;
			World.m_tokenVendors.TryGetValue(vendorID, out stock);
			NetOutgoingMessage reply = m_protocol.CreateMessage(NetworkCommandType.TokenVendorMessage);
			reply.WriteVariableInt32(VENDOR_REPLY);
			int count = stock != null ? stock.Count : 0;
			reply.WriteVariableInt32(count);
			if (count == 0)
				reply.Write("This vendor has nothing to sell.");
			for (int i = 0; i < count; i++)
			{
				reply.WriteVariableInt32(stock[i].m_stockID);
				reply.WriteVariableInt32(stock[i].m_templateID);
				reply.WriteVariableInt32(stock[i].m_stockID);
			}
			reply.WriteVariableInt32(count);
			for (int i = 0; i < count; i++)
			{
				reply.WriteVariableInt32(stock[i].m_stockID);
				reply.WriteVariableInt32(1);
				reply.WriteVariableInt32(stock[i].m_costTemplateID);
				reply.WriteVariableInt32(stock[i].m_cost);
			}
			m_protocol.Send(session, reply);
		}

		/// <summary>4: B ok; refused: S reason; else VI server id of the bought item's stack, INV.</summary>
		void VendorPurchase(Session session, int vendorID, int stockID, int quantity)
		{
			Character c = session.m_character;
			System.Collections.Generic.List<TokenVendorStock> stock;
			TokenVendorStock entry = World.m_tokenVendors.TryGetValue(vendorID, out stock) ? stock.Find(s => s.m_stockID == stockID) : null;
			string refusal = null;
			if (entry == null)
				refusal = "The vendor does not sell that.";
			else if (quantity <= 0 || quantity > MAX_VENDOR_PURCHASE || c.CountCarried(entry.m_costTemplateID) < quantity * entry.m_cost)
				refusal = "You do not have enough tokens.";
			else if (!World.AddItems(c.m_carried, Character.BAG_SIZE, entry.m_templateID, quantity))
				refusal = "Your bag is full.";
			else
				World.TakeItems(c.m_carried, entry.m_costTemplateID, quantity * entry.m_cost);
			NetOutgoingMessage reply = m_protocol.CreateMessage(NetworkCommandType.TokenVendorMessage);
			reply.WriteVariableInt32(VENDOR_PURCHASE_REPLY);
			reply.Write((byte)(refusal == null ? 1 : 0));
			if (refusal != null)
				reply.Write(refusal);
			else
			{
				reply.WriteVariableInt32(c.m_carried.FindLast(i => i.m_templateID == entry.m_templateID).m_serverID);
				MessageBlocks.WriteInventoryWithMoney(reply, c);
			}
			m_protocol.Send(session, reply);
		}

		void ItemShop(Session session, NetIncomingMessage msg)
		{
			if (session.m_character == null)
				return;
			int type = msg.ReadVariableInt32();
			if (type == SHOP_REQUEST)
				ShopPage(session);
			else if (type == SHOP_BUY)
				ShopBuy(session, msg.ReadVariableInt32(), msg.ReadVariableInt32());
		}

		/// <summary>
		/// 1: B status, VI n × (VI stock id, VI template, VI quantity, VI platinum price, S name,
		/// S icon, VI category). CUI_ItemShop.AddItem takes the third field as the quantity and the
		/// fourth as the price.
		/// </summary>
		void ShopPage(Session session)
		{
			SendBundles(session);
			NetOutgoingMessage reply = m_protocol.CreateMessage(NetworkCommandType.ItemShop);
			reply.WriteVariableInt32(SHOP_REPLY);
			reply.Write((byte)NetworkCommandStatus.Accepted);
			reply.WriteVariableInt32(World.m_itemShop.Count);
			foreach (PremiumStock entry in World.m_itemShop)
			{
				ItemTemplate template = World.TemplateFor(entry.m_templateID);
				reply.WriteVariableInt32(entry.m_stockID);
				reply.WriteVariableInt32(entry.m_templateID);
				reply.WriteVariableInt32(entry.m_number);
				reply.WriteVariableInt32(entry.m_platinumCost);
				reply.Write(template.m_name);
				reply.Write(string.Empty);
				reply.WriteVariableInt32(entry.m_itemType);
			}
			m_protocol.Send(session, reply);
		}

		/// <summary>
		/// PlatinumBundleInfo, before the shop: VI n × (VI bundle id (the shop's six buttons are 0-5),
		/// S store product, S text, S price). The store gives the real prices.
		/// </summary>
		void SendBundles(Session session)
		{
			NetOutgoingMessage bundles = m_protocol.CreateMessage(NetworkCommandType.PlatinumBundleInfo);
			bundles.WriteVariableInt32(World.PLATINUM_BUNDLES.Length);
			for (int i = 0; i < World.PLATINUM_BUNDLES.Length; i++)
			{
				bundles.WriteVariableInt32(i);
				bundles.Write("platinum.bundle" + (i + 1));
				bundles.Write(World.PLATINUM_BUNDLES[i] + " Platinum");
				bundles.Write(string.Empty);
			}
			m_protocol.Send(session, bundles);
		}

		/// <summary>VI stock id, VI count. 3: B status, S what to tell the player, VI platinum now, INV when accepted.</summary>
		void ShopBuy(Session session, int stockID, int count)
		{
			Character c = session.m_character;
			PremiumStock entry = World.m_itemShop.Find(s => s.m_stockID == stockID);
			string said;
			bool bought = false;
			if (entry == null || count <= 0)
				said = "That item is not for sale.";
			else if ((long)entry.m_platinumCost * count > c.m_platinum)
				said = "You do not have enough platinum.";
			else if (!World.AddItems(c.m_carried, Character.BAG_SIZE, entry.m_templateID, entry.m_number * count))
				said = "Your bag is full.";
			else
			{
				c.m_platinum -= entry.m_platinumCost * count;
				said = "You bought " + World.TemplateFor(entry.m_templateID).m_name + ".";
				bought = true;
			}
			NetOutgoingMessage reply = m_protocol.CreateMessage(NetworkCommandType.ItemShop);
			reply.WriteVariableInt32(SHOP_BUY_REPLY);
			reply.Write((byte)(bought ? NetworkCommandStatus.Accepted : NetworkCommandStatus.Rejected));
			reply.Write(said);
			reply.WriteVariableInt32(c.m_platinum);
			if (bought)
				MessageBlocks.WriteInventoryWithMoney(reply, c);
			m_protocol.Send(session, reply);
		}

		/// <summary>S product, S purchase token, S purchase time: nothing here can confirm it with the store.</summary>
		void PlatinumReceiptGooglePlay(Session session, NetIncomingMessage msg)
		{
			msg.ReadString();
			msg.ReadString();
			msg.ReadString();
			Unconfirmed(session);
		}

		/// <summary>S product, S transaction, S receipt, S local time.</summary>
		void PlatinumReceipt(Session session, NetIncomingMessage msg)
		{
			msg.ReadString();
			msg.ReadString();
			msg.ReadString();
			msg.ReadString();
			Unconfirmed(session);
		}

		/// <summary>PlatinumConfirmation: B rejected, S message, VI platinum (unchanged).</summary>
		void Unconfirmed(Session session)
		{
			if (session.m_character == null)
				return;
			NetOutgoingMessage reply = m_protocol.CreateMessage(NetworkCommandType.PlatinumConfirmation);
			reply.Write((byte)NetworkCommandStatus.Rejected);
			reply.Write("The purchase could not be confirmed with the store.");
			reply.WriteVariableInt32(session.m_character.m_platinum);
			m_protocol.Send(session, reply);
		}
	}
}
