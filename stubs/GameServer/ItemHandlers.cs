// Stand-in for the game's server: the player's own items -- swap, equip, unequip, delete, use,
// favourite, the helmet and fashion options -- the NPC shops (CH_ShopNetworkHandler.cs) and the bank
// (NetworkManager.Session.cs writes the requests and reads the replies).
using System.Collections.Generic;
using Assets.Engine.Enums;
using Lidgren.Network;

namespace GameServer
{
	internal class ItemHandlers
	{
		const int BAG_SWAP = 0, BANK_SWAP = 2;
		// HW_CHARACTER_SLOT_IDS of the two look options.
		const int SLOT_SHOW_HEADGEAR = 63, SLOT_SHOW_FASHION = 64;
		// CH_ItemShopNetworkHandler ITM_OPEN_ITEM_SHOP_MYSTERY_CHEST.
		const int ITEM_SHOP_MYSTERY_CHEST = 4;

		readonly GameProtocol m_protocol;

		internal ItemHandlers(GameProtocol protocol)
		{
			m_protocol = protocol;
		}

		World World
		{
			get { return m_protocol.World; }
		}

		internal void Register()
		{
			m_protocol.Register(NetworkCommandType.InventoryItemSwap, InventoryItemSwap);
			m_protocol.Register(NetworkCommandType.EquipItem, EquipItem);
			m_protocol.Register(NetworkCommandType.UnequipItem, UnequipItem);
			m_protocol.Register(NetworkCommandType.DeleteItem, DeleteItem);
			m_protocol.Register(NetworkCommandType.UseItem, UseItem);
			m_protocol.Register(NetworkCommandType.FavouriteItem, FavouriteItem);
			m_protocol.Register(NetworkCommandType.CharacterOptionsUpdate, CharacterOptionsUpdate);
			m_protocol.Register(NetworkCommandType.PlayerInShop, PlayerInShop);
			m_protocol.Register(NetworkCommandType.RequestShop, RequestShop);
			m_protocol.Register(NetworkCommandType.PurchaseItem, PurchaseItem);
			m_protocol.Register(NetworkCommandType.SellItem, SellItem);
			m_protocol.Register(NetworkCommandType.BankingMessage, BankingMessage);
		}

		/// <summary>B status (S reason when refused), then INV.</summary>
		void ItemReply(Session session, NetworkCommandType command, string refusal)
		{
			NetOutgoingMessage reply = m_protocol.CreateMessage(command);
			reply.Write((byte)(refusal == null ? NetworkCommandStatus.Accepted : NetworkCommandStatus.Rejected));
			if (refusal != null)
				reply.Write(refusal);
			MessageBlocks.WriteInventoryWithMoney(reply, session.m_character);
			m_protocol.Send(session, reply);
		}

		/// <summary>B inventory type (0 bag, 2 bank), VI id 1, VI template 1, VI id 2, VI template 2: the two trade places.</summary>
		void InventoryItemSwap(Session session, NetIncomingMessage msg)
		{
			Character c = session.m_character;
			if (c == null)
				return;
			int type = msg.ReadByte();
			int id1 = msg.ReadVariableInt32();
			msg.ReadVariableInt32();
			int id2 = msg.ReadVariableInt32();
			msg.ReadVariableInt32();
			List<Item> items = type == BANK_SWAP ? c.m_bank : c.m_carried;
			int at1 = items.FindIndex(item => item.m_serverID == id1);
			int at2 = items.FindIndex(item => item.m_serverID == id2);
			string refusal = null;
			if (type != BAG_SWAP && type != BANK_SWAP || at1 < 0 || at2 < 0)
				refusal = "You do not have that item.";
			else
			{
				Item first = items[at1];
				items[at1] = items[at2];
				items[at2] = first;
			}
			if (type == BANK_SWAP)
				BankReply(session, refusal);
			else
				ItemReply(session, NetworkCommandType.InventoryItemSwapReply, refusal);
		}

