/*
 * Holds one clan's ID, name, message and member list, plus rank-name tables loaded through an
 * IStringManager when the clan is constructed. Members can be fetched whole, filtered by online
 * state, found by server ID, or sorted so higher ranks come first.
 */
using System;
using System.Collections.Generic;

public class CClan
{
    private IDictionary<int, string> m_rankStrings;
    private IDictionary<int, string> m_pluralRankStrings;
    private readonly IStringManager stringManager;

    /// <summary>
    /// SortByRank orders by m_clanRank with larger values first, so LEADER (4) sorts ahead of
    /// RECRUIT (0).
    /// </summary>
    public enum CLAN_RANK
	{
		CLAN_RANK_NONE = -1,
		CLAN_RANK_RECRUIT = 0,
		CLAN_RANK_MEMBER = 1,
		CLAN_RANK_NOBLE = 2,
		CLAN_RANK_GENERAL = 3,
		CLAN_RANK_LEADER = 4		
	};
	
	int m_clanID;
	string m_clanName;
	List<CSocialPlayerCharacter> m_clanMembers = new List<CSocialPlayerCharacter>();
	string m_clanMessage;
	
	public CClan(IStringManager stringManager)
	{
        this.stringManager = stringManager;
		// Both tables are loaded once here; GetStringForRank and GetPluralStringForRank later look
		// them up with the rank as the ID.
		m_rankStrings = stringManager.ReadStringIDsIntoVector("clan_ranks");
		m_pluralRankStrings = stringManager.ReadStringIDsIntoVector("plural_clan_ranks");
	}
	
	public void DestroyClanLists ()
	{
		m_clanMembers.Clear ();
	}
	
	public void SetClanID (int newID)
	{
		m_clanID = newID;
	}
	
	public void setClanName (string newName)
	{
		m_clanName = newName;
	}

	public void SetClanMessage (string newMessage)
	{
		m_clanMessage = newMessage;
	}
	
	/// <summary>
	/// Returns the live list itself, so callers' changes and DestroyClanLists affect what the clan
	/// holds.
	/// </summary>
	public List<CSocialPlayerCharacter> GetClanMembers ()
	{
		return m_clanMembers;
	}

	/// <summary>
	/// FindAll builds a new list, so this result is a separate list from m_clanMembers.
	/// </summary>
	public List<CSocialPlayerCharacter> GetClanMembers (bool online)
	{
		return m_clanMembers.FindAll (delegate(CSocialPlayerCharacter member) 
		{
			return member.Online == online;
		});
	}
	
	public int GetNumClanMembers ()
	{
		return m_clanMembers.Count;
	}
	
	public string GetClanName ()
	{
		return m_clanName;
	}
	
	public string GetClanMessage ()
	{
		return m_clanMessage;
	}
	
	public int GetClanID ()
	{
		return m_clanID;
	}
	
	/// <summary>
	/// Returns the first member whose m_serverID matches, or null when none does.
	/// </summary>
	public CSocialPlayerCharacter GetLinkForID (int characterID)
	{
		return m_clanMembers.Find (delegate(CSocialPlayerCharacter member) {
			return member.m_serverID == characterID;
		});
	}

	public string GetStringForRank(int rank)
	{
		return stringManager.GetStringForID(m_rankStrings, rank);
	}
	
	public string GetPluralStringForRank(int rank)
	{
		return stringManager.GetStringForID(m_pluralRankStrings, rank);
	}
	
	public void SortClan ()
	{
		m_clanMembers.Sort (SortByRank);
	}
	
	/// <summary>
	/// Descending by m_clanRank. For example, a first rank of 4 against a second rank of 0 returns
	/// -1, placing the higher rank earlier. A null first argument also sorts ahead.
	/// </summary>
	public int SortByRank(object first, object second)
    {
        if (first == null)
        {
            return -1;
        }

        if(second == null)
        {
            return 1;
        }

        if (((CSocialPlayerCharacter)first).m_clanRank > ((CSocialPlayerCharacter)second).m_clanRank)
        {
            return -1;
        }

        if (((CSocialPlayerCharacter)first).m_clanRank < ((CSocialPlayerCharacter)second).m_clanRank)
        {
            return 1;
        }
        return 0;
    }

}
