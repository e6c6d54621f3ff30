/*
 * Shows a final confirmation panel over the mail compose screen before a drafted mail is sent.
 * Awake pulls the draft, its recipient and its postage from the player's mailbox, then fills the
 * labels and attachment toggles and scales the widgets. While the panel is open it hides the
 * compose panel and the chat switch. OK hands the draft to the mail network handler and moves to
 * the inbox screen, while Cancel gives the compose panel and chat switch back. In both cases the
 * panel destroys its own game object, and it also destroys itself if the compose screen disappears
 * under it.
 */
using UnityEngine;

public class UI_MailConfirm : MonoBehaviour, IButtonHandler {

    /// <summary>
    /// The mailbox and its draft are cached in Awake only when the game controller exists;
    /// fillLabels and the checkbox handlers read them without a null check.
    /// </summary>
    private CMailbox m_mailBox;
    private CPlayerMail m_draftMail;
    internal CGame m_game;
    internal ConfirmItemBox m_confirmItemBox;
    private Camera m_mailConfirmCamera;
    private UISprite m_imgBackground;
    private BoxCollider m_boxCollider;

    private GameObject m_pnlMail;

    private GameObject m_lblName;
    private GameObject m_lblClass;
    private GameObject m_lblLevel;

    private GameObject m_lblPostage;
    private GameObject m_lblPostageCost;
    private GameObject m_imgPostageCost;

    private GameObject m_lblTitle;

    private GameObject m_btnOk;
    private GameObject m_btnCancel;

    private GameObject m_chkItemsAttached;
    private GameObject m_chkGoldAttached;

    private UI_MailCompose m_mailCompose;
    /// <summary>
    /// This is the reference resolution the background sprite was laid out for; resize scales the
    /// background by the ratio of the current screen to these two values.
    /// </summary>
    private float originalScreenHeight = 320f;
    private float originalScreenWidth = 480f;

    /// <summary>
    /// This stays set until the first Update, which enables the panel camera one frame after Awake
    /// rather than during it.
    /// </summary>
    private bool m_bFirstUpdate = true;

    GameObject IButtonHandler.ButtonContainingObject {
        get { return this.gameObject; }
    }

    /// <summary>
    /// The two checkboxes only display state: whatever a tap does to a toggle, the handler sets it
    /// back to match whether the draft really holds items or gold, so nothing can be attached or
    /// detached here.
    /// </summary>
    void IButtonHandler.ButtonPressed(GameObject button)
    {
        if (button == m_btnOk) {
            SendMail();
        }
		else if ( button == m_btnCancel )
		{
            // Cancel undoes what Awake changed on the compose screen (chat switch, panel, social
            // colliders) and clears its final-confirm flag before this panel removes itself.
            CGame.SwitchHUD.m_toggleChatSwitch.gameObject.SetActive( true );
		    m_mailCompose.EnablePanel(true);
		    m_mailCompose.DisableSocialBoxColliders( false );
		    m_mailCompose.m_finalConfirmShowing = false;
            Destroy(this.gameObject);
		}
        else if ( button == m_chkItemsAttached )
        {
            // With items attached, the toggle stays on and the item box is opened; with none, it
            // is forced off.
            if (m_draftMail.GetAttachedInventory().m_InventoryItems.Count > 0)
            {
                m_chkItemsAttached.GetComponent<UIToggle>().value = true;
                openConfirmItemBox();
            }
            else
            {
                m_chkItemsAttached.GetComponent<UIToggle>().value = false;
            }
        }
        else if ( button == m_chkGoldAttached )
        {
	 		// The gold toggle mirrors whether any gold is attached, with zero meaning none.
	 		if ( m_draftMail.GetAttachedGold() == 0 )
			{
                m_chkGoldAttached.GetComponent<UIToggle>().value = false;
			}
            else
            {
                m_chkGoldAttached.GetComponent<UIToggle>().value = true;
            }
        }
    }

