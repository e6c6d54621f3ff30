/*
 * Runs the mail compose screen: Awake wires up the scene objects, sizes them to the screen, and
 * restores a saved draft's recipient and subject. Button presses go through ButtonPressed, which
 * sends, returns to the inbox, cycles five social lists, shows or hides the list, or opens the
 * coin and item attachment dialogs. ListUpdated rebuilds the clickable player rows for the active
 * list, and clicking a row copies that player's name into the recipient field. Sending checks the
 * subject and message lengths, then copies the fields, coins and items into the mailbox draft and
 * asks the mail network handler for send info. When no CGame is found, the game-dependent steps
 * are skipped and 100 generated rows fill the social panel.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;

/// <summary>
/// Acts as button handler for its own hierarchy and as owner of the coin NumBox it creates, so
/// clicks and number confirmations both arrive here.
/// </summary>
public class UI_MailCompose : MonoBehaviour, IButtonHandler, INumBoxOwner
{
	/// <summary>
	/// Reference height that Resize divides the social panel's authored clip height by, to get a
	/// fraction of the screen to scale to.
	/// </summary>
	private const float originalScreenHeight = 320.0f;
	private const float originalScreenWidth = 480.0f;
	
	// control objects
	private GameObject m_btnBack;
	private GameObject m_btnLeftArrow;
	private GameObject m_btnRightArrow;
	private GameObject m_btnSendMessage;
	private GameObject m_chkGoldAttached;
	private GameObject m_chkItemsAttached;
	private UI_NumBox m_coinBox;
	/// <summary>
	/// Coins chosen in the NumBox, already clamped to the player's coins; RequestSendInfo copies it
	/// into the draft.
	/// </summary>
	private int m_currentlyAddedCoins = 0;
	/// <summary>
	/// Rows currently built in the social panel; ListUpdated destroys and clears them before each
	/// rebuild, and button and collider handling walks this list.
	/// </summary>
	private List<CSocialPlayerCharacter> m_playerObjects = new List<CSocialPlayerCharacter>();
	internal bool m_finalConfirmShowing = false;
	internal UI_MailConfirm m_finalConfirmation = null;
	internal CGame m_game = null;
	private UISprite m_imgMessageScrollBack;
	private GameObject m_imgStamps;
	private GameObject m_inptBody;
	private GameObject m_inptSendTo;
	private GameObject m_inptSubject;
	internal CInventory m_attachedItems = new CInventory();
	internal ItemTransferBox m_itemTransferBox = null;
	private GameObject m_lblGoldAttached;
	private UILabel m_lblMessage;
	private GameObject m_lblNoOfStampsCost;
	private UILabel m_lblSubject;
	private GameObject m_lblTotalStampsAvail;
	private Camera m_mailComposeCamera;
	private GameObject m_objScrollMessage;
	private GameObject m_pnlInput;
	internal GameObject m_pnlMain;
	private GameObject m_pnlSocial;
	private UIScrollBar m_scrollMessage;
	/// <summary>
	/// Server ID of the chosen recipient row, not a list index; -1 means none is selected.
	/// </summary>
	private int m_selectedPlayer;
	private GameObject m_tmpSocialItem;
	
	private enum MAIL_SOCIAL_LISTS
	{
		Zone = 0,
		Friends,
		Group,
		Clan,
		AltCharacters
	};
	/// <summary>
	/// The list shown first is Friends; SetNextList moves it through all five values and wraps at
	/// both ends.
	/// </summary>
	private MAIL_SOCIAL_LISTS m_activeList = MAIL_SOCIAL_LISTS.Friends;
	
	// specific to this panel
	private GameObject m_btnSocial;	// object that holds m_lblShowOption;
	private UILabel m_lblTitle;
	private UILabel m_lblShowOption;

	/// <summary>
	/// Starts false, so the list built in Awake is hidden until btnSocial is pressed.
	/// </summary>
	private bool m_bShowSocialList = false;
	private UITexture m_imgSocialBackground;

	// flags
	private bool m_bFirstUpdate = true;

	// Use this for initialization
	private void Awake()
	{
		CUtilities.SetUpButtonManager(this);
		
		// If GameController or its CGame is missing, m_game stays null and the null checks below
		// let the screen run without the game.
		try
		{
			m_game = GameObject.Find("GameController").GetComponent<CGame>();
			m_game.m_UI_MailCompose = this;
		}
		catch (Exception e)
		{
			CUtilities.logDebug(e.Message + e.StackTrace);
		}
		
		m_mailComposeCamera = CUtilities.RecursiveFind(this.gameObject, "UI_MailComposeCamera").GetComponent<Camera>();

		m_btnBack = CUtilities.RecursiveFind(this.gameObject, "btnBack");
		m_pnlMain = GameObject.Find("UI_MailComposePanel");
		
		m_lblTotalStampsAvail = GameObject.Find("lblTotalStampsAvail");
		m_imgStamps = GameObject.Find("imgStamps");
		m_pnlSocial = GameObject.Find("pnlSocial");
		
		m_lblTitle = GameObject.Find("lblTitle").GetComponent<UILabel>();
		m_btnLeftArrow = GameObject.Find("btnLeftArrow");
		m_btnRightArrow = GameObject.Find("btnRightArrow");
		
		// specific to this screen
		m_btnSocial = CUtilities.RecursiveFind(this.gameObject, "btnSocial");
		m_lblShowOption = CUtilities.RecursiveFind(m_btnSocial, "lblShowOption").GetComponent<UILabel>();
		
		m_imgSocialBackground = CUtilities.RecursiveFind(this.gameObject, "imgSocialBackground").GetComponent<UITexture>();

		// input panel
		m_pnlInput = GameObject.Find("pnlInput");
		m_inptSubject = GameObject.Find("inptSubject");
		m_lblSubject = CUtilities.RecursiveFind(m_inptSubject, "Label").GetComponent<UILabel>();
		m_lblNoOfStampsCost = GameObject.Find("lblNoOfStampsCost");
		m_inptBody = GameObject.Find("inptBody");
		m_inptBody.GetComponent<UIInput>().value = string.Empty;
		m_lblMessage = CUtilities.RecursiveFind(m_inptBody, "Label").GetComponent<UILabel>();
		m_inptSendTo = GameObject.Find("inptSendTo");
		m_chkGoldAttached = CUtilities.RecursiveFind(this.gameObject, "chkGoldAttached");
		m_lblGoldAttached = GameObject.Find("lblGoldAttached");
		m_chkItemsAttached = CUtilities.RecursiveFind(this.gameObject, "chkItemsAttached");

		m_btnSendMessage = GameObject.Find("btnSendMessage");

		// -1 marks no recipient as selected.
		m_finalConfirmShowing = false;
		m_selectedPlayer = -1;

		m_tmpSocialItem = (GameObject)Resources.Load("prefabs/tmpSocialItem");


		// the scroll stuff
		m_objScrollMessage = CUtilities.RecursiveFind(this.gameObject, "objScrollMessage");
		GameObject scrollMessage = CUtilities.RecursiveFind(this.gameObject, "scrollMessage");
		m_scrollMessage = scrollMessage.GetComponent<UIScrollBar>();
		m_imgMessageScrollBack = m_objScrollMessage.transform.FindChild("imgMessageScrollBack").GetComponent<UISprite>();

		// The coin box is created at runtime, parented under the main panel when that panel
		// exists, and registered with SetUp so its confirm events call back into this class.
		GameObject obj = (GameObject)Resources.Load("Prefabs/pnlNumBox");
		GameObject numBox = (GameObject)Instantiate(obj);
		CUtilities.SetLayerRecursively(numBox.gameObject, 10);
		m_coinBox = numBox.GetComponent<UI_NumBox>();
		if(m_pnlMain != null)
		{
			m_coinBox.transform.parent = m_pnlMain.transform;
		}
		m_coinBox.transform.localPosition = new Vector3(0.0f, 0.0f, -25.0f);
		m_coinBox.transform.localScale = new Vector3(1,1,1);
		m_coinBox.name = "pnlNumBoxGold";
		m_coinBox.SetUp(this);

		// Resize must run before PageChanged because ListUpdated reads the social panel clip
		// region that Resize sets.
		Resize();
		PageChanged();
		
		if(m_game != null)
		{
			CMailbox mailbox = m_game.GetPlayerMail();
			CPlayerMail draft = mailbox.GetDraftMail();

			// The draft restores only when both the name and the subject are non-null; otherwise
			// both fields keep their current values.
			if(draft != null && draft.GetSenderName() != null && draft.GetSubject() != null)
			{
				m_inptSendTo.GetComponent<UIInput>().value = draft.GetSenderName();
				m_inptSubject.GetComponent<UIInput>().value = draft.GetSubject();
			}
		}

		RefreshTotalStamps();
		if(m_game != null)
		{
			CGame.SwitchHUD.setSwitchMenuToActive(true);
		}
	}
	
	private void EnableCameras()
	{
		m_mailComposeCamera.enabled = true;
	}
	
	/// <summary>
	/// Scales the fixed controls by the UI scaling factor, fits the message scrollbar to 45% of the
	/// screen height, and maps the social panel's clip region from the reference resolution onto
	/// the actual one.
	/// </summary>
	private void Resize()
	{
		CController.resizeObject(m_btnBack);
		CController.resizeObject(m_btnLeftArrow);
		CController.resizeObject(m_btnRightArrow);
		CController.resizeObject(m_imgStamps);
		CController.resizeObject(m_objScrollMessage);
		CController.resizeObject(m_pnlInput);
		CController.resizeObject(m_btnSocial);

		// Example: Screen.height 1080 gives 486; with m_uiScaling 2 the scrollbar gets 243 units.
		float height = Screen.height * 0.45f;
		float newheight = height / CController.m_uiScaling;
		SetHeightOfMessageScrollBar(newheight);

		Vector3 localScale = m_lblTotalStampsAvail.transform.localScale;
		m_lblTotalStampsAvail.transform.localScale = new Vector3(localScale.x * CController.m_uiScaling, localScale.y * CController.m_uiScaling, localScale.z * CController.m_uiScaling);

		// handles the fix for different screen resolutions
		Vector4 clipRange = m_pnlSocial.GetComponent<UIPanel>().clipRange;
		// Example: clip width 240 on the 480 reference gives ratio 0.5; on a 1920-wide screen
		// newWidth is 960 and newX is -960 + 480 = -480, so the region's left edge sits at the
		// screen's left edge.
		float resampleRatioWidth = clipRange.z / originalScreenWidth;
		float resampleRatioHeight = clipRange.w / originalScreenHeight;
		float newWidth = resampleRatioWidth * Screen.width;
		float newHeight = resampleRatioHeight * Screen.height;
		float newX = -Screen.width / 2f + newWidth / 2f;
		float newY = -0.0416f * Screen.height;
		m_pnlSocial.GetComponent<UIPanel>().baseClipRegion = new Vector4(newX, newY, newWidth, newHeight);
	}
	
	// Update is called once per frame
	private void Update ()
	{
		// if we are on our first update, we enable the cameras
		// this makes sure that this scene is not the first thing the user see
		if(m_bFirstUpdate == true)
		{
			EnableCameras();
			
			// only do this if we're actually in the game
			if(m_game != null)
			{
				m_game.screenFinishedLoading(CGame.GameScreen.ComposeMail);
			}
			
			m_bFirstUpdate = false;
		}

		// While the chat switch is on, an open item transfer box is hidden and the input panel and
		// row colliders come back, which undoes what OpenItemTransferPanel turned off.
		if(CGame.Ready && CGame.SwitchHUD.m_toggleChatSwitch.value && m_itemTransferBox != null && m_itemTransferBox.isOpen)
		{
			m_itemTransferBox.Hide();
			EnablePanel(true);
			DisableSocialBoxColliders(false);
		}
	}

	/// <summary>
	/// Shows the player's inventory count for a fixed item ID as "N available", or 0 when there is
	/// no game.
	/// </summary>
	internal void RefreshTotalStamps()
	{
		int totalStamps = 0;
		if(m_game != null)
		{
			totalStamps = m_game.m_playersInvent.getInventoryCount(21948);
		}

		m_lblTotalStampsAvail.GetComponent<UILabel>().text = totalStamps + " available";
	}

	// used to disable col boxes
	internal void DisableSocialBoxColliders(bool disabled)
	{
		for(int i = 0; i < m_playerObjects.Count; ++i)
		{
			if(m_playerObjects[i].m_GameObject.GetComponent<BoxCollider>() != null)
			{
				m_playerObjects[i].m_GameObject.GetComponent<BoxCollider>().enabled = !disabled;
			}
		}
	}

	/// <summary>
	/// Keeps the old height difference between the back image and the scrollbar background.
	/// Example: back 200 and background 190 give diff 10; for height 300 the back becomes 300 and
	/// the bar 290, and the collider is resized to 290 with its centre at -145 so it hangs down
	/// from the pivot.
	/// </summary>
	private void SetHeightOfMessageScrollBar(float height)
	{
		// Update scrollable first
		float diff = 0;
		if(m_imgMessageScrollBack != null)
		{
			int resetHeight = m_imgMessageScrollBack.height;
			resetHeight = (int) height;
			diff = m_imgMessageScrollBack.height - m_scrollMessage.backgroundWidget.height;
			m_imgMessageScrollBack.height = resetHeight;
		}
		int scrollHeight = ((int)(height - diff));
		m_scrollMessage.backgroundWidget.height = scrollHeight;
		m_scrollMessage.foregroundWidget.height = scrollHeight;

		BoxCollider collider = m_scrollMessage.backgroundWidget.GetComponent<BoxCollider>();
		collider.size = new Vector3(collider.size.x, (float)m_scrollMessage.backgroundWidget.height);
		collider.center = new Vector3(0.0f, -m_scrollMessage.backgroundWidget.height / 2f);
	}
	
	/// <summary>
	/// Fills the mailbox draft from the screen, creating and storing a new draft if none exists. It
	/// marks the mailbox as waiting for recipient data and clears the draft recipient before the
	/// network request, so the reply sets a fresh recipient.
	/// </summary>
	private void RequestSendInfo()
	{
		if(m_game == null)
		{
			return;
		}
		CMailbox mailbox = m_game.GetPlayerMail();
		CPlayerMail mail = mailbox.GetDraftMail();
		
		if(mail == null)
		{
			mail = new CPlayerMail();
			mailbox.SetDraftMail(mail);
		}
		
		mail.SetSenderName(m_inptSendTo.GetComponentInChildren<UILabel>().text);
		mail.SetSubject(m_inptSubject.GetComponentInChildren<UILabel>().text);
		mail.SetMessage(m_inptBody.GetComponentInChildren<UILabel>().text);
		mail.SetAttachedGold(m_currentlyAddedCoins);
		
		// item attachment and checking whether we have empty inventory attached
		CInventory mailInventory = mail.GetAttachedInventory();
		
		// Attached items and the items flag are set only when the draft has no inventory yet; a
		// draft that already carries one keeps it.
		if(mailInventory == null)
		{
			mail.SetAttachedInventory(m_attachedItems);
		
			if(m_attachedItems.m_InventoryItems.Count > 0)
			{
				mail.SetItemsAttached(true);
			}
			else
			{
				mail.SetItemsAttached(false);
			}
		}
		// END item stuff

		mailbox.SetWaitingForRecipientData(true);
		mailbox.SetDraftRecipient(null);
		m_game.m_controller.m_networkManager.MailNetworkHandler.SendRequestSendInfo(mail);
	}

	internal void SetCheckItems(bool notEmpty)
	{
		// just checks the toggle if inventory is not empty
		m_chkItemsAttached.GetComponent<UIToggle>().value = notEmpty;
	}

	/// <summary>
	/// The label shows one more than the given value; for example newCost 2 displays "3".
	/// </summary>
	internal void UpgradeCost(int newCost)
	{
		m_lblNoOfStampsCost.GetComponent<UILabel>().text = (1 + newCost).ToString();
	}

	internal void CloseItemTransferPanel()
	{
		if(m_itemTransferBox != null)
		{
			m_itemTransferBox.destroy();
		}
		m_itemTransferBox = null;
	}
	
	/// <summary>
	/// Hides the input panel and row colliders first. Open runs only when m_itemTransferBox is
	/// non-null; the instance made here is named and placed under m_pnlMain but not assigned to
	/// that field in this method.
	/// </summary>
	private void OpenItemTransferPanel()
	{
		EnablePanel(false);
		DisableSocialBoxColliders(true);
		// create item transfer box
		if(m_itemTransferBox == null)
		{
			GameObject itemTransferBox = (GameObject)Resources.Load("prefabs/pnlItemTransferBox");
			
			if (itemTransferBox != null)
			{
				itemTransferBox = (GameObject)Instantiate(itemTransferBox);
				itemTransferBox.name = "ItemTransferBox";
				itemTransferBox.transform.parent = m_pnlMain.transform;
				itemTransferBox.transform.localPosition = new Vector3 (0, -18, -2);
			}
		}

		// open item transfer box
		if(m_itemTransferBox != null)
		{
			m_itemTransferBox.Open();
		}
	}

	/// <summary>
	/// Sets the title for the active list, clears the selection and rebuilds the rows with the
	/// current show or hide state.
	/// </summary>
	internal void PageChanged()
	{
		// change text
		switch (m_activeList)
		{
			case MAIL_SOCIAL_LISTS.Zone:
			{
				m_lblTitle.text = "Area";
				break;
			}
				
			case MAIL_SOCIAL_LISTS.Clan:
			{
				m_lblTitle.text = "Clan";
				break;
			}
				
			case MAIL_SOCIAL_LISTS.Friends:
			{
				m_lblTitle.text = "Friends";
				break;
			}
				
			case MAIL_SOCIAL_LISTS.Group:
			{
				m_lblTitle.text = "Group";
				break;
			}
			
			case MAIL_SOCIAL_LISTS.AltCharacters:
			{
				m_lblTitle.text = "Characters";
				break;
			}
		}
		
		m_selectedPlayer = -1;

		ListUpdated(m_bShowSocialList);
	}
	
	private void ChangeShowSocialList()
	{
		// here we change the string of what the button is
		m_bShowSocialList = !m_bShowSocialList;
		if(m_bShowSocialList)
		{
			m_lblShowOption.text = "Hide";
		}
		else
		{
			m_lblShowOption.text = "Show";
		}

		ListUpdated(m_bShowSocialList);
	}

	/// <summary>
	/// Always destroys the old rows first so repeated calls don't stack. Rows start at
	/// Screen.height / 4.9 and step down by the prefab collider height times the scaling, minus
	/// 0.04 for every list but Clan. Example: a 980-pixel screen, collider height 60 and scaling 1
	/// put rows at 200, 142.4 and 84.8. Null entries are skipped.
	/// </summary>
	internal void ListUpdated(bool isShowing)
	{
		// first clear out the list
		for (int i = 0; i < m_playerObjects.Count; i++)
		{
			m_playerObjects[i].DestroyGameObject();
		}
		m_playerObjects.Clear();

		float newScrollWidth = m_pnlSocial.GetComponent<UIPanel>().finalClipRegion.x + 6.0f * CController.m_uiScaling;

		if(m_bFirstUpdate == false)
		{
			m_pnlSocial.GetComponent<UIScrollView>().ResetPosition();
		}
		
		// here we can hide the list
		m_imgSocialBackground.gameObject.SetActive(isShowing);

		// When hidden, the list stays empty after the clear above.
		if(isShowing == false)
		{
			return;
		}
		
		if(m_game != null)
		{
			switch (m_activeList)
			{
				// all our characters
				case MAIL_SOCIAL_LISTS.AltCharacters:
				{
					IEnumerable<CSocialPlayerCharacter> altCharacters= null;

					float initialY = Screen.height / 4.9f;
					altCharacters = m_game.m_controller.getOwnCharacterList().OrderBy(p => p.m_name);
					
					
					foreach (CSocialPlayerCharacter altChar in altCharacters)
					{
						if (altChar == null)
						{
							continue;
						}

						Vector3 boxSize = m_tmpSocialItem.GetComponent<BoxCollider>().size;
						Vector3 scaledBoxSize = boxSize * (CController.m_uiScaling - 0.04f); //Needed to shrink the panel down a little so the two long names fit better
						
						altChar.setupGameObject(m_game.m_controller, m_tmpSocialItem, m_pnlSocial, newScrollWidth, initialY, false);
						m_playerObjects.Add(altChar);
						
						initialY -= scaledBoxSize.y;
					}
				}
				break;
				
				case MAIL_SOCIAL_LISTS.Clan:
				{
					CClan clanData = m_game.GetClan();
					// A clan ID of -1 leaves the Clan list empty.
					if (clanData.GetClanID() != -1)
					{
						float initialY = Screen.height / 4.9f;
						
						List<CSocialPlayerCharacter> clanSocialList = new List<CSocialPlayerCharacter>();
						// Online members come first, then higher clan rank, then name order.
						clanSocialList = m_game.GetGlobalSocialList().Where(p => p.ClanMember).OrderByDescending(p => p.Online).ThenByDescending(p => p.m_clanRank).ThenBy(p => p.m_name).ToList();
						
						
						foreach (CSocialPlayerCharacter clanMember in clanSocialList)
						{	
							if (clanMember == null)
							{
								continue;
							}
							
							Vector3 boxSize = m_tmpSocialItem.GetComponent<BoxCollider>().size;
							Vector3 scaledBoxSize = boxSize * CController.m_uiScaling;
							
							clanMember.setupGameObject(m_game.m_controller, m_tmpSocialItem, m_pnlSocial, newScrollWidth, initialY, false);
							m_playerObjects.Add(clanMember);
							
							initialY -= scaledBoxSize.y;
						}
					}
				}
				break;
				
				case MAIL_SOCIAL_LISTS.Zone:
				{
					IEnumerable<CSocialPlayerCharacter> zoneList = null;
					float initialY = Screen.height / 4.9f;
					zoneList = m_game.GetGlobalSocialList().Where(p => p.Regional).OrderBy(p => p.m_name);
					
					
					foreach(CSocialPlayerCharacter zoneChar in zoneList)
					{
						if (zoneChar == null)
						{
							continue;
						}
						
						Vector3 boxSize = m_tmpSocialItem.GetComponent<BoxCollider>().size;
						Vector3 scaledBoxSize = boxSize * (CController.m_uiScaling - 0.04f); //Needed to shrink the panel down a little so the two long names fit better
						
						zoneChar.setupGameObject(m_game.m_controller, m_tmpSocialItem, m_pnlSocial, newScrollWidth, initialY, false);
						m_playerObjects.Add(zoneChar);
						
						initialY -= scaledBoxSize.y;
					}
				}
				break;
				
				case MAIL_SOCIAL_LISTS.Friends:
				{
					IEnumerable<CSocialPlayerCharacter> friendList = null;
					float initialY = Screen.height / 4.9f;
					friendList = m_game.GetGlobalSocialList().Where(p => p.Friend).OrderBy(p => p.m_name);
					
					
					foreach(CSocialPlayerCharacter friend in friendList)
					{
						if (friend == null)
						{
							continue;
						}
						
						Vector3 boxSize = m_tmpSocialItem.GetComponent<BoxCollider>().size;
						Vector3 scaledBoxSize = boxSize * (CController.m_uiScaling - 0.04f); //Needed to shrink the panel down a little so the two long names fit better
						
						friend.setupGameObject(m_game.m_controller, m_tmpSocialItem, m_pnlSocial, newScrollWidth, initialY, false);
						m_playerObjects.Add(friend);
						
						initialY -= scaledBoxSize.y;
					}
				}
				break;
					
				case MAIL_SOCIAL_LISTS.Group:
				{
					IEnumerable<CSocialPlayerCharacter> groupList = null;
					float initialY = Screen.height / 4.9f;
					groupList = m_game.GetGlobalSocialList().Where(p => p.Grouped).OrderBy(p => p.m_name);
					
					
					foreach (CSocialPlayerCharacter groupMember in groupList)
					{
						if (groupMember == null)
						{
							continue;
						}

						Vector3 boxSize = m_tmpSocialItem.GetComponent<BoxCollider>().size;
						Vector3 scaledBoxSize = boxSize * (CController.m_uiScaling - 0.04f); //Needed to shrink the panel down a little so the two long names fit better
						
						groupMember.setupGameObject(m_game.m_controller, m_tmpSocialItem, m_pnlSocial, newScrollWidth, initialY, false);
						m_playerObjects.Add(groupMember);
						
						initialY -= scaledBoxSize.y;
					}
				}
				break;
			}
		}
		else
		{
			LoadFakeFriends();
		}
		
		// During Awake the scroll view and clip offset are left alone; later rebuilds return the
		// panel to its top.
		if(m_bFirstUpdate == true)
		{
			return;
		}
		
		m_pnlSocial.GetComponent<UIScrollView>().ResetPosition();
		m_pnlSocial.transform.localPosition = new Vector3(0, 0, 0);
		m_pnlSocial.GetComponent<UIPanel>().clipOffset = new Vector2(0, 0);
	}
	
	/// <summary>
	/// Builds 100 rows named "Name_0" to "Name_99" with odd indexes online and class types cycling
	/// 1 to 5, laid out like the other lists but with a null controller.
	/// </summary>
	private void LoadFakeFriends()
	{
		float newScrollWidth = (m_pnlSocial.GetComponent<UIPanel>().clipRange.z / 2) - 5.0f * CController.m_uiScaling;
		
		List<CSocialPlayerCharacter> zoneList = new List<CSocialPlayerCharacter>(100);
		for (int i = 0; i < 100; i++)
		{
			CSocialPlayerCharacter socialPC = new CSocialPlayerCharacter();
			socialPC.m_serverID = i;
			socialPC.m_name = "Name_" + i;
			
			if(i %2 == 0)
			{
				socialPC.Online = false;
			}
			else
			{
				socialPC.Online = true;
			}
			
			socialPC.m_zoneID = 1;
			socialPC.m_level = 1;
			socialPC.m_classType = (CLASS_TYPE)((i % 5) + 1);
			zoneList.Add(socialPC);
		}
		
		float initialY = Screen.height / 4.9f;
		
		foreach (CSocialPlayerCharacter zoneChar in zoneList)
		{
			if (zoneChar == null)
			{
				continue;
			}
			
			Vector3 boxSize = m_tmpSocialItem.GetComponent<BoxCollider>().size;
			Vector3 scaledBoxSize = boxSize * CController.m_uiScaling;
			
			zoneChar.setupGameObject(null, m_tmpSocialItem, m_pnlSocial, newScrollWidth, initialY, false);
			m_playerObjects.Add(zoneChar);
			
			initialY -= scaledBoxSize.y;
		}
	}
	
	
	/// <summary>
	/// Only the input panel is toggled; the social list and buttons stay as they are.
	/// </summary>
	internal void EnablePanel(bool enable)
	{
		// disable main panel here when panel is up
		m_pnlInput.SetActive(enable);
	}
	
	/// <summary>
	/// Lays out the clan members from GetClanMembers(true) and then GetClanMembers(false) at a
	/// fixed x, starting y at 100. Each row in the first group moves pos down by 65 and each row in
	/// the second by 465. It returns at once when there is no clan or its ID is -1.
	/// </summary>
	internal void AddClanList()
	{
		// these are clan friendly
		float newClanScrollWidth = -135.00f;
		int pos = 100;

		CClan clanData = m_game.GetClan();
		if (clanData == null || clanData.GetClanID() == -1)
		{
			return;
		}
		
		List<CSocialPlayerCharacter> clanLeaderList = clanData.GetClanMembers(true);
		if (clanLeaderList != null)
		{
			for (int i = 0; i < clanLeaderList.Count; i++)
			{
				CSocialPlayerCharacter member = clanLeaderList[i];
				if (member == null)
				{
					continue;
				}
				
				member.setupGameObject(m_game.m_controller, m_tmpSocialItem, m_pnlSocial, newClanScrollWidth, (float)pos, false);
				m_playerObjects.Add(member);
				pos = pos - 65;
			}
		}
		
		List<CSocialPlayerCharacter> clanMemberList = clanData.GetClanMembers(false);
		if (clanMemberList != null)
		{
			for (int j = 0; j < clanMemberList.Count; j++)
			{
				CSocialPlayerCharacter member = clanMemberList[j];
				if (member == null)
				{
					continue;
				}
				
				member.setupGameObject(m_game.m_controller, m_tmpSocialItem, m_pnlSocial, newClanScrollWidth, (float)pos, false);
				m_playerObjects.Add(member);
				pos = pos - 465;
			}
		}
	}
	
	/// <summary>
	/// Enum arithmetic from the arrows can go out of range: Zone - 1 wraps to AltCharacters and
	/// AltCharacters + 1 wraps to Zone.
	/// </summary>
	private void SetNextList(MAIL_SOCIAL_LISTS socialType)
	{
		if(socialType < 0)
		{
			socialType = MAIL_SOCIAL_LISTS.AltCharacters;
		}
		else if(socialType > MAIL_SOCIAL_LISTS.AltCharacters)
		{
			socialType = MAIL_SOCIAL_LISTS.Zone;
		}
		m_activeList = socialType;
		
		PageChanged();
	}
	
	private void ShowGoldAdd()
	{
		int maxCoins = m_game.m_playersInvent.getCoins();
		
		// The box opens at the current amount and is capped at the player's current coins.
		m_coinBox.Open(m_currentlyAddedCoins, maxCoins, "How many coins do you want to trade?", 0, -1);
	}

	/// <summary>
	/// The subject must be non-empty and within the mailbox's maximum length, and the message
	/// within its maximum; an empty message passes. Each failure shows an alert and stops the send.
	/// </summary>
	private bool CheckInputValues()
	{
		if (string.IsNullOrEmpty (m_lblSubject.text))
		{
			m_game.m_controller.CreateAlert("Missing Subject Field", "Please enter a subject and try again.");
			return false;
		}
		
		if (m_lblSubject.text.Length > m_game.GetPlayerMail().GetMaxSubjectLength())
		{
			m_game.m_controller.CreateAlert("Subject Field is too long", "Please check the details and try again.");
			return false;
		}
		
		if (m_lblMessage.text.Length > m_game.GetPlayerMail().GetMaxMessageLength())
		{
			m_game.m_controller.CreateAlert("Message Field is too long", "Please check the details and try again.");
			return false;
		}
		return true;
	}
	
	#region IButtonHandler Members
	
	public GameObject ButtonContainingObject
	{
		get
		{
			return this.gameObject;
		}
	}
	
	public void ButtonPressed(GameObject button)
	{
		// Named controls are checked first; any other button is treated as a social row.
		if (button == m_btnBack)
		{
			m_game.setNextScreen(CGame.GameScreen.MailInbox);
		}
		else if (button == m_btnSendMessage)
		{
			if(CheckInputValues()==true)
			{
				RequestSendInfo();
			}
		}
		else if (button == m_btnSocial)
		{
			ChangeShowSocialList();
		}
		else if (button == m_btnLeftArrow)
		{
			SetNextList(m_activeList - 1);
		}
		else if (button == m_btnRightArrow)
		{
			SetNextList(m_activeList + 1);
		}
		else if (button == m_chkItemsAttached)
		{
			// here is the thing, we want our button to stay in the state the player wants it
			// we only use the toggle for any visual help whilst the ItemTransferPanel is open
			m_chkItemsAttached.GetComponent<UIToggle>().value = !(m_attachedItems.m_InventoryItems.Count == 0);
			OpenItemTransferPanel();
		}
		else if (button == m_chkGoldAttached)
		{
			// here is the thing, we want our button to stay in the state the player wants it
			// we only use the toggle for any visual help whilst the NumBox is open
			m_chkGoldAttached.GetComponent<UIToggle>().value = !(m_attachedItems.m_coins == 0);
			ShowGoldAdd();
		}
		else
		{
			// Marks only the clicked row as selected. The recipient field is rewritten on every
			// pass, so after the loop it holds the selected player's name from GetSocialPC, or is
			// empty when no row matched; with no rows it is left unchanged.
			m_selectedPlayer = -1;
			for (int i = 0; i < m_playerObjects.Count; i++)
			{
				if (m_playerObjects[i].m_GameObject == button)
				{
					m_selectedPlayer = m_playerObjects[i].m_serverID;
					m_playerObjects[i].Selected = true;
				}
				else
				{
					m_playerObjects[i].Selected = false;
				}
				
				m_inptSendTo.GetComponent<UIInput>().value = (m_selectedPlayer != -1) ? (m_game.GetSocialPC(m_selectedPlayer).m_name) : string.Empty;
			}
		}

	}
	
	#endregion
	
	#region INumBoxOwner Members
	/// <summary>
	/// The typed value is left as entered; limits are applied only on confirm.
	/// </summary>
	public void NumBox_NumberChanged (ref int newNumber, UI_NumBox numBox)
	{
	}
	
	public void NumBox_ConfirmPressed (int finalValue, UI_NumBox numBox)
	{
		int maxCoins = m_game.m_playersInvent.getCoins();
		// Example: confirming 500 with 300 coins stores 300.
		if (finalValue > maxCoins)
		{
			finalValue = maxCoins;
		}
		
		m_currentlyAddedCoins = finalValue;
		
		// here is the thing, we want our button to stay in the state the player wants it
		// if they attach a number of coord, we move it to enable instead
		if(m_currentlyAddedCoins > 0)
		{
			m_chkGoldAttached.GetComponent<UIToggle>().value = true;
			m_lblGoldAttached.GetComponent<UILabel>().text = m_currentlyAddedCoins.ToString();
		}
		else
		{
			m_chkGoldAttached.GetComponent<UIToggle>().value = false;
			m_lblGoldAttached.GetComponent<UILabel>().text = string.Empty;
		}
	}
	
	public void NumBox_CancelPressed (UI_NumBox numBox)
	{
	}
	
	public void NumBox_BoxClosed (UI_NumBox numBox)
	{
	}
	#endregion
}
