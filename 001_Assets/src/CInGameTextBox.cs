/*
 * Runs the in-game chat box. Incoming lines are kept oldest-first in a capped list, and each line
 * stores its channel colour and its filtered and unfiltered text. While the history panel is
 * hidden, Update shows the two newest visible lines as floating text until each one times out.
 * While the panel is shown, setChatHistory rebuilds the whole history label, at most once per
 * frame. The entry box works with either the on-screen keyboard or a native TouchScreenKeyboard.
 * On submit, DidFinishEditingText reads a leading prefix to choose a channel, then sends the
 * message through the network manager or holds it for an unmute popup. IsChannelActive and the
 * show flags loaded from settings decide which channels appear in every view.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class CInGameTextBox {
	
	private CController m_controller;
	
	private IStringManager stringManager;

	/// <summary>
	/// The newest line stays on screen for 5 seconds and the line before it for 4. For example, a
	/// line received at t=100 and checked at t=104.5 is still shown as the newest line (4.5 &lt;
	/// 5), but not as the second line (4.5 is not below 4).
	/// </summary>
	private const int HW_C_IN_GAME_TEXT_BOX_LINE_1_TIME_OUT = 5;
	private const int HW_C_IN_GAME_TEXT_BOX_LINE_2_TIME_OUT = 4;
	
	private double m_startTimeForLineOne;		// As the chat area can contain multiple lines at once, and lines can have different collapse times, the display requires two separate line timings to be able to overlap
	private float m_maxTimeForLineOne;			// Due to line wrapping, it's not possible to use Unity's built in scroll function, therefore line timing is being handled here and passed to the display
	
	private double m_startTimeForLineTwo;
	private float m_maxTimeForLineTwo;

	private HW_CHAT_BOX_CHANNEL m_currentChatChannel;
	/// <summary>
	/// Cap on m_theText, set to 100 in the constructor. Both AddLine overloads drop the oldest
	/// entries until the count is below this value and then append, so the list never holds more
	/// than 100 lines.
	/// </summary>
	private int m_maxTextsStored;
	
	/// <summary>
	/// While true, the floating text is blanked and the history label is kept current.
	/// setChatHistory returns at once while this is false.
	/// </summary>
	public bool m_windowShowing;
	public bool m_chatInputShowing;
	
	private GameObject m_pnlChatHistoryObject;
	
	internal UILabel m_txtClippedChat;
	internal UIPanel m_pnlClippedChatWindow;
	internal UIScrollView m_pnlClippedChatWindowScrollView;
	internal BoxCollider m_txtClippedChatBoxCollider;
	
	private UILabel m_lblFloatingText;
	private GameObject m_objFloatingTextRoot;
	private GameObject m_ChatInputObject;
	private Transform m_ChatInputObjectTransform;
	private UIWidget m_ChatInputObjectWidget;
	private UISprite m_ChatInputObjectChildSprite;
	
	private UIInput m_ChatInput;
	private const int labelInputOffset = 50;
	private UILabel m_ChatLabel;
	private GameObject m_behindChatCollider;
	
	private UISprite m_imgHudTextbox;
	
	private bool m_editingInterupted;
	/// <summary>
	/// inputValidator truncates the input to this length, and SetMaxTextLength changes it.
	/// </summary>
	private int m_maxTextLength = 1500;
	
	/// <summary>
	/// Chooses whether DidFinishEditingText reopens the entry box with the current channel prefix
	/// or hides it. It is cleared while a message waits on the unmute popup and set again by
	/// SendDelayedChatMessage.
	/// </summary>
	private bool bDisplayAfterReturn;
	/// <summary>
	/// Input value seen on the last Update. When it changes, the controller's activity time is
	/// reset, so typing counts as activity.
	/// </summary>
	private string m_lastInputString = string.Empty;
	/// <summary>
	/// Set by the native reopen path in OpenKeyboard. Update then reselects the input and restores
	/// the pending text on the next frame.
	/// </summary>
	private bool m_selectPending = false;
	
	private string m_whisperTarget = string.Empty;
	private string m_lastWhisper = string.Empty;
	
	/// <summary>
	/// Text put back into the input whenever it is selected (setPendingText) or reselected in
	/// Update. It holds the start string or the channel prefix.
	/// </summary>
	private string m_pendingTextEntry = string.Empty;
	private EventDelegate m_event;
	
	private Vector3 imgSize;
	
	private string m_defaultText = string.Empty;
	/// <summary>
	/// Strings keyed by channel number, read once in the constructor. reopenChatEntry looks them up
	/// with (int)m_currentChatChannel.
	/// </summary>
	private readonly IDictionary<int, string> m_defaultTextList;
	private bool m_bPendingNotSet = false;
	
	/// <summary>
	/// Integer division comes first, then the scaling. For example, a width of 1366 gives 273 * 4 =
	/// 1092, and 1092 * 0.66 = 720.72, which truncates to 720.
	/// </summary>
	private int m_lineWidth = (int)(Screen.width / 5 * 4 * 0.66f);
	private bool m_labelPositionSet = false;
	
	private string m_groupTextColor = "[00FF00]";
	private string m_clanTextColor = "[00B2FF]";
	private string m_globalTextColor = "[FFFF80]";
	private string m_zoneTextColor = "[FF0000]";
	private string m_whisperIncomingTextColor = "[B200FF]";
	private string m_whisperOutgoingTextColor = "[B200FF]";
	private string m_localTextColor = "[FFFF80]";
	private string m_systemTextColor = "[FFFFFF]";
	
	private bool m_profanityActive = false;
	
	/// <summary>
	/// Oldest line first, newest last. Update scans it from the end to find the newest lines, and
	/// setChatHistory walks it from the start.
	/// </summary>
	private List<CChatTextWrapper> m_theText = new List<CChatTextWrapper>();
	
	/// <summary>
	/// These flags are loaded by UpdateChatChannelPrefs and read only through IsChannelActive,
	/// where false hides that channel from every view.
	/// </summary>
	private bool m_showShouts = false;
	
	private bool m_showSystem = false;
	private bool m_showClan = false;
	private bool m_showGroup = false;
	private bool m_showWhisper = false;
	private bool m_showGeneral = false;
	
	/// <summary>
	/// Looks up its scene objects by name, so the objects named below must exist when the box is
	/// built; each GetComponent call chained on a lookup needs its object to be found.
	/// </summary>
	internal CInGameTextBox(CController controller) {
		
		m_controller = controller;
		
		stringManager = m_controller.StringManager;

		///////////////////////// Chat History Setup //////////////////////////////////////////////////////
		
		m_currentChatChannel = HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_LOCAL;
		
		m_maxTextsStored = 100;
		m_windowShowing = false;
		
		m_txtClippedChat = GameObject.Find("txtClippedChat").GetComponent<UILabel>();
		m_txtClippedChatBoxCollider = m_txtClippedChat.GetComponent<BoxCollider>();
		
		m_pnlChatHistoryObject = GameObject.Find("pnlChatHistory");
		
		m_pnlClippedChatWindow = GameObject.Find("pnlClippedChatWindow").GetComponent<UIPanel>();
		m_pnlClippedChatWindowScrollView = m_pnlClippedChatWindow.GetComponent<UIScrollView>();
		m_objFloatingTextRoot = GameObject.Find("floatingTextRoot");
		m_imgHudTextbox = GameObject.Find("imgHudTextbox").GetComponent<UISprite>();
		
		m_lblFloatingText = GameObject.Find("lblFloatingText").GetComponent<UILabel>();
		
		///////////////////////// Chat Box Setup //////////////////////////////////////////////////////
		
		m_ChatInputObject = GameObject.Find("chatInput");
		m_ChatInputObjectTransform = m_ChatInputObject.transform;
		m_ChatInputObjectWidget = m_ChatInputObject.GetComponent<UIWidget>();
		m_ChatInputObjectChildSprite = m_ChatInputObject.GetComponentInChildren<UISprite>();
		
		m_ChatInput = m_ChatInputObject.GetComponent<UIInput>();
		// Submitting the input calls CGame.Instance.chatFinish. The null check only guards the
		// subscription; later code uses m_ChatInput directly.
		m_event = new EventDelegate(CGame.Instance.chatFinish);
		m_event.target = CGame.Instance;
		
		if(m_ChatInput!=null){
			m_ChatInput.onSubmit.Add(m_event);
		}
		
		// Selecting the input restores the pending text, and deselecting it hides the entry box
		// (see ChatInputPressed).
		UIEventListener.Get(m_ChatInputObject).onSelect += ChatInputPressed;
		
		// Get Behind Chat Collider
		
		GameObject container = new GameObject();
		container.name = "behindInputCollider";
		container.transform.parent = m_pnlChatHistoryObject.transform;
		container.layer = m_pnlChatHistoryObject.layer;
		container.transform.localScale = new Vector3(1, 1, 1);
		
		UIWidget widget = container.AddComponent<UIWidget>();
		widget.depth = 0;
		widget.width = Screen.width;
		widget.height = Screen.height;
		BoxCollider boxCollider = container.AddComponent<BoxCollider>();
		boxCollider.center = new Vector3(0, 0, 10);
		boxCollider.size = new Vector3(Screen.width, Screen.height, 0);
		boxCollider.isTrigger = true;
		container.AddComponent<UIEventListener>();
		UIEventListener.Get(container).onPress += ColliderPressed;
		
		m_behindChatCollider = container;
		
		m_ChatLabel = m_ChatInputObjectTransform.Find("chatInputLabel").gameObject.GetComponent<UILabel>();
		m_ChatLabel.lineWidth = m_lineWidth;
		
		// on screen keyboard setup
		bDisplayAfterReturn = true;

		m_defaultTextList = stringManager.ReadStringIDsIntoVector("default_chat_text");
		
		// Starts hidden, which also closes the entry box and any native keyboard. The
		// setChatHistory call inside UpdateChatChannelPrefs then returns early because the window
		// is not showing.
		showChatWindow(false);
		resize();
		
		UpdateChatColors();
		UpdateChatChannelPrefs();
	}
	
	#region Methods
	
	internal int GetTextCount()
	{
		return m_theText.Count;
	}
	
	/// <summary>
	/// Rereads the channel show flags and rebuilds the history, so a newly muted channel drops out
	/// of the panel at once and out of the floating text on the next Update.
	/// </summary>
	internal void UpdateChatChannelPrefs()
	{
		m_showShouts = m_controller.GetSettings().GetDrawShouts();
		m_showSystem = m_controller.GetSettings().GetShowSystemChat();
		m_showClan = m_controller.GetSettings().GetShowClanChat();
		m_showGroup = m_controller.GetSettings().GetShowGroupChat();
		m_showWhisper = m_controller.GetSettings().GetShowWhisperChat();
		m_showGeneral = m_controller.GetSettings().GetShowGeneralChat();
		
		setChatHistory();
	}
	
	/// <summary>
	/// m_windowShowing is set first because setChatHistory does nothing while it is false. Hiding
	/// tells the HUD and closes both the entry box and the native keyboard. Showing tells the HUD,
	/// resets the history scroll position and rebuilds the history. The panel itself is toggled
	/// last.
	/// </summary>
	public void showChatWindow(bool show) 
	{
		m_windowShowing = show;
		
		if(!show)
		{
			if(CGame.GameHUD != null)
			{
				CGame.GameHUD.ChatWindowShown(false);
			}
			
			hideEntryWindow();
			closeNativeKeyboard();
		}
		else
		{
			
			if(CGame.GameHUD != null)
			{
				CGame.GameHUD.ChatWindowShown(true);
				CGame.GameHUD.m_SwitchHud.resetChatHistoryPosition(true);
			}
			
			setChatHistory();
		}

		
		m_pnlChatHistoryObject.SetActive(show);
	}
	
	public void showClippedChatWindow(bool show)
	{
		m_pnlClippedChatWindow.enabled = show;
	}
	
	public void resize() {
	}
	
	public void resizeChat() {
		
	}
	
	/// <summary>
	/// Only lines added after this call pick up the new colours, because AddLine stores the colour
	/// string inside each wrapper. Local and global both read the general chat colour.
	/// </summary>
	public void UpdateChatColors() {
		m_groupTextColor = m_controller.GetSettings().GetGroupChatColor();
		m_clanTextColor = m_controller.GetSettings().GetClanChatColor();
		m_globalTextColor = m_controller.GetSettings().GetGeneralChatColor();
		m_zoneTextColor = m_controller.GetSettings().GetShoutChatColor();
		m_whisperIncomingTextColor = m_controller.GetSettings().GetWhisperIncomingChatColor();
		m_whisperOutgoingTextColor = m_controller.GetSettings().GetWhisperOutgoingChatColor();
		m_localTextColor = m_controller.GetSettings().GetGeneralChatColor();
		m_systemTextColor = m_controller.GetSettings().GetSystemChatColor();
	}
	
	public bool getDisplayEntryBoxShowing() {
		return m_chatInputShowing;
	}
	
	/// <summary>
	/// Fills the pending text and the input, selects the input, and calls ChatInputPressed directly
	/// to restore the text and enable the background collider. It then opens a fresh keyboard
	/// (reopen false).
	/// </summary>
	public void showEntryWindow(string startString) {

		m_pendingTextEntry = startString;
		m_ChatInputObject.SetActive(true);
		m_ChatInput.value = startString;
		m_ChatLabel.lineWidth = m_lineWidth;
		
		m_chatInputShowing = true; 
		m_ChatInput.isSelected = true;
		
		ChatInputPressed(m_ChatInput.gameObject,true);
		
		m_behindChatCollider.SetActive(true);
		
		OpenKeyboard(startString,false);
	}
	
	/// <summary>
	/// The on-screen keyboard path is the same either way. On the native path, a first open hides
	/// the OS text field and attaches a new TouchScreenKeyboard. A reopen does not open a new
	/// keyboard; it sets m_selectPending so Update reselects the input next frame.
	/// </summary>
	internal void OpenKeyboard(string startString, bool reopen) {
		if(!reopen){
			if(CController.useOnScreenKeyboard){
				CController.onScreenKeyboard.bInGameChatCase = true;
				CController.onScreenKeyboard.MaxLines = 1;
				CController.onScreenKeyboard.Open(startString);
			}
			else{
				TouchScreenKeyboard.hideInput = true;
				m_ChatInput.SetKeyboard(TouchScreenKeyboard.Open(startString,TouchScreenKeyboardType.Default,false,false,false));
			}
		}
		else{
			if(CController.useOnScreenKeyboard){
				CController.onScreenKeyboard.bInGameChatCase = true;
				CController.onScreenKeyboard.MaxLines = 1;
				CController.onScreenKeyboard.Open(startString);
			}
			else{
				m_selectPending = true;
				m_ChatInput.value = startString;
			}
		}
	}
	
	/// <summary>
	/// Events from other objects are ignored.
	/// </summary>
	public void ChatInputPressed(GameObject go, bool isPressed) {
		if(go == m_ChatInputObject && isPressed)
		{
			setPendingText();
		}
		else if(go == m_ChatInputObject && !isPressed)
		{
			hideEntryWindow();
		}
	}
	
	/// <summary>
	/// When the trade UI exists, it also closes the native keyboard (if not using the on-screen
	/// one) and turns off the HUD chat toggle.
	/// </summary>
	public void ColliderPressed(GameObject go, bool isPressed) {
		if(go == m_behindChatCollider && isPressed)
		{
			if(CGame.Instance.m_UI_Trade != null)
			{
				hideEntryWindow();
				if(!CController.useOnScreenKeyboard) closeNativeKeyboard();
				CGame.GameHUD.m_SwitchHud.m_toggleChatSwitch.value = false;
			}
			else
			{
				hideEntryWindow();
			}
		}
	}
	
	private void setPendingText()
	{
		m_ChatInput.value = m_pendingTextEntry;
		m_behindChatCollider.SetActive(true);
	}
	
	/// <summary>
	/// Does nothing when no keyboard is attached, so it can be called several times in a row.
	/// </summary>
	private void closeNativeKeyboard()
	{
		if(m_ChatInput.GetKeyboard() != null)
		{
			m_ChatInput.GetKeyboard().active = false;
			m_ChatInput.SetKeyboard(null);
		}
	}
	
	public HW_CHAT_BOX_CHANNEL GetLastUsedChannel()
	{
		return m_currentChatChannel;
	}
	
	/// <summary>
	/// Sets TouchScreenKeyboard.hideInput back to false after OpenKeyboard set it true, and closes
	/// whichever keyboard mode is in use.
	/// </summary>
	public void hideEntryWindow() {
		m_ChatInputObject.SetActive(false);
		
		m_chatInputShowing = false;
		TouchScreenKeyboard.hideInput = false;
	
		m_behindChatCollider.SetActive(false);
		
		if(CController.useOnScreenKeyboard){
			CController.onScreenKeyboard.bInGameChatCase = false;
			CController.onScreenKeyboard.Close();
		}
		else{
			m_ChatInput.isSelected = false;
			closeNativeKeyboard();
		}
	}
	
	/// <summary>
	/// Runs every frame. It picks the two newest visible lines, builds the floating text, runs any
	/// deferred history rebuild and any finish request, keeps the entry box in step with the
	/// on-screen keyboard, applies a pending reselect, and records typing as activity.
	/// </summary>
	public void Update(){
		
		string text = string.Empty;
		bool profanity = m_controller.GetSettings().GetProfanityFilter();
		
		CChatTextWrapper mostRecentTimeOne = null;
		CChatTextWrapper mostRecentTimeTwo = null;
		
		// Walks from the newest line back, skipping muted channels and suppressed lines, and stops
		// as soon as two lines are found.
		for(int i=(m_theText.Count - 1); i >= 0; i--)
		{
			CChatTextWrapper chatToTest = m_theText[i];
			
			if(!IsChannelActive(chatToTest))
			{
				continue;
			}
			
			if(chatToTest.IsSuppressed())
			{
				continue;
			}
			
			if(mostRecentTimeOne == null)
			{
				mostRecentTimeOne = chatToTest;
			}
			else if(mostRecentTimeTwo == null)
			{
				mostRecentTimeTwo = chatToTest;
				break;
			}
		}

		// The older line goes on top with a newline and the newer one below, each only within its
		// timeout. For example, with the newest line at t=10, the second at t=8 and now t=13: the
		// second is 5 seconds old (not below 4) and is dropped, while the newest is 3 seconds old
		// (below 5) and is shown alone.
		if(!m_windowShowing)
		{
			if(mostRecentTimeTwo != null && m_controller.SystemcurrentTimeSeconds() - mostRecentTimeTwo.GetTimeReceived() < HW_C_IN_GAME_TEXT_BOX_LINE_2_TIME_OUT)
			{
				text = text + mostRecentTimeTwo.getProcessedText(profanity) + "\n";
			}

			if(mostRecentTimeOne != null && m_controller.SystemcurrentTimeSeconds() - mostRecentTimeOne.GetTimeReceived() < HW_C_IN_GAME_TEXT_BOX_LINE_1_TIME_OUT)
			{
				text += mostRecentTimeOne.getProcessedText(profanity);	
			}
		}
		
		if(text != string.Empty) {
			m_objFloatingTextRoot.SetActive(true);
		} else {
			m_objFloatingTextRoot.SetActive(false);
		}
		
		m_lblFloatingText.text = text;
		
		// A rebuild deferred by setChatHistory runs once Time.time has moved past the frame of the
		// last rebuild.
		if(m_historyPending && lastUpdated != Time.time)
		{
			setChatHistory();
		}
		
		// This static flag is set outside this class. It is cleared before the call so each
		// request runs DidFinishEditingText once, from Update.
		if(readyToFinish){
			
			readyToFinish = false;
			DidFinishEditingText();
			
		}		
		
		// If the on-screen keyboard's object has gone, the entry box is hidden so both stay in
		// step. This check runs every frame.
		if(CController.useOnScreenKeyboard && CController.onScreenKeyboard != null && CController.onScreenKeyboard.GetKeyboardObject() == null) {
			hideEntryWindow();
		}
		
		if(m_selectPending)
		{
			m_ChatInput.isSelected = true;
			m_ChatInput.value = m_pendingTextEntry;
			m_selectPending = false;
		}
		
		if(m_ChatInput != null && m_ChatInput.value != m_lastInputString)
		{
			m_lastInputString = m_ChatInput.value;
			m_controller.ResetLastActivityTime();
		}
	}
	
	/// <summary>
	/// Converts caret colour codes, then builds both a filtered (true) and an unfiltered (false)
	/// form of the text. The wrapper stores the unfiltered text, plus the filtered copy only when
	/// it differs, along with the colour taken from the current settings.
	/// </summary>
	internal CChatTextWrapper AddLine(string senderName, string theText, HW_CHAT_BOX_CHANNEL textChannel, int textID, bool suppress = false) {
		
		theText = EditForColours (theText);
		string filter = CUtilities.GetFilteredString (theText, true);
		string noProfanityFilter = CUtilities.GetFilteredString (theText, false);
		
		double chatTime = m_controller.SystemcurrentTimeSeconds();
		
		// The previous newest start time becomes line two's, and this line becomes line one's.
		m_startTimeForLineTwo = m_startTimeForLineOne;
		m_startTimeForLineOne = chatTime;
		
		// Clean up old text
		if(m_theText.Count >= m_maxTextsStored)
		{
			while(m_theText.Count >= m_maxTextsStored)
			{
				m_theText.RemoveAt(0);				
			}
		}
		
		CChatTextWrapper addedText = null;
		
		// to save storage cost. if nothing to filter, do not save chat string.
		if (filter == theText) {
			filter = string.Empty;
		}

		string colorString = GetColorForChannel(textChannel);
		
		addedText = new CChatTextWrapper(senderName, noProfanityFilter, textChannel, textID, chatTime, filter, m_controller.GetSettings().GetProfanityFilter(), colorString, suppress);
		
		m_theText.Add(addedText);
		setChatHistory();
		
		return addedText;
	}
	
	/// <summary>
	/// Unlike the overload above, this one leaves caret codes unconverted, has no sender, and
	/// filters once using the current profanity setting.
	/// </summary>
	internal CChatTextWrapper AddLine(string theText, HW_CHAT_BOX_CHANNEL textChannel, int textID, bool suppress) {
		
		double chatTime = m_controller.SystemcurrentTimeSeconds();
		
		m_startTimeForLineTwo = m_startTimeForLineOne;
		m_startTimeForLineOne = chatTime;
		
		// Clean up old text
		if(m_theText.Count >= m_maxTextsStored)
		{
			while(m_theText.Count >= m_maxTextsStored)
			{
				m_theText.RemoveAt(0);				
			}
		}
		
		CChatTextWrapper addedText = null;
		
		string filter = CUtilities.GetFilteredString(theText, m_controller.GetSettings().GetProfanityFilter());
		
		if(filter == theText) {
			filter = string.Empty;
		}

		string colorString = GetColorForChannel(textChannel);
		addedText = new CChatTextWrapper(string.Empty, theText, textChannel, textID, chatTime, filter, m_controller.GetSettings().GetProfanityFilter(), colorString, suppress);
		
		m_theText.Add(addedText);
		setChatHistory();
		
		return addedText;
	}

	/// <summary>
	/// Channels not listed, such as COMMAND, fall through to white converted by
	/// CUtilities.ColorToRGB.
	/// </summary>
	private string GetColorForChannel(HW_CHAT_BOX_CHANNEL textChannel) {
		
		switch(textChannel) {
			
			case HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_LOCAL:
				return m_localTextColor;
				
			case HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_GLOBAL:
				return m_globalTextColor;
				
			case HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_ZONE:
				return m_zoneTextColor;

			case HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_TEAM:
				return m_groupTextColor;
					
			case HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_GUILD:
				return m_clanTextColor;

			case HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_WHISPER_INCOMING:
				return m_whisperIncomingTextColor;

			case HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_WHISPER_OUTGOING:
				return m_whisperOutgoingTextColor;
		
			case HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM:
				return m_systemTextColor;
		}
		
		return CUtilities.ColorToRGB((Color32)Color.white);
	}
	
	/// <summary>
	/// Splits on '^' and, for each piece, takes its first character as a code. Every "^" followed
	/// by that character in the whole text is then replaced with the matching tag, and unknown
	/// codes are replaced with an empty string, which strips them. For example, "^rHi ^0you" yields
	/// the pieces "rHi " and "0you", so "^r" and "^0" become tags. RemoveEmptyEntries keeps a
	/// trailing or doubled '^' from giving an empty piece, so part[0] always exists.
	/// </summary>
	private string EditForColours(string theText) {
		
		string textToProcess = theText;
		
		int index = textToProcess.IndexOf('^');
		
		if(index >= 0) {
			
			string[] parts = theText.Split(new char[]{'^'},
                       StringSplitOptions.RemoveEmptyEntries);
			
			foreach(string part in parts) {				
				
				char current = part[0];
				
				string newColour = string.Empty;
				
				if(current == '0') {
					newColour = "[FFFFFF]";
				} else if(current == '1') {
					newColour = "[CCCCCC]";
				} else if(current == 'r') {
					newColour = "[FF0000]";
				} else if(current == 'g') {
					newColour = "[00FF00]";
				} else if(current == 'b') {
					newColour = "[00B2FF]";
				} else if(current == 'y') {
					newColour = "[FFFF80]";
				} else if(current == 'p') {
					newColour = "[B200FF]";
				} else if(current == 'o') {
					newColour = "[e87600]";
				}
				
				textToProcess = textToProcess.Replace("^" + current, newColour);
			}
		}

		return textToProcess;
	}
	
	/// <summary>
	/// Time.time stays the same within a frame, so these two fields limit the history to one
	/// rebuild per frame. When several lines arrive in one frame, the first rebuilds, later calls
	/// set m_historyPending, and Update rebuilds on a later frame.
	/// </summary>
	float lastUpdated;
	bool m_historyPending;
	internal void setChatHistory() {
		
		if(!m_windowShowing)
		{
			return;
		}
		
		if(lastUpdated == Time.time)
		{
			m_historyPending = true;
			return;
		}
		
		lastUpdated = Time.time;
		m_historyPending = false;
		
		bool profanity = m_controller.GetSettings().GetProfanityFilter();
		
		// The capacity is the last output length plus 100, so a typical rebuild after one new line
		// needs no regrowth.
		System.Text.StringBuilder processBuilder = new System.Text.StringBuilder(previousSize + 100);
		
		int appendedLines = 0;
		// Unlike Update, this loop keeps suppressed lines and only skips muted channels.
		for(int i = 0; i < m_theText.Count; i++)
		{
			CChatTextWrapper chatToTest = m_theText[i];	
			
			// Skip over inactive channels
			if(!IsChannelActive(chatToTest))
			{
				continue;
			}
			
			// Newlines go only between lines, so there is no trailing newline.
			if(appendedLines > 0)
			{
				processBuilder.AppendLine();
			}
		
			processBuilder.Append(chatToTest.getProcessedText(profanity));
			
			appendedLines ++;
		}
		
		m_txtClippedChat.text = processBuilder.ToString();
		
		previousSize = m_txtClippedChat.text.Length;
	}
	private int previousSize = 0;
	
	/// <summary>
	/// A line is hidden only when its channel has a show flag that is false. GLOBAL and COMMAND
	/// have no flag and always pass.
	/// </summary>
	private bool IsChannelActive(CChatTextWrapper chatToTest)
	{
		if(chatToTest.GetChannel() == HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_ZONE && !m_showShouts)
		{
			return false;
		}
					
		if(chatToTest.GetChannel() == HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_GUILD && !m_showClan)
		{
			return false;
		}
					
		if(chatToTest.GetChannel() == HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM && !m_showSystem)
		{
			return false;
		}
					
		if(chatToTest.GetChannel() == HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_TEAM && !m_showGroup)
		{
			return false;
		}
					
		if(chatToTest.GetChannel() == HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_LOCAL && !m_showGeneral)
		{
			return false;
		}
					
		if((chatToTest.GetChannel() == HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_WHISPER_INCOMING || chatToTest.GetChannel() == HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_WHISPER_OUTGOING) && !m_showWhisper)
		{
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// Same rules as the overload above, applied to a bare channel. DidFinishEditingText uses it to
	/// check the channel a message is about to go to.
	/// </summary>
	private bool IsChannelActive(HW_CHAT_BOX_CHANNEL channelToTest)
	{
		if(channelToTest == HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_ZONE && !m_showShouts)
		{
			return false;
		}
					
		if(channelToTest == HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_GUILD && !m_showClan)
		{
			return false;
		}
					
		if(channelToTest == HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM && !m_showSystem)
		{
			return false;
		}
					
		if(channelToTest == HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_TEAM && !m_showGroup)
		{
			return false;
		}
					
		if(channelToTest == HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_LOCAL && !m_showGeneral)
		{
			return false;
		}
					
		if((channelToTest == HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_WHISPER_INCOMING || channelToTest == HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_WHISPER_OUTGOING) && !m_showWhisper)
		{
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// reopenChatEntry builds the whisper prefix "w &lt;target&gt;, " from this value.
	/// </summary>
	public void SetWhisperTarget(string newValue)
	{
		m_whisperTarget = newValue;
	}
	
	public string GetWhisperTarget()
	{
		return m_whisperTarget;
	}
	
	public void SetLastWhisper(string newValue)
	{
		m_lastWhisper = newValue;
	}
	
	public string GetLastWhisper()
	{
		return m_lastWhisper;
	}
	
	/// <summary>
	/// At or beyond the limit, the input is cut to m_maxTextLength and '\0' is returned, so the
	/// typed character is rejected. ToLower lets an upper-case R trigger the shortcut too.
	/// </summary>
	public char inputValidator(string currentText, char nextChar) {
			
		if(currentText.Length >= m_maxTextLength) {
			m_ChatInput.value = currentText.Substring(0, m_maxTextLength);
			nextChar = '\0';
		}
		
		// Typing a space after a lone "r" expands the reply shortcut into "w <last whisperer>,
		// ", provided someone has whispered before.
		if (currentText.ToLower() == "r" && nextChar == ' ' && m_lastWhisper.Length > 0) {
			SetWhisperTarget (m_lastWhisper);
			m_ChatInput.value = "w " + m_lastWhisper + ", ";
		}
		
		return nextChar;
	}
	
	/// <summary>
	/// Static request flag that Update consumes. Setting it makes the next Update submit the
	/// current text.
	/// </summary>
	public static bool readyToFinish = false;
	
	/// <summary>
	/// Reads the text, drops empty or prefix-only input, and maps a leading "s ", "c ", "g ", "w ",
	/// "r " or "/" to a channel. m_currentChatChannel remembers that channel for the next reopen.
	/// Unprefixed text is LOCAL with numberToTrim 1. The message is sent whole, prefix included.
	/// </summary>
	public void DidFinishEditingText() {
		
		string input = GetChatText();
		
		if(input.Length == 0 || input == string.Empty)
		{
			hideEntryWindow();
			
			return;
		}
		
		string lowerText = input.ToLower();
		
		// A lone two-character prefix such as "s " just closes the entry box without sending
		// anything.
		if(input.Length == 2)
		{
			if(lowerText.Equals("s ") || lowerText.Equals("c ") || lowerText.Equals("g ") || lowerText.Equals("w ") || lowerText.Equals("r ")) 
			{
				hideEntryWindow();
				return;
			}
		}
		
		int numberToTrim = 1;

		if(!m_editingInterupted && input.Length > 0) {
			
			
			HW_CHAT_BOX_CHANNEL channel = HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_LOCAL;
			
			if(input.ToLower().StartsWith("s ")) {
				
				channel = HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_COMMAND;
				m_currentChatChannel = HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_ZONE;
				numberToTrim = 2;
			
			} else if(input.ToLower().StartsWith("c ")) {
				
				channel = HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_COMMAND;
				m_currentChatChannel = HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_GUILD;
				numberToTrim = 2;
		
			} else if(input.ToLower().StartsWith("g ")) {
				
				channel = HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_COMMAND;
				m_currentChatChannel = HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_TEAM;
				numberToTrim = 2;
				
			} else if(input.ToLower().StartsWith("w ")) {
				
				channel = HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_COMMAND;
				m_currentChatChannel = HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_WHISPER_OUTGOING;
                
				// For example, "w Bob, hi" splits into "w Bob" and "hi". The target becomes "Bob"
				// and numberToTrim becomes 2 + 2 = 4. Without ", " or without text after it, the
				// method returns before sending and before the reopen or hide step.
				string[] split = input.Split(new string[]{", "}, StringSplitOptions.None);
				if(split.Length > 1)
				{
					string targ = split[0];
					if(targ.Length > 2)
					{
						targ = targ.Substring(2);
					}
					
					SetWhisperTarget(targ);
					
					if(split[1].Length == 0)
					{
						return;
					}
					
					numberToTrim = 2 + split[1].Length;
				}
				else
				{
					return;
				}
			} else if(input.ToLower().StartsWith("r ")) {
				
				channel = HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_COMMAND;
				m_currentChatChannel = HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_WHISPER_OUTGOING;
				SetWhisperTarget(m_lastWhisper);
				
				// For example, with last whisperer "Bob", "r hello" becomes "w Bob, hello" and
				// numberToTrim is 2 + 3 = 5.
				input = "w " + m_lastWhisper + ", " + input.Substring(2);
				numberToTrim = 2 + m_lastWhisper.Length;
				
			} else if(input.StartsWith("/")) {
				channel = HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_COMMAND;
				numberToTrim = 2;
			
			} else {			// default
				m_currentChatChannel = HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_LOCAL;
			}
			
			// Only send the command if it has at least one character in
			if(input.Trim().Length >= numberToTrim) {
				
				// The trimmed input must be at least numberToTrim characters long. If the chosen
				// channel is muted, the entry box closes, the reopen is cancelled, and the message
				// is held in m_delayedChatMessage while a popup carrying the channel number offers
				// to unmute it.
				if(!IsChannelActive(m_currentChatChannel))
				{
					hideEntryWindow();
					closeNativeKeyboard();
					SetDisplayAfterReturn(false);
					m_delayedChatMessage = input;
					m_controller.AddConfirmPopup(string.Empty, PopupDataContainer.POPUP_TYPE.POPUP_UNMUTE_CHANNEL_SEND_MESSAGE, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, -1, 0, (int)m_currentChatChannel);
				}
				else
				{
					// Prefixed input goes out on COMMAND and plain input on LOCAL, together with
					// the player's name.
					m_controller.m_networkManager.sendChatMessage(input, channel, CGame.Instance.GetPlayer().CharacterData.GetName());	
				}
			}
		}
		
		// Reopening puts the current channel's prefix back, so the next message goes to the same
		// channel.
		if(bDisplayAfterReturn){
			reopenChatEntry();
		}
		else{
			Input.GetKeyUp(KeyCode.Return);
			hideEntryWindow();
		}
	}
	
	internal void SetDisplayAfterReturn(bool value)
	{
		bDisplayAfterReturn = value;
	}
	
	/// <summary>
	/// Reads from the on-screen keyboard when it is in use, otherwise from the NGUI input.
	/// </summary>
	private string GetChatText()
	{
		if(CController.useOnScreenKeyboard){
			return CController.onScreenKeyboard.GetText();
		} else{
			return m_ChatInput.value;
		}
	}

	/// <summary>
	/// ZONE, whisper, GUILD and TEAM get their prefix, and any other channel starts blank. The
	/// default text is looked up by channel number, with the whisper target appended for whispers.
	/// The native keyboard is closed before OpenKeyboard runs in reopen mode.
	/// </summary>
	public void reopenChatEntry() {
		
		string channel = string.Empty;
		
		// set prefix from current channel
		if(m_currentChatChannel == HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_ZONE) {
			channel = "s ";
		} else if(m_currentChatChannel == HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_WHISPER_OUTGOING) {
			channel = "w " + m_whisperTarget + ", ";
		} else if(m_currentChatChannel == HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_GUILD) {
			channel = "c ";
		} else if(m_currentChatChannel == HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_TEAM) {
			channel = "g ";
		}
		
		m_defaultText = stringManager.GetStringForID(m_defaultTextList, (int)m_currentChatChannel);
		
		if(m_currentChatChannel == HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_WHISPER_OUTGOING) {
			m_defaultText = m_defaultText + " " + m_whisperTarget;
		}
		
		m_ChatInputObject.SetActive(true);
		
		// set active channel
		m_ChatInput.value = channel;
		m_ChatLabel.lineWidth = m_lineWidth;
		m_chatInputShowing = true;
		
		m_pendingTextEntry = channel;
		
		closeNativeKeyboard();
		OpenKeyboard (channel,true);
	}
	
	internal void SetMaxTextLength(int newVal) {
		m_maxTextLength = newVal;
	}
	
	private string m_delayedChatMessage;
	
	/// <summary>
	/// Restores reopen-after-return, then sends the message held by DidFinishEditingText on the
	/// COMMAND channel.
	/// </summary>
	public void SendDelayedChatMessage(int chatChannel) {
		
		SetDisplayAfterReturn(true);
		m_controller.m_networkManager.sendChatMessage(m_delayedChatMessage, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_COMMAND, CGame.Instance.GetPlayer().CharacterData.GetName());
	}
	
	/// <summary>
	/// Sizes the collider to the label and centres it at half the label's width and height. For
	/// example, a 400x200 label gives a centre of (200,100,0) and a size of (400,200,0).
	/// </summary>
	internal void RefreshChatBoxCollider()
	{
		m_txtClippedChatBoxCollider.center = new Vector3((float)m_txtClippedChat.width / 2, (float)m_txtClippedChat.height / 2, 0);
		m_txtClippedChatBoxCollider.size = new Vector3((float)m_txtClippedChat.width, (float)m_txtClippedChat.height, 0);
	}
	
	#endregion
}
