/*
 * Drives one row of the mail inbox list. Awake finds the row's widgets by name, hooks a click
 * handler on the item background and sizes the background and collider to the row length.
 * SetUpData fills the sender, filtered subject, expiry text and attachment icons from a mail and
 * keeps the game reference. A click stores the row's mail ID as the open mail and switches to the
 * OpenMail screen.
 */
using UnityEngine;

public class UI_MailStub : MonoBehaviour
{
	private GameObject m_objItemBack;
	private UIButton m_chkItemBack;
	private UISprite m_imgGold;
	private UISprite m_imgItems;
	private UILabel m_lblSender;
	private UILabel m_lblSubject;
	private UILabel m_lblTimeRemaining;
	private UISprite m_imgBackground;
	private BoxCollider m_collider;
	private CGame m_game;
	private bool m_coinsAttached;
	private bool m_itemsAttached;

	/// <summary>
	/// One length drives both the background sprite width and the collider's x size.
	/// </summary>
	private float m_itemLength = 428;
	private string m_strSubject = string.Empty;
	private string m_strSender = string.Empty;
	private string m_strTime = string.Empty;
	private int m_mailID = -1;

	//The image names
	private string m_itemAttachedName = "btn_mail_items_attached";
	private string m_itemEmptyName = "btn_mail_no_items_attached";
	private string m_goldAttachedName = "btn_mail_add_gold";
	private string m_goldEmptyName = "btm_mail_empty_gold";

	/// <summary>
	/// Resizes at once, so it relies on Awake having found the collider.
	/// </summary>
	internal float ItemLength { set { m_itemLength = value; UpdateItemLength(); } }

	private void Awake()
	{
		GameObject temp;

		temp = CUtilities.RecursiveFind(gameObject, "chkItemBack");
		m_objItemBack = temp;
		m_chkItemBack = temp.GetComponent<UIButton>();
		m_collider = temp.GetComponent<BoxCollider>();
		temp = CUtilities.RecursiveFind(gameObject, "imgGold");
		m_imgGold = temp.GetComponent<UISprite>();
		temp = CUtilities.RecursiveFind(gameObject, "imgItems");
		m_imgItems = temp.GetComponent<UISprite>();
		temp = CUtilities.RecursiveFind(gameObject, "lblSender");
		m_lblSender = temp.GetComponent<UILabel>();
		temp = CUtilities.RecursiveFind(gameObject, "lblSubject");
		m_lblSubject = temp.GetComponent<UILabel>();
		temp = CUtilities.RecursiveFind(gameObject, "lblTimeRemaining");
		m_lblTimeRemaining = temp.GetComponent<UILabel>();

		GameObject backgroundObject = CUtilities.RecursiveFind(m_chkItemBack.gameObject, "Background");
		if(backgroundObject != null)
		{
			m_imgBackground = backgroundObject.GetComponent<UISprite>();
		}

		UIEventListener.Get(m_chkItemBack.gameObject).onClick += backgroundPressed;

		UpdateItemLength();
	}

	private void UpdateItemLength()
	{
		if (m_imgBackground != null)
		{
			m_imgBackground.width = (int)m_itemLength;
		}

		// The collider x size matches the background width: a length of 428 gives 428 wide for
		// both.
		Vector3 newSize = m_collider.size;
		newSize.x = m_itemLength;
		m_collider.size = newSize;
	}

	internal void SetUpData(CPlayerMail mailItem, CGame game)
	{
		m_mailID = mailItem.GetMailID();
		m_strSender = mailItem.GetSenderName();

		bool profanityFilter = game.m_controller.GetSettings().GetProfanityFilter();

		m_strSubject = mailItem.GetSubject();
		m_strSubject = CUtilities.GetFilteredString(m_strSubject, profanityFilter);

		int timeToExpire = mailItem.GetDaysToExpiryTime();
		// -1 gives no expiry text; otherwise 3 becomes "3 days".
		if (timeToExpire == -1)
		{
			m_strTime = string.Empty;
		}
		else
		{
			m_strTime = timeToExpire + " days";
		}

		m_coinsAttached = mailItem.GetAttachedGold() > 0;
		m_itemsAttached = mailItem.GetItemsAttached();

		m_game = game;

		m_lblSender.text = m_strSender;
		m_lblSubject.text = m_strSubject;
		m_lblTimeRemaining.text = m_strTime;

		// The icons are only switched to their attached images; with nothing attached, the sprites
		// keep what they already had.
		if (m_coinsAttached)
		{
			m_imgGold.spriteName = m_goldAttachedName;
		}

		if (m_itemsAttached)
		{
			m_imgItems.spriteName = m_itemAttachedName;
		}
	}

	void backgroundPressed(GameObject go)
	{
		// m_game is set only by SetUpData, so a click before that does nothing.
		if (m_game != null)
		{
			m_game.setNextScreen(CGame.GameScreen.OpenMail);
			CMailbox mailbox = m_game.GetPlayerMail();
			if (mailbox != null)
			{
				// The open mail ID is what the mail view reads in Awake to decide which mail to
				// show.
				mailbox.SetOpenMailID(m_mailID);
			}
		}
	}

	/// <summary>
	/// Removes this row's own game object.
	/// </summary>
	internal void Destroy()
	{
		//This destorys its self.
		Destroy(gameObject);
	}
}
