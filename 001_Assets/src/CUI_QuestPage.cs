/*
 * Builds the quest log screen. On wake it first fits its panels, labels and scrollbars to the
 * screen. It then creates one toggle button per current quest in the left panel and shows the
 * chosen quest's title, text and stages in the right panel. Button clicks come back through
 * questChanged, which checks that button and rebuilds the right panel with loadQuest. A request
 * left by the previous page can preselect a quest, and the left-list scroll needed to reveal it is
 * deferred to the next Update.
 */
using UnityEngine;
using System.Collections.Generic;
using Lidgren.Network;
using Assets.Main.GUIHelper;

/// <summary>
/// Attached by name to each quest button created in CUI_QuestPage.Awake; it relays the button's
/// click to the page so the page can switch the quest it displays.
/// </summary>
public class questPressed : MonoBehaviour {
	// Use this for initialization
	void  Start (){
	}
	
	// Update is called once per frame
	void  Update (){
	}
	
	/// <summary>
	/// NGUI sends OnClick to the clicked object. The page is looked up by the object name QuestPage
	/// on every click, so that object must exist while the buttons are live.
	/// </summary>
	void OnClick() { 
        CUtilities.logDebug("Pressed");
		GameObject.Find("QuestPage").GetComponent<CUI_QuestPage>().questChanged(this.gameObject);
	}
}

class CUI_QuestPage : MonoBehaviour {
	/// <summary>
	/// Stage row prefab, loaded in Awake and cloned by loadQuest for each stage it shows.
	/// </summary>
	internal GameObject m_StageTemplate;

	private Camera m_questCamera;
	private GameObject m_objPnlLeft;
	private UIPanel m_pnlLeft;
	private GameObject m_objPnlRight;
	private UIPanel m_pnlRight;
	private GameObject m_btnBack;

	private GameObject m_scrollLeft;
	private GameObject m_scrollRight;
	
	private GameObject m_objTitle;
	private UILabel m_lblTitle;
	private GameObject m_objBody;
	private UILabel m_lblBody;
	private GameObject m_lineBreak1;
	private GameObject m_lineBreak2;

	private CGame m_game;

	/// <summary>
	/// Right panel clip width and centre X after screen scaling. They are set by resize and used by
	/// loadQuest to place the text and the stage rows.
	/// </summary>
	private float m_rightPanelWidth;
	private float m_rightPanelCentreX;
	
	/// <summary>
	/// One wrapper per quest button, in the same order as the quest holder's current quests; index
	/// 0 is the default selection.
	/// </summary>
	private List<CQuestWrapper> m_questList = new List<CQuestWrapper>();
	
	/// <summary>
	/// Stage rows created by the last loadQuest, destroyed at the start of the next one.
	/// </summary>
	private List<GameObject> m_stageObjects = new List<GameObject>();
	
	/// <summary>
	/// Set when a quest is preselected during Awake; Update consumes it one frame later to scroll
	/// the left list.
	/// </summary>
	private bool m_bSelectQuestNeeded;
	private CQuestWrapper m_selectedQuest;
	
	//We now need this stuff because we are using the resize system for the quest page buttons.
	private float originalScreenHeight = 480;
	private float originalScreenWidth = 800;
	/// <summary>
	/// Initialised from Screen when the component is created. For example, an 800x480 screen gives
	/// realScaleX = 800/240/2 ≈ 1.67 and realScaleY = 480/160/2 = 1.5.
	/// </summary>
	float realScaleX = Screen.width / 240.0f / 2.0f;
	float realScaleY = Screen.height / 160.0f / 2.0f;
	
