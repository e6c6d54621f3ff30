/*
 * Client side of party invitations and membership. Outgoing calls send an invite (rate-limited by
 * a five-second gap), a reply to someone else's invite, or a leave notice; processPartyMessage
 * reads a type varint and routes the server's messages. An incoming invite opens a confirm popup,
 * a reply to our own invite posts a chat line and clears the pending flag that SendPartyRequest
 * set, and a new configuration rebuilds the party list from scratch. Party members live in
 * CGame.Instance's party list and are registered with the NetworkManager's global social list
 * under the Grouped flag, and SocialListsUpdated is called after the list changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Lidgren.Network;

using Assets.Engine.Enums;

	internal class CH_PartyNetworkHandler
	{

		/// <summary>
		/// Minimum gap in seconds between invites sent by SendPartyRequest, compared against
		/// NetTime.Now.
		/// </summary>
		private const float HW_PARTY_TIME_OUT = 5f;

		/// <summary>
		/// FromPlayer values and LeaveParty are written by this client; the FromServer values and
		/// NewPartyConfiguration are handled by processPartyMessage, and any other value is
		/// ignored.
		/// </summary>
		private enum PartyMessageType
		{
			PMT_PartyRequestFromPlayer = 0,
			PMT_PartyRequestFromServer = 1,
			PMT_PartyReplyFromPlayer = 2,
			PMT_PartyReplyFromServer = 3,
			PMT_NewPartyConfiguration = 4,
			PMT_LeaveParty = 5
		};

		private CController m_controller;
		private NetworkManager m_networkManager;


		/// <summary>
		/// NetTime.Now at the last invite actually sent; it starts at 0, so an invite is blocked
		/// only while NetTime.Now is below five.
		/// </summary>
		private double m_lastGroupRequestTime;

		internal CH_PartyNetworkHandler( CController controller, NetworkManager networkManager )
		{
			m_controller = controller;
			m_networkManager = networkManager;
		}

		internal void processPartyMessage( NetIncomingMessage buffer )
		{
			PartyMessageType mType = (PartyMessageType)buffer.ReadVariableInt32();
			switch ( mType )
			{
				//server asking if we should join

				case PartyMessageType.PMT_PartyRequestFromServer:
					processPartyRequest( buffer );
					break;

				case PartyMessageType.PMT_PartyReplyFromServer:
					processPartyReply( buffer );
					break;

				case PartyMessageType.PMT_NewPartyConfiguration:
					processNewPartyConfiguration( buffer );
					break;
			}

		}

		private void processPartyRequest( NetIncomingMessage buffer )
		{

			// The inviter's server id is the only field of an incoming invite.
			int playerFromServerID = buffer.ReadVariableInt32();
			if (CGame.Instance == null)
			{
				return;
			}

			string inviterName = string.Empty;
			if (CGame.Instance != null)
			{
				// Invites from a player missing from the local social data are dropped with no
				// popup and no chat line.
				CSocialPlayerCharacter inviterSocialPC = CGame.Instance.GetSocialPC( playerFromServerID );

				if (inviterSocialPC != null)
				{
					inviterName = CUtilities.GetNameNoPrefixes(inviterSocialPC.m_name);
					if (inviterName != null)
					{
						// The popup carries the inviter's server id, and the chat line is added
						// only when AddConfirmPopup reports the popup was shown.
						bool popupShown = m_controller.AddConfirmPopup
						(
							inviterName,
							PopupDataContainer.POPUP_TYPE.POPUP_GROUP,
							HW_SOUND_EFFECT_ID.HW_SEI_POPUP,
							playerFromServerID,

							30,
							-1
						);

						if ( popupShown )
						{
							string s = inviterName + " wants to form a party";
							CGame.Instance.AddLine( s, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0, false );

						}
					}
				}
				else
				{
					return;
				}

			}



		}

		private void processPartyReply( NetIncomingMessage buffer )
		{


			// Both fields are read before any early return; a requested id missing from the social
			// data ends processing with no chat line and the pending slot left set.
			int requestedID = buffer.ReadVariableInt32();
			HW_FRIEND_REPLY reply = (HW_FRIEND_REPLY)buffer.ReadVariableInt32();

			if (CGame.Instance == null)
			{
				return;
			}


			string requestedName;
			if (CGame.Instance != null)
			{
				CSocialPlayerCharacter requestedPC = CGame.Instance.GetSocialPC(requestedID);

				if (requestedPC != null)
				{
					requestedName = requestedPC.m_name;
				}
				else
				{
					return;
				}

			}
			else
			{
				return;
			}

			string s = string.Empty;
			// NONE is reported as an error, ACCEPT and REJECT as such, and any other reply value
			// as a timeout.
			if (reply == Assets.Engine.Enums.HW_FRIEND_REPLY.NONE)
			{
				s = "An error occured With the party request to " + requestedName;
				//error
			}
			else if (reply == Assets.Engine.Enums.HW_FRIEND_REPLY.ACCEPT)
			{
				s = requestedName + " accepted your party request";
			}
			else if (reply == Assets.Engine.Enums.HW_FRIEND_REPLY.REJECT)
			{
				s = requestedName + " rejected your party request";
			}
			else
			{
				s = "Your request to " + requestedName + " timed out";
			}

			CGame.Instance.AddLine( s, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0, false );

			// Clears the same pending slot that SendPartyRequest sets to true when an invite goes
			// out.
			CGame.Instance.m_pending[3] = false;
		}

		void processNewPartyConfiguration( NetIncomingMessage buffer )
		{
			// The server lists the party's members; the local list is emptied first and rebuilt,
			// so anyone absent from this message drops out.
			int numPlayers = buffer.ReadVariableInt32();

			//remove all from existing party
			List<CSocialPlayerCharacter> partyMembers = CGame.Instance.GetPartyMembers();

			if (CGame.Instance != null)
			{
				for (int i = 0; i < partyMembers.Count; i++)
				{
					m_networkManager.removeFromGlobalSocialList(partyMembers[i], CSocialPlayerCharacter.Flags.Grouped);

				}
				partyMembers.Clear();
			}

			for (int i = 0; i < numPlayers; i++)
			{
				// Per member the fields must be read in this order: name, id, zone, level, class.
				string name = buffer.ReadString();
				int id = buffer.ReadVariableInt32();
				int zoneID = buffer.ReadVariableInt32();
				int level = buffer.ReadVariableInt32();
				int classType = buffer.ReadVariableInt32();

				//
				//the server sends party info, but it doesn't send info about you
				//cause you may have been deleted from your own list
				//
				// check so that you can't add your self to your own list

				if (partyMembers != null)
				{
					// The entry carrying the local player's own server id is skipped, so the list
					// holds only the other members.
					if ( id != CGame.Instance.GetPlayer().CharacterData.m_ServerCharacter_id)
					{
						CSocialPlayerCharacter newMember = new CSocialPlayerCharacter();

						newMember.m_name = name;
						newMember.m_serverID = id;
						newMember.m_zoneID = zoneID;
						newMember.m_level = level;
						newMember.Online = true;

						newMember.m_classType = (CLASS_TYPE)classType;
						newMember.m_basicPCLink = CGame.Instance.getBasicPC(id);
						newMember.Grouped = true;
						// partyMembers stores the object returned by addToGlobalSocialList rather
						// than newMember itself.
						CSocialPlayerCharacter listItem = m_networkManager.addToGlobalSocialList( newMember, CSocialPlayerCharacter.Flags.Grouped);
						partyMembers.Add(listItem);

						CUtilities.logDebug("added " + name + " to Members List");
					}
					else if ( numPlayers <= 1 )
					{

						CUtilities.logDebug("party empty");

					}
				}
			}

			// Runs once after the rebuild, even when numPlayers is 0.
			CGame.Instance.SocialListsUpdated();
		}
		//
		// send / receive any methods here
		//

		internal bool SendPartyRequest( int inviteeID )
		{
			// Example: last invite at 100.0 and now 102.3 gives rem 2.7, so the player is told to
			// wait 2.7 seconds and nothing is sent; from 105.0 on the invite goes out.
			double elapsed = NetTime.Now;
			if (elapsed<m_lastGroupRequestTime + HW_PARTY_TIME_OUT)
			{
				CUtilities.logDebug("Group request not yet timed out");
				double rem = (m_lastGroupRequestTime + HW_PARTY_TIME_OUT) - elapsed;

				float fRem = (float)rem;
				if (CGame.Instance != null)
				{
					CGame.Instance.AddLine(CUtilities.CreateFormattedString("Too many group requests; please wait " + fRem.ToString("###.#") + " seconds", new object[] { rem }), HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0, false );
				}
				return false;
			}

			// The timestamp is taken only when an invite is actually sent, so blocked attempts do
			// not extend the wait.
			m_lastGroupRequestTime = NetTime.Now;

			if (CGame.Instance != null)
			{
				CGame.Instance.m_pending[3] = true;
			}

			NetOutgoingMessage buffer = m_networkManager.createMessage(NetworkCommandType.PartyMessage);

			buffer.WriteVariableInt32( (int)PartyMessageType.PMT_PartyRequestFromPlayer );
			buffer.WriteVariableInt32( inviteeID );

			m_networkManager.m_client.SendMessage(buffer, NetDeliveryMethod.ReliableOrdered);

			return true;
		}

		internal void SendPartyReply( int requestingID, Assets.Engine.Enums.HW_FRIEND_REPLY reply )
		{
			NetOutgoingMessage buffer = m_networkManager.createMessage(NetworkCommandType.PartyMessage);

			// The reply goes out as its HW_FRIEND_REPLY integer, the same values processPartyReply
			// decodes.
			buffer.WriteVariableInt32(	(int)PartyMessageType.PMT_PartyReplyFromPlayer );
			buffer.WriteVariableInt32( requestingID );
			buffer.WriteVariableInt32( (int)reply );

			m_networkManager.m_client.SendMessage(buffer, NetDeliveryMethod.ReliableOrdered);

		}

		internal void sendLeaveParty()
		{
			NetOutgoingMessage buffer = m_networkManager.createMessage(NetworkCommandType.PartyMessage);

			// The leave notice carries nothing beyond its type.
			buffer.WriteVariableInt32((int)PartyMessageType.PMT_LeaveParty);

			m_networkManager.m_client.SendMessage(buffer, NetDeliveryMethod.ReliableOrdered);


			// The local party list is cleared right after sending, without waiting for the
			// server's next configuration message.
			if (CGame.Instance != null)
			{
				List<CSocialPlayerCharacter> partyMembers = CGame.Instance.GetPartyMembers();

				for (int i = 0; i < partyMembers.Count; i++)
				{
					m_networkManager.removeFromGlobalSocialList(partyMembers[i], CSocialPlayerCharacter.Flags.Grouped);

				}
				partyMembers.Clear();

			}


			if (CGame.Instance != null)
			{
				CGame.Instance.SocialListsUpdated();
			}
		}
	}
