// Stand-in for the game's server: the in-world state (zones with their mobs, NPCs and items on the
// ground, who is in which zone) kept beside the accounts and characters of World.cs.
using System;
using System.Collections.Generic;

namespace GameServer
{
	internal partial class World
	{
		/// <summary>
		/// "user:password:character": an account with one warrior, as if made through the menu.
		/// </summary>
		internal Character HoldAccount(string spec)
		{
			string[] parts = spec.Split(':');
			if (parts.Length != 3 || parts[0].Length == 0 || parts[2].Length == 0)
				throw new ArgumentException("account setting is user:password:character, not " + spec);
			lock (Lock)
			{
				Account account = FindAccount(parts[0]) ?? CreateAccount(parts[0], parts[1], string.Empty, false);
				Character character = CreateCharacter(account, 0, parts[2]);
				character.m_race = 1;
				character.m_gender = 1;
				character.m_class = 1;
				account.m_lastSelectedCharacterID = (int)character.m_id;
				return character;
			}
		}
	}
}
