// Stand-in for the game's server: mail (MailMessage + VI MailNetworkHandler.MailMessageType; the
// client writes in MailNetworkHandler.cs and reads in CMailbox.cs and CPlayerMail.cs). Postage is
// paid in stamp items: one per mail and one more per attached item.
using System.Collections.Generic;
using Assets.Engine.Enums;
using Lidgren.Network;

namespace GameServer
{
	internal class MailHandlers
	{
		// MailNetworkHandler.MailMessageType.
		const int MAIL_LIST = 1, UNREAD_NOTIFICATION = 2, MAIL_UPDATE = 3, SEND_INFO = 4, REQUEST_MAILBOX = 5, REQUEST_MESSAGE_INFO = 6,
			DELETE_MESSAGE = 7, RETURN_MESSAGE = 8, TAKE_ATTACHMENTS = 9, REQUEST_SEND_DETAILS = 10, SEND_MESSAGE = 11,
			CLOSED_MAILBOX = 12;

		readonly GameProtocol m_protocol;

		internal MailHandlers(GameProtocol protocol)
		{
			m_protocol = protocol;
		}

		World World
		{
			get { return m_protocol.World; }
		}

		internal void Register()
		{
			m_protocol.Register(NetworkCommandType.MailMessage, MailMessage);
		}

		internal static int Postage(int itemCount)
		{
			return 1 + itemCount;
		}

		void MailMessage(Session session, NetIncomingMessage msg)
		{
			Character c = session.m_character;
			if (c == null)
				return;
			int type = msg.ReadVariableInt32();
			switch (type)
			{
				case REQUEST_MAILBOX:
					c.m_mailboxOpen = true;
					SendList(session);
					break;
				case CLOSED_MAILBOX:
					c.m_mailboxOpen = false;
					break;
				case REQUEST_MESSAGE_INFO:
					Open(session, msg.ReadVariableInt32());
					break;
				case DELETE_MESSAGE:
					Delete(session, msg.ReadVariableInt32());
					break;
				case RETURN_MESSAGE:
					Return(session, msg.ReadVariableInt32());
					break;
				case TAKE_ATTACHMENTS:
					TakeAttachments(session, msg.ReadVariableInt32());
					break;
				case REQUEST_SEND_DETAILS:
					SendDetails(session, msg);
					break;
				case SEND_MESSAGE:
					Send(session, msg);
					break;
			}
		}

		NetOutgoingMessage Message(int type)
		{
			NetOutgoingMessage msg = m_protocol.CreateMessage(NetworkCommandType.MailMessage);
			msg.WriteVariableInt32(type);
			return msg;
		}

		/// <summary>1: the limits (name, subject, message, items, level), then VI n × MAIL.</summary>
		void SendList(Session session)
		{
			Character c = session.m_character;
			NetOutgoingMessage list = Message(MAIL_LIST);
			list.WriteVariableInt32(World.MAIL_MAX_NAME);
			list.WriteVariableInt32(World.MAIL_MAX_SUBJECT);
			list.WriteVariableInt32(World.MAIL_MAX_MESSAGE);
			list.WriteVariableInt32(World.MAIL_MAX_ITEMS);
			list.WriteVariableInt32(World.MAIL_MIN_LEVEL);
			list.WriteVariableInt32(c.m_mailbox.Count);
			foreach (Mail mail in c.m_mailbox)
				WriteSummary(list, mail);
			m_protocol.Send(session, list);
		}

		/// <summary>MAIL: VI id, VI sender id, S sender, S subject, VI gold, B has items, B read, VI days left.</summary>
		static void WriteSummary(NetOutgoingMessage msg, Mail mail)
		{
			msg.WriteVariableInt32(mail.m_id);
			msg.WriteVariableInt32((int)mail.m_senderID);
			msg.Write(mail.m_sender);
			msg.Write(mail.m_subject);
			msg.WriteVariableInt32(mail.m_gold);
			msg.Write((byte)(mail.m_items.Count > 0 ? 1 : 0));
			msg.Write((byte)(mail.m_read ? 1 : 0));
			msg.WriteVariableInt32(mail.m_daysToExpiry);
		}

		/// <summary>3: B 1, MAIL, S body, VI n × (VI id, VI template, VI count, B bound, VI charges); or B 0, VI id.</summary>
		void SendUpdate(Session session, Mail mail, int mailID)
		{
			NetOutgoingMessage update = Message(MAIL_UPDATE);
			update.Write((byte)(mail != null ? 1 : 0));
			if (mail == null)
			{
				update.WriteVariableInt32(mailID);
				m_protocol.Send(session, update);
				return;
			}
			WriteSummary(update, mail);
			update.Write(mail.m_body);
			update.WriteVariableInt32(mail.m_items.Count);
			foreach (Item item in mail.m_items)
			{
				update.WriteVariableInt32(item.m_serverID);
				update.WriteVariableInt32(item.m_templateID);
				update.WriteVariableInt32(item.m_count);
				update.Write((byte)(item.m_bound ? 1 : 0));
				update.WriteVariableInt32(item.m_charges);
			}
			m_protocol.Send(session, update);
		}

		/// <summary>The mail is read from now on.</summary>
		void Open(Session session, int mailID)
		{
			Mail mail = session.m_character.m_mailbox.Find(m => m.m_id == mailID);
			if (mail != null)
				mail.m_read = true;
			SendUpdate(session, mail, mailID);
		}

		void Delete(Session session, int mailID)
		{
			session.m_character.m_mailbox.RemoveAll(m => m.m_id == mailID);
			SendList(session);
		}

