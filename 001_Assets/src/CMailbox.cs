/*
 * Holds the player's mailbox state on the client: the server-sent limits for composing mail, the
 * received mail list and a draft that is being checked for sending. ReadMailMessage is the entry
 * point for incoming mail messages. It dispatches by type to a full list reload, a merge of a
 * single mail by ID, a send-check reply or an unread flag, then notifies the game when it is
 * ready. A send-check reply is applied to the draft only when its echoed recipient, message
 * length, gold and item count match the draft, and a valid match opens the confirm page.
 */
using System.Collections.Generic;

#region UnityEngine
using UnityEngine;
#endregion

#region Lidgren.Network
using Lidgren.Network;
#endregion

class CMailbox
{
	CController m_controller;
	/// <summary>
	/// Set by an unread notification and cleared by a full mail list reload or by SetUnreadMail.
	/// </summary>
	bool m_unreadMail;

	/// <summary>
	/// The composition limits stay zero until the server sends them with the mail list or
	/// LoadUpTestData fills them.
	/// </summary>
	int m_maxSubjectLength;
	int m_maxNameLength;
	int m_maxMessageLength;
	int m_maxItemsToAttach;
	int m_minCharacterLevel;

	List<CPlayerMail> m_playerMail = new List<CPlayerMail>();

	CPlayerMail m_draftMail;
	int m_draftPostage;
	CSocialPlayerCharacter m_draftRecipient;
	/// <summary>
	/// Cleared when a send-check reply matching the draft arrives.
	/// </summary>
	bool m_waitingForRecipientData;

	/// <summary>
	/// Starts at -1 and changes only through SetOpenMailID.
	/// </summary>
	int m_openMailID;

	internal CMailbox(CController controller)
	{
		m_unreadMail = false;
		m_controller = null;
		m_controller = controller;

		m_draftMail = null;
		m_draftRecipient = null;
		m_waitingForRecipientData = false;

		m_maxSubjectLength = 0;
		m_maxNameLength = 0;
		m_maxMessageLength = 0;
		m_maxItemsToAttach = 0;
		m_minCharacterLevel = 0;

		m_openMailID = -1;

		m_draftPostage = 0;
	}

	/// <summary>
	/// Replaces the first mail with a matching ID and stops searching there, or appends the mail if
	/// no ID matches. For example, with mail IDs 1, 2 and 3, an update with ID 2 replaces the
	/// second entry and the count stays at three.
	/// </summary>
	void MailUpdated(CPlayerMail newMail)
	{
		bool matchingMail = false;
		for ( int mailNo = 0; mailNo < m_playerMail.Count && !matchingMail; mailNo++)
		{
			CPlayerMail updateMail = m_playerMail[mailNo];
			if ( updateMail.GetMailID() == newMail.GetMailID() )
			{
				m_playerMail[mailNo] = newMail;
				updateMail = null;
				matchingMail = true;
			}
		}
		if ( matchingMail == false)
		{
			m_playerMail.Add(newMail);
		}
	}

	~CMailbox()
	{
	}

	internal void ReadMailFromBuffer(NetIncomingMessage buffer)
	{
		// The limits arrive in the order name, subject, message, items, level, which is not the
		// field declaration order.
		m_maxNameLength = buffer.ReadVariableInt32();
		m_maxSubjectLength = buffer.ReadVariableInt32();
		m_maxMessageLength = buffer.ReadVariableInt32();
		m_maxItemsToAttach = buffer.ReadVariableInt32();
		m_minCharacterLevel = buffer.ReadVariableInt32();

		// A full list replaces all the mail held, and receiving it clears the unread flag.
		m_playerMail.Clear();

		int mailCount = buffer.ReadVariableInt32();

		for ( int mailNo = 0; mailNo < mailCount; mailNo++)
		{
			CPlayerMail newMail = new CPlayerMail(buffer);
			m_playerMail.Add(newMail);
		}
		m_unreadMail = false;
	}

