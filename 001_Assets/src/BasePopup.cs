using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Defines a class which stores all the data required to make a popup and the actual object representing it.
/// </summary>
internal class BasePopup : MonoBehaviour, IButtonHandler {

	#region PRIVATE MEMBERS

	// Text storage.
	private string m_title = string.Empty;
	private string m_main = string.Empty;
	/// <summary>
	/// Not read anywhere in this class.
	/// </summary>
	private const float TEXT_SCALER_VALUE = 0.666f;
	
	private GameObject m_btnOK;
	private GameObject m_btnCancel;
	private GameObject m_btnClose;
	
	private UILabel m_lblPopupText;
	private UILabel m_lblTitle;
	private UIScrollView m_pnlTextPanel;
	private UIDragScrollView m_textDragContents;

	private UIScrollBar m_scrollbar;
	private UISprite m_imgPopupBack;

	private BoxCollider m_boxCollider;
	private BoxCollider m_textCollider;

	private bool m_confirmOnly;
	/// <summary>
	/// Seconds before the popup marks itself for destruction; zero or less means it never times
	/// out.
	/// </summary>
	private double m_timeToLive;
	/// <summary>
	/// Measured on the Lidgren NetTime clock, so any value set through StartTime must use the same
	/// clock.
	/// </summary>
	private double m_startTime;
	private bool m_readyToBeDestroyed;

	private UIEventListener.VoidDelegate m_okCallBack;
	private UIEventListener.VoidDelegate m_cancelCallBack;
	private UIEventListener.VoidDelegate m_closeCallBack;

	private bool m_contentsSet;
	/// <summary>
	/// Modal popups stretch their collider over the whole screen to catch input meant for anything
	/// behind them.
	/// </summary>
	private bool m_modal;

	/// <summary>
	/// Default-constructed, so it holds the large defaults: 300 background and 178 text box height.
	/// </summary>
	private PopupSizeContainer m_largeSize;
	private PopupSizeContainer m_mediumSize;

	#endregion

	#region INTERFACES

	/// <value>
	/// Use this function to set a callback for when clicking OK. If not somewhere above
	/// the popup needs to be destroyed (by setting ReadyForDespawn) for it to despawn.
	/// </value>
	internal UIEventListener.VoidDelegate OkCallBack
	{
		set { m_okCallBack = value; }
		get { return m_okCallBack; }
	}

	/// <value>
	/// Use this function to set a callback for when clicking Cancel. If not somewhere above
	/// the popup needs to be destroyed (by setting ReadyForDespawn) for it to despawn.
	/// </value>
	internal UIEventListener.VoidDelegate CancelCallBack
	{
		set { m_cancelCallBack = value; }
		get { return m_cancelCallBack; }
	}

	/// <value>
	/// Use this function to set a callback for when clicking Close. If not somewhere above
	/// the popup needs to be destroyed (by setting ReadyForDespawn) for it to despawn.
	/// </value>
	internal UIEventListener.VoidDelegate CloseCallBack
	{
		set { m_closeCallBack = value; }
		get { return m_closeCallBack; }
	}

	/// <value>
	/// If this key is set to true the popup knows it can destroy itself.
	/// </value>
	internal bool ReadyToBeDestroyed
	{
		set { m_readyToBeDestroyed = value; }
		get { return m_readyToBeDestroyed; }
	}

	/// <value>
	/// Use this to specify a custom start time if you have started it later than when you
	/// created it. This is required if you use the timing out of the alerts, otherwise
	/// leave it.
	/// </value>
	internal double StartTime
	{
		set { m_startTime = value; }
	}

	#endregion

	#region STANDARD CALLBACKS

