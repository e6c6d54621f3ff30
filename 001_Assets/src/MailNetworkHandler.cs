using System;
using System.Linq;
using Lidgren.Network;
using Assets.Engine.Enums;


/// <summary>
/// Mail network message handler for the network manager to communicate with the server.
/// This file is used for all network packets sent/recieved regarding mail ONLY.
/// </summary>
class MailNetworkHandler
{
    /// <summary>
    /// Values start at 1, and their order is shared with the server, so new entries go at the end
    /// only.
    /// </summary>
    internal enum MailMessageType
    {
        MMT_MailList = 1,// Add mails from the list.
        MMT_UnreadMailNotification,			// Highlights the mail type icon.
        MMT_MailUpdate,						// Replaces a current mail in the mail list.
        MMT_SendInfo,
        MMT_RequestMailBox,					// Client -> Server: request a list of mails
        MMT_RequestMessageInfo,				// Client -> Server: request that the server re-send a mail that has been deleted
        MMT_DeleteMessage,					// Client -> Server: delete a mail & close it, so no other client (e.g. on a different device) can see it
        MMT_ReturnMessage,					// Client -> Server: return a message (swap message sender & recipioent)
        MMT_TakeAttachments,				// Client -> Server: Request attachments from a message
        MMT_RequestSendDetails,
        MMT_SendMessage,
        MMT_ClosedMailBox,			// Client -> Server: triggered when the player closes the mailbox.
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

    internal MailNetworkHandler(CController controller, NetworkManager networkManager)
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

    internal void ProcessMailMessage(NetIncomingMessage buffer)
    {
        if (CGame.Instance != null)
        {
            CMailbox playerMail = CGame.Instance.GetPlayerMail();
            // GetPlayerMail's result is used without a null check.
            playerMail.ReadMailMessage(buffer);
        }
    }

    #endregion

    #region Send Mail Messages

    /// <summary>
    /// Silently does nothing when the draft or recipient is null.
    /// </summary>
    internal void SendMail(int cost, CPlayerMail draftMail, CSocialPlayerCharacter recipient)
    {
        if(draftMail == null || recipient == null)
        {
            return;
        }

        // Collect the data needed to send.
        string subject = draftMail.GetSubject();
        string message = draftMail.GetMessage();
        int gold = draftMail.GetAttachedGold();
        CInventory inventory = draftMail.GetAttachedInventory();
        int itemCount = 0;
        if (inventory != null)
        {
            itemCount = inventory.m_InventoryItems.Count;
        }

        // Create message.
        NetOutgoingMessage messageToServer = m_networkManager.createMessage(NetworkCommandType.MailMessage);
        // Field order is sub-type, cost, recipient ID, subject, message, gold, item count, then
        // three ints per item.
        messageToServer.WriteVariableInt32((int)MailMessageType.MMT_SendMessage);
        messageToServer.WriteVariableInt32(cost);

        // Write the receipient's Server ID.
        messageToServer.WriteVariableInt32(recipient.m_serverID);

        // Write the mail subject to the server.
        messageToServer.Write(subject);

        // Write the message to the server.
        messageToServer.Write(message);

        // Write the attached gold to the server.
        messageToServer.WriteVariableInt32(gold);

        // Now write to the server the data regarding attached items.
        messageToServer.WriteVariableInt32(itemCount);
        // Writes exactly itemCount entries so the server's count matches the data that follows.
        for (int i = 0; i < itemCount; i++)
        {
            CItem item = null;
            if (inventory != null && inventory.m_InventoryItems.Count > i)
            {
                item = inventory.m_InventoryItems[i];
            }
            if (item != null)
            {
                messageToServer.WriteVariableInt32(item.m_ServerInventoryID);
                messageToServer.WriteVariableInt32(item.GetTemplateID());
                messageToServer.WriteVariableInt32(item.getNumber());
            }
            else
            {
                // A null slot is still written as three -1 values so every entry has the same
                // size.
                messageToServer.WriteVariableInt32(-1);
                messageToServer.WriteVariableInt32(-1);
                messageToServer.WriteVariableInt32(-1);
            }
        }

        // Send message to server.
        m_networkManager.m_client.SendMessage(messageToServer, NetDeliveryMethod.ReliableOrdered);
    }

    #endregion