	internal void ReadMailUpdate(NetIncomingMessage buffer)
	{
		// A zero flag byte means the update carries only one int, which is read and discarded, so
		// the list does not change.
		byte updateOnly = buffer.ReadByte();
		if (updateOnly == 0)
		{
			buffer.ReadVariableInt32();
			return;
		}

		// An update carries the header plus the message body and attachments that a list entry
		// lacks, and then replaces the held mail with the same ID.
		CPlayerMail mailUpdate = new CPlayerMail(buffer);
		mailUpdate.ReadExtendedData(buffer, m_controller.m_masterItemsManager);
		MailUpdated(mailUpdate);
	}
	
	internal void ReadSendInfo(NetIncomingMessage buffer)
	{
		// The server echoes the draft's recipient name, message length, gold and item count so the
		// reply can be matched against the current draft.
		string Recipient = buffer.ReadString();
		int messageLen = buffer.ReadVariableInt32();
		int attachedGold = buffer.ReadVariableInt32();
		int attachedItems = buffer.ReadVariableInt32();

		byte messageResponse = buffer.ReadByte();
		bool valid = (messageResponse == 1);

		CSocialPlayerCharacter recipientPlayer = null;
		int postage = 0;

		// The alert is shown for every rejected send check, even when no draft matches.
		if (valid == false)
		{
			m_controller.CreateAlert("Failed to send message", "Please check the details and try again.");
		}
		else
		{
			recipientPlayer = m_controller.m_networkManager.ReadSocialPlayerCharacterFromMessage(buffer);
			postage = buffer.ReadVariableInt32();
		}

		// The reply is applied only when a draft exists and still matches the echoed details;
		// otherwise it is ignored and the waiting flag keeps its value.
		if (m_draftMail != null)
		{
			if (m_draftMail.MatchesInfo(Recipient,messageLen,attachedGold,attachedItems))
			{
				if (valid)
				{
					SetDraftRecipient(recipientPlayer);
					setDraftPostage(postage);
					openConfirmPage();
				}
				else
				{
					SetDraftRecipient(null);
					recipientPlayer = null;
				}
				SetWaitingForRecipientData(false);
			}
			else
			{
				recipientPlayer = null;
			}
		}
		else
		{
			recipientPlayer = null;
		}
	}

	void openConfirmPage()
	{
		// Only one confirm page is created. The clone is renamed because Unity appends "(Clone)"
		// to instantiated names, and without the rename this lookup by name would miss it.
		if ( GameObject.Find("UI_MailConfirm") == null )
		{
			GameObject MenuObject = (GameObject)Resources.Load("prefabs/pages/UI_MailConfirm");
			if ( MenuObject != null )
			{
				GameObject newMainMenu;
				newMainMenu = (GameObject)GameObject.Instantiate(MenuObject);
				newMainMenu.name = "UI_MailConfirm";
			}
		}
	}

	/// <summary>
	/// Fills the limits and five sample mails with IDs 1 to 5 locally, without the network. Only
	/// the first mail is unread, and the two mails with items share one empty CInventory.
	/// </summary>
	internal void LoadUpTestData()
	{
		m_maxSubjectLength = 20;
		m_maxNameLength = 30;
		m_maxMessageLength = 200;
		m_maxItemsToAttach = 5;
		m_minCharacterLevel = 5;

		CPlayerMail newMail = new CPlayerMail();

		string senderName = "File Lady";
		string subject = "Something of import unread";
		string message = "Lets pretent to say something long sdafa adfsgfga aergarhtaet gafdgae \\n more stuff aaeghaea aerg dafsd ag raeg aerg ae  aerg aerg  aerg grae \\n1\\n2\\n3\\n4\\n5\\n6\\n7\\n8\\n9\\n10\\nEnd";

		newMail.SetUpWithDetails(1,134,senderName,subject,message,false,null,0,0,false);

		m_playerMail.Add(newMail);


		senderName = "File Lady";
		subject = "Something of import read";

		newMail = new CPlayerMail();
		newMail.SetUpWithDetails(2,134,senderName,subject,message,false,null,0,0,true);

		m_playerMail.Add(newMail);


		senderName = "Someone";
		subject = "Items";
		CInventory items = new CInventory();
		newMail = new CPlayerMail();
		newMail.SetUpWithDetails(3,155,senderName,subject,message,true,items,0,0,true);

		m_playerMail.Add(newMail);


		senderName = "Someone";
		subject = "gold";
		newMail = new CPlayerMail();
		newMail.SetUpWithDetails(4,155,senderName,subject,message,false,null,100,0,true);

		m_playerMail.Add(newMail);

		senderName = "Some other person";
		subject = "Gold and Items";
		newMail = new CPlayerMail();
		newMail.SetUpWithDetails(5,158,senderName,subject,message,true,items,100,0,true);
		m_playerMail.Add(newMail);

	}