	/// <summary>
	/// Function called at the end of the frame when BasePopUp is created..
	/// </summary>
	private void Start()
	{
		Transform tran = gameObject.transform.FindChild("btnOk");
		m_btnOK = CUtilities.RecursiveFind(gameObject, "btnOk");
		m_btnCancel = CUtilities.RecursiveFind(gameObject, "btnCancel");
		m_btnClose = CUtilities.RecursiveFind(gameObject, "btnClose");
		
		GameObject tempObject;
		tempObject = CUtilities.RecursiveFind(gameObject, "lblTitle");
		if (tempObject != null)
		{
			m_lblTitle = tempObject.GetComponent<UILabel>();
		}
		
		tempObject = CUtilities.RecursiveFind(gameObject, "lblPopupText");
		if (tempObject != null)
		{
			m_lblPopupText = tempObject.GetComponent<UILabel>();
			m_textDragContents = tempObject.GetComponent<UIDragScrollView>();
		}
		
		tempObject = CUtilities.RecursiveFind(gameObject, "pnlTextPanel");
		if (tempObject != null)
		{
			m_pnlTextPanel = tempObject.GetComponent<UIScrollView>();
		}
		// Assumes the prefab has pnlTextPanel; without it this line throws.
		m_pnlTextPanel.onDragFinished = FinishedDragging;
		
		tempObject = CUtilities.RecursiveFind(gameObject, "scrollText");
		if (tempObject != null)
		{
			m_scrollbar = tempObject.GetComponent<UIScrollBar>();
		}
			
		tempObject = CUtilities.RecursiveFind(gameObject, "imgPopupBack");
		if (tempObject != null)
		{
			m_imgPopupBack = tempObject.GetComponent<UISprite>();
		}

		m_boxCollider = gameObject.GetComponent<BoxCollider>();
		UIEventListener.Get(m_boxCollider.gameObject).onDrag += this.Drag;

		// Assumes lblPopupText carries a UIDragScrollView with a BoxCollider; otherwise Start
		// throws here.
		m_textCollider = m_textDragContents.gameObject.GetComponent<BoxCollider>();
		
		// The text collider is turned off so drags are received by the popup's own collider and
		// routed through Drag.
		m_textCollider.enabled = false;

		if (m_confirmOnly)
		{
			CUtilities.SetActiveRecursively(m_btnOK, false);
			CUtilities.SetActiveRecursively(m_btnCancel, false);
			CUtilities.SetActiveRecursively(m_btnClose, true);
		}
		else
		{
			CUtilities.SetActiveRecursively(m_btnOK, true);
			CUtilities.SetActiveRecursively(m_btnCancel, true);
			CUtilities.SetActiveRecursively(m_btnClose, false);
		}
		
		// SetUp usually runs before Start, when child references are still null, so the text
		// layout is repeated here once they are found.
		if (m_contentsSet)
		{
			SetUpForText();
		}
		
		CUtilities.SetUpButtonManager(this);
		
		CController.resizeObject(gameObject);
	}

	/// <summary>
	/// Function called once a frame.
	/// </summary>
	private void Update()
	{
		// Only flags the popup; AlertManager or another owner does the destroying when it sees the
		// flag.
		if (m_timeToLive > 0 && m_startTime + m_timeToLive < Lidgren.Network.NetTime.Now)
		{
			m_readyToBeDestroyed = true;
		}
		
	}
	#endregion

	#region PRIVATE FUNCTIONS
	/// <summary>
	/// Initial setup for the popup (Called by the BasePopupContainer in Start).
	/// </summary>
	/// <param name="timeToLive">Length of time before destroying it.</param>
	/// <param name="confirmOnly">If set shows the "ok only" otherwise shows "ok" and "cancel".</param>
	/// <param name="title">Title for the popup.</param>
	/// <param name="mainText">Then main text for the popup.</param>
	internal void SetUp(double timeToLive, bool confirmOnly, bool modal,
		string title, string mainText)
	{
		m_modal = modal;
		m_largeSize = new PopupSizeContainer();
		// Medium layout: background 150, text box 55, with its own scrollbar, title and button
		// offsets.
		m_mediumSize = new PopupSizeContainer(150, 55, 0.0f, 0.2f, -0.23f, 0.23f);
		m_startTime = Lidgren.Network.NetTime.Now;
		m_timeToLive = timeToLive;
		m_confirmOnly = confirmOnly;
		
		m_title = title;
		m_main = mainText;
		m_contentsSet = true;
		
		// Set up the buttons if they exist.
		if (m_btnOK != null && m_btnClose != null && m_btnCancel != null)
		{
			if (m_confirmOnly)
			{
				CUtilities.SetActiveRecursively(m_btnOK, false);
				CUtilities.SetActiveRecursively(m_btnCancel, false);
				CUtilities.SetActiveRecursively(m_btnClose, true);
			}
			else
			{
				CUtilities.SetActiveRecursively(m_btnOK, true);
				CUtilities.SetActiveRecursively(m_btnCancel, true);
				CUtilities.SetActiveRecursively(m_btnClose, false);
			}
		}
		
		SetUpForText();
	}