		/// <summary>
		/// VI server id, VI template, VI slot. What the slot held goes back to the bag. Answered with
		/// the bag, then StatsUpdate (armour, damage and weight follow the equipped items).
		/// </summary>
		void EquipItem(Session session, NetIncomingMessage msg)
		{
			Character c = session.m_character;
			if (c == null)
				return;
			int serverID = msg.ReadVariableInt32();
			msg.ReadVariableInt32();
			int slot = msg.ReadVariableInt32();
			Item item = c.FindCarried(serverID);
			string refusal = null;
			if (item == null)
				refusal = "You do not have that item.";
			else if (slot < 0 || slot >= Character.EQUIPMENT_SLOTS || !Fits(item.Template, slot))
				refusal = "That item does not go there.";
			else
			{
				c.m_carried.Remove(item);
				if (c.m_equipped[slot] != null)
					c.m_carried.Add(c.m_equipped[slot]);
				if (item.Template.m_bindOnEquip)
					item.m_bound = true;
				c.m_equipped[slot] = item;
			}
			ItemReply(session, NetworkCommandType.EquipItemReply, refusal);
			m_protocol.WorldHandlers.SendStats(session);
		}

		/// <summary>Rings go on either hand; every other item on its own slot.</summary>
		static bool Fits(ItemTemplate template, int slot)
		{
			if (template == null || template.m_slot < 0)
				return false;
			const int FIRST_RING = 8, LAST_RING = 11, FIRST_BANGLE = 12, LAST_BANGLE = 13;
			if (template.m_slot >= FIRST_RING && template.m_slot <= LAST_RING)
				return slot >= FIRST_RING && slot <= LAST_RING;
			if (template.m_slot >= FIRST_BANGLE && template.m_slot <= LAST_BANGLE)
				return slot >= FIRST_BANGLE && slot <= LAST_BANGLE;
			return template.m_slot == slot;
		}

		/// <summary>VI server id, VI template, VI slot: the item goes back to the bag; answered as EquipItem.</summary>
		void UnequipItem(Session session, NetIncomingMessage msg)
		{
			Character c = session.m_character;
			if (c == null)
				return;
			int serverID = msg.ReadVariableInt32();
			msg.ReadVariableInt32();
			int slot = msg.ReadVariableInt32();
			string refusal = null;
			if (slot < 0 || slot >= Character.EQUIPMENT_SLOTS || c.m_equipped[slot] == null || c.m_equipped[slot].m_serverID != serverID)
				refusal = "That item is not equipped.";
			else if (c.m_carried.Count >= Character.BAG_SIZE)
				refusal = "Your bag is full.";
			else
			{
				c.m_carried.Add(c.m_equipped[slot]);
				c.m_equipped[slot] = null;
			}
			ItemReply(session, NetworkCommandType.EquipItemReply, refusal);
			m_protocol.WorldHandlers.SendStats(session);
		}

		/// <summary>VI server id, VI template, VI count: that many leave the bag.</summary>
		void DeleteItem(Session session, NetIncomingMessage msg)
		{
			Character c = session.m_character;
			if (c == null)
				return;
			int serverID = msg.ReadVariableInt32();
			msg.ReadVariableInt32();
			int count = msg.ReadVariableInt32();
			Item item = c.FindCarried(serverID);
			string refusal = null;
			if (item == null)
				refusal = "You do not have that item.";
			else if (count <= 0)
				refusal = "Nothing to destroy.";
			else
				World.SplitItem(c.m_carried, item, count);
			ItemReply(session, NetworkCommandType.DeleteItemReply, refusal);
		}

		/// <summary>
		/// VI server id, VI target id, VI target type. A potion heals and goes; a mystery chest
		/// needs a key (it and the key go, its coins come); without one the refusal is followed by
		/// the item shop's popup, where keys are sold.
		/// </summary>
		void UseItem(Session session, NetIncomingMessage msg)
		{
			Character c = session.m_character;
			if (c == null)
				return;
			int serverID = msg.ReadVariableInt32();
			msg.ReadVariableInt32();
			msg.ReadVariableInt32();
			Item item = c.FindCarried(serverID);
			string refusal = null;
			if (item == null)
				refusal = "You do not have that item.";
			else if (item.Template.m_mysteryChest && c.CountCarried(World.KEY_TEMPLATE) == 0)
				refusal = "This chest needs a key.";
			else if (item.Template.m_mysteryChest)
			{
				World.TakeItems(c.m_carried, World.KEY_TEMPLATE, 1);
				World.SplitItem(c.m_carried, item, 1);
				c.m_coins += World.CHEST_COINS;
			}
			else if (item.Template.m_heal > 0)
			{
				c.m_health = System.Math.Min(c.MaxHealth, c.m_health + item.Template.m_heal);
				World.SplitItem(c.m_carried, item, 1);
			}
			else
				refusal = "That item cannot be used.";
			ItemReply(session, NetworkCommandType.UseItemReply, refusal);
			if (refusal != null && item != null && item.Template.m_mysteryChest)
			{
				NetOutgoingMessage popup = m_protocol.CreateMessage(NetworkCommandType.ItemShop);
				popup.WriteVariableInt32(ITEM_SHOP_MYSTERY_CHEST);
				m_protocol.Send(session, popup);
			}
			else if (refusal == null && item.Template.m_heal > 0)
				m_protocol.WorldHandlers.SendStats(session);
		}

