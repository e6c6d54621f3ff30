// Stand-in for the game's server: trading between two characters (TradeMessage + VI opcode;
// CH_TradeNetworkHandler.cs writes the requests and reads the replies). A character nobody is
// playing (no session) is played by the server: it takes up a trade it is asked for, gets ready
// and confirms when the other side does, and offers nothing itself.
using System.Collections.Generic;
using Assets.Engine.Enums;
using Lidgren.Network;

namespace GameServer
{
	internal class TradeHandlers
	{
		// CH_TradeNetworkHandler.TRADE_MESSAGE.
		const int SELF_INITIATE = 0, OTHER_INITIATE = 1, SELF_CANCEL = 2, OTHER_CANCEL = 3, SELF_UPDATE_SLOT = 4,
			SCREEN_UPDATE = 5, SELF_READY = 6, OTHER_READY = 7, COMPLETE = 8, CLIENT_ACCEPT = 9, OPEN_WINDOW = 10;

		readonly GameProtocol m_protocol;

		internal TradeHandlers(GameProtocol protocol)
		{
			m_protocol = protocol;
		}

		World World
		{
			get { return m_protocol.World; }
		}

		internal void Register()
		{
			m_protocol.Register(NetworkCommandType.TradeMessage, TradeMessage);
		}

		void TradeMessage(Session session, NetIncomingMessage msg)
		{
			Character c = session.m_character;
			if (c == null)
				return;
			int opcode = msg.ReadVariableInt32();
			switch (opcode)
			{
				case SELF_INITIATE:
					Initiate(c, World.FindCharacter((uint)msg.ReadVariableInt32()), msg.ReadByte() == 1);
					break;
				case SELF_CANCEL:
					msg.ReadVariableInt32();
					Cancel(c);
					break;
				case SELF_UPDATE_SLOT:
					UpdateSlot(c, msg);
					break;
				case SELF_READY:
					Ready(c, msg.ReadByte() != 0);
					break;
				case CLIENT_ACCEPT:
					msg.ReadVariableInt32();
					Accept(c);
					break;
			}
		}

		Session SessionOf(Character character)
		{
			return m_protocol.SessionOf(character);
		}

		void Send(Character character, NetOutgoingMessage msg)
		{
			Session session = SessionOf(character);
			if (session != null)
				m_protocol.Send(session, msg);
		}

		NetOutgoingMessage Message(int opcode)
		{
			NetOutgoingMessage msg = m_protocol.CreateMessage(NetworkCommandType.TradeMessage);
			msg.WriteVariableInt32(opcode);
			return msg;
		}

		/// <summary>
		/// VI other, B is reply. A request goes to the other side (1: VI from, B 0); a reply to a
		/// request the other made opens the trade for both (10: VI partner).
		/// </summary>
		void Initiate(Character c, Character other, bool isReply)
		{
			if (other == null || other == c || c.m_trade != null || other.m_trade != null)
				return;
			bool played = SessionOf(other) == null;
			if (isReply)
			{
				if (!c.m_tradeRequestsFrom.Remove(other.m_id))
					return;
				Open(c, other);
				return;
			}
			if (played)
			{
				Open(c, other);
				return;
			}
			other.m_tradeRequestsFrom.Add(c.m_id);
			NetOutgoingMessage request = Message(OTHER_INITIATE);
			request.WriteVariableInt32((int)c.m_id);
			request.Write((byte)0);
			Send(other, request);
		}

		/// <summary>
		/// A character the server plays asks a player to trade (1: VI from, B 0); the player's
		/// accepting reply opens the trade.
		/// </summary>
		internal void Asks(Character from, Character player)
		{
			if (from.m_trade != null || player.m_trade != null)
				return;
			player.m_tradeRequestsFrom.Add(from.m_id);
			NetOutgoingMessage request = Message(OTHER_INITIATE);
			request.WriteVariableInt32((int)from.m_id);
			request.Write((byte)0);
			Send(player, request);
		}

		void Open(Character a, Character b)
		{
			a.m_trade = new TradeOffer { m_partner = b };
			b.m_trade = new TradeOffer { m_partner = a };
			NetOutgoingMessage toA = Message(OPEN_WINDOW);
			toA.WriteVariableInt32((int)b.m_id);
			Send(a, toA);
			NetOutgoingMessage toB = Message(OPEN_WINDOW);
			toB.WriteVariableInt32((int)a.m_id);
			Send(b, toB);
		}

		/// <summary>Both offers go back to their owners; the other side hears 3: VI who cancelled.</summary>
		void Cancel(Character c)
		{
			TradeOffer offer = c.m_trade;
			if (offer == null)
				return;
			Character other = offer.m_partner;
			Return(c);
			Return(other);
			NetOutgoingMessage cancelled = Message(OTHER_CANCEL);
			cancelled.WriteVariableInt32((int)c.m_id);
			Send(other, cancelled);
		}

		static void Return(Character c)
		{
			if (c.m_trade == null)
				return;
			foreach (Item item in c.m_trade.m_items)
				World.PutItem(c.m_carried, item);
			c.m_coins += c.m_trade.m_coins;
			c.m_trade = null;
		}

