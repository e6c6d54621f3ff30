// Stand-in for the game's server: the item state beside the characters of World.cs -- the server's
// item table, each character's bank, mailbox and trade, the NPC shops' stock and prices, the token
// vendors and the item shop's platinum stock.
using System.Collections.Generic;
using System.IO;

namespace GameServer
{
	/// <summary>
	/// The server's row for an item template: what the rules need (the client reads its own
	/// item_list.txt for the rest). Slot -1 = not equippable.
	/// </summary>
	internal class ItemTemplate
	{
		internal int m_id;
		internal string m_name;
		internal bool m_stackable;
		internal int m_slot = -1;
		internal bool m_noTrade;
		internal bool m_bindOnEquip;
		internal int m_buyPrice;
		internal int m_sellPrice;
		/// <summary>Health restored when used; 0 = not a potion.</summary>
		internal int m_heal;
		/// <summary>A chest that takes a key from the item shop.</summary>
		internal bool m_mysteryChest;
		/// <summary>From item_list.txt: armour, weight, and the sum of the damage types' amounts.</summary>
		internal int m_armour, m_weight, m_damage;
	}

	internal partial class Item
	{
		/// <summary>The item's template; one with no properties when the table lacks it.</summary>
		internal ItemTemplate Template
		{
			get { return World.TemplateFor(m_templateID) ?? new ItemTemplate { m_id = m_templateID, m_name = string.Empty }; }
		}
	}

	internal class Mail
	{
		internal int m_id;
		internal uint m_senderID;
		internal string m_sender;
		internal string m_subject;
		internal string m_body;
		internal int m_gold;
		internal List<Item> m_items = new List<Item>();
		internal bool m_read;
		internal int m_daysToExpiry = World.MAIL_DAYS;
	}

	/// <summary>One side of a trade: the partner, what is offered, the ready mark and the confirmation.</summary>
	internal class TradeOffer
	{
		internal Character m_partner;
		internal bool m_confirmed;
		internal List<Item> m_items = new List<Item>();
		internal int m_coins;
		internal bool m_ready;
	}

	internal class TokenVendorStock
	{
		internal int m_stockID;
		internal int m_templateID;
		internal int m_costTemplateID;
		internal int m_cost;
	}

	internal class PremiumStock
	{
		internal int m_stockID;
		internal int m_templateID;
		internal int m_platinumCost;
		internal int m_number = 1;
		internal int m_itemType;
	}

	internal partial class Character
	{
		internal List<Item> m_bank = new List<Item>();
		internal int m_bankCoins;
		internal List<Mail> m_mailbox = new List<Mail>();
		internal TradeOffer m_trade;
		/// <summary>Who has asked this character to trade.</summary>
		internal HashSet<uint> m_tradeRequestsFrom = new HashSet<uint>();
		internal bool m_inShop;
		internal bool m_mailboxOpen;

		/// <summary>What the equipped items give: armour, weapon damage (1 unarmed) and weight.</summary>
		internal int Armour { get { return SumEquipped(t => t.m_armour); } }
		internal int WeaponDamage { get { return System.Math.Max(1, SumEquipped(t => t.m_damage)); } }
		internal int Encumbrance { get { return SumEquipped(t => t.m_weight); } }

		int SumEquipped(System.Func<ItemTemplate, int> stat)
		{
			int sum = 0;
			foreach (Item item in m_equipped)
			{
				if (item != null)
					sum += stat(item.Template);
			}
			return sum;
		}

		internal Item FindCarried(int serverID)
		{
			return m_carried.Find(item => item.m_serverID == serverID);
		}

		internal int CountCarried(int templateID)
		{
			int count = 0;
			foreach (Item item in m_carried)
			{
				if (item.m_templateID == templateID)
					count += item.m_count;
			}
			return count;
		}
	}

	internal partial class World
	{
		internal const int MAX_STACK = 100;
		internal const int MAIL_DAYS = 30;
		internal const int MAIL_MAX_NAME = 30, MAIL_MAX_SUBJECT = 40, MAIL_MAX_MESSAGE = 400, MAIL_MAX_ITEMS = 5, MAIL_MIN_LEVEL = 1;
		internal const int POSTAGE = 10;
		internal const int STAMP_TEMPLATE = 21948;
		internal const int TOKEN_TEMPLATE = 130;
		internal const int KEY_TEMPLATE = 151;
		internal const int CHEST_COINS = 100;
		// CUI_ItemShop.eItemShopFilterCategories.
		internal const int SHOP_ITEMS_AND_UPGRADES = 1, SHOP_POTIONS_AND_SCROLLS = 2;
		/// <summary>Platinum in each of the item shop's six bundles.</summary>
		internal static readonly int[] PLATINUM_BUNDLES = { 100, 250, 550, 1200, 2500, 6500 };