		/// <summary>VI server id, B favourite. No reply.</summary>
		void FavouriteItem(Session session, NetIncomingMessage msg)
		{
			Character c = session.m_character;
			if (c == null)
				return;
			int serverID = msg.ReadVariableInt32();
			bool favourite = msg.ReadByte() == 1;
			Item item = c.FindCarried(serverID);
			if (item == null)
			{
				foreach (Item equipped in c.m_equipped)
				{
					if (equipped != null && equipped.m_serverID == serverID)
						item = equipped;
				}
			}
			if (item != null)
				item.m_favourite = favourite;
		}

		/// <summary>B show helmet, B show fashion; the new look comes back as PlayerAppearanceUpdate.</summary>
		void CharacterOptionsUpdate(Session session, NetIncomingMessage msg)
		{
			Character c = session.m_character;
			if (c == null)
				return;
			c.m_showHelmet = msg.ReadByte() != 0;
			c.m_showFashion = msg.ReadByte() != 0;
			NetOutgoingMessage reply = m_protocol.CreateMessage(NetworkCommandType.PlayerAppearanceUpdate);
			reply.WriteVariableUInt32(c.m_id);
			reply.WriteVariableInt32(2);
			reply.WriteVariableInt32(SLOT_SHOW_HEADGEAR);
			reply.Write((byte)(c.m_showHelmet ? 1 : 0));
			reply.WriteVariableInt32(SLOT_SHOW_FASHION);
			reply.Write((byte)(c.m_showFashion ? 1 : 0));
			m_protocol.Send(session, reply);
		}

		void PlayerInShop(Session session, NetIncomingMessage msg)
		{
			if (session.m_character != null)
				session.m_character.m_inShop = msg.ReadByte() != 0;
		}

		/// <summary>VI n × VI template: the distinct templates the client holds (not needed here).</summary>
		static void SkipTemplateList(NetIncomingMessage msg)
		{
			int count = msg.ReadVariableInt32();
			for (int i = 0; i < count; i++)
				msg.ReadVariableInt32();
		}

		/// <summary>VI npc id, VI shop id, template list.</summary>
		void RequestShop(Session session, NetIncomingMessage msg)
		{
			if (session.m_character == null)
				return;
			msg.ReadVariableInt32();
			int shopID = msg.ReadVariableInt32();
			SkipTemplateList(msg);
			ShopReply(session, shopID, null);
		}

		/// <summary>
		/// B status (S reason when not Ok; "shop not found" ends it), INV, VI n × (VI item id,
		/// VI template, VI quantity), VI n × (VI template, VI price the shop pays, VI price it asks).
		/// The prices cover the stock and what the player carries.
		/// </summary>
		void ShopReply(Session session, int shopID, string refusal)
		{
			Character c = session.m_character;
			NetOutgoingMessage reply = m_protocol.CreateMessage(NetworkCommandType.RequestShopReply);
			List<int> stock;
			if (!World.m_shops.TryGetValue(shopID, out stock))
			{
				reply.Write((byte)NetworkCommandStatus.Rejected);
				reply.Write("shop not found");
				m_protocol.Send(session, reply);
				return;
			}
			reply.Write((byte)(refusal == null ? NetworkCommandStatus.Ok : NetworkCommandStatus.Rejected));
			if (refusal != null)
				reply.Write(refusal);
			MessageBlocks.WriteInventoryWithMoney(reply, c);
			reply.WriteVariableInt32(stock.Count);
			for (int i = 0; i < stock.Count; i++)
			{
				reply.WriteVariableInt32(i + 1);
				reply.WriteVariableInt32(stock[i]);
				reply.WriteVariableInt32(1);
			}
			List<int> priced = new List<int>(stock);
			foreach (Item item in c.m_carried)
			{
				if (!priced.Contains(item.m_templateID))
					priced.Add(item.m_templateID);
			}
			reply.WriteVariableInt32(priced.Count);
			foreach (int templateID in priced)
			{
				ItemTemplate template = World.TemplateFor(templateID);
				reply.WriteVariableInt32(templateID);
				reply.WriteVariableInt32(template != null ? template.m_sellPrice : 0);
				reply.WriteVariableInt32(template != null ? template.m_buyPrice : 0);
			}
			m_protocol.Send(session, reply);
		}