    #region Send Mail Functions

    /// <summary>
    /// Sends a request to the server to fetch all mails, in the format a client would need it.
    /// </summary>
    internal void SendRequestMailbox()
    {
        NetOutgoingMessage messageToServer = m_networkManager.createMessage(NetworkCommandType.MailMessage);
        messageToServer.WriteVariableInt32((int)MailMessageType.MMT_RequestMailBox);
        m_networkManager.m_client.SendMessage(messageToServer, NetDeliveryMethod.ReliableOrdered);
    }

    /// <summary>
    /// Tells the server that the player has closed the mailbox.
    /// </summary>
    internal void SendClosedMailBox()
    {
        NetOutgoingMessage messageToServer = m_networkManager.createMessage(NetworkCommandType.MailMessage);
        messageToServer.WriteVariableInt32((int)MailMessageType.MMT_ClosedMailBox);
        m_networkManager.m_client.SendMessage(messageToServer, NetDeliveryMethod.ReliableOrdered);
    }

    /// <summary>
    /// Send a request to the server to send us all details about a certain message.
    /// </summary>
    /// <param name="messageID"></param>
    internal void SendRequestMessageInfo(int messageID)
    {
        NetOutgoingMessage messageToServer = m_networkManager.createMessage(NetworkCommandType.MailMessage);
        messageToServer.WriteVariableInt32((int)MailMessageType.MMT_RequestMessageInfo);
        messageToServer.WriteVariableInt32(messageID);
        m_networkManager.m_client.SendMessage(messageToServer, NetDeliveryMethod.ReliableOrdered);
    }

    internal void SendRequestSendInfo(CPlayerMail draftMail)
    {
        // The sender name of the draft is the one written as the recipient.
        string recipient = draftMail.GetSenderName();


        NetOutgoingMessage messageToServer = m_networkManager.createMessage(NetworkCommandType.MailMessage);
        messageToServer.WriteVariableInt32((int)MailMessageType.MMT_RequestSendDetails);
        messageToServer.Write(recipient);

        // Only the length of the message body is sent, not its text.
        string subject = draftMail.GetMessage();
        // A null message would throw here.
        messageToServer.WriteVariableInt32(subject.Length);


        messageToServer.WriteVariableInt32(draftMail.GetAttachedGold());

        int itemCount = 0;
        CInventory attachedInventory = draftMail.GetAttachedInventory();
        if (attachedInventory != null)
        {
            // Only the attachment count is sent, not the items themselves.
            itemCount = attachedInventory.m_InventoryItems.Count();
        }

        messageToServer.WriteVariableInt32(itemCount);
        CUtilities.logDebug("Message Sent to server");
        m_networkManager.m_client.SendMessage(messageToServer, NetDeliveryMethod.ReliableOrdered);
    }

    internal void SentTakeAttachmentsFromMail(int mailID)
    {
        NetOutgoingMessage messageToServer = m_networkManager.createMessage(NetworkCommandType.MailMessage);
        messageToServer.WriteVariableInt32((int)MailMessageType.MMT_TakeAttachments);
        messageToServer.WriteVariableInt32(mailID);
        m_networkManager.m_client.SendMessage(messageToServer, NetDeliveryMethod.ReliableOrdered);
    }

    /// <summary>
    /// Send a return message request to the server for a certain mail ID.
    /// </summary>
    /// <param name="mailID"></param>
    internal void SendReturnMail(int mailID)
    {
        NetOutgoingMessage messageToServer = m_networkManager.createMessage(NetworkCommandType.MailMessage);
        messageToServer.WriteVariableInt32((int)MailMessageType.MMT_ReturnMessage);
        messageToServer.WriteVariableInt32(mailID);
        m_networkManager.m_client.SendMessage(messageToServer, NetDeliveryMethod.ReliableOrdered);
    }

    internal void SendDeleteMail(int mailID)
    {
        NetOutgoingMessage messageToServer = m_networkManager.createMessage(NetworkCommandType.MailMessage);
        messageToServer.WriteVariableInt32((int)MailMessageType.MMT_DeleteMessage);
        messageToServer.WriteVariableInt32(mailID);
        m_networkManager.m_client.SendMessage(messageToServer, NetDeliveryMethod.ReliableOrdered);
    }

    #endregion
}
