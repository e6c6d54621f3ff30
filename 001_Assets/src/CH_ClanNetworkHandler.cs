/*
 * Builds clan requests for the server and decodes the clan replies it sends back. Each outgoing
 * request is a ClanMessage that holds a variable-length HW_CLAN_MESSAGE_TYPE code and then that
 * request's fields, sent reliable and ordered. Incoming clan messages enter through
 * ProcessClanMessage, which reads the same code. It turns an invite into a system chat line and a
 * confirm popup, and passes a clan list to ReadClanFromMessage. That method rebuilds the game's
 * CClan and registers each member in the network manager's global social list under the ClanMember
 * flag, so the field order read here must match what the server writes.
 */
using System;
using System.Collections.Generic;

#region UnityEngine
using UnityEngine;
#endregion

using Lidgren.Network;

#region Assets.Engine.Enums
using Assets.Engine.Enums;
#endregion

class CH_ClanNetworkHandler
{
	CController m_controller;
	NetworkManager m_networkManager;

	internal CH_ClanNetworkHandler(CController controller, NetworkManager networkManager)
	{
		m_controller = controller;
		m_networkManager = networkManager;
	}

	internal void sendCreateClanRequest(string clanName)
	{
		var sendBuffer = m_networkManager.createMessage(NetworkCommandType.ClanMessage);
		// Each clan request starts with its type code and then its payload, which here is just the
		// clan name.
		sendBuffer.WriteVariableInt32((int)HW_CLAN_MESSAGE_TYPE.HW_CLAN_MESSAGE_TYPE_CREATE_CLAN);
		sendBuffer.Write(clanName);
		m_networkManager.m_client.SendMessage(sendBuffer, NetDeliveryMethod.ReliableOrdered);
	}

	internal  void SendClanInviteReply(int requestingID, int sendersID, HW_FRIEND_REPLY reply)
	{
		var sendBuffer = m_networkManager.createMessage(NetworkCommandType.ClanMessage);
		sendBuffer.WriteVariableInt32((int)HW_CLAN_MESSAGE_TYPE.HW_CLAN_MESSAGE_TYPE_INVITE_MEMBER_REPLY);
		// The fields go out as requesting ID, reply, then sender ID, which is not the parameter
		// order; keep this wire order if the signature changes.
		sendBuffer.WriteVariableInt32(requestingID);
		sendBuffer.WriteVariableInt32((int)reply);
		sendBuffer.WriteVariableInt32(sendersID);

		m_networkManager.m_client.SendMessage(sendBuffer, NetDeliveryMethod.ReliableOrdered);
	}

	/// <summary>
	/// The caller supplies the type code, so this one method serves every request whose payload is
	/// a single character ID.
	/// </summary>
	internal void SendClanOrganisationMessage(int characterID, HW_CLAN_MESSAGE_TYPE messageType)
	{
		var sendBuffer = m_networkManager.createMessage(NetworkCommandType.ClanMessage);
		sendBuffer.WriteVariableInt32((int)messageType);
		sendBuffer.WriteVariableInt32(characterID);

		m_networkManager.m_client.SendMessage(sendBuffer, NetDeliveryMethod.ReliableOrdered);
	}

	/// <summary>
	/// Same layout as SendClanOrganisationMessage, with the member's current rank written after the
	/// character ID.
	/// </summary>
	internal void SendClanChangeRankMessage(int characterID, int currentRank, HW_CLAN_MESSAGE_TYPE messageType)
	{
		var sendBuffer = m_networkManager.createMessage(NetworkCommandType.ClanMessage);
		sendBuffer.WriteVariableInt32((int)messageType);
		sendBuffer.WriteVariableInt32(characterID);
		sendBuffer.WriteVariableInt32(currentRank);
		m_networkManager.m_client.SendMessage(sendBuffer, NetDeliveryMethod.ReliableOrdered);
	}

	/// <summary>
	/// Disbanding carries no payload beyond the type code.
	/// </summary>
	internal void SendDisbandClanMessage()
	{
		var sendBuffer = m_networkManager.createMessage(NetworkCommandType.ClanMessage);
		sendBuffer.WriteVariableInt32((int)HW_CLAN_MESSAGE_TYPE.HW_CLAN_MESSAGE_TYPE_DISBAND_CLAN);
		m_networkManager.m_client.SendMessage(sendBuffer, NetDeliveryMethod.ReliableOrdered);
	}