	/// <summary>
	/// Applies an alteration to the background, scroll bar, text boxes etc. based on
	/// the new size container.
	/// </summary>
	/// <param name='newSize'>Size container containing the changes to be applied.</param>
	private void ApplySizeChange(PopupSizeContainer newSize)
	{
		// Change the button alignment.
		if (m_btnClose != null && m_btnCancel != null && m_btnOK != null)
		{
			UIAnchor buttonAnchor = m_btnOK.GetComponent<UIAnchor>();
			buttonAnchor.relativeOffset.y = newSize.ButtonOffsetY;
			buttonAnchor = m_btnCancel.GetComponent<UIAnchor>();
			buttonAnchor.relativeOffset.y = newSize.ButtonOffsetY;
			buttonAnchor = m_btnClose.GetComponent<UIAnchor>();
			buttonAnchor.relativeOffset.y = newSize.ButtonOffsetY;
		}

		if (m_lblTitle != null && m_textDragContents != null && m_scrollbar != null)
		{
			UIAnchor scrollbarAnchor = m_lblTitle.GetComponent<UIAnchor>();
			scrollbarAnchor.relativeOffset.y = newSize.TitleOffsetY;

			// Change the size of the scrolling container.
			Vector4 rectDimensions = m_textDragContents.scrollView.panel.baseClipRegion;
			rectDimensions.w = newSize.TextboxHeight;
			m_textDragContents.scrollView.panel.baseClipRegion = rectDimensions;

			// Change the size of the scroll bar element.
			Vector3 scrollbarScale = m_scrollbar.backgroundWidget.transform.localScale;
			scrollbarScale.y = newSize.TextboxHeight;
			// Heights are truncated to whole pixels, so 55.9 becomes 55.
			m_scrollbar.backgroundWidget.height = (int)scrollbarScale.y;
			m_scrollbar.foregroundWidget.height = (int)scrollbarScale.y;

			// Change the positioning of the scrollbar.
			scrollbarAnchor = m_scrollbar.GetComponent<UIAnchor>();
			scrollbarAnchor.relativeOffset.y = newSize.ScrollbarOffsetY;
		}
		
		// Change the box size for the background image
		if (m_imgPopupBack != null)
		{
			Vector2 boxScale = m_imgPopupBack.transform.localScale;
			boxScale.y = newSize.BackgroundHeight;
			// The localScale copy is never written back; only the widget height changes the
			// sprite.
			m_imgPopupBack.height = (int)newSize.BackgroundHeight;
		}
	}

	/// Called when dragging stops.
	private void FinishedDragging()
	{
	}