	private void Awake() {
		m_questCamera = CUtilities.RecursiveFind(this.gameObject, "QuestCamera").GetComponent<Camera>();
		
		m_objPnlLeft = CUtilities.RecursiveFind(this.gameObject, "pnlLeft");
		m_pnlLeft = m_objPnlLeft.GetComponent<UIPanel>();
		m_objPnlRight = CUtilities.RecursiveFind(this.gameObject, "pnlRight");
		m_pnlRight = m_objPnlRight.GetComponent<UIPanel>();
		m_btnBack = CUtilities.RecursiveFind(this.gameObject, "btnBack");

		m_scrollLeft = CUtilities.RecursiveFind(this.gameObject, "left Scrollbar");
		m_scrollRight = CUtilities.RecursiveFind(this.gameObject, "right Scrollbar");
		
		m_objTitle = CUtilities.RecursiveFind(this.gameObject, "lblTitle");
		m_lblTitle = m_objTitle.GetComponent<UILabel>();
		m_objBody = CUtilities.RecursiveFind(this.gameObject, "lblBody");
		m_lblBody = m_objBody.GetComponent<UILabel>();
		m_lineBreak1 = CUtilities.RecursiveFind(this.gameObject, "lineBreak1");
		m_lineBreak2 = CUtilities.RecursiveFind(this.gameObject, "lineBreak2");
		
		// Must run before the quest buttons are laid out, because their positions read the left
		// panel clip range that resize rewrites.
		resize();
		
		try
		{
			m_game = GameObject.Find("GameController").GetComponent<CGame>();
			m_game.m_UI_QuestPage = this;
			QuestHolder questHolder = m_game.GetQuestHolder();

			// Both prefabs must exist under Resources/Prefabs; the casts assume the loads return
			// GameObjects.
			GameObject btnTemplate = (GameObject)Resources.Load("Prefabs/btnQuestTopic");
			m_StageTemplate = (GameObject)Resources.Load("Prefabs/stageTemplate");
			
			for(int questNum = 0; questNum < questHolder.m_currentQuests.Count; questNum++)
			{
				Quest quest = questHolder.m_currentQuests[questNum];
				GameObject newBtnQuest = (GameObject)Instantiate(btnTemplate);
				
				newBtnQuest.transform.parent = m_objPnlLeft.transform;
				newBtnQuest.GetComponent<UIToggle>().transform.parent = m_objPnlLeft.transform;
				
				Vector4 vecClipRange = m_objPnlLeft.GetComponent<UIPanel>().clipRange;
				// Size
				Vector3 vecSizeOfControl = newBtnQuest.transform.localPosition;
				// Buttons stack downward from the top of the clip area, one scaled 45-unit slot
				// each. For example, with clip height 300 and realScaleY 1.5, the first button
				// sits at 150 − 67.5 = 82.5 and the second at 15.
				newBtnQuest.transform.localScale = new Vector3(realScaleX, realScaleY, 1);
				newBtnQuest.transform.localPosition = new Vector3(vecClipRange.x, (vecClipRange.w / 2.0f) - (45.0f * realScaleY) - ((45.0f * realScaleY) * m_questList.Count), -5);
				UISprite checkboxSprite = newBtnQuest.transform.Find("Background").gameObject.GetComponent<UISprite>();
				
				float spriteWidth = checkboxSprite.width;

				//Prevent negative width
				if (spriteWidth < 0) {
					spriteWidth = -spriteWidth; //Quickly made -x -> +x
				}
				
				GameObject objText = newBtnQuest.transform.Find("lblText").gameObject;
				// Add collider
				newBtnQuest.GetComponent<BoxCollider>().size = new Vector3(checkboxSprite.width, checkboxSprite.height, 0);

				// Label width is 90% of the checkbox width, converted into the label's own scale
				// taken from the prefab, before it is rescaled below. For example, sprite width
				// 200 and label scale 0.5 give 180/0.5 = 360.
				float objTextHMax = (spriteWidth - spriteWidth / 10.0f) / objText.transform.localScale.x;
				objText.GetComponent<UILabel>().width = (int)objTextHMax;
				newBtnQuest.name = quest.m_QuestTemplate.questName;
				// Added by type name so clicks on this button reach questChanged.
				newBtnQuest.AddComponent("questPressed");

				objText.GetComponent<UILabel>().text = quest.m_QuestTemplate.questName;
				// Divides out the button's own scale so the text renders at the common corrected
				// size however much the button is stretched.
				objText.transform.localScale = new Vector3(CController.ScalingCorrection / realScaleX, CController.ScalingCorrection / realScaleY, 1);
				
				CQuestWrapper questWrapper = new CQuestWrapper(quest, newBtnQuest);

				// Bounty quests swap both toggle sprites for bounty art.
				if(BountyBoard.IsQuestABounty(quest.m_quest_id))
				{
					checkboxSprite.spriteName = "bounty_button_off";
					UISprite checkmarkSprite = newBtnQuest.transform.Find("Checkmark").gameObject.GetComponent<UISprite>();
					checkmarkSprite.spriteName = "bounty_button_on";
				}
				
				m_questList.Add(questWrapper);
			}
			
			// With at least one quest, the first is checked and shown; with none, the right panel
			// shows a placeholder message instead.
			if (0 < m_questList.Count)
			{
				m_questList[0].setChecked(true);
				loadQuest(m_questList[0]);
			}
			else
			{	// no quests
				SetUpForNoQuests();
			}
		}
		catch(System.Exception)
		{
			
		}

		//if previous page was the profile page and quest stuff was clicked on prof page
		//take us to that quest and set it as current
		CheckForOpeningPageData();

		// Reset after any preselection so the details panel starts scrolled to its top.
		m_objPnlRight.GetComponent<UIScrollView>().ResetPosition();
		
		EnableCameras();
		
		m_game.screenFinishedLoading(CGame.GameScreen.Quest);
	}
	