	internal void SendChangeClanMessage(string newMessage)
	{
		NetOutgoingMessage sendBuffer = m_networkManager.createMessage(NetworkCommandType.ClanMessage);
		sendBuffer.WriteVariableInt32((int)HW_CLAN_MESSAGE_TYPE.HW_CLAN_MESSAGE_TYPE_CHANGE_MESSAGE);
		sendBuffer.Write(newMessage);
		m_networkManager.m_client.SendMessage(sendBuffer, NetDeliveryMethod.ReliableOrdered);
	}

	/// <summary>
	/// These values travel on the wire, so they must stay in step with the server. Counting resumes
	/// after the explicit 8, so INVITE_MEMBER_SERVER_REPLY is 9, DISBAND_CLAN is 10 and
	/// CHANGE_MESSAGE is 11, and 6 and 7 are unused.
	/// </summary>
	internal enum HW_CLAN_MESSAGE_TYPE
	{
		HW_CLAN_MESSAGE_TYPE_CREATE_CLAN = 0,
		HW_CLAN_MESSAGE_TYPE_CLAN_LIST,
		HW_CLAN_MESSAGE_TYPE_INVITE_MEMBER_REQUEST,
		HW_CLAN_MESSAGE_TYPE_INVITE_MEMBER_REPLY,
		HW_CLAN_MESSAGE_TYPE_PROMOTE_MEMBER,
		HW_CLAN_MESSAGE_TYPE_DEMOTE_MEMBER,
		HW_CLAN_MESSAGE_TYPE_INVITE_MEMBER_SERVER_REQUEST = 8,
		HW_CLAN_MESSAGE_TYPE_INVITE_MEMBER_SERVER_REPLY,
		HW_CLAN_MESSAGE_TYPE_DISBAND_CLAN,
		HW_CLAN_MESSAGE_TYPE_CHANGE_MESSAGE,
	};

	internal void ProcessClanMessage(NetIncomingMessage buffer)
	{
		HW_CLAN_MESSAGE_TYPE commandIn = (HW_CLAN_MESSAGE_TYPE)buffer.ReadVariableInt32();

		// Only the server invite and the clan list are decoded; any other code reaches default and
		// the rest of the message is left unread.
		switch (commandIn)
		{
			case (HW_CLAN_MESSAGE_TYPE.HW_CLAN_MESSAGE_TYPE_INVITE_MEMBER_SERVER_REQUEST):
				ProcessClanInvite(buffer);
				break;
			case (HW_CLAN_MESSAGE_TYPE.HW_CLAN_MESSAGE_TYPE_CLAN_LIST):
				ReadClanFromMessage(buffer);
				break;
			default:
				break;
		}
	}

	internal void ProcessClanInvite(NetIncomingMessage buffer)
	{
		// The read order is clan ID, clan name, inviter ID, then inviter name, and it must match
		// the server's layout.
		int clanID = buffer.ReadVariableInt32();
		string name = buffer.ReadString();
		int friendsID = buffer.ReadVariableInt32();
		string friendname = buffer.ReadString();


		CUtilities.logDebug(friendname + " invited you to join " + name);
		
		String 	tempStr01 = friendname + " wants to invite you to clan " + name;
		// The debug log above always runs, but the chat line and popup appear only while a game
		// instance exists. The popup gets the clan name, the inviter ID and the clan ID.
		if(CGame.Instance != null)
		{
			CGame.Instance.AddLine(tempStr01, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0, false);
			m_controller.AddConfirmPopup(name, PopupDataContainer.POPUP_TYPE.POPUP_CLAN_INVITE, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, friendsID, 30, clanID);	
		}
	}