		static readonly Dictionary<int, ItemTemplate> s_templates = new Dictionary<int, ItemTemplate>();

		/// <summary>The same templates as the client's item_list.txt.</summary>
		static World()
		{
			AddTemplate(new ItemTemplate { m_id = 1, m_name = "Nothing" });
			AddTemplate(new ItemTemplate { m_id = 6, m_name = "Clan Token", m_stackable = true });
			AddTemplate(new ItemTemplate { m_id = 100, m_name = "Short Sword", m_slot = 0, m_buyPrice = 40, m_sellPrice = 10 });
			AddTemplate(new ItemTemplate { m_id = 101, m_name = "Leather Cap", m_slot = 1, m_bindOnEquip = true, m_buyPrice = 20, m_sellPrice = 5 });
			AddTemplate(new ItemTemplate { m_id = 102, m_name = "Iron Helm", m_slot = 1, m_buyPrice = 60, m_sellPrice = 15 });
			AddTemplate(new ItemTemplate { m_id = 103, m_name = "Party Hat", m_slot = 15, m_buyPrice = 30, m_sellPrice = 0 });
			AddTemplate(new ItemTemplate { m_id = 110, m_name = "Healing Potion", m_stackable = true, m_heal = 50, m_buyPrice = 5, m_sellPrice = 1 });
			AddTemplate(new ItemTemplate { m_id = 120, m_name = "Heirloom Ring", m_slot = 8, m_noTrade = true });
			AddTemplate(new ItemTemplate { m_id = TOKEN_TEMPLATE, m_name = "Valour Token", m_stackable = true });
			AddTemplate(new ItemTemplate { m_id = 140, m_name = "Iron Ore", m_stackable = true, m_buyPrice = 4, m_sellPrice = 2 });
			AddTemplate(new ItemTemplate { m_id = 150, m_name = "Mystery Chest", m_mysteryChest = true });
			AddTemplate(new ItemTemplate { m_id = KEY_TEMPLATE, m_name = "Chest Key" });
			AddTemplate(new ItemTemplate { m_id = STAMP_TEMPLATE, m_name = "Postage Stamp", m_stackable = true, m_buyPrice = 2, m_sellPrice = 1 });
		}

		/// <summary>
		/// The templates' armour, weight and damage from the client's item_list.txt
		/// ("id|stackable|armour|slot|weight|...", field 12 "type^amount;...").
		/// </summary>
		internal void LoadItemStats(string dataDir)
		{
			string file = dataDir != null ? Path.Combine(dataDir, "item_list.txt") : null;
			if (file == null || !File.Exists(file))
				return;
			foreach (string line in File.ReadAllLines(file))
			{
				string[] args = line.Split('|');
				ItemTemplate template = args.Length > 12 ? TemplateFor(int.Parse(args[0])) : null;
				if (template == null)
					continue;
				template.m_armour = int.Parse(args[2]);
				template.m_weight = int.Parse(args[4]);
				template.m_damage = 0;
				foreach (string damage in args[12].Split(';'))
				{
					if (damage.Length > 0)
						template.m_damage += int.Parse(damage.Split('^')[1]);
				}
			}
		}

		static void AddTemplate(ItemTemplate template)
		{
			s_templates[template.m_id] = template;
		}

		internal static ItemTemplate TemplateFor(int templateID)
		{
			ItemTemplate template;
			return s_templates.TryGetValue(templateID, out template) ? template : null;
		}

		int m_nextMailID = 1;

		/// <summary>NPC shops: shop id, then the templates it stocks.</summary>
		internal readonly Dictionary<int, List<int>> m_shops = new Dictionary<int, List<int>>
		{
			{ 1, new List<int> { 100, 101, 102, 110, STAMP_TEMPLATE } },
		};

		/// <summary>Token vendors: vendor id, then its stock.</summary>
		internal readonly Dictionary<int, List<TokenVendorStock>> m_tokenVendors = new Dictionary<int, List<TokenVendorStock>>
		{
			{ 1, new List<TokenVendorStock>
				{
					new TokenVendorStock { m_stockID = 1, m_templateID = 110, m_costTemplateID = TOKEN_TEMPLATE, m_cost = 2 },
					new TokenVendorStock { m_stockID = 2, m_templateID = 102, m_costTemplateID = TOKEN_TEMPLATE, m_cost = 5 },
				}
			},
		};