    /// <summary>
    /// Order matters here: the compose screen must be found before it is disabled and told about
    /// this panel, and every label and button must be looked up before fillLabels, the update
    /// helpers and resize touch them.
    /// </summary>
    void Awake() 
    {
        CUtilities.SetUpButtonManager(this);
        m_game = GameObject.Find("GameController").GetComponent<CGame>();
        m_mailCompose = GameObject.Find("UI_MailCompose").GetComponent<UI_MailCompose>();
        m_mailConfirmCamera = CUtilities.RecursiveFind(gameObject, "UI_MailConfirmCamera").GetComponent<Camera>();
        m_imgBackground = CUtilities.RecursiveFind(gameObject, "imgBackground").GetComponent<UISprite>();
        m_pnlMail = CUtilities.RecursiveFind(gameObject, "UI_MailConfirmPanel");
        m_boxCollider = m_pnlMail.GetComponent<BoxCollider>();
        
        if ( m_game != null )
        {
            m_mailBox = m_game.GetPlayerMail();
            m_draftMail = m_mailBox.GetDraftMail();
        }

        // Registers this panel with the compose screen as its final confirmation.
        m_mailCompose.m_finalConfirmation = this;

        m_mailCompose.EnablePanel(false);
        m_mailCompose.DisableSocialBoxColliders(true);
        m_mailCompose.CloseItemTransferPanel();

        m_lblClass				= CUtilities.RecursiveFind( gameObject, "lblClass" );
        m_lblName 				= CUtilities.RecursiveFind( gameObject, "lblName");
        m_lblLevel 				= CUtilities.RecursiveFind( gameObject, "lblLevel");
                            
        m_lblPostage			= CUtilities.RecursiveFind( gameObject, "lblPostage");
        m_lblPostageCost		= CUtilities.RecursiveFind( gameObject, "lblPostageCost");
        m_imgPostageCost		= CUtilities.RecursiveFind( gameObject, "imgPostageContainer");
    
        m_lblTitle      		= CUtilities.RecursiveFind( gameObject, "lblTitle");

        m_btnOk					= CUtilities.RecursiveFind( gameObject, "btnOk");
        m_btnCancel				= CUtilities.RecursiveFind( gameObject, "btnCancel");

        m_chkItemsAttached		= CUtilities.RecursiveFind( gameObject, "chkItemsAttached");
        m_chkGoldAttached		= CUtilities.RecursiveFind( gameObject, "chkGoldAttached");

        fillLabels();

        // Without a draft, the toggles keep whatever state the prefab gave them.
        if ( m_draftMail != null )
        {
            updateGoldAttached( m_draftMail.GetAttachedGold() );
		
            bool hasItems =( m_draftMail.GetAttachedInventory().m_InventoryItems.Count > 0 );
            updateItemsAttached( hasItems );
        }

        resize();

        CGame.SwitchHUD.m_toggleChatSwitch.gameObject.SetActive( false );
    }
    void EnableCameras()
    {
        m_mailConfirmCamera.enabled = true;
    }

    /// <summary>
    /// Text labels are multiplied directly by the UI scaling factor on all three axes, while
    /// buttons, checkboxes and the postage image go through resizeObject instead.
    /// </summary>
    void resize()
    {
        CController.resizeObject( m_chkItemsAttached );
        CController.resizeObject( m_btnCancel );
        CController.resizeObject( m_btnOk );
        CController.resizeObject( m_chkGoldAttached );
        CController.resizeObject( m_imgPostageCost );

        Vector3 scale = m_lblClass.transform.localScale;
        m_lblClass.transform.localScale = new Vector3( scale.x*CController.m_uiScaling, scale.y*CController.m_uiScaling, scale.z*CController.m_uiScaling);
        scale = m_lblLevel.transform.localScale;
        m_lblLevel.transform.localScale = new Vector3( scale.x*CController.m_uiScaling, scale.y*CController.m_uiScaling, scale.z*CController.m_uiScaling);
        scale = m_lblName.transform.localScale;
        m_lblName.transform.localScale = new Vector3( scale.x*CController.m_uiScaling, scale.y*CController.m_uiScaling, scale.z*CController.m_uiScaling);
        scale = m_lblPostage.transform.localScale;
        m_lblPostage.transform.localScale = new Vector3( scale.x*CController.m_uiScaling, scale.y*CController.m_uiScaling, scale.z*CController.m_uiScaling);
        scale = m_lblPostageCost.transform.localScale;
        m_lblPostageCost.transform.localScale = new Vector3( scale.x*CController.m_uiScaling, scale.y*CController.m_uiScaling, scale.z*CController.m_uiScaling);
        scale = m_lblTitle.transform.localScale;
        m_lblTitle.transform.localScale = new Vector3( scale.x*CController.m_uiScaling, scale.y*CController.m_uiScaling, scale.z*CController.m_uiScaling);

        // The background keeps its share of the reference resolution. For a 240-wide sprite on a
        // 960-wide screen with scaling 2: 240/480 = 0.5, then 0.5*960 = 480, then 480/2 = 240
        // units. The result is divided by the scaling factor and then passed to resizeObject.
        int currWidth = m_imgBackground.width;
        int currHeight = m_imgBackground.height;
        float widthToScreen = ((float)currWidth)/originalScreenWidth;
        float heightToScreen = ((float)currHeight)/originalScreenHeight;
        float scaledWidth = widthToScreen * (float)Screen.width;
        float scaledHeight = heightToScreen * (float)Screen.height;
        m_imgBackground.width = (int)(scaledWidth/CController.m_uiScaling);
        m_imgBackground.height = (int)(scaledHeight/CController.m_uiScaling);
        CController.resizeObject( m_imgBackground.gameObject );

        // The panel's collider is stretched to the whole screen in pixels, with zero depth.
        m_boxCollider.size = new Vector3(
            Screen.width, 
            Screen.height, 
            0);

    }