	//if previous page was the profile page and quest stuff was clicked on prof page
	//take us to that quest and set it as current
	private void CheckForOpeningPageData()
	{
		// Reads the page-opening request left by the previous screen. Only a Quests request is
		// handled, and its first action ID is taken as the quest ID.
		bool found = false;
		int questID = -1;
		COpenPageInfo pageInfo = m_game.GetOpeningPageData();
		//checking for quest id
		List<int> actionIDs = pageInfo.GetActionIDs();
		if(pageInfo.GetOpenPageID() == (int)COpenPageInfo.OpenPageType.Quests) {
			if(actionIDs.Count > 0) {
				questID = actionIDs[0];
			}
		
			//remove the settings
			pageInfo.SetOpenPageID(-1);
			// The request is cleared (page ID −1, IDs emptied) so it is acted on only once, even
			// when no matching quest is found.
			actionIDs.Clear();

			//set cur quest to quest or first
			int pos = -1;
			// A negative or missing ID skips the search. Otherwise the first wrapper whose quest
			// ID matches becomes the selection, and its index is kept in pos.
			if(questID >= 0) {
				for(int i = 0; i < m_questList.Count && !found; i++) {
					CQuestWrapper curQuest = m_questList[i];
					if(curQuest != null) {
						if(curQuest.m_quest != null) {
							if(curQuest.m_quest.m_quest_id == questID) {
								m_selectedQuest = curQuest;
								pos = i;
								found = true;
							}
						}
					}
				}
			}

			// Selection goes through questChanged just like a click. Scrolling waits for Update,
			// because whether the left panel can scroll is only settled after layout.
			if(m_selectedQuest != null) {
				//unselect first button (first is default)
				if(m_questList[0].m_button.GetComponent<UIToggle>().value)
					m_questList[0].setChecked(false);
				//dont need to unselect others because questChanged will unselect all but new one
				questChanged(m_questList[pos].m_button);
				//scroll so we can see selected quest
				m_bSelectQuestNeeded = true;
			}
		}

	}

	private void EnableCameras() {
	   CUtilities.logDebug("Quest Page EnableCameras 1");
		m_questCamera.enabled = true;
	}
	
	private void Update () {
		// if left-side scroll ability is being turned on/off after update then quest isn't properly selected
		// let a frame go by, then do the correct action
		if (m_bSelectQuestNeeded)
		{
		   // Runs the deferred scroll once. It finds the selected quest's index, then either moves
		   // the left scrollbar (if the list can scroll) or resets the panel, and finally resets
		   // the right panel.
		   bool found = false;
			m_bSelectQuestNeeded = false;
			
			// search for the selected quest
			for (int quest = 0; m_questList.Count > quest && !found; quest++)
			{
				if (m_selectedQuest == m_questList[quest])
				{
					found              = true;
					
					bool scrollChanged = false;
					
					if (m_objPnlLeft.GetComponent<UIScrollView>().shouldMoveVertically)
					{	// scrolling the left panel is available, move the scroll bar
					   // update the scroll position
					   if (quest >= m_questList.Count - 3)
					   {
					      // Any of the last three quests simply scrolls the list fully to the
					      // bottom.
					      m_scrollLeft.GetComponent<UIScrollBar>().value = 1f;
					   }
					   else{
					       Vector3  localPositionBounds  = m_questList[0].m_button.transform.localPosition;
					       Vector3   localPositionPanel  = m_pnlLeft.transform.localPosition;
					       // The scroll fraction is the selected button's offset over the total
					       // list height. For example, with uiScaling 1, index 2 of 10 quests,
					       // first button y 82.5 and panel y 0, the fraction is (90 + 82.5) / 450
					       // ≈ 0.38.
					       float          scrolledAmount = (quest*45 * CController.m_uiScaling) + localPositionBounds.y + localPositionPanel.y;
					       float          maxScrollAmount = m_questList.Count * 45 * CController.m_uiScaling;
					       
					       m_scrollLeft.GetComponent<UIScrollBar>().value = scrolledAmount / maxScrollAmount;
					   }
					}
					else
					{	// scrolling the left panel is not available, reset the panel
						m_objPnlLeft.GetComponent<UIScrollView>().ResetPosition();
					}
				}
			}
			
			m_objPnlRight.GetComponent<UIScrollView>().ResetPosition();
		}
	}