	private void FinishedDragging2()
	{
		SpringPanel springPanelToUse = m_pnlTextPanel.GetComponent<SpringPanel>();
		Vector3 vecToUse = m_pnlTextPanel.transform.localPosition;

		// Predicts where momentum would carry the panel after dampening at strength 9; not called
		// from anywhere in this class.
		Vector3 SpringEndPos = DistanceAfterDampen(m_pnlTextPanel.currentMomentum, 9.0f);
		
		Vector3 SpringEndPosLocal = m_pnlTextPanel.transform.InverseTransformPoint(SpringEndPos);
		Vector3 SpringEndPosLocal2 = m_pnlTextPanel.transform.InverseTransformPoint(Vector3.zero);
		
		Vector3 Dist = SpringEndPosLocal - SpringEndPosLocal2;

		Vector3 NewSpringEndPos = vecToUse + Dist ;
		
		Vector3 EndPointGlobal =
			m_pnlTextPanel.transform.TransformPoint((NewSpringEndPos));
			
		Vector3 textLocalStartPoint = m_textDragContents.transform.InverseTransformPoint(EndPointGlobal);
		Vector3 boxLocalStartPoint = m_textCollider.transform.InverseTransformPoint(EndPointGlobal);
		
		Vector3 boxStart = boxLocalStartPoint;
		

		Vector3 testPos = m_textCollider.transform.localPosition;

		Vector2 visableSize = m_lblPopupText.relativeSize;
		visableSize *= (float)(0.5f);
		testPos.Scale(new Vector3(1.0f / m_textDragContents.transform.localScale.x, 1.0f / m_textDragContents.transform.localScale.y, 1.0f / m_textDragContents.transform.localScale.z));
		Vector3 boxSize = m_textCollider.size;
		testPos = testPos + (boxSize * 0.5f);
		Vector3 visablePoint = new Vector3((float)visableSize.x, (float)visableSize.y, 0);
		
		boxStart += testPos;

		boxStart = visablePoint - boxStart;
		
		boxSize.y = -boxSize.y;
		
		boxStart -= (boxSize * 0.5f);
		
		boxStart.z = m_textCollider.center.z;
		
		m_textCollider.center = boxStart;

		CUtilities.logDebug("textLocalStartPoint = " + longVectorToString(textLocalStartPoint));
		CUtilities.logDebug("boxLocalStartPoint = " + longVectorToString(boxLocalStartPoint));
		CUtilities.logDebug("endGlobalPoint =" + longVectorToString(EndPointGlobal));
		CUtilities.logDebug("endLocalPos =" + longVectorToString(NewSpringEndPos));
		CUtilities.logDebug("testPos =" + longVectorToString(testPos));
		CUtilities.logDebug("boxSize =" + longVectorToString(boxSize));
		CUtilities.logDebug("visableSize =" + longVectorToString(visableSize));
		
		CUtilities.logDebug("Text FinishedDragging boxStartPoint:" + longVectorToString(boxStart) + "m_textDragContents localScale:" + m_textDragContents.transform.localScale.ToString());	
	}

	private string longVectorToString(Vector3 vecToUse)
	{
		return "(" + vecToUse.x + "," + vecToUse.y + "," + vecToUse.z + ")";
	}

	private Vector3 DistanceAfterDampen(Vector3 velocity, float strength)
	{
		// Strength 9 gives a factor of 0.991 per step, so velocity decays by under 1% each
		// iteration.
		float adjustedStrength = 1.0f - strength * 0.001f;

		Vector3 distance = Vector3.zero;
		
		// Stops once speed falls below 0.0001 or after 100000 steps, whichever comes first, so a
		// large velocity cannot loop forever.
		for (int i = 0; velocity.magnitude > 0.0001f && i < 100000; ++i)
		{
			distance += velocity * 0.06f;
			velocity *= adjustedStrength;
		}
		
		return distance;
	}

	#endregion
	public GameObject ButtonContainingObject
	{
		get
		{
			return gameObject;
		}
	}
	
	public void TestOk(GameObject button)
	{
	}
	
	/// <summary>
	/// Every button marks the popup for destruction after its callback, so a callback cannot keep
	/// it open.
	/// </summary>
	public void ButtonPressed(GameObject button)
	{		
		if (button == m_btnCancel)
		{
			if (m_cancelCallBack != null)
			{
				m_cancelCallBack(button);
			}
			m_readyToBeDestroyed = true;
		} 
		else if (button == m_btnClose)
		{
			if (m_closeCallBack != null)
			{
				m_closeCallBack(button);
			}
			
			m_readyToBeDestroyed = true;
		} 
		else if (button == m_btnOK)
		{
			if (m_okCallBack != null)
			{
				m_okCallBack(button);
			} 
			else 
			{
			}
			
			m_readyToBeDestroyed = true;
		}
	}
	
	/// Called when the object is dragged.
	private void Drag (GameObject go, Vector2 dragamount)
	{
		// Horizontal movement is dropped so the text only scrolls vertically; 0.002 shrinks
		// pointer pixels to the scroll scale.
		dragamount.x = 0;
		ManualDrag(m_textDragContents.scrollView, dragamount * 0.002f);
	}


