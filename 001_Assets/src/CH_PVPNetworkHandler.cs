/*
 * Handles duels over NetworkCommandType.PVPMessage, where the first field is a PVP_MESSAGE_TYPE
 * subtype. The client sends duel requests and replies, and processPVPMessage routes the server's
 * request, reply, begin and end subtypes to their readers. sendClientDuelRequest records a pending
 * DuelRequest on the player. The server reply, duel begin and duel end handlers each end that
 * pending request by opponent ID, so any of them closes it. An incoming challenge from a character
 * missing from the social list is declined at once; otherwise it becomes a chat line and a confirm
 * popup.
 */
using Lidgren.Network;


using Assets.Engine.Enums;


/// <summary>
/// PVP message network handler for the network manager to communicate with the server.
/// </summary>
class CH_PVPNetworkHandler
{
    /// <summary>
    /// The wire values run 0 through 5 in declaration order. CLIENT_ members are sent, and the
    /// others are received.
    /// </summary>
    internal enum PVP_MESSAGE_TYPE
    {
        CLIENT_DUEL_REQUEST = 0,
        SERVER_DUEL_REQUEST,
        CLIENT_DUEL_REPLY,
        SERVER_DUEL_REPLY,
        DUEL_BEGIN,
        DUEL_END,
    };
    
    //
    // DATA :
    //
    #region DATA

    private CController m_controller;
    private NetworkManager m_networkManager;

    #endregion
    ////////////////////////////////////////////////////////////////


    //
    // INIT :
    //
    #region INIT

    internal CH_PVPNetworkHandler(CController controller, NetworkManager networkManager)
    {
        m_controller = controller;
        m_networkManager = networkManager;
    }

    #endregion
    ////////////////////////////////////////////////////////////////


    //
    // FUNCTIONS :
    //
    #region FUNCTIONS

    internal void processPVPMessage(NetIncomingMessage buffer)
    {
        int messageType = buffer.ReadVariableInt32();
        switch (messageType)
        {
            case (int)PVP_MESSAGE_TYPE.SERVER_DUEL_REQUEST: processServerDuelRequest(buffer); break;
            case (int)PVP_MESSAGE_TYPE.SERVER_DUEL_REPLY: processServerDuelReply(buffer); break;
            case (int)PVP_MESSAGE_TYPE.DUEL_BEGIN: processDuelBegin(buffer); break;
            // Client subtypes and unknown values have no case and are dropped silently.
            case (int)PVP_MESSAGE_TYPE.DUEL_END: processDuelEnd(buffer); break;
        }
    }

	internal void SendClientDuelReply(uint characterToChallengeID, bool isAccept)
	{
		NetOutgoingMessage buffer = m_networkManager.createMessage(NetworkCommandType.PVPMessage);
		// Layout: subtype, an accept byte of 1 or 0, then the target ID as an unsigned varint.
		buffer.WriteVariableInt32((int)PVP_MESSAGE_TYPE.CLIENT_DUEL_REPLY);
		if (isAccept)
		{
			buffer.Write((byte)1);
		}
		else
		{
			buffer.Write((byte)0);
		}

		buffer.WriteVariableUInt32(characterToChallengeID);
		m_networkManager.m_client.SendMessage(buffer, NetDeliveryMethod.ReliableOrdered);
	}


	internal void sendClientDuelRequest(int characterToChallengeID)
	{
		NetOutgoingMessage buffer = m_networkManager.createMessage(NetworkCommandType.PVPMessage);
		buffer.WriteVariableInt32((int)PVP_MESSAGE_TYPE.CLIENT_DUEL_REQUEST);
		// The int is cast to uint, so -1 would be written as 4294967295.
		buffer.WriteVariableUInt32((uint)characterToChallengeID);
		if (CGame.Instance != null && CGame.Instance.GetPlayer() != null)
		{
			// The pending request is recorded before the send, with a value of 30.0.
			CGame.Instance.GetPlayer().CreateRequest((int)PlayerRequestType.DuelRequest, characterToChallengeID, 30.0);
		}
		m_networkManager.m_client.SendMessage(buffer, NetDeliveryMethod.ReliableOrdered);
	}


