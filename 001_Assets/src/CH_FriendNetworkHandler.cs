/*
 * Builds outgoing friend, block, unblock and social-list messages for the server and turns
 * incoming friend requests and replies into popups and system chat lines. Every send goes through
 * m_networkManager.createMessage and is delivered ReliableOrdered. sendFriendRequest and
 * canInviteFriend share m_lastFriendRequestTime and HW_FRIEND_TIME_OUT as a cooldown, but only
 * sendFriendRequest moves the timestamp forward. sendFriendRequest sets CGame's pending
 * FriendRequest flag, and ProcessFriendReply clears it when the server answers.
 */
using Lidgren.Network;

using Assets.Engine.Enums;


/// <summary>
/// Friend network message handler for the network manager to communicate with the server.
/// </summary>
class CH_FriendNetworkHandler
{
    //
    // DATA :
    //
    #region DATA

    private CController m_controller;
    private NetworkManager m_networkManager;
    /// <summary>
    /// Starts at 0.0, so the cooldown also covers the first 15 seconds of timeSinceAppStarted.
    /// </summary>
    private double m_lastFriendRequestTime = 0.0;

    /// <summary>
    /// Cooldown in seconds, compared against m_controller.timeSinceAppStarted().
    /// </summary>
    private float HW_FRIEND_TIME_OUT = 15.0f;

    #endregion
    ////////////////////////////////////////////////////////////////


    //
    // INIT :
    //
    #region INIT

    internal CH_FriendNetworkHandler(CController controller, NetworkManager networkManager)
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

	internal void SendFriendReply(HW_FRIEND_REPLY reply, int characterID)
	{
		NetOutgoingMessage buffer = m_networkManager.createMessage(NetworkCommandType.ClientFriendReply);
		// Payload order is the character ID, then the reply as an int.
		buffer.WriteVariableInt32((characterID));
		buffer.WriteVariableInt32((int)reply);

		m_networkManager.m_client.SendMessage(buffer, NetDeliveryMethod.ReliableOrdered);
	}

	internal void ProcessServerFriendRequest(NetIncomingMessage buffer)
	{
		// Both fields are read before the CGame.Instance check, in the order the server writes
		// them.
		int requesterID = buffer.ReadVariableInt32();
		string requesterName = buffer.ReadString();


		if (CGame.Instance == null)
		{
			return;
		}

		// The chat line is added only when AddConfirmPopup returns true, so a request it declines
		// to show leaves no trace in chat.
		bool shouldSend = m_controller.AddConfirmPopup(requesterName, PopupDataContainer.POPUP_TYPE.POPUP_FRIEND, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, requesterID, 30, -1);
		if (shouldSend){
		string infoString = requesterName + " sent you a friend request";
		CGame.Instance.AddLine(infoString, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM);
		}
	}

	internal void ProcessFriendReply(NetIncomingMessage buffer)
	{
		string msg = buffer.ReadString();
		HW_FRIEND_REPLY reply = (HW_FRIEND_REPLY)buffer.ReadVariableInt32();

		string infoString = null;
		// Any reply value other than ERROR, ACCEPT or REJECT is reported as a timeout.
		if (reply == HW_FRIEND_REPLY.ERROR)
		{
			infoString = "An error occured With the friend request to " + msg;
		}
		else if (reply == HW_FRIEND_REPLY.ACCEPT)
		{
			infoString = msg + " accepted your friend request";
		}
		else if (reply == HW_FRIEND_REPLY.REJECT)
		{
			infoString = msg + " rejected your friend request";
		}
		else
		{
			infoString = "Your request to " + msg + " timed out";
		}

		if (CGame.Instance != null) {
			CGame.Instance.AddLine (infoString, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM);
			// Clears the pending flag that sendFriendRequest set.
			CGame.Instance.m_pending[(int)PlayerRequestType.FriendRequest] = false;
		}
      
	}

	internal bool sendFriendRequest(int characterID)
	{
		double time = m_controller.timeSinceAppStarted();
		// Example: last send at 100.0 and now 108.0 gives 108 < 115, so the request is refused and
		// timeLeft is 7.0.
		if (time < (m_lastFriendRequestTime + HW_FRIEND_TIME_OUT))
		{
			//the player has spammed too many friend requests at us
			if (CGame.Instance == null)
			{
				return false;
			}
			double timeLeft = ((m_lastFriendRequestTime + HW_FRIEND_TIME_OUT) - time);
			float timeLeftF = (float)timeLeft;
			// The "###" format rounds to whole seconds, so a timeLeft of 6.6 prints as "7".
			string infoString = "Too many friend requests; please wait " + timeLeftF.ToString("###") + " seconds";
			CGame.Instance.AddLine(infoString, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM);
			return false;
		}
		else
		{
			// The timestamp moves only on an accepted send, so refused attempts do not extend the
			// wait.
			m_lastFriendRequestTime = m_controller.timeSinceAppStarted();
		}
		// Marks a friend request as pending until ProcessFriendReply clears it.
		CGame.Instance.m_pending[(int)PlayerRequestType.FriendRequest] = true;
		NetOutgoingMessage buffer = m_networkManager.createMessage(NetworkCommandType.ClientFriendRequest);
        buffer.WriteVariableInt32(characterID);
		m_networkManager.m_client.SendMessage(buffer, NetDeliveryMethod.ReliableOrdered);
		return true;
	}

	internal void sendRemoveFriend(int characterID)
	{
		NetOutgoingMessage buffer = m_networkManager.createMessage(NetworkCommandType.RemoveFriend);
		buffer.WriteVariableInt32((characterID));
		m_networkManager.m_client.SendMessage(buffer, NetDeliveryMethod.ReliableOrdered);
	}

	internal bool canInviteFriend()
	{
		double time = m_controller.timeSinceAppStarted();
		// Same cooldown test as sendFriendRequest, but with no side effects: no timestamp update
		// and no chat line.
		if ((m_lastFriendRequestTime + HW_FRIEND_TIME_OUT) > time)
		{
			//the player has spammed too many friend requests at us
			return false;
		}
		return true;
	}

	internal void sendBlockCharacter(int characterID)
	{
		NetOutgoingMessage buffer = m_networkManager.createMessage(NetworkCommandType.BlockCharacter);
		buffer.WriteVariableInt32((characterID));
		m_networkManager.m_client.SendMessage(buffer, NetDeliveryMethod.ReliableOrdered);
	}

	internal void sendUnblockCharacter(int characterID)
	{
		NetOutgoingMessage buffer = m_networkManager.createMessage(NetworkCommandType.UnblockCharacter);
		buffer.WriteVariableInt32((characterID));
		m_networkManager.m_client.SendMessage(buffer, NetDeliveryMethod.ReliableOrdered);
	}

	internal void sendSocialListRequest()
	{
		NetOutgoingMessage buffer = m_networkManager.createMessage(NetworkCommandType.RequestSocialLists);
		// This request carries nothing beyond the command type.
		m_networkManager.m_client.SendMessage(buffer, NetDeliveryMethod.ReliableOrdered);
	}

    #endregion
}