	/// <summary>
	/// Drags the panel using the specified delta. Adjusted by the panel's transform's scale.
	/// </summary>
	public void ManualDrag (UIScrollView draggingPanel, Vector2 delta)
	{
		// A clip size of zero counts as fitting, so an unclipped panel with disableDragIfFits set
		// never drags.
		if (draggingPanel.bounds.size.y < draggingPanel.panel.clipRange.w
		          			|| draggingPanel.panel.clipRange.w == 0)
		{   
			if (draggingPanel.bounds.size.x < draggingPanel.panel.clipRange.z
			          			|| draggingPanel.panel.clipRange.z == 0)
			{        
				if (draggingPanel.disableDragIfFits)
				{
					return;
				}   	
			}
		}
		        	
        if (draggingPanel.enabled && NGUITools.GetActive(draggingPanel.gameObject))
		{
			float zero = 0f;
			Vector3 moveVector = delta;
			if (moveVector.x != zero || moveVector.y != zero)
			{
				// Uses this popup's transform, not the dragged panel's, to go to and from local
				// space.
				moveVector = transform.InverseTransformDirection(moveVector);
				moveVector.Scale(CUtilities.draggableScale(draggingPanel));
				moveVector = transform.TransformDirection(moveVector);
			}
			
			Vector3 curMom = draggingPanel.currentMomentum;
			// Pull against the spring.
			if ((moveVector.y < 0 && curMom.y > 0)
				|| (moveVector.y > 0 && curMom.y < 0))
			{
				curMom = new Vector3(0, 0, 0);
				draggingPanel.DisableSpring();
				draggingPanel.RestrictWithinBounds(true);
			}
			
			draggingPanel.currentMomentum = curMom;
			draggingPanel.currentMomentum = 
				Vector3.Lerp(
					curMom,
					curMom + moveVector * (0.01f * draggingPanel.momentumAmount), 0.67f);
			draggingPanel.MoveAbsolute(moveVector);

			if (draggingPanel.restrictWithinPanel
				&& draggingPanel.panel.clipping != UIDrawCall.Clipping.None
				&& draggingPanel.dragEffect != UIScrollView.DragEffect.MomentumAndSpring)
			{
				draggingPanel.RestrictWithinBounds(true);
			}
		}
	}

	private void SetUpForText()
	{
		// Uses the non-short-circuit & here, so both label checks always run; the result is the
		// same as &&.
		if (m_lblTitle != null & m_lblPopupText != null && m_contentsSet)
		{
			m_lblPopupText.text = m_main;
			m_lblTitle.text = m_title;

			// CalculateTextSize and CalculatePrintedSize below measure with NGUIText's shared font
			// state, so it must be set first.
			NGUIText.bitmapFont = m_lblPopupText.bitmapFont;
			float maxScrollWidth = m_lblPopupText.width;
			Vector2 trueTextSize = CalculateTextSize(m_main, maxScrollWidth);
			
			Vector2 charSize = NGUIText.CalculatePrintedSize("H");
			// The printed height from the label replaces the estimate; half a line of height is
			// added as padding.
			trueTextSize.y = m_lblPopupText.printedSize.y;
			trueTextSize.y += charSize.y / 2.0f;
			
			m_lblPopupText.height = (int)m_lblPopupText.printedSize.y;
			m_lblPopupText.width = (int)m_lblPopupText.printedSize.x;

			// Set the default as the large.
			float textBoxHeight = m_largeSize.TextboxHeight;

			// Background is text height plus 122 for the title and buttons; e.g. 40 high text
			// gives a 162 background.
			PopupSizeContainer sizeToUse
				= new PopupSizeContainer(
					trueTextSize.y + 122.0f, 
					trueTextSize.y, 0, 0, 0, 0);
			
			// It fits in the small text box!
			if (trueTextSize.y < m_largeSize.TextboxHeight)
			{
				ApplySizeChange(sizeToUse);
				textBoxHeight = trueTextSize.y;
			}
			
			m_pnlTextPanel.ResetPosition();
			// For text smaller than invervals of the larger text box then we centre the text for better looks on the text box.
			if (trueTextSize.y < textBoxHeight)
			{
				// Centres short text: 40 high in a 100 box gives an offset of 30, a move of 0.3 of
				// the box.
				float offsetDifference = (textBoxHeight - trueTextSize.y) / 2;
				float moveAmount =  offsetDifference / textBoxHeight; // Of 1
				m_pnlTextPanel.relativePositionOnReset = new Vector2(0.0f, moveAmount);
				m_pnlTextPanel.ResetPosition();
			}
			
			FinishedDragging();
			
			// I am a modal popup!
			if (m_modal == true)
			{
				Vector3 boxColliderSize = m_boxCollider.size;
				// 5000 by 5000 is wide enough to cover the screen so clicks outside the popup are
				// absorbed.
				boxColliderSize.y = 5000;
				boxColliderSize.x = 5000;
				m_boxCollider.size = boxColliderSize;
			} 
			else 
			{
				Vector3 boxColliderSize = m_boxCollider.size;
				boxColliderSize.y = m_imgPopupBack.height;
				boxColliderSize.x = m_imgPopupBack.width;
				m_boxCollider.size = boxColliderSize;
			}
			
			int titleSpacingAmount = 25;						
			
			// Compensate for no title.
			if (m_title == string.Empty && trueTextSize.y <= textBoxHeight)
			{
				trueTextSize.y -= titleSpacingAmount;				
					
				Vector3 newPos = m_pnlTextPanel.transform.localPosition;
				newPos.y
					= m_pnlTextPanel.transform.localPosition.y
					+ titleSpacingAmount;

				m_pnlTextPanel.transform.localPosition = newPos; 				
			}
		}
	}
	