	internal void ReadMailMessage(NetIncomingMessage buffer)
	{
		MailNetworkHandler.MailMessageType commandIn = (MailNetworkHandler.MailMessageType)buffer.ReadVariableInt32();

		switch (commandIn)
		{
			case (MailNetworkHandler.MailMessageType.MMT_MailList):
				ReadMailFromBuffer(buffer);
				break;
			case (MailNetworkHandler.MailMessageType.MMT_MailUpdate):
				ReadMailUpdate(buffer);
				break;
			case (MailNetworkHandler.MailMessageType.MMT_SendInfo):
				ReadSendInfo(buffer);
				break;
			case (MailNetworkHandler.MailMessageType.MMT_UnreadMailNotification):
				m_unreadMail = true;
				break;
			default:
				break;
		}
        // MailDataChanged runs after every mail message, unknown types included, whenever the game
        // is ready.
        if (CGame.Ready)
        {
		CGame.Instance.MailDataChanged();
        }
	}

	internal bool GetUnreadMail()
	{
		return m_unreadMail;
	}

	internal void SetUnreadMail(bool newVal)
	{
		m_unreadMail = newVal;
	}

	internal int GetMaxSubjectLength()
	{
		return m_maxSubjectLength;
	}

	internal void SetMaxSubjectLength(int newVal)
	{
		m_maxSubjectLength = newVal;
	}

	internal int GetMaxNameLength()
	{
		return m_maxNameLength;
	}

	internal void SetMaxNameLength(int newVal)
	{
		m_maxNameLength = newVal;
	}

	internal int GetMaxMessageLength()
	{
		return m_maxMessageLength;
	}

	internal void SetMaxMessageLength(int newVal)
	{
		m_maxMessageLength = newVal;
	}

	internal int GetMaxItemsToAttach()
	{
		return m_maxItemsToAttach;
	}

	internal void SetMaxItemsToAttach(int newVal)
	{
		m_maxItemsToAttach = newVal;
	}

	internal int GetMinCharacterLevel()
	{
		return m_minCharacterLevel;
	}

	internal void SetMinCharacterLevel(int newVal)
	{
		m_minCharacterLevel = newVal;
	}
	/// <summary>
	/// Returns the held list itself, so changes made by the caller affect the mailbox.
	/// </summary>
	internal List<CPlayerMail> GetPlayerMail()
	{
		return m_playerMail;
	}
	internal CPlayerMail GetDraftMail()
	{
		return m_draftMail;
	}

	internal void SetDraftMail(CPlayerMail newVal)
	{
		m_draftMail = newVal;
	}

	internal CSocialPlayerCharacter GetDraftRecipient()
	{
		return m_draftRecipient;
	}

	internal void SetDraftRecipient(CSocialPlayerCharacter newVal)
	{
		m_draftRecipient = newVal;
	}

	internal bool GetWaitingForRecipientData()
	{
		return m_waitingForRecipientData;
	}

	internal void SetWaitingForRecipientData(bool newVal)
	{
		m_waitingForRecipientData = newVal;
	}
	internal int GetDraftPostage()
	{
		return m_draftPostage;
	}

	internal void setDraftPostage(int newVal)
	{
		m_draftPostage = newVal;
	}

	/// <summary>
	/// A linear search by ID that skips null entries and returns null when no mail has that ID.
	/// </summary>
	internal CPlayerMail GetMailForID(int mailID)
	{
		for ( int mailNo = 0; mailNo < m_playerMail.Count; mailNo++)
		{
			CPlayerMail pMail = (CPlayerMail)m_playerMail[mailNo];
			if ( pMail != null)
			{
				if ( pMail.GetMailID() == mailID)
				{
					return pMail;
				}
			}
		}
		return null;
	}

	internal void SetOpenMailID(int newVal)
	{
		m_openMailID = newVal;
	}

	internal int GetOpenMailID()
	{
		return m_openMailID;
	}
};