		/// <summary>VI npc id, VI shop id, VI template, VI count, template list. Answered with the shop.</summary>
		void PurchaseItem(Session session, NetIncomingMessage msg)
		{
			Character c = session.m_character;
			if (c == null)
				return;
			msg.ReadVariableInt32();
			int shopID = msg.ReadVariableInt32();
			int templateID = msg.ReadVariableInt32();
			int count = msg.ReadVariableInt32();
			SkipTemplateList(msg);
			List<int> stock;
			ItemTemplate template = World.TemplateFor(templateID);
			string refusal = null;
			if (!World.m_shops.TryGetValue(shopID, out stock) || !stock.Contains(templateID) || template == null || template.m_buyPrice <= 0)
				refusal = "The shop does not sell that.";
			else if (count <= 0 || (long)count * template.m_buyPrice > c.m_coins)
				refusal = "You cannot afford that.";
			else if (!World.AddItems(c.m_carried, Character.BAG_SIZE, templateID, count))
				refusal = "Your bag is full.";
			else
				c.m_coins -= count * template.m_buyPrice;
			ShopReply(session, shopID, refusal);
		}

		/// <summary>VI npc id, VI shop id, VI template, VI server id, VI count, template list.</summary>
		void SellItem(Session session, NetIncomingMessage msg)
		{
			Character c = session.m_character;
			if (c == null)
				return;
			msg.ReadVariableInt32();
			int shopID = msg.ReadVariableInt32();
			msg.ReadVariableInt32();
			int serverID = msg.ReadVariableInt32();
			int count = msg.ReadVariableInt32();
			SkipTemplateList(msg);
			Item item = c.FindCarried(serverID);
			string refusal = null;
			if (item == null)
				refusal = "You do not have that item.";
			else if (count <= 0 || count > item.m_count)
				refusal = "You do not have that many.";
			else if (item.Template.m_sellPrice <= 0)
				refusal = "The shop is not interested in that.";
			else
			{
				c.m_coins += count * item.Template.m_sellPrice;
				World.SplitItem(c.m_carried, item, count);
			}
			ShopReply(session, shopID, refusal);
		}

		/// <summary>
		/// B is move, B to bank, VI server id, VI template, VI count; all 0 opens the bank.
		/// </summary>
		void BankingMessage(Session session, NetIncomingMessage msg)
		{
			Character c = session.m_character;
			if (c == null)
				return;
			bool isMove = msg.ReadByte() != 0;
			bool toBank = msg.ReadByte() != 0;
			int serverID = msg.ReadVariableInt32();
			msg.ReadVariableInt32();
			int count = msg.ReadVariableInt32();
			string refusal = null;
			if (isMove)
			{
				List<Item> from = toBank ? c.m_carried : c.m_bank;
				List<Item> to = toBank ? c.m_bank : c.m_carried;
				int limit = toBank ? Character.BANK_SIZE : Character.BAG_SIZE;
				Item item = from.Find(held => held.m_serverID == serverID);
				if (item == null)
					refusal = "You do not have that item.";
				else if (count <= 0 || count > item.m_count)
					refusal = "You do not have that many.";
				else if (to.Count >= limit && !(item.Template.m_stackable && to.Exists(held => held.m_templateID == item.m_templateID && held.m_count + count <= World.MAX_STACK)))
					refusal = toBank ? "Your bank is full." : "Your bag is full.";
				else
					World.PutItem(to, World.SplitItem(from, item, count));
			}
			BankReply(session, refusal);
		}

		/// <summary>B status (S reason when refused), VI bank coins, the bank's items, INV.</summary>
		void BankReply(Session session, string refusal)
		{
			Character c = session.m_character;
			NetOutgoingMessage reply = m_protocol.CreateMessage(NetworkCommandType.BankingMessageReply);
			reply.Write((byte)(refusal == null ? NetworkCommandStatus.Accepted : NetworkCommandStatus.Rejected));
			if (refusal != null)
				reply.Write(refusal);
			reply.WriteVariableInt32(c.m_bankCoins);
			reply.WriteVariableInt32(c.m_bank.Count);
			foreach (Item item in c.m_bank)
				MessageBlocks.WriteItem(reply, item);
			MessageBlocks.WriteInventoryWithMoney(reply, c);
			m_protocol.Send(session, reply);
		}
	}
}