	/// Returns the size of the specified string.
	private Vector2 CalculateTextSize (string text, float maxLineWidth)
	{
		// Splits only on spaces, so words holding a newline are broken up further below and the
		// pieces re-inserted after this word.
		string[] words = text.Split(new char[] { ' ' });
		
		List<string> sizedWorded = new List<string>(words);
		
		Vector2 sizeToUse = NGUIText.CalculatePrintedSize(" ");
		float trueNewLineAmount = sizeToUse.y;
		
		float currentCharWidth = 0;
		float biggestLineHeight = 0;
		string newLine = "\n";
		for (int i = 0; i < sizedWorded.Count; ++i)
		{
			string stringbeingChecked = sizedWorded[i];
			
			if (i > 0 && currentCharWidth > 0 && stringbeingChecked != newLine)
			{
				stringbeingChecked = " " + stringbeingChecked;
			}
			
			Vector2 sizeOfSubString = NGUIText.CalculatePrintedSize(stringbeingChecked);
			
			int indexOfNewLine = stringbeingChecked.IndexOf(newLine); 
			if (indexOfNewLine >= 0)
			{
				int index = i;
				
				string[] subStringParts = stringbeingChecked.Split(new char[] { '\n' });
				string firstPart = string.Empty;

				// A bare newline counts as one line break and resets the width.
				if (stringbeingChecked == newLine)
				{
					subStringParts = new string[0];
					// Line counts are whole lines; the final height is line height times the count
					// plus one.
					biggestLineHeight += 1;
					currentCharWidth = 0;
				}
				
				for (int b = 0; b < subStringParts.Length; ++b)
				{
					string currentSubPart = subStringParts[b];					
					
					if (currentSubPart.Length == 0 || currentSubPart == " ")
					{
						if (firstPart == string.Empty)
						{							
							biggestLineHeight += 1;
							currentCharWidth = 0;
						}
						else
						{
							index += 1;						
							if (index < sizedWorded.Count)
							{
								sizedWorded.Insert(index, newLine);
							}
							else
							{
								sizedWorded.Add(newLine);
							}						
						}						
					} 
					else if (firstPart == string.Empty)
					{
						firstPart = currentSubPart;
						stringbeingChecked = currentSubPart;																												
						sizeOfSubString = NGUIText.CalculatePrintedSize(stringbeingChecked);
					}
					else
					{
						index += 1;
						if (index < sizedWorded.Count)
						{
							sizedWorded.Insert(index, newLine + currentSubPart);
						}
						else
						{
							sizedWorded.Add(newLine + currentSubPart);
						}
							
					}
					
				}
			}
			
			// A word that would reach the max width starts a new line; its width is taken without
			// spaces.
			if (currentCharWidth + sizeOfSubString.x < maxLineWidth)
			{
				currentCharWidth += sizeOfSubString.x;
			}
			else
			{
				biggestLineHeight += 1;
				stringbeingChecked = stringbeingChecked.Replace(" ", string.Empty);
				sizeOfSubString = NGUIText.CalculatePrintedSize(stringbeingChecked);
				currentCharWidth = sizeOfSubString.x;
			}
		}
		
		sizeToUse.y = trueNewLineAmount * (biggestLineHeight + 1);
		sizeToUse.x = maxLineWidth;
		// Divided by the UI scaling so the height is in the same units as the label sizes.
		sizeToUse.y = sizeToUse.y / CController.m_uiScaling;
		
		return sizeToUse;
	}
}