		/// <summary>
		/// Item: B 0, B into the offer, VI template, VI server id, VI count. Coins: B 1, VI coins
		/// offered. Both sides then see the offers (5), and both ready marks are cleared.
		/// </summary>
		void UpdateSlot(Character c, NetIncomingMessage msg)
		{
			bool isMoney = msg.ReadByte() == 1;
			TradeOffer offer = c.m_trade;
			string refusal = null;
			if (isMoney)
			{
				int coins = msg.ReadVariableInt32();
				if (offer == null)
					return;
				if (coins < 0 || coins > c.m_coins + offer.m_coins)
					refusal = "You do not have that much gold.";
				else
				{
					c.m_coins += offer.m_coins - coins;
					offer.m_coins = coins;
				}
			}
			else
			{
				bool intoOffer = msg.ReadByte() == 1;
				msg.ReadVariableInt32();
				int serverID = msg.ReadVariableInt32();
				int count = msg.ReadVariableInt32();
				if (offer == null)
					return;
				List<Item> from = intoOffer ? c.m_carried : offer.m_items;
				Item item = from.Find(held => held.m_serverID == serverID);
				if (item == null)
					refusal = "You do not have that item.";
				else if (intoOffer && (item.Template.m_noTrade || item.m_bound))
					refusal = "That item cannot be traded.";
				else if (count <= 0 || count > item.m_count)
					refusal = "You do not have that many.";
				else if (intoOffer)
					offer.m_items.Add(World.SplitItem(from, item, count));
				else
					World.PutItem(c.m_carried, World.SplitItem(from, item, count));
			}
			offer.m_ready = offer.m_confirmed = false;
			offer.m_partner.m_trade.m_ready = offer.m_partner.m_trade.m_confirmed = false;
			ScreenUpdate(c, refusal);
			ScreenUpdate(offer.m_partner, null);
		}

		/// <summary>5: B status (S reason when refused), INV of the bag, own offer, the other's offer.</summary>
		void ScreenUpdate(Character c, string refusal)
		{
			NetOutgoingMessage update = Message(SCREEN_UPDATE);
			update.Write((byte)(refusal == null ? NetworkCommandStatus.Accepted : NetworkCommandStatus.Rejected));
			if (refusal != null)
				update.Write(refusal);
			MessageBlocks.WriteInventoryWithMoney(update, c);
			WriteOffer(update, c.m_trade);
			WriteOffer(update, c.m_trade.m_partner.m_trade);
			Send(c, update);
		}

		/// <summary>An offer as INV: its coins, no equipped items, its items.</summary>
		static void WriteOffer(NetOutgoingMessage msg, TradeOffer offer)
		{
			msg.WriteVariableInt32(offer != null ? offer.m_coins : 0);
			msg.WriteVariableInt32(0);
			msg.WriteVariableInt32(offer != null ? offer.m_items.Count : 0);
			if (offer != null)
			{
				foreach (Item item in offer.m_items)
					MessageBlocks.WriteItem(msg, item);
			}
		}

		/// <summary>B ready; the other side hears 7: B ready. A played partner gets ready too.</summary>
		void Ready(Character c, bool ready)
		{
			TradeOffer offer = c.m_trade;
			if (offer == null)
				return;
			offer.m_ready = ready;
			offer.m_confirmed = false;
			Character other = offer.m_partner;
			NetOutgoingMessage toOther = Message(OTHER_READY);
			toOther.Write((byte)(ready ? 1 : 0));
			Send(other, toOther);
			if (SessionOf(other) == null)
			{
				other.m_trade.m_ready = ready;
				NetOutgoingMessage toSelf = Message(OTHER_READY);
				toSelf.Write((byte)(ready ? 1 : 0));
				Send(c, toSelf);
			}
		}

		/// <summary>
		/// VI partner. Once both are ready and have confirmed (a played partner confirms with the
		/// other), the offers change hands and both hear 8: INV of the bag and two empty offers.
		/// </summary>
		void Accept(Character c)
		{
			TradeOffer offer = c.m_trade;
			if (offer == null || !offer.m_ready)
				return;
			Character other = offer.m_partner;
			offer.m_confirmed = true;
			if (SessionOf(other) == null)
				other.m_trade.m_confirmed = true;
			if (!other.m_trade.m_confirmed || !other.m_trade.m_ready)
				return;
			if (!Fits(c, other.m_trade) || !Fits(other, offer))
			{
				Cancel(c);
				NetOutgoingMessage cancelled = Message(OTHER_CANCEL);
				cancelled.WriteVariableInt32((int)other.m_id);
				Send(c, cancelled);
				return;
			}
			Deliver(c, other.m_trade);
			Deliver(other, offer);
			c.m_trade = null;
			other.m_trade = null;
			Complete(c);
			Complete(other);
		}

		static bool Fits(Character c, TradeOffer incoming)
		{
			return c.m_carried.Count + incoming.m_items.Count <= Character.BAG_SIZE;
		}

		static void Deliver(Character c, TradeOffer incoming)
		{
			foreach (Item item in incoming.m_items)
				World.PutItem(c.m_carried, item);
			c.m_coins += incoming.m_coins;
		}

		void Complete(Character c)
		{
			NetOutgoingMessage done = Message(COMPLETE);
			MessageBlocks.WriteInventoryWithMoney(done, c);
			WriteOffer(done, null);
			WriteOffer(done, null);
			Send(c, done);
		}
	}
}
