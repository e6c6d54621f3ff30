/*
 * Builds the help screen. Awake finds its panels and labels, rescales them from an 800×480 layout
 * to the current screen, and fills the left panel with one toggle button per topic line of a text
 * asset. It then shows the first topic in the right panel. Each topic button gets a
 * helpTopicPressed component, whose click calls topicChanged to tick that topic and lay it out
 * again. buttonPressed sends the back button to the Game screen.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

class CUI_HelpPage : MonoBehaviour
{
    private Camera m_helpCamera;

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
	private GameObject m_lineBreak;
	
	private CGame m_game;
	/// <summary>
	/// The resolution the panel clip ranges were laid out for; Resize divides by these to get
	/// screen fractions.
	/// </summary>
	private float originalScreenHeight = 480, originalScreenWidth = 800;
	
	private List<CHelpTopic> m_topicList = new List<CHelpTopic>();
	
	private float m_rightPanelWidth;
    private float m_rightPanelCentreX;
	
	/// <summary>
	/// Equals Screen.width / 480 and Screen.height / 320; a 960×640 screen gives 2 for both.
	/// </summary>
	private float realScaleX = Screen.width / 240f / 2f;
	private float realScaleY = Screen.height / 160f / 2f;
	
	/// <summary>
	/// Lets the first loadTopic skip its scroll reset, since Awake resets the right panel itself
	/// after loading the first topic.
	/// </summary>
	private bool firstTime = true;
	
	// Use this for initialization
	void Awake()
	{
        m_helpCamera = gameObject.RecursiveFind("HelpCamera").GetComponent<Camera>();

		m_objPnlLeft = gameObject.RecursiveFind("pnlLeft");
		m_pnlLeft = m_objPnlLeft.GetComponent<UIPanel>();
		m_objPnlRight = gameObject.RecursiveFind("pnlRight");
		m_pnlRight = m_objPnlRight.GetComponent<UIPanel>();
		
		m_btnBack = gameObject.RecursiveFind("btnBack");
		
		m_scrollLeft = gameObject.RecursiveFind("scrollLeft");
		m_scrollRight = gameObject.RecursiveFind("scrollRight");
		
		m_objTitle = gameObject.RecursiveFind("lblTitle");
		m_lblTitle = m_objTitle.GetComponent<UILabel>();
		
		m_objBody = GameObject.Find("lblBody");
		m_lblBody = m_objBody.GetComponent<UILabel>();
		
		m_lineBreak = GameObject.Find("line break");
		// Resize must come after the lookups it uses and before ReadFromFile, which places buttons
		// inside the rescaled left clip range.
		Resize();
		try
		{
			m_game = GameObject.Find("GameController").GetComponent<CGame>();
			m_game.m_UI_HelpPage = this;
		}
		catch (Exception)
		{
			//Do Nothing: usually an exception that means CGame doesn't exist (as in running the scene without opening the game)
		}

        ReadFromFile("hw_help");
		
		// Needs at least one topic line in the file, since index 0 is used directly.
		m_topicList[0].setChecked(true);
		loadTopic(m_topicList[0]);

        m_objPnlRight.GetComponent<UIScrollView>().ResetPosition();

        this.EnableCameras();
        m_game.screenFinishedLoading(CGame.GameScreen.Help);
    }

    private void EnableCameras()
    {
        this.m_helpCamera.enabled = true;
    }
	
	private void Resize()
	{
		SetScaling();
		
		Vector4 clipRange = m_objPnlLeft.GetComponent<UIPanel>().clipRange;
		// Each clip value becomes a fraction of the 800×480 layout, then a multiple of the real
		// screen. For example, a width of 400 gives 0.5, which becomes 800 on a 1600-wide screen.
		float panelWidth = clipRange.z / originalScreenWidth;  
		float panelHeight = clipRange.w / originalScreenHeight;
		
		float panelX = clipRange.x / originalScreenWidth;  
		float panelY = clipRange.y / originalScreenHeight;
		
		float newPanelWidth = panelWidth * Screen.width;
		float newPanelHeight = panelHeight * Screen.height;
		
		float newCentreX = panelX * Screen.width;
		float newCentreY = panelY * Screen.height;
		
        m_pnlLeft.clipRange = new Vector4(newCentreX, newCentreY, newPanelWidth, newPanelHeight);
		
		
		
		
		clipRange = m_objPnlLeft.GetComponent<UIPanel>().clipRange;
        Vector3 temp = m_scrollLeft.transform.localPosition;
        Vector3 tempScale = m_scrollLeft.transform.localScale;
		// The left scroll bar takes the real scale, then has its height squashed to 65%.
		m_scrollLeft.transform.localScale = new Vector3(realScaleX,realScaleY,1);
		tempScale = m_scrollLeft.transform.localScale;
		m_scrollLeft.transform.localScale = new Vector3(
			tempScale.x,
			tempScale.y * 0.65f,
			-1);
		
        // The scroll bar sits 12 scale units beyond the panel's right and top edges. With a centre
        // of 0, a width of 400 and scale x of 2, its x is 0 + 200 + 24 = 224.
        m_scrollLeft.transform.localPosition = new Vector3(
			clipRange.x + clipRange.z / 2.0f + m_scrollLeft.transform.localScale.x * 12.0f,
			clipRange.y + clipRange.w / 2.0f - m_scrollLeft.transform.localScale.x * 12.0f, 
			-1);
		
		
		
		
		clipRange = m_objPnlRight.GetComponent<UIPanel>().clipRange;
		panelWidth = clipRange.z / originalScreenWidth;  
		panelHeight = clipRange.w / originalScreenHeight;
		
		panelX = clipRange.x / originalScreenWidth;  
		panelY = clipRange.y / originalScreenHeight;
		
		// Kept in fields because loadTopic positions the title, line break and body from them.
		m_rightPanelWidth = panelWidth * Screen.width;
		newPanelHeight = panelHeight * Screen.height;
		
		m_rightPanelCentreX = panelX * Screen.width;
		newCentreY = panelY * Screen.height;
		
		m_pnlRight.clipRange = new Vector4(m_rightPanelCentreX, newCentreY, m_rightPanelWidth, newPanelHeight);
		
		clipRange = m_objPnlRight.GetComponent<UIPanel>().clipRange;
        temp = m_objBody.transform.localPosition;
        tempScale = m_objTitle.transform.localScale;
		m_objTitle.transform.localScale = new Vector3(CController.ScalingCorrection,CController.ScalingCorrection,1);
		
		m_objTitle.transform.localPosition = new Vector3(m_rightPanelCentreX, clipRange.w, -1);
		// Label width is in unscaled units, so it is divided by the scale to print at the panel's
		// width. A 600-wide panel at 1.5 gives 400.
		m_lblTitle.width = (int)(m_rightPanelWidth/CController.ScalingCorrection);
		
		tempScale = m_objBody.transform.localScale;
		m_objBody.transform.localScale = new Vector3(CController.ScalingCorrection,CController.ScalingCorrection,1);
		
		// A provisional position only; loadTopic moves the body under the title each time a topic
		// loads.
		m_objBody.transform.localPosition = new Vector3(0,m_objTitle.transform.localPosition.y - m_objTitle.transform.localScale.y / 3,-1);
		m_lblBody.width = (int)(m_rightPanelWidth/CController.ScalingCorrection);
		
		m_lineBreak.transform.localScale = new Vector3(CController.ScalingCorrection,CController.ScalingCorrection,1);
		// The right scroll bar copies the left one's final scale.
		m_scrollRight.transform.localScale = m_scrollLeft.transform.localScale;
	}
	
	private void SetScaling()
	{
		CController.resizeObject(m_btnBack);
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
	
	//Fills Left Panel with topics from a text file
	private void ReadFromFile(string theFileName)
	{
		//Get the button prefab
		GameObject buttonOrigin = (GameObject)Resources.Load("Prefabs/btnHelpTopic");
		// Each line must be "heading^description"; anything after a second '^' is ignored, and a
		// literal backslash-n in the description becomes a line break.
		TextAsset txtAsset = ResourceLocator.LoadTextAssetImmediately(theFileName + ".txt");
		using(StringReader theReader = new StringReader(txtAsset.text))
		{
			string line;
			while ((line = theReader.ReadLine()) != null)
			{
				string[] splitLine = line.Split('^');
				string heading = splitLine[0];
				string description = splitLine[1];
				description = description.Replace("\\n","\n");
				
				//Make Button
				GameObject newButton = (GameObject)Instantiate(buttonOrigin);
				newButton.transform.parent = this.m_objPnlLeft.transform;
				newButton.GetComponent<UIToggle>().transform.parent = this.m_objPnlLeft.transform;
				//Find Position
				
				Vector4 clipRange = m_objPnlLeft.GetComponent<UIPanel>().clipRange;
        		Vector3 temp = newButton.transform.localPosition;
        		newButton.transform.localScale = new Vector3(1,1,1);
				newButton.transform.localScale = new Vector3 (newButton.transform.localScale.x * realScaleX, newButton.transform.localScale.y * realScaleY,1);
        		// Buttons stack downward, 45 × realScaleY apart, starting one step below the top.
        		// With a clip height of 400 and realScaleY of 2, the first button's y is 200 − 90
        		// = 110 and the second's is 20.
        		newButton.transform.localPosition = new Vector3(clipRange.x, clipRange.w / 2.0f - 45 * realScaleY - 45 * realScaleY * m_topicList.Count, -5);
				
				newButton.name = heading;
				
				// Attaches helpTopicPressed by name; its OnClick calls topicChanged with this
				// button.
				newButton.AddComponent("helpTopicPressed");
				
				newButton.transform.Find("lblText").gameObject.GetComponent<UILabel>().text = heading;
				UISprite background = newButton.transform.Find("Background").gameObject.GetComponent<UISprite>();
				float backgroundWidth = 0;
				if (background != null)
				{
					backgroundWidth = background.width;
				}
				if (backgroundWidth < 0)
				{
					backgroundWidth = -backgroundWidth;
				}
				GameObject theText = newButton.transform.Find("lblText").gameObject;
				// The collider is sized to the background sprite, so the clickable area matches
				// the drawn button.
				newButton.GetComponent<BoxCollider>().size = new Vector3(background.width, background.height, 0);
				// The label's scale cancels the button's real scale, so the text prints at
				// ScalingCorrection. The width uses the smaller axis with 10 units of padding. For
				// example, a background of 200 at an x scale of 0.5 gives 390.
				theText.transform.localScale = new Vector3(CController.ScalingCorrection / realScaleX,CController.ScalingCorrection / realScaleY,1);
				if (theText.transform.localScale.x < theText.transform.localScale.y)
				{
				    theText.GetComponent<UILabel>().width = (int)(background.width / theText.transform.localScale.x - 10);
				}
				else
				{
					theText.GetComponent<UILabel>().width = (int)(background.width / theText.transform.localScale.y - 10);
				}
				CHelpTopic newTopic = new CHelpTopic(
					heading,
					description,
					newButton);
				m_topicList.Add(newTopic);
			}
		}
	}
	
	/// <summary>
	/// Matches by GameObject reference; a button not in the list changes nothing.
	/// </summary>
	internal void topicChanged(GameObject button)
	{
		for (int i = 0; i < m_topicList.Count; i++)
		{
			if (m_topicList[i].m_button == button)
			{
				m_topicList[i].setChecked(true);
				loadTopic(m_topicList[i]);
			}
		}
	}
	
	private void loadTopic(CHelpTopic cHelpTopic)
	{
		m_lblTitle.text = cHelpTopic.GetHeading();
		float titleHeight = m_lblTitle.font.size * CController.ScalingCorrection;
		float nextObjectY = (m_objTitle.transform.localPosition.y - m_lblTitle.printedSize.y * CController.ScalingCorrection);
		// The line break goes just below the title's printed height, and the body starts half a
		// title font size lower, aligned to the right panel's left edge.
		m_lineBreak.transform.localPosition = new Vector3(m_rightPanelCentreX,nextObjectY,0);
		nextObjectY -= titleHeight/2;
		m_objBody.transform.localPosition = new Vector3(m_rightPanelCentreX - m_rightPanelWidth / 2.0f, nextObjectY, 0);
		m_lblBody.text = cHelpTopic.GetDescription();
		
		nextObjectY = m_lblBody.transform.localPosition.y - m_lblBody.printedSize.y * CController.ScalingCorrection;
		// The body collider spans from the title's top to the body's printed bottom, so the whole
		// topic area can be dragged for scrolling.
		m_lblBody.GetComponent<BoxCollider>().size = new Vector2(m_rightPanelWidth, m_objTitle.transform.localPosition.y - nextObjectY) * CController.ScalingCorrection;
		m_lblBody.GetComponent<BoxCollider>().center = new Vector2(m_rightPanelWidth / 2.0f, (nextObjectY - m_objTitle.transform.localPosition.y) / 2.0f + m_objTitle.transform.localPosition.y - m_objBody.transform.localPosition.y) * CController.ScalingCorrection;
		
		if (!firstTime)
		{
        	m_objPnlRight.GetComponent<UIScrollView>().ResetPosition();
		}
		else
		{
			firstTime = false;
		}
	}
	
	/// <summary>
	/// Only the back button is handled here; it leads back to the Game screen.
	/// </summary>
	internal void buttonPressed(GameObject gameObject)
	{		
		if (gameObject == m_btnBack)
		{
			m_game.setNextScreen(CGame.GameScreen.Game);
		}
	}
}
