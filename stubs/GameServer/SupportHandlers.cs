// Stand-in for the game's server: support requests, the offer pages, and the screens the server
// opens on a client (XML popups and their answers, rate-us, web pages, the offer-wall popup).
// NetworkManager.Session.cs writes the requests and reads the replies; NetworkManager.Dispatch reads the offers.
using System;
using System.Collections.Generic;
using Assets.Engine.Enums;
using Lidgren.Network;

namespace GameServer
{
	internal class SupportHandlers
	{
		readonly GameProtocol m_protocol;

		internal SupportHandlers(GameProtocol protocol)
		{
			m_protocol = protocol;
		}

		World World
		{
			get { return m_protocol.World; }
		}

		internal void Register()
		{
			m_protocol.Register(NetworkCommandType.SupportRequest, SupportRequest);
			m_protocol.Register(NetworkCommandType.OpenOffersPage, OpenOffersPage);
			m_protocol.Register(NetworkCommandType.RequestSpecialOffers, RequestSpecialOffers);
			m_protocol.Register(NetworkCommandType.OptionSelected, OptionSelected);
		}

		/// <summary>
		/// S subject, S body. Taken from an account with an e-mail address (the answer goes there),
		/// with a subject and a body. Reply: B status, S message.
		/// </summary>
		void SupportRequest(Session session, NetIncomingMessage msg)
		{
			string subject = msg.ReadString().Trim();
			string body = msg.ReadString().Trim();
			Account account = session.m_account;
			string refusal = null;
			if (account == null)
				refusal = "Not logged in.";
			else if (account.m_email.Length == 0)
				refusal = "Please register an e-mail address first, so that we can answer you.";
			else if (subject.Length == 0 || body.Length == 0)
				refusal = "Please enter a subject and a description of your problem.";

			NetOutgoingMessage reply = m_protocol.CreateMessage(NetworkCommandType.SupportRequestReply);
			if (refusal != null)
			{
				reply.Write((byte)NetworkCommandStatus.Rejected);
				reply.Write(refusal);
				m_protocol.Send(session, reply);
				return;
			}
			SupportRequest request = new SupportRequest();
			request.m_characterName = session.m_character != null ? session.m_character.m_name : string.Empty;
			request.m_subject = subject;
			request.m_body = body;
			account.m_supportRequests.Add(request);
			Console.WriteLine("game: support request from " + account.m_user + ": " + subject);
			reply.Write((byte)NetworkCommandStatus.Accepted);
			reply.Write("Your support request has been sent. We will answer you at " + account.m_email + ".");
			m_protocol.Send(session, reply);
		}

		/// <summary>
		/// VI page (0 W3i, 1 SuperSonic, 2 special offers). The offers come from the ad networks, and
		/// none is reached here: no page is opened and the player is told so.
		/// </summary>
		void OpenOffersPage(Session session, NetIncomingMessage msg)
		{
			int page = msg.ReadVariableInt32();
			if (session.m_character == null)
				return;
			session.m_offerPagesAsked.Add(page);
			m_protocol.Social.SendSystemLine(session.m_character, "No offers are available at the moment.");
		}

		/// <summary>Empty. Reply: VI number of special offers running (none).</summary>
		void RequestSpecialOffers(Session session, NetIncomingMessage msg)
		{
			if (session.m_character == null)
				return;
			NetOutgoingMessage reply = m_protocol.CreateMessage(NetworkCommandType.RequestSpecialOffers);
			reply.WriteVariableInt32(0);
			m_protocol.Send(session, reply);
		}

		/// <summary>VI popup id, VI value: the option the player chose in an XML popup.</summary>
		void OptionSelected(Session session, NetIncomingMessage msg)
		{
			int popupID = msg.ReadVariableInt32();
			int value = msg.ReadVariableInt32();
			session.m_popupAnswers.Add(new KeyValuePair<int, int>(popupID, value));
			Console.WriteLine("game: popup " + popupID + " answered " + value);
		}

		#region screens the server opens

		/// <summary>InGamePopup: VI popup id, S popup page (XML).</summary>
		internal void SendInGamePopup(Session session, int popupID, string page)
		{
			NetOutgoingMessage msg = m_protocol.CreateMessage(NetworkCommandType.InGamePopup);
			msg.WriteVariableInt32(popupID);
			msg.Write(page);
			m_protocol.Send(session, msg);
		}

		/// <summary>RateUsPopup: S popup page (XML).</summary>
		internal void SendRateUs(Session session, string page)
		{
			NetOutgoingMessage msg = m_protocol.CreateMessage(NetworkCommandType.RateUsPopup);
			msg.Write(page);
			m_protocol.Send(session, msg);
		}

		/// <summary>OpenWebPage: S url.</summary>
		internal void SendOpenWebPage(Session session, string url)
		{
			NetOutgoingMessage msg = m_protocol.CreateMessage(NetworkCommandType.OpenWebPage);
			msg.Write(url);
			m_protocol.Send(session, msg);
		}

		/// <summary>OpenGuiPage: VI CGame.GameScreen.</summary>
		internal void SendOpenGuiPage(Session session, int screen)
		{
			NetOutgoingMessage msg = m_protocol.CreateMessage(NetworkCommandType.OpenGuiPage);
			msg.WriteVariableInt32(screen);
			m_protocol.Send(session, msg);
		}

		/// <summary>OfferwallPopup: empty.</summary>
		internal void SendOfferwallPopup(Session session)
		{
			m_protocol.Send(session, m_protocol.CreateMessage(NetworkCommandType.OfferwallPopup));
		}

		#endregion
	}

	internal partial class Session
	{
		/// <summary>The offer pages asked for and the XML popups' answers (popup id, value).</summary>
		internal List<int> m_offerPagesAsked = new List<int>();
		internal List<KeyValuePair<int, int>> m_popupAnswers = new List<KeyValuePair<int, int>>();
	}
}