    /// <summary>
    /// Recipient name, class and level are filled only when a recipient is set; postage is always
    /// written, taken from the mailbox's draft postage.
    /// </summary>
    void fillLabels()
    {
        CSocialPlayerCharacter selectedRecipient = m_mailBox.GetDraftRecipient();
		
		int postage = m_mailBox.GetDraftPostage();

        if (selectedRecipient != null)
		{
			UILabel name = m_lblName.GetComponent<UILabel>(); 
			name.text = selectedRecipient.m_name;

			// The class type is turned into display text by the controller's class name manager.
			string _class = m_game.m_controller.GetClassNameManager().GetClassNameForType(selectedRecipient.m_classType);
			UILabel className = m_lblClass.GetComponent<UILabel>();
			className.text = _class;

			UILabel level = m_lblLevel.GetComponent<UILabel>();
			level.text = selectedRecipient.m_level.ToString();
		}
		UILabel postageCost = m_lblPostageCost.GetComponent<UILabel>();
		postageCost.text = postage.ToString();
    }

    void Update()
    {
	    // A destroyed compose screen compares equal to null in Unity, so the confirmation panel
	    // does not outlive it.
	    if ( m_mailCompose == null )
        {
            Destroy( this.gameObject );
        }

        if ( m_bFirstUpdate )
        {
            EnableCameras();
            m_bFirstUpdate = false;
        }
    }

    /// <summary>
    /// Any non-positive amount is shown as no gold, with the toggle off and an empty label;
    /// otherwise the label shows the amount, for example 150.
    /// </summary>
    void updateGoldAttached( int goldAttached )
    {
        if( goldAttached > 0 )
        {
            m_chkGoldAttached.GetComponent<UIToggle>().value = true;

            UILabel lblGold = m_chkGoldAttached.GetComponentInChildren<UILabel>();
            lblGold.text = goldAttached.ToString();

        }
        else
        {
            m_chkGoldAttached.GetComponent<UIToggle>().value = false;

            UILabel lblGold = m_chkGoldAttached.GetComponentInChildren<UILabel>();
            lblGold.text = string.Empty;
        }
    }

    void updateItemsAttached( bool hasItemsAttached )
    {
        if( hasItemsAttached )
        {
            m_chkItemsAttached.GetComponent<UIToggle>().value = true;

        }
        else
        {
            m_chkItemsAttached.GetComponent<UIToggle>().value = false;
        }
    }

    /// <summary>
    /// When m_confirmItemBox is unset, this loads the item box prefab, instantiates it and names
    /// the instance; once m_confirmItemBox is set, later calls only reopen the existing box.
    /// </summary>
    void openConfirmItemBox() 
    {
        if ( m_confirmItemBox == null )
        {
            GameObject prefabConfirmItemBox = (GameObject)Resources.Load("prefabs/pnlConfirmItemBox");
            if ( prefabConfirmItemBox != null )
            {
                GameObject itemConfirmPanel = (GameObject)Instantiate(prefabConfirmItemBox);
                itemConfirmPanel.name = "ConfirmItemBox";
            }

            if ( prefabConfirmItemBox != null )
            {
                m_confirmItemBox.transform.parent = m_pnlMail.transform; 	
            }
        }
        else
        {
            m_confirmItemBox.Open();
        }
    }

	/// <summary>
	/// Reads the draft, recipient and postage fresh from the mailbox rather than using the copies
	/// cached in Awake. Nothing is sent, and the panel stays open, while the draft or recipient is
	/// missing or recipient data is still pending. After sending, the inbox becomes the next screen
	/// and the panel destroys itself.
	/// </summary>
	internal void SendMail()
	{
        CMailbox mailbox = m_game.GetPlayerMail();
   
        CPlayerMail draft = mailbox.GetDraftMail();
        CSocialPlayerCharacter receiver = mailbox.GetDraftRecipient();
        int postage = mailbox.GetDraftPostage();
    
	    if ( draft == null || receiver == null || mailbox.GetWaitingForRecipientData() )
	    {
		    return;
	    }

        m_game.m_controller.m_networkManager.MailNetworkHandler.SendMail( postage, draft, receiver );

        m_game.setNextScreen( CGame.GameScreen.MailInbox );

        Destroy( this.gameObject );
	}
}
