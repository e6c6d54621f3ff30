// Stand-in for the game's server: its operator's console. Each line typed on the server's standard
// input sends one of the messages the server sends on its own (screens it opens, the debug overlay,
// the companion's requests) to a player playing in the world; see Lines for the forms.
using System;
using System.Collections.Generic;

namespace GameServer
{
	internal class OperatorLines
	{
		internal const string Lines = "popup <player> <page>, rateus <player> [page], webpage <player> <url>, guipage <player> <screen number>, "
			+ "offerwall <player>, debug <player or account>, cadoc friend|party|clan|duel <player> [clan name]";
		const string RATE_US_PAGE = "<body><p>Enjoying the game? Rate us!</p><a href=\"CLOSE\"><img src=\"btnOk\"/></a></body>";

		readonly GameProtocol m_protocol;
		int m_nextPopupID = 1;

		internal OperatorLines(GameProtocol protocol)
		{
			m_protocol = protocol;
		}

		/// <summary>Runs one typed line; the answer says what was sent, or why nothing was.</summary>
		internal string Run(string line)
		{
			string[] words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
				return string.Empty;
			string command = words[0].ToLowerInvariant();
			if (command == "cadoc" && words.Length == 3)
			{
				string[] rest = words[2].Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
				return Cadoc(words[1].ToLowerInvariant(), rest[0], rest.Length > 1 ? rest[1] : World.COMPANION_NAME + "'s Clan");
			}
			if (words.Length < 2 || command == "cadoc")
				return "operator: lines are " + Lines;
			string arg = words.Length > 2 ? words[2].Trim() : null;
			lock (m_protocol.World.Lock)
			{
				if (command == "debug")
					return Debug(words[1]);
				Session session = Playing(words[1]);
				if (session == null)
					return "operator: " + words[1] + " is not playing";
				int screen;
				switch (command)
				{
					case "popup":
						if (arg == null)
							break;
						m_protocol.Support.SendInGamePopup(session, m_nextPopupID, arg);
						return "operator: popup " + m_nextPopupID++ + " sent to " + words[1];
					case "rateus":
						m_protocol.Support.SendRateUs(session, arg ?? RATE_US_PAGE);
						return "operator: rate-us page sent to " + words[1];
					case "webpage":
						if (arg == null)
							break;
						m_protocol.Support.SendOpenWebPage(session, arg);
						return "operator: " + arg + " opened for " + words[1];
					case "guipage":
						if (!int.TryParse(arg, out screen))
							break;
						m_protocol.Support.SendOpenGuiPage(session, screen);
						return "operator: screen " + screen + " opened for " + words[1];
					case "offerwall":
						m_protocol.Support.SendOfferwallPopup(session);
						return "operator: offer wall sent to " + words[1];
				}
			}
			return "operator: lines are " + Lines;
		}

		/// <summary>The live session playing the named character.</summary>
		Session Playing(string name)
		{
			foreach (Session session in m_protocol.Playing())
			{
				if (string.Equals(session.m_character.m_name, name, StringComparison.OrdinalIgnoreCase))
					return session;
			}
			return null;
		}

		/// <summary>The account of the named character (or the named account): who it is and what it plays.</summary>
		string Debug(string name)
		{
			Session session = Playing(name);
			Account account = session != null ? session.m_account : m_protocol.World.FindAccount(name);
			if (account == null)
				return "operator: no player or account " + name;
			Dictionary<string, string> values = new Dictionary<string, string> { { "account", account.m_user } };
			Character c = session != null ? session.m_character : null;
			if (c != null)
			{
				values["character"] = c.m_name;
				values["zone"] = c.m_zoneID.ToString();
				values["position"] = c.m_x + ", " + c.m_y + ", " + c.m_z;
				values["health"] = c.m_health + "/" + c.MaxHealth;
				values["energy"] = c.m_energy + "/" + c.MaxEnergy;
			}
			if (!DeveloperHandlers.SendDebugValues(m_protocol, account, values))
				return "operator: " + name + " is not logged in";
			return "operator: debug values sent to " + account.m_user;
		}

		/// <summary>The companion asks the player; with no clan of his own he founds one to invite them to.</summary>
		string Cadoc(string request, string name, string clanName)
		{
			lock (m_protocol.World.Lock)
			{
				Session session = Playing(name);
				if (session == null)
					return "operator: " + name + " is not playing";
				Character player = session.m_character;
				SocialHandlers social = m_protocol.Social;
				switch (request)
				{
					case "friend":
						social.CompanionAsksFriend(player);
						break;
					case "party":
						social.CompanionInvitesToParty(player);
						break;
					case "clan":
						World world = m_protocol.World;
						if (world.Companion.m_clan == null)
						{
							if (!world.IsClanNameFree(clanName))
								return "operator: a clan called " + clanName + " already exists";
							world.CreateClan(clanName, world.Companion);
						}
						social.CompanionInvitesToClan(player);
						break;
					case "duel":
						social.CompanionChallenges(player);
						break;
					default:
						return "operator: lines are " + Lines;
				}
				return "operator: " + World.COMPANION_NAME + " asked " + player.m_name + " (" + request + ")";
			}
		}
	}
}