	private void resize() {
		CController.resizeObject(m_btnBack);

		// Left Panel Clip Range; "...-panel-pnlLeft".clipRange
		Vector4 vecClipRange = m_objPnlLeft.GetComponent<UIPanel>().clipRange;
		// Clip ranges are scaled proportionally from the 800x480 reference to the current screen.
		// For example, a clip width of 400 on a 1600-pixel-wide screen becomes 800.
		float fScW = vecClipRange.z / originalScreenWidth; // ScaledWidth
		float fScH = vecClipRange.w / originalScreenHeight;
		float fScX = vecClipRange.x / originalScreenWidth;
		float fScY = vecClipRange.y / originalScreenHeight;
		float newWidth = fScW * Screen.width;
		float newHeight = fScH * Screen.height;
		float newX = fScX * Screen.width;
		float newY = fScY * Screen.height;
		m_pnlLeft.clipRange = new Vector4(newX, newY, newWidth, newHeight);

		// now reset the scroll panel (bottom left of screen) to its default position
		m_objPnlLeft.transform.localPosition = new Vector3 (0, 0, 0);

		// Left Scroll Panel Clip Range; "...-Panel-pnlLeft-clipReg".z, &.w
		vecClipRange = m_objPnlLeft.GetComponent<UIPanel>().clipRange;

		// left scrollbar's local position
		Vector3 lsbLocPos   = m_scrollLeft.transform.localPosition;
		Vector3 lsbPosScale = m_scrollLeft.transform.localScale;

		// resize and re-position the left scrollbar
		m_scrollLeft.transform.localScale = new Vector3 (realScaleX, realScaleY, 1);
		lsbPosScale = m_scrollLeft.transform.localScale;

		// The left scrollbar is shortened to 65% of its scaled height and placed just outside the
		// clip area's top-right corner, 12 scaled units across and down.
		m_scrollLeft.transform.localScale = new Vector3 (lsbPosScale.x,
		                                                 lsbPosScale.y * 0.65f,
		                                                 -1);

		m_scrollLeft.transform.localPosition = new Vector3 (vecClipRange.x + (vecClipRange.z / 2.0f) + (m_scrollLeft.transform.localScale.x * 12),  
		                                                    vecClipRange.y + (vecClipRange.w / 2.0f) - (m_scrollLeft.transform.localScale.x * 12),
		                                                    -1);

		// Right Panel Clip Range; "...-panel-pnlRight".clipRange
		vecClipRange = m_pnlRight.clipRange;
		fScW = vecClipRange.z / originalScreenWidth; // ScaledWidth
		fScH = vecClipRange.w / originalScreenHeight;
		fScX = vecClipRange.x / originalScreenWidth;
		fScY = vecClipRange.y / originalScreenHeight;
		// The right panel's scaled width and centre are kept in fields for loadQuest.
		m_rightPanelWidth = fScW * Screen.width;
		float rpH = fScH * Screen.height;
		m_rightPanelCentreX = fScX * Screen.width;
		float rpY = fScY * Screen.height;
		m_pnlRight.clipRange = new Vector4(m_rightPanelCentreX, rpY, m_rightPanelWidth, rpH);

		// Right Scroll Panel Clip Range; "...-Panel-pnlRight-clipReg".z, &.w
		vecClipRange = m_objPnlRight.GetComponent<UIPanel>().clipRange;
		
		// answer panel's local position
		Vector3 aLocPos   = m_objBody.transform.localPosition;//mScUIA/lblBody"
		Vector3 lblTScale = m_objTitle.transform.localScale;//mScUIA/lblTitle"
		
		m_objTitle.transform.localScale = new Vector3 (CController.ScalingCorrection, CController.ScalingCorrection, 1);
		// The title sits at the right panel's clip height. Its label width is the panel width in
		// the label's corrected units, so the text wraps inside the panel.
		m_objTitle.transform.localPosition = new Vector3(m_rightPanelCentreX, vecClipRange.w, -1);
		m_lblTitle.width = (int)(m_rightPanelWidth / CController.ScalingCorrection);

		lblTScale = m_objBody.transform.localScale;
		m_objBody.transform.localScale = new Vector3 (CController.ScalingCorrection, CController.ScalingCorrection, 1);
		// The body starts a third of the title's scale below the title; loadQuest repositions it
		// once the title text is set.
		m_objBody.transform.localPosition = new Vector3 (0,
		                                                 m_objTitle.transform.localPosition.y - (m_objTitle.transform.localScale.y / 3),
		                                                 -1);
		m_lblBody.width = (int)(m_rightPanelWidth / CController.ScalingCorrection);
		
		m_lineBreak1.transform.localScale = new Vector3 (CController.ScalingCorrection, CController.ScalingCorrection, 1);
		m_lineBreak2.transform.localScale = new Vector3 (CController.ScalingCorrection, CController.ScalingCorrection, 1);
		
		//Making the scrollbar bigger. (Resize fixer)
		
		m_scrollRight.transform.localScale = m_scrollLeft.transform.localScale;
	}
	