		internal readonly List<PremiumStock> m_itemShop = new List<PremiumStock>
		{
			new PremiumStock { m_stockID = 1, m_templateID = 103, m_platinumCost = 50, m_itemType = SHOP_ITEMS_AND_UPGRADES },
			new PremiumStock { m_stockID = 2, m_templateID = 110, m_platinumCost = 10, m_number = 5, m_itemType = SHOP_POTIONS_AND_SCROLLS },
			new PremiumStock { m_stockID = 3, m_templateID = 150, m_platinumCost = 200, m_itemType = SHOP_ITEMS_AND_UPGRADES },
			new PremiumStock { m_stockID = 4, m_templateID = KEY_TEMPLATE, m_platinumCost = 30, m_itemType = SHOP_ITEMS_AND_UPGRADES },
			new PremiumStock { m_stockID = 5, m_templateID = CLAN_TOKEN_TEMPLATE, m_platinumCost = 25, m_itemType = SHOP_ITEMS_AND_UPGRADES },
		};

		internal Item NewItem(int templateID, int count)
		{
			Item item = new Item();
			item.m_serverID = NextItemServerID();
			item.m_templateID = templateID;
			item.m_count = count;
			return item;
		}

		/// <summary>
		/// Puts the items in the list, topping up stacks of the template first; false (and nothing
		/// changed) when they need more places than the limit leaves.
		/// </summary>
		internal bool AddItems(List<Item> items, int limit, int templateID, int count)
		{
			ItemTemplate template = TemplateFor(templateID);
			bool stackable = template != null && template.m_stackable;
			int room = 0;
			if (stackable)
			{
				foreach (Item item in items)
				{
					if (item.m_templateID == templateID)
						room += MAX_STACK - item.m_count;
				}
			}
			int perPlace = stackable ? MAX_STACK : 1;
			int newPlaces = count <= room ? 0 : (count - room + perPlace - 1) / perPlace;
			if (items.Count + newPlaces > limit)
				return false;
			if (stackable)
			{
				foreach (Item item in items)
				{
					if (count == 0)
						break;
					if (item.m_templateID != templateID)
						continue;
					int moved = System.Math.Min(count, MAX_STACK - item.m_count);
					item.m_count += moved;
					count -= moved;
				}
			}
			while (count > 0)
			{
				int placed = System.Math.Min(count, perPlace);
				items.Add(NewItem(templateID, placed));
				count -= placed;
			}
			return true;
		}

		/// <summary>Takes count of the template from the list, emptied stacks going; false if too few.</summary>
		internal static bool TakeItems(List<Item> items, int templateID, int count)
		{
			int held = 0;
			foreach (Item item in items)
			{
				if (item.m_templateID == templateID)
					held += item.m_count;
			}
			if (held < count)
				return false;
			for (int i = items.Count - 1; i >= 0 && count > 0; i--)
			{
				Item item = items[i];
				if (item.m_templateID != templateID)
					continue;
				int taken = System.Math.Min(count, item.m_count);
				item.m_count -= taken;
				count -= taken;
				if (item.m_count == 0)
					items.RemoveAt(i);
			}
			return true;
		}

		/// <summary>
		/// Moves count of the item out of the list: the whole item, or a new item split off its stack.
		/// </summary>
		internal Item SplitItem(List<Item> items, Item item, int count)
		{
			if (count >= item.m_count)
			{
				items.Remove(item);
				return item;
			}
			item.m_count -= count;
			Item split = NewItem(item.m_templateID, count);
			split.m_bound = item.m_bound;
			return split;
		}

		/// <summary>Puts a whole item in the list, merging it into a stack of its template when it can.</summary>
		internal static void PutItem(List<Item> items, Item item)
		{
			ItemTemplate template = item.Template;
			if (template != null && template.m_stackable)
			{
				foreach (Item held in items)
				{
					if (held.m_templateID == item.m_templateID && held.m_count + item.m_count <= MAX_STACK)
					{
						held.m_count += item.m_count;
						return;
					}
				}
			}
			items.Add(item);
		}

		internal Character FindCharacter(uint id)
		{
			Character character;
			return m_characters.TryGetValue(id, out character) ? character : null;
		}

		internal Character FindCharacterByName(string name)
		{
			foreach (Character character in m_characters.Values)
			{
				if (string.Equals(character.m_name, name, System.StringComparison.OrdinalIgnoreCase))
					return character;
			}
			return null;
		}

		internal Mail NewMail(Character sender, string subject, string body)
		{
			Mail mail = new Mail();
			mail.m_id = m_nextMailID++;
			mail.m_senderID = sender != null ? sender.m_id : 0;
			mail.m_sender = sender != null ? sender.m_name : string.Empty;
			mail.m_subject = subject;
			mail.m_body = body;
			return mail;
		}
	}
}