		/// <summary>The mail goes back to its sender with what is still attached.</summary>
		void Return(Session session, int mailID)
		{
			Character c = session.m_character;
			Mail mail = c.m_mailbox.Find(m => m.m_id == mailID);
			Character sender = mail != null ? World.FindCharacter(mail.m_senderID) : null;
			if (sender != null && sender != c)
			{
				c.m_mailbox.Remove(mail);
				Mail returned = World.NewMail(c, "Returned: " + mail.m_subject, mail.m_body);
				returned.m_gold = mail.m_gold;
				returned.m_items.AddRange(mail.m_items);
				Deliver(sender, returned);
			}
			SendList(session);
		}

		/// <summary>The gold and the items move to the bag, if they fit.</summary>
		void TakeAttachments(Session session, int mailID)
		{
			Character c = session.m_character;
			Mail mail = c.m_mailbox.Find(m => m.m_id == mailID);
			if (mail != null && c.m_carried.Count + mail.m_items.Count <= Character.BAG_SIZE)
			{
				c.m_coins += mail.m_gold;
				mail.m_gold = 0;
				foreach (Item item in mail.m_items)
					World.PutItem(c.m_carried, item);
				mail.m_items.Clear();
			}
			m_protocol.WorldHandlers.SendInventory(session);
			SendUpdate(session, mail, mailID);
		}

		/// <summary>
		/// S recipient, VI message length, VI gold, VI item count. 4: the four echoed, B valid; when
		/// valid, SPC of the recipient and VI postage.
		/// </summary>
		void SendDetails(Session session, NetIncomingMessage msg)
		{
			Character c = session.m_character;
			string name = msg.ReadString();
			int length = msg.ReadVariableInt32();
			int gold = msg.ReadVariableInt32();
			int itemCount = msg.ReadVariableInt32();
			Character recipient = World.FindCharacterByName(name);
			int postage = Postage(itemCount);
			bool valid = recipient != null && recipient != c && length <= World.MAIL_MAX_MESSAGE && gold >= 0 && gold <= c.m_coins
				&& itemCount <= World.MAIL_MAX_ITEMS && c.m_level >= World.MAIL_MIN_LEVEL && c.CountCarried(World.STAMP_TEMPLATE) >= postage;
			NetOutgoingMessage reply = Message(SEND_INFO);
			reply.Write(name);
			reply.WriteVariableInt32(length);
			reply.WriteVariableInt32(gold);
			reply.WriteVariableInt32(itemCount);
			reply.Write((byte)(valid ? 1 : 0));
			if (valid)
			{
				reply.Write(recipient.m_name);
				reply.WriteVariableInt32((int)recipient.m_id);
				reply.Write((byte)(m_protocol.SessionOf(recipient) != null ? 1 : 0));
				reply.WriteVariableInt32(recipient.m_zoneID);
				reply.WriteVariableInt32(recipient.m_level);
				reply.WriteVariableInt32(recipient.m_class);
				reply.WriteVariableInt32(recipient.m_race);
				reply.WriteVariableInt32(postage);
			}
			m_protocol.Send(session, reply);
		}

		/// <summary>
		/// VI postage, VI recipient id, S subject, S body, VI gold, VI n × (VI server id, VI template,
		/// VI count) (-1s for an empty place). Checked again; the stamps, gold and items leave the
		/// sender, who then sees the bag.
		/// </summary>
		void Send(Session session, NetIncomingMessage msg)
		{
			Character c = session.m_character;
			msg.ReadVariableInt32();
			Character recipient = World.FindCharacter((uint)msg.ReadVariableInt32());
			string subject = msg.ReadString();
			string body = msg.ReadString();
			int gold = msg.ReadVariableInt32();
			int count = msg.ReadVariableInt32();
			List<int[]> attached = new List<int[]>();
			for (int i = 0; i < count; i++)
			{
				int serverID = msg.ReadVariableInt32();
				msg.ReadVariableInt32();
				int number = msg.ReadVariableInt32();
				if (serverID >= 0)
					attached.Add(new[] { serverID, number });
			}
			int postage = Postage(attached.Count);
			bool valid = recipient != null && recipient != c && subject.Length > 0 && subject.Length <= World.MAIL_MAX_SUBJECT
				&& body.Length <= World.MAIL_MAX_MESSAGE && gold >= 0 && gold <= c.m_coins && attached.Count <= World.MAIL_MAX_ITEMS
				&& c.CountCarried(World.STAMP_TEMPLATE) >= postage;
			foreach (int[] entry in attached)
			{
				Item item = c.FindCarried(entry[0]);
				if (item == null || entry[1] <= 0 || entry[1] > item.m_count || item.Template.m_noTrade || item.m_bound)
					valid = false;
			}
			if (valid)
			{
				Mail mail = World.NewMail(c, subject, body);
				foreach (int[] entry in attached)
					mail.m_items.Add(World.SplitItem(c.m_carried, c.FindCarried(entry[0]), entry[1]));
				World.TakeItems(c.m_carried, World.STAMP_TEMPLATE, postage);
				c.m_coins -= gold;
				mail.m_gold = gold;
				Deliver(recipient, mail);
			}
			m_protocol.WorldHandlers.SendInventory(session);
		}

		/// <summary>Into the recipient's box; a recipient in the game sees the list, or the unread mark (2).</summary>
		void Deliver(Character recipient, Mail mail)
		{
			recipient.m_mailbox.Add(mail);
			Session other = m_protocol.SessionOf(recipient);
			if (other == null)
				return;
			if (recipient.m_mailboxOpen)
				SendList(other);
			else
				m_protocol.Send(other, Message(UNREAD_NOTIFICATION));
		}
	}
}