	/// <summary>
	/// Matches by GameObject reference. A button that is not in the list leaves the selection and
	/// the details unchanged, apart from resetting the right scroll.
	/// </summary>
	internal void questChanged(GameObject button) {
        CUtilities.logDebug("Quest Page questChanged 1");
		
		for(int i = 0; i < m_questList.Count; i++) {
			if(m_questList[i].m_button == button) {
				m_questList[i].setChecked(true);
				loadQuest(m_questList[i]);
				
				m_selectedQuest = m_questList[i];
			}
		}
        CUtilities.logDebug("Quest Page questChanged 2");
		
		m_objPnlRight.GetComponent<UIScrollView>().ResetPosition();
	}
	
	private void SetUpForNoQuests() {
        CUtilities.logDebug("Quest Page SetUpForNoQuests 1");

		// The title is blanked and the body shows this fixed message.
		const string NO_QUESTS_TEXT = "No current quests";
		m_objTitle.GetComponent<UILabel>().text = string.Empty;
		
		UILabel objSize = m_objBody.GetComponent<UILabel>();
		float titleScaleY = m_objPnlRight.transform.Find("lblBody").transform.localScale.y;
		
		objSize.text = NO_QUESTS_TEXT;
	}
	
	/// <summary>
	/// Lays out the details top to bottom, with yPos as a running cursor in panel units: title,
	/// first line break, body, second line break, then one row per stage that is active or done.
	/// </summary>
	private void loadQuest(CQuestWrapper questWrapper) {
		
		// Old stage rows are destroyed first so that switching quests does not stack rows.
		for(int i=0; i<m_stageObjects.Count; ++i)
		{
			Destroy(m_stageObjects[i]);
		}
		
		// Title
		m_lblTitle.text = questWrapper.m_quest.m_QuestTemplate.questName;
		// Offset from line
		float defaultOffset = m_lblTitle.bitmapFont.defaultSize * CController.ScalingCorrection;
		// Each section's height comes from the label's printed size, so its text must be assigned
		// before printedSize is read.
		float yPos = m_objTitle.transform.localPosition.y - (m_lblTitle.printedSize.y * CController.ScalingCorrection);
		
		m_lineBreak1.transform.localPosition = new Vector3(m_rightPanelCentreX, yPos);
		// Half the font's default size separates each line break from the text below it.
		yPos -= defaultOffset / 2;
		
		// Body
		m_objBody.transform.localPosition = new Vector3(m_rightPanelCentreX - m_rightPanelWidth/2, yPos);
		m_lblBody.text = questWrapper.m_quest.m_QuestTemplate.questText;
		yPos = m_lblBody.transform.localPosition.y - (m_lblBody.printedSize.y * CController.ScalingCorrection);
		
		m_lineBreak2.transform.localPosition = new Vector3(m_rightPanelCentreX, yPos);
		yPos -= defaultOffset / 2;
		
		// Stages
		for(int stageNum=0; stageNum < questWrapper.m_quest.stages.Count; stageNum++)
		{
			QuestStage stage = questWrapper.m_quest.stages[stageNum];
			
			// Stages not yet reached are skipped; finished stages show a ticked box.
			if (stage.bActive || stage.bTaskDone)
			{
				GameObject newStageObj = (GameObject)Instantiate(m_StageTemplate);
				newStageObj.transform.parent = m_objPnlRight.transform;
				// correct scale-size for aspect ratios, etc
				newStageObj.transform.localScale = new Vector3(realScaleY, realScaleY, 1);
				
				GameObject lblStage    = newStageObj.transform.FindChild("lblStage").gameObject;

				// Stage/checkbox height & width
				float stageH = newStageObj.transform.FindChild("Background").gameObject.GetComponent<UISprite>().height;
				float stageW = newStageObj.transform.FindChild("Background").gameObject.GetComponent<UISprite>().width;
				lblStage.transform.localScale = new Vector3(CController.ScalingCorrection/realScaleY, CController.ScalingCorrection/realScaleY, 1);

				
				UILabel stageLabel = lblStage.GetComponent<UILabel>();
				// Rows are left-aligned to the panel and offset by half the scaled checkbox width,
				// because each row is positioned at its centre.
				float xPos = m_rightPanelCentreX - m_rightPanelWidth/2 + stageW/2 * realScaleY;
				// Label width is the panel width minus the checkbox and the label's offset, all in
				// corrected label units.
				stageLabel.width = (int)(m_rightPanelWidth/CController.ScalingCorrection - ((lblStage.transform.localPosition.x + stageW/2) * realScaleY/CController.ScalingCorrection));
				// stageText is indexed by the stage's position in stages, so the two lists must
				// line up.
				stageLabel.text = questWrapper.m_quest.m_QuestTemplate.stageText[stageNum];
				
				float lineHeight = stageH * realScaleY;
				
				// The row height is the taller of the scaled checkbox and the wrapped text.
				if(stageLabel.printedSize.y * CController.ScalingCorrection > lineHeight)
					lineHeight = stageLabel.printedSize.y * CController.ScalingCorrection;
				
				// top of (this) text line
				newStageObj.transform.localPosition = new Vector3(xPos, yPos - stageH*realScaleY/2);
				yPos -= lineHeight;
				yPos -= defaultOffset / 5;
				
				newStageObj.GetComponent<UIToggle>().value = stage.bTaskDone;
				
				m_stageObjects.Add(newStageObj);
			}
		}
		
		// The body's collider spans the panel width and the height from the title down to the
		// final cursor. Its centre is expressed relative to the body's own position.
		m_lblBody.GetComponent<BoxCollider>().size   = (Vector2.right * m_rightPanelWidth + Vector2.up * (m_objTitle.transform.localPosition.y - yPos)) * CController.ScalingCorrection;
		m_lblBody.GetComponent<BoxCollider>().center = (Vector2.right * m_rightPanelWidth/2 + Vector2.up * ((yPos - m_objTitle.transform.localPosition.y)/2 + m_objTitle.transform.localPosition.y - m_objBody.transform.localPosition.y)) * CController.ScalingCorrection;
	}
	
	/// <summary>
	/// Rebuilds the details for the current selection. It does nothing when no quest has been
	/// picked through questChanged or preselection.
	/// </summary>
	internal void UpdateQuestDetailsWithAccurateData() {
		if (m_selectedQuest != null)
			loadQuest(m_selectedQuest);
	}
	
	/// <summary>
	/// Passes a reward-preview reply to the child preview only when it matches the quest now shown,
	/// so replies for other quests are dropped.
	/// </summary>
	internal void UpdateQuestRewardPreview(NetIncomingMessage buffer, int quest_id) {
		QuestRewardPreview preview = GetComponentInChildren<QuestRewardPreview>();
		if (preview != null && m_selectedQuest != null && m_selectedQuest.m_quest.m_quest_id == quest_id)
			preview.fillDetailsFromBuffer(buffer, quest_id);
	}
	
	/// <summary>
	/// Only the back button is handled; it returns to the game screen.
	/// </summary>
	internal void buttonPressed(GameObject gameObject) {
        CUtilities.logDebug("Quest Page buttonPressed 1");
		if (gameObject == m_btnBack)
		{
			m_game.setNextScreen(CGame.GameScreen.Game);
		}
	}
}