	internal void ReadClanFromMessage(NetIncomingMessage buffer)
	{
		// Old clan members are dropped from the global social list and the member list is emptied
		// before anything is read, so each reply replaces the membership rather than merging into
		// it.
		List<CSocialPlayerCharacter> socialList = null;
		if(CGame.Instance != null)
		{
			CGame.Instance.SocialListsUpdated();

			if (CGame.Instance.GetClan() != null)
			{
				socialList = CGame.Instance.GetClan().GetClanMembers();
				for ( int t = 0; t < socialList.Count; t++)
				{
					m_networkManager.removeFromGlobalSocialList(socialList[t], CSocialPlayerCharacter.Flags.ClanMember);
				}
				socialList.Clear();
			}
		}

		int clanID = buffer.ReadVariableInt32();

		// A negative ID means no clan. The existing clan, if there is one, loses its lists and
		// stores the negative ID, and nothing more is read from the buffer.
		if ( clanID < 0)
		{
			CClan pClan = null;
			if (CGame.Instance != null)
			{
				pClan = CGame.Instance.GetClan();
			}

			if (pClan != null)
			{
				pClan.DestroyClanLists();
				pClan.SetClanID(clanID);
			}
			return;
		}
		string clanName = buffer.ReadString();

		CClan currentClan = null;

		if (CGame.Instance != null)
		{
			currentClan = CGame.Instance.GetClan();
		}

		// With no clan object, one is created and handed to the game. If no game instance exists,
		// the new clan is still filled so the buffer is read to its end, but it is not stored
		// anywhere.
		if (currentClan == null)
		{
			currentClan = new CClan(m_controller.StringManager);
			if (CGame.Instance != null)
			{
				CGame.Instance.SetClan(currentClan);
			}
		}
		else
		{
			currentClan.DestroyClanLists();
		}

		currentClan.SetClanID(clanID);
		currentClan.setClanName(clanName);
		List<CSocialPlayerCharacter> pClanList = currentClan.GetClanMembers();

		ReadToClanSocialList(buffer, pClanList);

		// The clan message follows the member list and passes through the profanity filter from
		// the settings before it is stored.
		string clanMessage = buffer.ReadString();

		clanMessage = CUtilities.GetFilteredString(clanMessage, m_controller.GetSettings().GetProfanityFilter());
		currentClan.SetClanMessage(clanMessage);
		if (CGame.Instance != null)
		{
			// Sorting and the second update notification wait until every member and the message
			// are in place.
			CGame.Instance.SortClan();
			CGame.Instance.SocialListsUpdated();
		}
	}
	
	void ReadToClanSocialList(NetIncomingMessage buffer, List<CSocialPlayerCharacter> socialList)
	{
		int friendsCount = buffer.ReadVariableInt32();
		// When socialList is null, each entry is still read and thrown away, which keeps the
		// buffer positioned at the clan message that follows.
		for ( int friendsNo = 0; friendsNo < friendsCount; friendsNo++ )
		{
			if (socialList != null)
			{
				CSocialPlayerCharacter newFriend = ReadClanMemberFromMessage(buffer);
				if ( newFriend != null)
				{
					// The clan list stores the object returned by addToGlobalSocialList, not
					// newFriend itself.
					CSocialPlayerCharacter global = m_networkManager.addToGlobalSocialList(newFriend,CSocialPlayerCharacter.Flags.ClanMember);
					socialList.Add(global);
				}
			}
			else
			{
				ReadClanMemberFromMessageNOC(buffer);
			}
		}
	}
	
	/// <summary>
	/// Skips exactly the fields ReadClanMemberFromMessage reads, in the same order: a string, an
	/// int, a byte and five ints. A change to either reader must be made to both.
	/// </summary>
	void ReadClanMemberFromMessageNOC(NetIncomingMessage buffer)
	{
		//Read and ignore in the case of no CSocialPlayerCharacter class.
		buffer.ReadString();
		buffer.ReadVariableInt32();
		buffer.ReadByte();
		buffer.ReadVariableInt32();
		buffer.ReadVariableInt32();
		buffer.ReadVariableInt32();
		buffer.ReadVariableInt32();
		buffer.ReadVariableInt32();
	}

	/// <summary>
	/// Any nonzero online byte counts as online. The character type int is cast straight to
	/// CLASS_TYPE, and the result is always flagged as a clan member.
	/// </summary>
	internal CSocialPlayerCharacter ReadClanMemberFromMessage(NetIncomingMessage buffer)
	{
		string tempName = buffer.ReadString();
		int scriptID = buffer.ReadVariableInt32();
		byte onlinebyte = buffer.ReadByte();
		int zone = buffer.ReadVariableInt32();
		int level = buffer.ReadVariableInt32();
		int charType = buffer.ReadVariableInt32();
		int raceID = buffer.ReadVariableInt32();
		int rank = buffer.ReadVariableInt32();

		CSocialPlayerCharacter newFriend = new CSocialPlayerCharacter();

		newFriend.m_serverID = scriptID;
		newFriend.m_name = tempName;
		if (onlinebyte == 0)
		{
			newFriend.Online = false;
		}
		else
		{
			newFriend.Online = true;
		}

		newFriend.m_zoneID = zone;
		newFriend.m_level = level;
		newFriend.m_classType = (CLASS_TYPE)charType;
		newFriend.m_raceID = raceID;
		newFriend.m_clanRank = rank;

		newFriend.ClanMember = true;

		return newFriend;
	}
};