	internal void processServerDuelRequest(NetIncomingMessage buffer)
	{
		// The challenger ID is the only field in this message.
		uint challengerID = buffer.ReadVariableUInt32();
        
        
		if (CGame.Instance != null)
		{
            CSocialPlayerCharacter pc = CGame.Instance.GetSocialPC((int)challengerID);
            if (pc == null)
            {
                // An unknown challenger is declined automatically, with no popup or chat line.
                SendClientDuelReply(challengerID, false);
            }
            else
            {
                string name = pc.m_name;
                string infoString = name + " challenges you to a duel";
                CGame.Instance.AddLine(infoString, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM);
                CBasicPC basicpc = CGame.Instance.getBasicPC((int)challengerID);
                if (basicpc == null)
                {
                    m_controller.AddConfirmPopup(name, PopupDataContainer.POPUP_TYPE.POPUP_DUEL, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, (int)challengerID, 30, -1);
                }
                else
                {
                    // The popup text joins the rating title, ranking title, name and level; a
                    // level-12 challenger ends with "Name (12)".
                    m_controller.AddConfirmPopup((m_controller.m_PVPTitlesManager.getRatingTitle(basicpc.m_pvpRating) + " " + m_controller.m_PVPTitlesManager.getRankingTitle(basicpc.m_pvpLevel, basicpc.m_classType, basicpc.m_gender) + " " + name + " (" + basicpc.m_level + ")"), PopupDataContainer.POPUP_TYPE.POPUP_DUEL, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, (int)challengerID, 30, -1);
                }
            }
		}
	}

	internal void processServerDuelReply(NetIncomingMessage buffer)
	{
		// Only the byte value 1 counts as an accept; 0, 2 or 255 are all treated as a decline.
		char acceptByte = (char)buffer.ReadByte();
		bool isAccept = (acceptByte == 1);
        
		uint duelTargetID = buffer.ReadVariableUInt32();
		// The server message is added after a colon only when it is not empty.
		string message = buffer.ReadString();
        
        
		if (CGame.Instance != null)
		{
			if (CGame.Instance.GetPlayer() != null)
			{
				// The pending request is ended before the social lookup, so it clears even when
				// the opponent is not in the social list.
				CGame.Instance.GetPlayer().EndPendingRequest((int)PlayerRequestType.DuelRequest, (int)duelTargetID);
			}
            CSocialPlayerCharacter pc = CGame.Instance.GetSocialPC((int)duelTargetID);
            if (pc != null)
            {
                string name = pc.m_name;
                if (isAccept)
                {
                    if (message.Length > 0)
                    {
                        string infoString = name + " duel succeded: " + message;
                        CGame.Instance.AddLine(infoString, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM);
                    }
                    else
                    {
                        string infoString = name + " duel succeded";
                        CGame.Instance.AddLine(infoString, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM);
                    }
                }
                else
                {
                    if (message.Length > 0)
                    {
                        string infoString = name + " duel failed: " + message;
                        CGame.Instance.AddLine(infoString, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM);
                    }
                    else
                    {
                        string infoString = name + " duel failed";
                        CGame.Instance.AddLine(infoString, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM);
                    }
                }
            }
        }
	}

	internal void processDuelBegin(NetIncomingMessage buffer)
	{
		// Layout: start time and end time as doubles, then the opponent ID.
		double startTime = buffer.ReadDouble();
		double endTime = buffer.ReadDouble();
		uint duelOpponentID = buffer.ReadVariableUInt32();
        
		if (CGame.Instance != null && CGame.Instance.GetPlayer() != null)
		{
			if (CGame.Instance.GetPlayer() != null)
			{
				CGame.Instance.GetPlayer().EndPendingRequest((int)PlayerRequestType.DuelRequest, (int)duelOpponentID);
			}
			// The times are passed to SetUpDuel exactly as received.
			CGame.Instance.GetPlayer().SetUpDuel(duelOpponentID, startTime, endTime);
		}
       
	}

	internal void processDuelEnd(NetIncomingMessage buffer)
	{
		uint duelOpponentID = buffer.ReadVariableUInt32();
		// The winner ID is a signed varint, while the opponent ID is unsigned.
		int winnerID = buffer.ReadVariableInt32();
		string message = buffer.ReadString();
		if (CGame.Instance != null && CGame.Instance.GetPlayer() != null)
		{
			CPlayableCharacter playerCharacter = CGame.Instance.GetPlayer();
			// The pending request is cleared before EndDuel is called.
			playerCharacter.EndPendingRequest((int)PlayerRequestType.DuelRequest, (int)duelOpponentID);
			playerCharacter.EndDuel(winnerID, duelOpponentID);
		}
	}

    #endregion
}
