// Stand-in for the game's server: login, guest login, account creation, guest clearing and account
// option changes (NetworkManager.Session.cs writes the requests; NetworkManager.Dispatch, .Combat and .Session read the replies).
using System;
using System.Security.Cryptography;
using Assets.Engine.Enums;
using Lidgren.Network;

namespace GameServer
{
	internal class AccountHandlers
	{
		internal const string GUEST_PREFIX = "guest_";

		// CAccountOptionsAction.ACCOUNT_ACTION
		const int AA_CHANGE_PASSWORD = 0;
		const int AA_RESET_PASSWORD = 1;
		const int AA_REGISTER_EMAIL = 2;

		readonly GameProtocol m_protocol;

		internal AccountHandlers(GameProtocol protocol)
		{
			m_protocol = protocol;
		}

		World World
		{
			get { return m_protocol.World; }
		}

		internal void Register()
		{
			m_protocol.Register(NetworkCommandType.Login, Login);
			m_protocol.Register(NetworkCommandType.CreateAccount, CreateAccount);
			m_protocol.Register(NetworkCommandType.ClearGuestAccount, ClearGuestAccount);
			m_protocol.Register(NetworkCommandType.AccountOptionsChange, AccountOptionsChange);
		}

		/// <summary>A user name a new account may take: free and not of the guest form.</summary>
		internal static bool IsNewAccountNameAllowed(World world, string user)
		{
			return world.IsAccountNameFree(user) && !user.StartsWith(GUEST_PREFIX, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>B type, S user, S password. Guests: user = "guest_" + lower-case pass, made on first login.</summary>
		void Login(Session session, NetIncomingMessage msg)
		{
			Registration_Type type = (Registration_Type)msg.ReadByte();
			string user = msg.ReadString();
			string password = msg.ReadString();

			Account account = null;
			string reason = null;
			switch (type)
			{
				case Registration_Type.Normal:
					account = World.FindAccount(user);
					if (account == null || account.m_password != password)
					{
						account = null;
						reason = "Incorrect user name or password.";
					}
					break;
				case Registration_Type.Guest:
					if (string.IsNullOrEmpty(password) || user != GUEST_PREFIX + password.ToLowerInvariant())
					{
						reason = "Invalid guest account.";
						break;
					}
					account = World.FindAccount(user);
					if (account == null)
					{
						account = World.CreateAccount(user, password, string.Empty, true);
						Console.WriteLine("game: guest account " + user + " opened");
					}
					else if (!account.m_guest || account.m_password != password)
					{
						account = null;
						reason = "Invalid guest account.";
					}
					break;
				default:
					reason = "Facebook sign-in is not available.";
					break;
			}

			NetOutgoingMessage reply = m_protocol.CreateMessage(NetworkCommandType.LoginReply);
			if (account == null)
			{
				reply.Write((byte)NetworkCommandStatus.Rejected);
				reply.Write(reason);
				reply.Write((byte)0);
				m_protocol.Send(session, reply);
				return;
			}
			LogIn(session, account);
			reply.Write((byte)NetworkCommandStatus.Accepted);
			reply.Write(session.m_sessionID);
			reply.Write((byte)(string.IsNullOrEmpty(account.m_email) ? 0 : 1));
			m_protocol.Send(session, reply);
		}

		/// <summary>
		/// The account is played on this connection only: an older connection logged in to it is closed.
		/// </summary>
		void LogIn(Session session, Account account)
		{
			CloseSessionsOf(account, session, "Logged in from another connection");
			session.m_account = account;
			session.m_character = null;
			session.m_sessionID = (uint)RandomNumberGenerator.GetInt32(1, int.MaxValue);
			Console.WriteLine("game: " + account.m_user + " logged in");
		}

		void CloseSessionsOf(Account account, Session except, string reason)
		{
			foreach (Session other in m_protocol.SessionsOf(account))
			{
				if (other != except)
				{
					other.m_account = null;
					other.m_character = null;
					other.m_connection.Disconnect(reason);
				}
			}
		}

		/// <summary>
		/// S user, S password, S email, S displayName. A guest registering sends its guest pass and
		/// guest user name in the last two (RegisterGuestAccountTask); the new account then takes over
		/// the guest's characters.
		/// </summary>
		void CreateAccount(Session session, NetIncomingMessage msg)
		{
			string user = msg.ReadString();
			string password = msg.ReadString();
			string email = msg.ReadString();
			string displayName = msg.ReadString();

			string reason = null;
			if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(password))
				reason = "Please enter a user name and a password.";
			else if (!IsNewAccountNameAllowed(World, user))
				reason = "Account Name is already in use. Please try another.";

			NetOutgoingMessage reply = m_protocol.CreateMessage(NetworkCommandType.CreateAccountReply);
			if (reason != null)
			{
				reply.Write((byte)NetworkCommandStatus.Rejected);
				reply.Write(reason);
				reply.Write((byte)0);
				m_protocol.Send(session, reply);
				return;
			}

			Account guest = World.FindAccount(displayName);
			bool fromGuest = guest != null && guest.m_guest && guest.m_password == email;
			Account account = World.CreateAccount(user, password, fromGuest ? string.Empty : email, false);
			if (fromGuest)
			{
				account.m_slots = guest.m_slots;
				account.m_lastSelectedCharacterID = guest.m_lastSelectedCharacterID;
				guest.m_slots = new Character[World.CHARACTER_SLOTS];
				CloseSessionsOf(guest, session, "Guest account registered");
				World.RemoveAccount(guest);
				Console.WriteLine("game: guest account " + guest.m_user + " registered as " + user);
			}
			else
			{
				Console.WriteLine("game: account " + user + " created");
			}
			LogIn(session, account);
			reply.Write((byte)NetworkCommandStatus.Accepted);
			reply.Write(session.m_sessionID);
			m_protocol.Send(session, reply);
		}

		/// <summary>S guest user, S guest pass: the guest account is forgotten. No reply.</summary>
		void ClearGuestAccount(Session session, NetIncomingMessage msg)
		{
			string user = msg.ReadString();
			string password = msg.ReadString();
			Account guest = World.FindAccount(user);
			if (guest == null || !guest.m_guest || guest.m_password != password || guest == session.m_account)
				return;
			CloseSessionsOf(guest, null, "Guest account cleared");
			World.RemoveAccount(guest);
			Console.WriteLine("game: guest account " + user + " cleared");
		}

		/// <summary>
		/// VI action, S user, S old password, S new password, S email. A change of password is for the
		/// logged-in account; a reset needs the account's e-mail address and makes a new password; an
		/// e-mail address is stored on the logged-in (registered) account.
		/// Reply: B status, S message, under AccountOptionsChangeConnected when logged in.
		/// </summary>
		void AccountOptionsChange(Session session, NetIncomingMessage msg)
		{
			int action = msg.ReadVariableInt32();
			string user = msg.ReadString();
			string oldPassword = msg.ReadString();
			string newPassword = msg.ReadString();
			string email = msg.ReadString();

			bool accepted = false;
			string message;
			if (action == AA_CHANGE_PASSWORD)
			{
				Account account = session.m_account ?? World.FindAccount(user);
				if (account == null)
					message = "Please sign in to change your password.";
				else if (account.m_guest)
					message = "A guest account has no password to change. Please register first.";
				else if (account.m_password != oldPassword)
					message = "The old password is incorrect.";
				else if (string.IsNullOrEmpty(newPassword))
					message = "Please enter a new password.";
				else
				{
					account.m_password = newPassword;
					accepted = true;
					message = "Your password has been changed.";
				}
			}
			else if (action == AA_RESET_PASSWORD)
			{
				Account account = World.FindAccount(user);
				if (account == null || account.m_guest)
					message = "There is no account with that user name.";
				else if (string.IsNullOrEmpty(account.m_email) || !string.Equals(account.m_email, email, StringComparison.OrdinalIgnoreCase))
					message = "That e-mail address is not registered for this account.";
				else
				{
					account.m_password = NewPassword();
					Console.WriteLine("game: mail to " + account.m_email + ": new password for " + account.m_user + " is " + account.m_password);
					accepted = true;
					message = "A new password has been sent to " + account.m_email + ".";
				}
			}
			else if (action == AA_REGISTER_EMAIL)
			{
				Account account = session.m_account;
				if (account == null || account.m_guest)
					message = "Please sign in with a registered account first.";
				else
				{
					account.m_email = email;
					accepted = true;
					message = "Your e-mail address has been registered.";
				}
			}
			else
			{
				message = "Unknown account action.";
			}

			NetOutgoingMessage reply = m_protocol.CreateMessage(session.LoggedIn ? NetworkCommandType.AccountOptionsChangeConnected : NetworkCommandType.AccountOptionsChange);
			reply.Write((byte)(accepted ? NetworkCommandStatus.Accepted : NetworkCommandStatus.Rejected));
			reply.Write(message);
			m_protocol.Send(session, reply);
		}

		static string NewPassword()
		{
			const string letters = "abcdefghjkmnpqrstuvwxyz23456789";
			char[] chars = new char[8];
			for (int i = 0; i < chars.Length; i++)
				chars[i] = letters[RandomNumberGenerator.GetInt32(letters.Length)];
			return new string(chars);
		}
	}
}
