/*
 * Shows one opened mail and handles what can be done with it. Awake links itself to the game
 * controller, loads its string table, finds its widgets by name, sets up the attached-item grid
 * and sizes the layout, then fills the view from the mailbox's open mail ID and asks the network
 * for the message body if it is still missing. Layout repeats that lookup later and returns to the
 * inbox once the mail no longer exists. Button presses raise delete or return confirm popups,
 * build a reply draft, request the attachments or go back. Tapping an attached item opens an item
 * popup whose last position is remembered.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

class UI_MailOpen : MonoBehaviour, iItemPopupHandler, IButtonHandler, IIconProcessor
{
	/// Camera used by UI Camera
	Camera m_mailOpenCamera;

	/// UI Components for UI Info Entity
	GameObject m_btnDelete;
	GameObject m_btnReply;
	GameObject m_btnReturn;
	GameObject m_btnTake;
	GameObject m_btnBack;
	GameObject m_objGoldAttached;
	GameObject m_pnlMessage;
	GameObject m_messageBackground;

	GameObject m_objMessage;
	UILabel m_lblMessage;
	GameObject m_objSender;
	UILabel m_lblSender;
	GameObject m_objSubject;
	UILabel m_lblSubject;
	//Gold
	UILabel m_lblGoldAmount;
	UISprite m_imgGoldAttached;
	// Inventory
	UIPanel m_pnlAttachedInvent;
	InventoryContainer m_inventContainer = new InventoryContainer();
	CInventory m_mailInvent;

	//We use this to determine scrollbars with empty backgrounds for moving.
	UIScrollBar m_scrollInventory;
	UISprite m_imgInventoryScrollBack;
	GameObject m_objScrollInventory;

	UIScrollBar m_scrollMessage;
	UISprite m_imgMessageScrollBack;
	GameObject m_objScrollMessage;

	private IDictionary<int, string> m_strings;
	/// <summary>
	/// These values are keys into m_strings, which is loaded from the "open_mail_str" table.
	/// </summary>
	private enum STRING_ID : int
	{
		SID_RE_SUBJECT_STR = 105,
		SID_RETURN_POPUP = 106,
		SID_DELETE_POPUP = 107,
		SID_DELETE_POPUP_NO_ITEMS = 108,
	}

	/// <summary>
	/// Stays -1 until Awake or Layout reads the mailbox's open mail ID; every button lookup uses
	/// it.
	/// </summary>
	private int m_mailID = -1;

	private const string m_goldAttachedImage = "btn_mail_add_gold";
	private const string m_goldEmptyImage = "btn_mail_empty_gold";
	private const float BOX_SIZE = 48.0f;
	/// <summary>
	/// Updated by closePopup, so the next item popup opens where the previous one was left.
	/// </summary>
	private Vector3 m_itemPopupPosition = new Vector3(0f, 0f, 0f);

	private CGame m_game;
	private CItemPopup m_itemPopup;

	private IStringManager stringManager;

	//
	// Initialization
	//
	private void Awake()
	{
		//grab game stuff
		try
		{
			// Failures here are only logged, and Awake carries on, so m_game can remain null.
			m_game = GameObject.Find("GameController").GetComponent<CGame>();
			m_game.m_UI_MailOpen = this;

			stringManager = m_game.m_controller.StringManager;
		}
		catch (System.Exception exception)
		{
			CUtilities.logDebug(exception.Message + exception.StackTrace);
		}

		//get the strings
		m_strings = stringManager.ReadStringIDsIntoVector("open_mail_str");

		//grab references to everything we want to alter
		m_mailOpenCamera = CUtilities.RecursiveFind(gameObject, "MailOpenCamera").GetComponent<Camera>();

		m_btnDelete = CUtilities.RecursiveFind(gameObject, "btnDelete");
		m_btnReply = CUtilities.RecursiveFind(gameObject, "btnReply");
		m_btnReturn = CUtilities.RecursiveFind(gameObject, "btnReturn");
		m_btnTake = CUtilities.RecursiveFind(gameObject, "btnTake");
		m_btnBack = CUtilities.RecursiveFind(gameObject, "btnBack");
		m_objGoldAttached = CUtilities.RecursiveFind(gameObject, "objGoldAttached");
		m_pnlMessage = CUtilities.RecursiveFind(gameObject, "pnlMessage");

		m_objMessage = CUtilities.RecursiveFind(gameObject, "objMessage");
		// The message background is the "Background" child of objMessage rather than a name
		// search.
		m_messageBackground = m_objMessage.transform.FindChild("Background").gameObject;
		m_objSender = CUtilities.RecursiveFind(gameObject, "objSender");
		m_objSubject = CUtilities.RecursiveFind(gameObject, "objSubject");
		GameObject tempHolder;

		tempHolder = CUtilities.RecursiveFind(gameObject, "pnlAttachedInvent");
		m_pnlAttachedInvent = tempHolder.GetComponent<UIPanel>();
		tempHolder = CUtilities.RecursiveFind(gameObject, "lblMessage");
		m_lblMessage = tempHolder.GetComponent<UILabel>();
		tempHolder = CUtilities.RecursiveFind(gameObject, "lblSender");
		m_lblSender = tempHolder.GetComponent<UILabel>();
		tempHolder = CUtilities.RecursiveFind(gameObject, "lblSubject");
		m_lblSubject = tempHolder.GetComponent<UILabel>();
		tempHolder = CUtilities.RecursiveFind(gameObject, "lblGoldAmount");
		m_lblGoldAmount = tempHolder.GetComponent<UILabel>();
		tempHolder = CUtilities.RecursiveFind(gameObject, "imgGoldAttached");
		m_imgGoldAttached = tempHolder.GetComponent<UISprite>();
		//The scrollbar

		//We have to grab the object that the script is attached to otherwise we cant move it.
		m_objScrollInventory = CUtilities.RecursiveFind(gameObject, "objScrollInvent");
		GameObject scrollTempHolder;
		scrollTempHolder = CUtilities.RecursiveFind(gameObject, "scrollInvent");
		m_scrollInventory = scrollTempHolder.GetComponent<UIScrollBar>();
		tempHolder = CUtilities.RecursiveFind(gameObject, "imgInventScrollBack");
		// The scroll-back images are optional; when missing, the scroll-bar height methods skip
		// them and use no height offset.
		if (tempHolder != null)
		{
			m_imgInventoryScrollBack = tempHolder.GetComponent<UISprite>();
		}

		//We have to grab the object that the script is attached to otherwise we cant move it.
		m_objScrollMessage = CUtilities.RecursiveFind(gameObject, "objScrollMessage");
		GameObject scrollMessageTempHolder;
		scrollMessageTempHolder = CUtilities.RecursiveFind(gameObject, "scrollMessage");
		m_scrollMessage = scrollMessageTempHolder.GetComponent<UIScrollBar>();
		tempHolder = CUtilities.RecursiveFind(gameObject, "imgMessageScrollBack");
		if (tempHolder != null)
		{
			m_imgMessageScrollBack = tempHolder.GetComponent<UISprite>();
		}

		//set the button manager class to this
		CUtilities.SetUpButtonManager(this);


		if (m_game != null)
		{
			// Without a game object, the grid is set up with a male gender and no number font.
			m_inventContainer.SetUp(m_pnlAttachedInvent.gameObject, m_pnlAttachedInvent.GetComponent<UIPanel>(), this, m_game.GetPlayer().GetGender(), m_game.m_NumberFont);
		}
		else
		{
			//the m_game object is invalid.
			//get around it by just using the default.
			m_inventContainer.SetUp(m_pnlAttachedInvent.gameObject, m_pnlAttachedInvent.GetComponent<UIPanel>(), this, GENDER.GENDER_MALE, null);
		}

		// Layout sizes are applied before the mail content is filled in.
		Resize();


		if (m_game != null)
		{
			CMailbox mail = m_game.GetPlayerMail();
			if (mail != null)
			{
				m_mailID = mail.GetOpenMailID();

				CPlayerMail openMail = mail.GetMailForID(m_mailID);
				SetUpForMail(openMail);

				// The body can be absent while the header is known; the label is left empty until
				// the requested message arrives.
				if (openMail != null && openMail.GetMessage() == null)
				{
					// Send message request.
					m_game.m_controller.m_networkManager.MailNetworkHandler.SendRequestMessageInfo(m_mailID);
				}
			}
		}

		EnableCameras();
		// Reports to CGame that the OpenMail screen has finished loading.
		m_game.screenFinishedLoading(CGame.GameScreen.OpenMail);
	}

	//
	// Camera Methods
	//

	/// Enables all cameras
	private void EnableCameras()
	{
		m_mailOpenCamera.enabled = true;
	}

	//
	// Set Up Methods
	//
	private void SetUpForMail(CPlayerMail mail)
	{
		bool profanityFilter = m_game.m_controller.GetSettings().GetProfanityFilter();

		// With no mail, the labels and buttons keep whatever they last showed.
		if (mail == null)
		{
			return;
		}

		// Get My ID, for comparisons.
		int myID = -1;
		if (m_game != null)
		{
			// The player's server character ID is used to tell whether the mail was sent by the
			// player; it stays -1 without a game.
			myID = (int)m_game.GetPlayer().CharacterData.m_ServerCharacter_id;
		}

		m_lblSender.text = mail.GetSenderName();

		string msg = mail.GetMessage();
		if (msg != null)
		{
			m_lblMessage.text = CUtilities.GetFilteredString(msg, profanityFilter);
		}
		else
		{
			m_lblMessage.text = string.Empty;
		}

		string subject = mail.GetSubject();
		m_lblSubject.text = CUtilities.GetFilteredString(subject, profanityFilter);

		int goldAttached = mail.GetAttachedGold();
		m_lblGoldAmount.text = goldAttached.ToString();

		m_mailInvent = mail.GetAttachedInventory();
		if (goldAttached > 0)
		{
			m_imgGoldAttached.spriteName = m_goldAttachedImage;
		}
		else
		{
			m_imgGoldAttached.spriteName = m_goldEmptyImage;
		}
		if (m_mailInvent != null)
		{
			m_inventContainer.RefreshInventory(m_mailInvent.m_InventoryItems);
		}
		else
		{
			List<CItem> fakeItems = new List<CItem>();
			// An empty list clears the item grid when the mail has no attached inventory.
			m_inventContainer.RefreshInventory(fakeItems);
		}

		// Handle TAKE button.
		if (mail.GetAttachedGold() != 0 || mail.GetItemsAttached() == true)
		{
			// Enable.
			m_btnTake.SetActive(true);
		}
		else
		{
			// Disable.
			m_btnTake.SetActive(false);
		}

		// Handle DELETE/RETURN button, based on sender.
		if (mail.GetSenderID() >= 0 &&
			mail.GetSenderID() != myID &&
			(mail.GetAttachedGold() != 0 || mail.GetItemsAttached() != false))
		{
			// RETURN
			m_btnReturn.SetActive(true);
			m_btnDelete.SetActive(false);
		}
		else
		{
			// DELETE
			m_btnReturn.SetActive(false);
			m_btnDelete.SetActive(true);
		}

		// Disable REPLY button for normal mail.
		if (mail.GetSenderID() < 0)
		{
			m_btnReply.SetActive(false);
		}
	}

	//
	// Resizing
	//

	private void Resize()
	{
		CController.resizeObject(m_btnDelete);
		CController.resizeObject(m_btnReply);
		CController.resizeObject(m_btnReturn);
		CController.resizeObject(m_btnTake);
		CController.resizeObject(m_objGoldAttached);
		CController.resizeObject(m_objMessage);
		CController.resizeObject(m_objSender);
		CController.resizeObject(m_objSubject);
		CController.resizeObject(m_btnBack);

		//Update the lable width.
		m_lblMessage.width = (int)(m_pnlMessage.GetComponent<UIPanel>().width / m_lblMessage.gameObject.transform.localScale.x) - 10;
		//Move it back to the left hand side
		//divide by two for the total size over 2 sides
		m_lblMessage.gameObject.transform.localPosition = new Vector3(-m_pnlMessage.GetComponent<UIPanel>().finalClipRegion.z / 2, 0f, 0f);

		//0.02f and 0.2f are hardcoded in controller!!! 
		//Make sure to change them there as well
		m_inventContainer.BoxSeparation = 5.0f;
		m_inventContainer.AllowGapResize = false;
		m_inventContainer.Resize(0.02f, 0.20f, 0.35f, 0.49f);

		//Resize the inventory scroll bar back, foreground and position.
		float filterHeight = Screen.height * 0.5f / CController.m_uiScaling;
		SetHeightOfInvScrollBar(filterHeight);
		CController.resizeObject(m_objScrollInventory);

		SetHeightOfMessageScrollBar(filterHeight);
		CController.resizeObject(m_objScrollMessage);
	}

	private void SetHeightOfInvScrollBar(float height)
	{
		//We use this to account for different scroll heights at start-up and when pinching on an iphone
		float heightDiff = 0;
		if (m_imgInventoryScrollBack != null)
		{
			int scrollBackHeightPixel = m_imgInventoryScrollBack.height;
			scrollBackHeightPixel = (int)height;

			// The gap between back image and bar is measured before the back image is resized, so
			// it is kept: back 300 and bar 280 give a gap of 20, and a height of 360 makes the
			// back 360 and the bar 340.
			heightDiff = m_imgInventoryScrollBack.height - m_scrollInventory.backgroundWidget.height;
			m_imgInventoryScrollBack.height = scrollBackHeightPixel;
		}
		int scrollBackgroundPixel = m_scrollInventory.backgroundWidget.height;
		scrollBackgroundPixel = (int)(height - heightDiff);
		m_scrollInventory.backgroundWidget.height = scrollBackgroundPixel;
		m_scrollInventory.foregroundWidget.height = scrollBackgroundPixel;

		BoxCollider thisCollider = m_scrollInventory.GetComponentInChildren<BoxCollider>();
		// The collider height follows the bar, so the touch area matches what is drawn.
		thisCollider.size = new Vector3(thisCollider.size.x, scrollBackgroundPixel, thisCollider.size.z);
	}

	/// <summary>
	/// Same sizing as the inventory scroll bar, applied to the message scroll bar.
	/// </summary>
	private void SetHeightOfMessageScrollBar(float height)
	{
		//We use this to account for different scroll heights at start-up and when pinching on an iphone
		float heightDiff = 0;
		if (m_imgMessageScrollBack != null)
		{
			int scrollBackHeightPixel = m_imgMessageScrollBack.height;
			scrollBackHeightPixel = (int)height;

			heightDiff = m_imgMessageScrollBack.height - m_scrollMessage.backgroundWidget.height;
			m_imgMessageScrollBack.height = scrollBackHeightPixel;
		}
		int scrollBackgroundPixel = m_scrollMessage.backgroundWidget.height;
		scrollBackgroundPixel = (int)(height - heightDiff);
		m_scrollMessage.backgroundWidget.height = scrollBackgroundPixel;
		m_scrollMessage.foregroundWidget.height = scrollBackgroundPixel;

		BoxCollider thisCollider = m_scrollMessage.GetComponentInChildren<BoxCollider>();
		thisCollider.size = new Vector3(thisCollider.size.x, scrollBackgroundPixel, thisCollider.size.z);
	}

	internal void Layout()
	{
		if (m_game != null)
		{
			CMailbox mail = m_game.GetPlayerMail();
			if (mail != null)
			{
				m_mailID = mail.GetOpenMailID();

				CPlayerMail openMail = mail.GetMailForID(m_mailID);
				SetUpForMail(openMail);

				// When the open mail is gone, such as after a delete or return, the screen falls
				// back to the inbox.
				if (openMail == null)
				{
					m_game.setNextScreen(CGame.GameScreen.MailInbox);
				}
			}
		}
	}

	private void setupPopup(CItem item)
	{
		if(item == null)
		{
			return;
		}

		// Closing first keeps only one popup alive and saves its position for the new one.
		closePopup();

		m_itemPopup = new CItemPopup(
			m_game,
			this,
			gameObject,
			item.m_itemTemplate,
			0,
			0,
			item.m_ServerInventoryID,
			BOX_SIZE
			);

		m_itemPopup.setLayer(10);
		m_itemPopup.SetPosition(m_itemPopupPosition);
	}

	#region IButtonHandler
	public GameObject ButtonContainingObject { get { return gameObject; } }

	public void ButtonPressed(GameObject button)
	{
		// The mail is looked up again from m_mailID on each press and may be null.
		CPlayerMail mail = null;
		CMailbox mailbox = null;
		if (m_game != null)
		{
			mailbox = m_game.GetPlayerMail();
			if (mailbox != null)
			{
				mail = mailbox.GetMailForID(m_mailID);
			}
		}

		if (button == m_btnDelete)
		{
			//on delete
			if (m_game != null)
			{
				string stringToAdd = stringManager.GetStringForID(m_strings, (int)STRING_ID.SID_DELETE_POPUP);
				if (mail != null)
				{
					// The no-items wording is used only when the mail has no gold above zero and
					// no items; no popup is raised if the chosen string is missing.
					if (mail.GetAttachedGold() <= 0 && mail.GetItemsAttached() == false)
					{
						stringToAdd = stringManager.GetStringForID(m_strings, (int)STRING_ID.SID_DELETE_POPUP_NO_ITEMS);
					}
				}

				if (stringToAdd != null)
				{
					// The mail ID goes with the popup so the confirmation can act on this mail.
					m_game.m_controller.AddConfirmPopup(stringToAdd, PopupDataContainer.POPUP_TYPE.POPUP_DELETE_MAIL, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, m_mailID);
				}
			}
		}
		else if (button == m_btnReply)
		{
			if (m_game != null)
			{
				int stampCount = 0;
				if (m_game.m_playersInvent != null)
				{
					// A reply is allowed only when the player's count of this inventory item is
					// above zero.
					stampCount = m_game.m_playersInvent.getInventoryCount(21948);
				}


				if (stampCount > 0)
				{
					//on reply
					CPlayerMail draft = new CPlayerMail();
					string senderName = mail.GetSenderName();
					int senderID = mail.GetSenderID();
					string subject = mail.GetSubject();
					string formatting = stringManager.GetStringForID(m_strings, (int)STRING_ID.SID_RE_SUBJECT_STR);

					// The draft takes the original mail's sender ID and name.
					draft.SetSenderID(senderID);

					if (senderName != null)
					{
						draft.SetSenderName(senderName);
					}

					if (subject != null && formatting != null)
					{
						//We have to filter the RE: or Re: string as well otherwise it will show profanity.
						string filteredSubject = CUtilities.GetFilteredString(subject, m_game.m_controller.GetSettings().GetProfanityFilter());

						// The subject is filtered before it is put into the reply format string,
						// so the prefix is added to already filtered text.
						filteredSubject = CUtilities.CreateFormattedString(formatting, filteredSubject);
						draft.SetSubject(filteredSubject);
					}

					if (mailbox != null)
					{
						// The draft is stored on the mailbox before switching to ComposeMail.
						mailbox.SetDraftMail(draft);
					}

					m_game.setNextScreen(CGame.GameScreen.ComposeMail);
				}
				else
				{
					m_game.m_controller.AddConfirmPopup("You have no stamps", PopupDataContainer.POPUP_TYPE.POPUP_NO_ZONE, HW_SOUND_EFFECT_ID.HW_SEI_POPUP);
					// Returning here skips Destroy, so the view stays open after the no-stamps
					// popup.
					return;
				}
			}



			// Reached after a reply draft is made, and also when m_game is null.
			Destroy();
		}
		else if (button == m_btnReturn)
		{
			string stringToAdd = stringManager.GetStringForID(m_strings, (int)STRING_ID.SID_RETURN_POPUP);
			if (stringToAdd != null)
			{
				//on return
				m_game.m_controller.AddConfirmPopup(stringToAdd, PopupDataContainer.POPUP_TYPE.POPUP_RETURN_MAIL, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, m_mailID);
			}
		}
		else if (button == m_btnTake)
		{
			//on take everything
			m_game.m_controller.m_networkManager.MailNetworkHandler.SentTakeAttachmentsFromMail(m_mailID);
		}
		else if (button == m_btnBack)
		{
			//on back

			if (mailbox != null)
			{
				// Clearing the open mail ID, going to the inbox and removing any pending delete
				// confirmation leave no trace of this mail.
				mailbox.SetOpenMailID(-1);
			}
			if (m_game != null)
			{
				m_game.setNextScreen(CGame.GameScreen.MailInbox);

				m_game.m_controller.m_popupHUD.RemovePopupType(PopupDataContainer.POPUP_TYPE.POPUP_DELETE_MAIL);
			}


		}
	}

	/// Destroys mail open
	internal void Destroy()
	{
		// Removes the object named "UI_MailOpen" from the scene, found by name rather than through
		// this component.
		Destroy(GameObject.Find("UI_MailOpen"));
	}
	#endregion // ~IButtonHandler

	#region IIconProcessor
	public void IconPressed(GameObject gameObject)
	{

	}

	public void IconUp(GameObject go)
	{
		// The tapped icon's server ID is matched against the mail's inventory; a popup opens only
		// when an item is found.
		CIcon icon = m_inventContainer.GetIconForGameObject(go);
		CItem item = null;
		if (icon != null)
		{
			item = m_mailInvent.getItemFromServerID(icon.m_server_id);
		}

		if (item != null)
		{
			setupPopup(item);
		}
	}

	public void IconDragged(GameObject gameObject)
	{

	}

	public void IconDragged(GameObject gameObject, Vector2 dragAmount)
	{

	}

	public void IconClicked(GameObject gameObject)
	{

	}

	/// <summary>
	/// No background material or atlas is supplied to the item grid by this view.
	/// </summary>
	public Material BackgroundMaterial
	{
		get
		{
			return null;
		}
	}

	public Texture2DAtlasManager GetAtlasForSprite(string texName)
	{
		return null;
	}
	#endregion //~IIconProcessor

	#region iItemPopupHandler
	/// <summary>
	/// The item popup's actions, except closing, do nothing on this screen.
	/// </summary>
	public void equipSelectedItem(int serverID)
	{
	}

	public void unEquipSelectedItem(int serverID)
	{
	}

	public void sellSelectedItem(int serverID)
	{
	}

	public void buySelectedItem(int serverID)
	{
	}

	public void useSelectedItem(int serverID)
	{
	}

	public void dropSelectedItem(int serverID)
	{
	}

	public void closePopup()
	{
		if (m_itemPopup != null)
		{
			// The popup's position is saved before it is destroyed, for reuse by setupPopup.
			m_itemPopupPosition = m_itemPopup.GetLocalPosition();
			m_itemPopup.Destroy();
			m_itemPopup = null;
		}
	}

	public void favouriteItem(int serverID)
	{
	}

	public void unfavouriteItem(int serverID)
	{
	}

	public void backToPremiumPopup(int serverID)
	{
	}
	#endregion
}
