/*
 * Acts as the root "<body>" container of an XML-described UI page or popup. SetUpGameObject builds
 * a three-level object tree: a base object at the screen's top-left corner, a position container
 * holding a clipping panel and a vertical scroll view, and a content object that the children draw
 * into. PrepareForDraw then lays out the children, sizes the container from UI_WIDTH/UI_HEIGHT
 * scaled by CController.m_uiScaling, aligns it on screen, clips it, and adds optional backgrounds.
 * When the content fits, it drops the scroll view; when it does not and both scroll parts are set,
 * it builds a scroll bar. Fonts are cached in a list, and image names are gathered for SetUpAtlas.
 * TakeAction runs '|'-separated popup actions against the controller's network manager and popup
 * container. SetUpGameObject must run before PrepareForDraw, SetUpAtlas and FinaliseClips, because
 * they use the objects it creates.
 */
namespace XML_containers {

using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Engine.Enums;
using UnityEngine;
using HTMLEngine;
using HTMLEngine.Core;

using Vector4 = UnityEngine.Vector4;

internal class CXML_Container : CI_XML_DrawableContentOwner {
#region Protected Members
	/// <summary>
	/// Child of the base container that carries the contents panel and the scroll view. Padding in
	/// PrepareForDraw and alignment in JustifyContents move it.
	/// </summary>
	protected UnityEngine.GameObject m_positionContainer;
	/// <summary>
	/// Root object of this container, placed at (-Screen.width/2, Screen.height/2, -50) so that
	/// local (0,0) is the screen's top-left corner. The backgrounds and the scroll bar are parented
	/// here, and Destroy removes it.
	/// </summary>
	protected UnityEngine.GameObject m_baseContainer;
#endregion

#region Private Members

#region A.
	private string m_atlasName = string.Empty;
	/// <summary>
	/// Names the game state that a container belongs to. StillInActiveType checks it and
	/// GetActiveTypeForStr parses it; XAT_NONE matches every state.
	/// </summary>
	internal enum XML_ACTIVE_TYPE {
		XAT_NONE,
		XAT_IN_GAME,
		XAT_CHAR_SELECT,
		XAT_CHAR_CREATE,
		XAT_CONNECTED,
		XAT_DISCONNECTED,
	};
	
	/// <summary>
	/// Action kinds that GetActionTypeForStr parses from text and TakeAction carries out.
	/// </summary>
	internal enum XML_POPUP_ACTIONS {
		XPA_NONE,
		XPA_CLOSE_AND_SEND,
		XPA_SEND,
		XPA_WEB_LINK,
		XPA_CLOSE_AND_WEB_LINK,
		XPA_CLOSE,
		XPA_CLOSE_AND_SEND_AND_WEB_LINK,
		XPA_YES_GOTO_RATED,
		XPA_NO_GOTO_EMAIL,
	};

#endregion

#region B .
	
#endregion
#region C.
	private XML_ACTIVE_TYPE m_activeType;
	/// <summary>
	/// Source of the network manager, the controller state and the popup container that
	/// StillInActiveType and TakeAction use.
	/// </summary>
	private CController m_controller;

#endregion
#region D.
	internal List<UnityEngine.GameObject> m_objectsNeedingCollider	= new List<UnityEngine.GameObject>();
#endregion
#region E.
#endregion
#region F.
#endregion

#region G.
	
#endregion

#region H.
	
#endregion

#region I.
	/// <summary>
	/// Distinct image names, kept in insertion order, that SetUpAtlas hands to the atlas manager.
	/// </summary>
	private List<string> m_imageFiles = new List<string>();
#endregion

#region J.
#endregion

#region H.
	private List<CXML_Link> m_links = new List<CXML_Link>();
#endregion

#region I.
#endregion

#region J.
#endregion
	
#region L.
	
#endregion

#region M.
	
	/// <summary>
	/// Scroll parts registered by ID for lookup through GetScrollerForID and
	/// GetScrollerBackgroundForID. These are separate from m_scroller and m_scrollBack, which are
	/// the parts actually drawn.
	/// </summary>
	private List<CXML_ScrollBackground> m_scrollBackgrounds	= new List<CXML_ScrollBackground>();
	private List<CXML_Scroller> m_scrollers					= new List<CXML_Scroller>();
#endregion

#region N.
#endregion

#region O.
	/// <summary>
	/// Builds atlases from m_imageFiles in SetUpAtlas. CleanUp sets it to null, so SetUpAtlas and
	/// GetAtlasForStrite belong before CleanUp.
	/// </summary>
	private Texture2DAtlasManager m_atlasManager = new Texture2DAtlasManager();

#endregion

#region P.
#endregion

#region Q.

#endregion

#region R.

#endregion
#region S.
	/// <summary>
	/// When AddAtlas loads an atlas, it replaces the generated ones: SetUpAtlas returns early and
	/// GetAtlasForStrite returns this atlas for every name.
	/// </summary>
	private UIAtlas m_atlas;
	/// <summary>
	/// When true, PrepareBackground sizes the background in unscaled UI units and scales its object
	/// by m_uiScaling, instead of scaling the sizes themselves.
	/// </summary>
	private bool m_scaleUpBackground;
#endregion
#region T.
#endregion
	
#region U.

#endregion
#region V.
#endregion
#region W.
#endregion
#region X.
#endregion
#region Y.
#endregion
#region Z.
	private HtFont m_defaultFont;
#endregion
#endregion

#region Private Members
#region A.
#endregion
#region B.
#endregion

#region C.
	/// <summary>
	/// Starts at -1. TakeAction passes it to SendOptionSelected and to ClosePopup when this
	/// container is not the active popup's contents.
	/// </summary>
	private int m_popupID;
	private bool m_active;
	/// <summary>
	/// Read only when SetUpGameObject first creates the base object, so it must be set before that
	/// call for the fullscreen collider to exist.
	/// </summary>
	private bool m_blocksBackground;
	/// <summary>
	/// Read only when SetUpGameObject creates the content object, which is the only place OnClick
	/// is hooked up.
	/// </summary>
	private bool m_shouldHaveCloseButton;
	private UnityEngine.GameObject m_btnClose;
	/// <summary>
	/// Image names for the framed and the full-screen backgrounds. An empty or null name means that
	/// background is skipped.
	/// </summary>
	private string m_strBackground			= string.Empty;
	private string m_strFullBackground		= string.Empty;
#endregion
#region D.
	/// <summary>
	/// The scroll bar is built only when both of these are set. The width of either is also taken
	/// off the layout width.
	/// </summary>
	private CXML_ScrollBackground m_scrollerBack;
	private CXML_Scroller m_scroller;
#endregion

#region E.
	/// <summary>
	/// Holds the container height in unscaled UI units. It starts at UI_HEIGHT, PrepareForDraw sets
	/// it to totalHeight / m_uiScaling, and it sizes the scroll bar's track.
	/// </summary>
	private int eo;
#endregion

#region F.
#endregion

#region G.
#endregion

#region H.
	/// <summary>
	/// When true, PrepareForDraw and PrepareBackground shrink the height to fit the content instead
	/// of keeping the full UI height.
	/// </summary>
	private bool m_autoScaleY;
#endregion
	
#region I.

#endregion
	
#region J.
#endregion

#region K.
#endregion

#region L.

#endregion
	
#region M.
#endregion

#region N.
#endregion

#region O.
#endregion

#region P.
	/// <summary>
	/// Unscaled size of the laid-out content. The height is the bottom of the last line and the
	/// width is the layout width after the scroller width is removed. Both are valid only after
	/// PrepareForDraw.
	/// </summary>
	private float m_contentHeight;
	private float m_contentWidth;
	/// <summary>
	/// Panel on the position container whose clipRange is the visible window; panelDragged reads
	/// its position.
	/// </summary>
	private UIPanel m_contentsPanel;
	/// <summary>
	/// Accumulated in JustifyContents as the gap between centred and actual placement. SetUpClip
	/// subtracts it and FinaliseClips adds it.
	/// </summary>
	private Vector2 m_displayOffset			= new Vector2(0.0f, 0.0f);
#endregion

#region Q.
#endregion
	
#region R.
#endregion

#region S.
#endregion

#region T.
	/// <summary>
	/// Local position of the scroll view captured by SetUpDragInfo. panelDragged measures the drag
	/// distance from it.
	/// </summary>
	private Vector3 m_dragStartPos			= new Vector3(0.0f,0.0f,0.0f);
#endregion
#region U.
#endregion
#region V.
#endregion
#region W.
#endregion
#region X.
#endregion
	
#region Y.
#endregion
#region Z.
	/// <summary>
	/// Created disabled in SetUpGameObject and enabled at the end of that method, so the whole
	/// screen stops clicks only once setup has finished.
	/// </summary>
	private BoxCollider m_fullscreenCollider;
	/// <summary>
	/// If set, PrepareForDraw enables it as its last step.
	/// </summary>
	private BoxCollider m_collider;
	/// <summary>
	/// Font cache searched by reference, by face, or by all four font properties; indexes into it
	/// are what GetFontForIndex takes.
	/// </summary>
	private List<HtFont> m_fonts = new List<HtFont>();
	/// <summary>
	/// Scroll view on the position container. PrepareForDraw destroys it and sets this to null when
	/// the content fits, which turns off drag handling in SetUpDragInfo and PrepareForDraw.
	/// </summary>
	private UIScrollView m_dragContents;
	
	
	/// <summary>
	/// Alignment offset from JustifyContents, used to place the scroll bar beside the content.
	/// </summary>
	private Vector2 m_scrollOffset			= new Vector2(0.0f,0.0f);
#endregion
#endregion

	/// <summary>
	/// Passes null to the base constructor and marks this object as the owner of drag handling
	/// through m_dragOwner.
	/// </summary>
	internal CXML_Container( CController controller ) : base(null) {
		m_controller = controller;
		eo = UI_HEIGHT;
		m_popupID = -1;
		m_active = true;
		m_activeType = XML_ACTIVE_TYPE.XAT_NONE;
		m_blocksBackground = false;
		m_scrollerBack = null;
		m_scroller = null;
		m_autoScaleY = false;
		m_dragOwner = true;
	}

	/// <summary>
	/// Design resolution in unscaled units. Sizes multiply it by CController.m_uiScaling; for
	/// example, a scaling of 2 gives 960x640 pixels.
	/// </summary>
	internal static int UI_WIDTH			= 480;
	internal static int UI_HEIGHT			= 320;

	internal bool ScaleUpBackground {
		set{ m_scaleUpBackground = value; }
	}
	
	internal HtFont DefaultFont {
		get{ return m_defaultFont; }
		set{ m_defaultFont = value; }
	}

	/// <summary>
	/// Unscaled, and meaningful only after PrepareForDraw.
	/// </summary>
	internal float ContentHeight{
		get{ return m_contentHeight; }
	}
	internal float ContentWidth{
		get{ return m_contentWidth; }
	}

	/// <summary>
	/// Drops references and empties the caches but destroys no GameObjects; Destroy does that after
	/// calling this. The contents panel is refreshed once before its reference is released.
	/// </summary>
	internal void CleanUp(){
		if( m_atlas != null ){
			m_atlas = null;
		}
		
		if( m_contentsPanel != null ){
			m_contentsPanel.Refresh();
			m_contentsPanel = null;
		}
		
		m_dragContents = null;
		m_scroller = null;
		m_scrollerBack = null;
		m_objectsNeedingCollider.Clear();
		
		m_atlasManager = null;
		if( m_scrollBackgrounds != null ){ m_scrollBackgrounds.Clear(); }
		if( m_scrollers != null ){ m_scrollers.Clear(); }
		m_imageFiles.Clear();
		m_defaultFont = null;
		m_fonts.Clear();
	}

	/// <summary>
	/// Returns the index of a font already in m_fonts (compared with ==) or appends it. For
	/// example, with [A, B], adding B returns 1 and adding C appends it and returns 2.
	/// </summary>
	private int AddNewFont( HtFont font ){
		int count = m_fonts.Count;
		int returnVal = -1;
		for( int i=0; i<count && returnVal < 0; i++ ){
			HtFont checkFont = m_fonts[i];
			if( checkFont == font ){
				returnVal = i;
			}
		}
		if( returnVal < 0 ){
			returnVal = m_fonts.Count;
			m_fonts.Add(font);
		}
		return returnVal;
	}

	/// <summary>
	/// Matches on Face only, ignoring size, bold and italic, so the first font with that face wins.
	/// Returns -1 when none matches.
	/// </summary>
	private int GetFontIndexForName( string fontName ){
		int count = m_fonts.Count;
		int returnVal = -1;
		for( int i=0; i<count && returnVal < 0; i++ ){
			HtFont checkFont = m_fonts[i];
			if( checkFont.Face == fontName ){
				returnVal = i;
				break;
			}
		}
		return returnVal;
	}
	/// <summary>
	/// Returns the font at the given index, or null when the index is out of range.
	/// </summary>
	internal HtFont GetFontForIndex( int index ){
		if( index >= 0 && index < m_fonts.Count ){
			return m_fonts[index];
		}
		return null;
	}

	internal GameObject GetBaseObject(){
		return m_baseContainer;
	}

	/// <summary>
	/// Each child is destroyed before the lists are emptied, so neither content nor links keep
	/// references to destroyed objects.
	/// </summary>
	private void ClearContents(){
		for( int i=0; i<m_contents.Count(); i++ ){
			m_contents[i].Destroy();
		}
		m_contents.Clear();
		m_links.Clear();
	}

	/// <summary>
	/// Builds the base object and the content objects only if each is still missing, so a repeated
	/// call only re-enables the fullscreen collider. For example, on a 1024x768 screen the base
	/// sits at (-512, 384, -50), and m_currentOffset is shifted by the same amount so that child
	/// clip offsets match.
	/// </summary>
	internal override void SetUpGameObject( GameObject parentObject ){
		if( m_baseContainer == null ){
			GameObject baseObject = new GameObject();
			if( parentObject != null ){
				baseObject.transform.parent = parentObject.transform;
			}
			baseObject.transform.localScale = new Vector3(1.0f,1.0f,1.0f);
			baseObject.transform.localPosition = new Vector3((float)(-UnityEngine.Screen.width/2), (float)(UnityEngine.Screen.height/2),-50.0f);
			m_currentOffset.x += -UnityEngine.Screen.width/2;
			m_currentOffset.y += UnityEngine.Screen.height/2;
			if( m_blocksBackground ){
				// Centred at (w/2, -h/2) from the top-left origin so that it covers the whole
				// screen. It stays disabled until the end of this method.
				BoxCollider fullScreenCollider = baseObject.AddComponent<BoxCollider>();
				fullScreenCollider.size = new Vector3(UnityEngine.Screen.width,UnityEngine.Screen.height,0.1f);
				fullScreenCollider.center = new Vector3(UnityEngine.Screen.width/2,-UnityEngine.Screen.height/2,0.0f);
				m_fullscreenCollider = fullScreenCollider;
				m_fullscreenCollider.enabled = false;
			}
			baseObject.name = ToString()+"_base";
			m_baseContainer = baseObject;
			UIPanel panel = m_baseContainer.AddComponent<UIPanel>();
			panel.cullWhileDragging = true;
		}
		
		if( m_containerObject == null ){
			//Create the postion container
			GameObject positionContainer = new GameObject();
			// The position container is parented to the base object, but only when a parentObject
			// was passed in.
			if( parentObject != null ){
				positionContainer.transform.parent = m_baseContainer.transform;
			}
			positionContainer.transform.localScale = new Vector3(1.0f,1.0f,1.0f);
			positionContainer.transform.localPosition = new Vector3(0.0f,0.0f, CI_XML_DrawableObject.ContainerZOffset);
			positionContainer.name = ToString()+"_panel";
			m_positionContainer = positionContainer;
			
			UIPanel panel = m_positionContainer.AddComponent<UIPanel>();
			panel.cullWhileDragging = true;
			
			// Vertical scrolling with no elastic effect or momentum. Dragging turns off by itself
			// when the content fits inside the panel.
			UIScrollView scroll = m_positionContainer.AddComponent<UIScrollView>();
			scroll.disableDragIfFits = true;
			scroll.movement = UIScrollView.Movement.Vertical;
			scroll.dragEffect = UIScrollView.DragEffect.None;
			scroll.momentumAmount = 0.0f;
			m_dragContents = scroll;
			m_contentsPanel = panel;
			
			GameObject containerGameObject = new GameObject();
			if( m_positionContainer != null ){
				containerGameObject.transform.parent = m_positionContainer.transform;
			}
			containerGameObject.transform.localScale = new Vector3(1.0f,1.0f,1.0f);
			containerGameObject.transform.localPosition = new Vector3(0.0f,0.0f, CI_XML_DrawableObject.ContainerZOffset);
			containerGameObject.name = ToString();
			m_containerObject = containerGameObject;

			// Forwards drags on the content object to the scroll view on its parent.
			m_containerObject.AddComponent<UIDragScrollView>();
			if( m_shouldHaveCloseButton ){
				UIEventListener.Get(m_containerObject).onClick += this.OnClick;
			}
		}
		if( m_fullscreenCollider != null ){
			m_fullscreenCollider.enabled = true;
		}
	}

	internal override XML_PageParser.PAGE_PARSER_TAGS TagType(){ return XML_PageParser.PAGE_PARSER_TAGS.PPT_CONTAINER; }

	internal void AddLinks( CXML_Link newLink ){
		m_links.Add(newLink);
	}
	

	internal void SetPopupID( int newVal ){ m_popupID = newVal; }
	internal int GetPopupID(){ return m_popupID; }

	internal bool GetActive(){ return m_active; }
	internal void SetActive( bool newVal ){ m_active = newVal; }

	internal void SetBlocksBackground(bool newVal){ m_blocksBackground = newVal; }
	internal bool GetBlocksBackground(){ return m_blocksBackground; }

	internal void SetActiveType(XML_ACTIVE_TYPE newValue){ m_activeType = newValue; }
	internal XML_ACTIVE_TYPE GetActiveType(){ return m_activeType; }

	internal void SetBackground(string imgName){ m_strBackground = imgName; }
	internal void SetFullBackground(string imgName){ m_strFullBackground = imgName; }

	internal bool GetAutoScaleY(){ return m_autoScaleY; }
	internal void SetAutoScaleY(bool newVal){ m_autoScaleY = newVal; }

	internal void SetScroller(CXML_Scroller newVal){ m_scroller = newVal; }
	internal void SetScrollBack( CXML_ScrollBackground newVal){ m_scrollerBack = newVal; }
	
	internal void AddScroller( CXML_Scroller newScroller ){ m_scrollers.Add(newScroller); }
	internal void AddScrollBack( CXML_ScrollBackground newScroller ){ m_scrollBackgrounds.Add(newScroller); }

	/// <summary>
	/// Loads a UIAtlas from Resources. If the load fails or the asset is another type, `as` yields
	/// null and the generated atlases stay in use.
	/// </summary>
	internal void AddAtlas( string filename ){
		m_atlas = Resources.Load(filename, typeof(UIAtlas)) as UIAtlas;
	}

	/// <summary>
	/// Linear search that returns the first item with the ID, or null if none has it.
	/// </summary>
	internal CXML_Scroller GetScrollerForID( int objectID ){
		for( int i=0; i<m_scrollers.Count; i++ ){
			if( m_scrollers[i].GetID() == objectID ){
				return m_scrollers[i];
			}
		}
		return null;
	}
	internal CXML_ScrollBackground GetScrollerBackgroundForID( int objectID ){
		for( int i=0; i<m_scrollBackgrounds.Count; i++ ){
			if( m_scrollBackgrounds[i].GetID() == objectID ){
				return m_scrollBackgrounds[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Returns false only when the current state contradicts the active type; XAT_NONE and any
	/// unlisted value give true. For example, XAT_CONNECTED while m_loggedIn is false gives false,
	/// and so does XAT_CHAR_SELECT outside Character_Select.
	/// </summary>
	internal bool StillInActiveType(){
		bool retVal = true;
		switch( m_activeType ){
		case XML_ACTIVE_TYPE.XAT_IN_GAME:{
			if( CGame.Instance == null ){ retVal = false; }
			}break;
		case XML_ACTIVE_TYPE.XAT_CONNECTED:{
			if( !m_controller.m_networkManager.m_loggedIn ){ retVal = false; }
			}
			break;
		case XML_ACTIVE_TYPE.XAT_DISCONNECTED:{
			if( m_controller.m_networkManager.m_loggedIn ){ retVal = false; }
			}
			break;
		case XML_ACTIVE_TYPE.XAT_CHAR_SELECT:{
			if( m_controller.m_state != ControllerState.Character_Select ){ retVal = false; }
			}
			break;
		case XML_ACTIVE_TYPE.XAT_CHAR_CREATE:{
			if( m_controller.m_state != ControllerState.Character_Creation ){ retVal = false; }
			}
			break;
		default:{}break;
		}
		return retVal;
	}

	/// <summary>
	/// Matching ignores case through ToUpper, and unknown text gives XAT_NONE. A null string throws
	/// when ToUpper is called.
	/// </summary>
	internal static XML_ACTIVE_TYPE GetActiveTypeForStr(string actionTypeStr){
		if( actionTypeStr.ToUpper() == "GAME" ){ return XML_ACTIVE_TYPE.XAT_IN_GAME; }
		else if( actionTypeStr.ToUpper() == "CONNECTED" ){ return XML_ACTIVE_TYPE.XAT_CONNECTED; }
		else if( actionTypeStr.ToUpper() == "DISCONNECTED" ){ return XML_ACTIVE_TYPE.XAT_DISCONNECTED; }
		else if( actionTypeStr.ToUpper() == "CREATE" ){ return XML_ACTIVE_TYPE.XAT_CHAR_CREATE; }
		else if( actionTypeStr.ToUpper() == "SELECT" ){ return XML_ACTIVE_TYPE.XAT_CHAR_SELECT; }
		return XML_ACTIVE_TYPE.XAT_NONE;
	}

	/// <summary>
	/// Looks only at the last child. If that child is open, it recurses into the child's own top
	/// open container; otherwise it returns this.
	/// </summary>
	internal CI_XML_DrawableObject GetTopOpenContainer(){
		CI_XML_DrawableObject thisRet = this;
		int count = m_contents.Count();
		if( count > 0 ){
			CI_XML_DrawableObject obj = m_contents.Last();
			if( obj != null ){
				if( obj.IsOpen() ){
					obj = obj.GetTopOpenContainer();
					thisRet = obj;
				}
			}
		}
		return thisRet; 
	}

		
	/// <summary>
	/// Matching ignores case. Unknown text gives XPA_NONE, which TakeAction's default case handles
	/// as a close.
	/// </summary>
	internal static XML_POPUP_ACTIONS GetActionTypeForStr(string actionTypeStr){
		if( actionTypeStr.ToUpper() == "SEND" ){ return XML_POPUP_ACTIONS.XPA_SEND; }
		else if( actionTypeStr.ToUpper() == "CLOSE" ){ return XML_POPUP_ACTIONS.XPA_CLOSE; }
		else if( actionTypeStr.ToUpper() == "CLOSE_AND_SEND" ){ return XML_POPUP_ACTIONS.XPA_CLOSE_AND_SEND; }
		else if( actionTypeStr.ToUpper() == "CLOSE_AND_WEB_LINK" ){ return XML_POPUP_ACTIONS.XPA_CLOSE_AND_WEB_LINK; }
		else if( actionTypeStr.ToUpper() == "WEB_LINK" ){ return XML_POPUP_ACTIONS.XPA_WEB_LINK; }
		else if( actionTypeStr.ToUpper() == "CLOSE_AND_SEND_AND_WEB_LINK" ){ return XML_POPUP_ACTIONS.XPA_CLOSE_AND_SEND_AND_WEB_LINK; }
		else if( actionTypeStr.ToUpper() == "NO_GOTO_EMAIL" ){ return XML_POPUP_ACTIONS.XPA_NO_GOTO_EMAIL; }
		else if( actionTypeStr.ToUpper() == "YES_GOTO_RATED" ){ return XML_POPUP_ACTIONS.XPA_YES_GOTO_RATED; }
		return XML_POPUP_ACTIONS.XPA_NONE;
	}

	/// <summary>
	/// Runs a '|' separated list of actions, each given as "TYPE;arg;arg". For example
	/// "SEND;3|CLOSE" sends option 3, then closes. int.Parse throws on a non-numeric option, which
	/// stops any later actions. closePopup is reset after the close check, so each close runs once.
	/// </summary>
	internal void TakeAction( string actionString ){
		bool closePopup = false;
		string[] actions = actionString.Split('|');
		for( int x=0; x < actions.Length; x++ ){
			string action = actions[x];
			string[] values = action.Split(';');
			if( values.Length > 0 ){
				string actionTypeStr = values[0];
				XML_POPUP_ACTIONS actionType = GetActionTypeForStr(actionTypeStr);
				// Writes the parsed action name to the Unity log for every action.
				Debug.Log(actionType.ToString());
				switch( actionType ){
				// Sends the option but does not close; without a second value nothing is sent.
				case XML_POPUP_ACTIONS.XPA_SEND:{
					if( values.Length > 1 ){
						string selectedString = values[1];
						int selectedValue = int.Parse(selectedString);
						m_controller.m_networkManager.SendOptionSelected(m_popupID,selectedValue);
					}
					}break;
				// Both the send and the close happen only when an option value is present, so
				// "CLOSE_AND_SEND" with no argument does nothing.
				case XML_POPUP_ACTIONS.XPA_CLOSE_AND_SEND:{
					if( values.Length > 1 ){
						string selectedString = values[1];
						int selectedValue = int.Parse(selectedString);
						if( m_controller != null && m_controller.m_networkManager != null ){
							m_controller.m_networkManager.SendOptionSelected(m_popupID,selectedValue);
						}
						closePopup = true;
					}
					}break;
				// Both link actions share this code. The URL opens only when one is given, but the
				// closing variant closes even without one.
				case XML_POPUP_ACTIONS.XPA_WEB_LINK:
				case XML_POPUP_ACTIONS.XPA_CLOSE_AND_WEB_LINK:
					if( values.Length > 1 ){
						Application.OpenURL(values[1]);
					}
					if( actionType == XML_POPUP_ACTIONS.XPA_CLOSE_AND_WEB_LINK ){
						closePopup = true;
					}
					break;
				case XML_POPUP_ACTIONS.XPA_CLOSE:{
					closePopup = true;
					}break;
				// Sending and opening need three values ("CLOSE_AND_SEND_AND_WEB_LINK;opt;url"),
				// but the popup closes whatever the count.
				case XML_POPUP_ACTIONS.XPA_CLOSE_AND_SEND_AND_WEB_LINK:
					if( values.Length > 2 ){
						string selectedString = values[1];
						int selectedValue = int.Parse(selectedString);
						if( m_controller != null && m_controller.m_networkManager != null ){
							m_controller.m_networkManager.SendOptionSelected(m_popupID,selectedValue);
						}
						Application.OpenURL(values[2]);
					}
					closePopup = true;
					break;
				// Closes any popup with this ID, then adds a new popup built from the named XML
				// under the same ID. closePopup is also set, so the close block below runs
				// afterwards as well.
				case XML_POPUP_ACTIONS.XPA_YES_GOTO_RATED:
					{
						closePopup = true;
						int buttonHitGotoRatingID = 43;
						var xmlFile = "popup_rate_us_android";
						m_controller.GetXMLPopupContainer().ClosePopup(buttonHitGotoRatingID);
						var newPopup = new CXML_Popup(m_controller, buttonHitGotoRatingID, xmlFile, null);
						m_controller.GetXMLPopupContainer().AddPopup(newPopup);
					}
					break;
				// Opens a new popup under this ID without first closing one by ID; the close block
				// below still closes the current popup.
				case XML_POPUP_ACTIONS.XPA_NO_GOTO_EMAIL:
					{
						closePopup = true;
						int didNotVote = 45555;
						var xmlFile = "popup_rate_us_nolove";

						var newPopup = new CXML_Popup(m_controller, didNotVote, xmlFile, null);
						m_controller.GetXMLPopupContainer().AddPopup(newPopup);
					}
					break;
				// Reached by XPA_NONE, so any unrecognised action text closes the popup.
				default:{
					closePopup = true;
					}break;
				}
			}
			// If this container's content is the active popup, that popup object is closed
			// directly; otherwise the popup is closed by m_popupID.
			if( closePopup ){
				closePopup = false;
				CXML_Popup popup = m_controller.GetXMLPopupContainer().ActivePopup;
				if( popup != null && popup.xmlContents == this ){
					m_controller.GetXMLPopupContainer().ClosePopup(popup);
				}else{
					m_controller.GetXMLPopupContainer().ClosePopup(m_popupID);
				}
			}
		}
	}

	/// <summary>
	/// Ignores duplicate names, so each image is added to the atlas once.
	/// </summary>
	internal void AddFilenameToImageLoadList( string filename ){
		if( ! m_imageFiles.Contains(filename) ){
			m_imageFiles.Add(filename);
		}
	}

	/// <summary>
	/// Returns at once when an explicit atlas was loaded. Otherwise it builds atlases of up to 2048
	/// pixels from every gathered image with the given shader and creates them under
	/// m_baseContainer, so SetUpGameObject must have run first.
	/// </summary>
	internal void SetUpAtlas(){
		if( m_atlas != null ){ return; }
		m_atlasManager.LimitSize = false;
		m_atlasManager.maxAtlasSize = 2048;
		for( int i=0; i<m_imageFiles.Count; i++ ){
			m_atlasManager.AddTextureNameToLoadList(m_imageFiles[i]);
		}
		m_atlasManager.BuildAtlasList("Unlit/Transparent Colored");
		m_atlasManager.GenerateUIAtlas(m_baseContainer);
	}

	/// <summary>
	/// Returns the explicit atlas if one is set. Otherwise it returns the generated atlas holding
	/// the file, or null when no atlas has it.
	/// </summary>
	internal UIAtlas GetAtlasForStrite(string filename){
		if( m_atlas != null ){ return m_atlas; }
		UIAtlas atlasRet = null;

		Texture2DAtlas atlas = m_atlasManager.GetAtlasContainingFile(filename);
		if( atlas != null ){
			atlasRet = atlas.ClassicAtlas;
		}

		return atlasRet;
	}

	/// <summary>
	/// Releases references first, then lets the base class destroy the children, and finally
	/// destroys the base object together with its child objects.
	/// </summary>
	internal override void Destroy(){
		CleanUp();
		base.Destroy();
		if( m_baseContainer != null ){ UnityEngine.Object.Destroy(m_baseContainer); }
	}

	/// <summary>
	/// The clip centre is the negated offset minus the display offset, and z and w are the visible
	/// size. For example, an offset of (-400, 300) with a zero display offset gives a centre of
	/// (400, -300).
	/// </summary>
	private void SetUpClip( UIPanel panel, float visibleWidth, float visibleHeight, Vector2 offset ){
		Vector4 clippingPanel = panel.clipRange;
		clippingPanel.x = -offset.x-m_displayOffset.x;
		clippingPanel.y = -offset.y-m_displayOffset.y;
		
		clippingPanel.z = visibleWidth;
		clippingPanel.w = visibleHeight;
		panel.clipping = UIDrawCall.Clipping.AlphaClip;
		panel.clipRange = clippingPanel;
	}
	
	
	
	internal override void PrepareForDraw(GameObject parentObject, int width, DeviceChunkLine currentLine, List<DeviceChunkLine> lineList){
		// Starts from centre and middle, which GetAlignVals may replace with values from the
		// attributes.
		TextAlign hAlign = HTMLEngine.Core.TextAlign.Center;
		VertAlign vAlign = HTMLEngine.Core.VertAlign.Middle;
		GetAlignVals(hAlign, vAlign, out hAlign, out vAlign);
		// Pushes the content object one ContainerZOffset further on every call.
		if( m_containerObject != null ){
			m_containerObject.transform.localPosition = m_containerObject.transform.localPosition + new Vector3(0.0f, 0.0f, CI_XML_DrawableObject.ContainerZOffset );
		}
		int paddingAmount = 0;
		// Padding is applied once, guarded by m_paddingApplied, and scaled to pixels. For example,
		// a padding of 10 at a scaling of 2 moves the position container 20 right and 20 down and
		// shifts m_currentOffset to match.
		if( m_attributes != null ){
			CXML_Attributes padding = m_attributes.GetAttributeForType(CXML_Attributes.ATTRIBUTE_TYPE.AT_PADDING);
			if( padding != null && !m_paddingApplied ){
				paddingAmount = padding.GetValue();
				paddingAmount = (int)((float)paddingAmount * CController.m_uiScaling);
				if( ! m_paddingApplied ){
					Vector3 currentPos = m_positionContainer.transform.localPosition;
					currentPos.x += paddingAmount;
					currentPos.y -= paddingAmount;
					m_currentOffset.x += paddingAmount;
					m_currentOffset.y += -paddingAmount;
					m_positionContainer.transform.localPosition = currentPos;
				}

				m_paddingApplied = true;
			}
		}
		// If both scroll parts are set, the scroll background's width is the one used.
		float tempscrollerwidth = 0.0f;
		if( m_scroller != null ){
			tempscrollerwidth = m_scroller.GetWidth();
		}
		if( m_scrollerBack != null ){
			tempscrollerwidth = m_scrollerBack.GetWidth();
		}
		

		eo = UI_HEIGHT - 2*paddingAmount;
		// The default size is the UI size times the scaling. Width and height attributes may
		// override it; when the attribute helper returns false, the scaled default is put back.
		float widthActual = (float)UI_WIDTH * CController.m_uiScaling;
		float heightActual = (float)UI_HEIGHT * CController.m_uiScaling;
		if( m_attributes != null && !m_attributes.GetWidthForBaseValue(widthActual, out widthActual) ){
			widthActual = (float)UI_WIDTH * CController.m_uiScaling;
		}
		if( m_attributes != null && !m_attributes.GetHeightForBaseValue(heightActual, out heightActual) ){
			heightActual = (float)UI_HEIGHT * CController.m_uiScaling;
		}
		int totalWidth = (int)widthActual;
		int totalHeight = (int)heightActual;


		// Converts back to unscaled units; for example, 640 pixels at a scaling of 2 gives 320.
		eo = (int)(((float)totalHeight)/CController.m_uiScaling );
		// Narrows the layout so that no content runs under the scroll bar.
		width -= (int)tempscrollerwidth;
		base.PrepareForDraw(parentObject, width, currentLine, lineList);
		DeviceChunkLine lastLine = currentLine;
		// The content height is the bottom (Y + Height) of the last laid-out line, or of
		// currentLine when the base added none. That line is finished with this container's
		// alignment.
		if( lineList.Count > 0 ){
			lastLine = lineList.Last();
		}
		int vertStart = 0;
		if( lastLine != null ){
			vertStart = lastLine.Y + lastLine.Height;
			DeviceChunkCollection.FinishLine(lastLine, hAlign, vAlign);
		}
		m_contentHeight = vertStart;
		m_contentWidth = width;
		// Shrinks the container to the content when auto-scaling is on. For example, totalHeight
		// 640, content 200, scaling 2 and padding 20 gives 400 + 40 = 440 < 640, so totalHeight
		// becomes 440.
		if( totalHeight > (m_contentHeight*CController.m_uiScaling + 2*paddingAmount)  && m_autoScaleY ){
			totalHeight = (int)(Mathf.Ceil(m_contentHeight*CController.m_uiScaling))+2*paddingAmount;
		}
		
		// Must come before SetUpClip, because the clip centre uses the m_currentOffset and
		// m_displayOffset that JustifyContents updates.
		JustifyContents(totalHeight, totalWidth, hAlign, vAlign);
		// The visible window leaves out the padding on both sides.
		SetUpClip( m_contentsPanel, totalWidth - paddingAmount*2, totalHeight - paddingAmount*2, m_currentOffset);
		PrepareFullBackground( currentLine, lineList);
		PrepareBackground(width, totalHeight, currentLine, lineList, hAlign, vAlign);


		// When the content fits, the scroll view is destroyed, and any drag callbacks are
		// registered with the owner and then dropped.
		if( m_contentHeight*CController.m_uiScaling + 2*paddingAmount < totalHeight ){
			//no scroller needed
			UnityEngine.Object.Destroy(m_dragContents);
			m_dragContents = null;
			if( m_owner != null && m_dragFunctions != null){
				m_owner.RegisterClipDragFuction(m_dragFunctions);
				if( m_dragFunctions != null ){
					m_dragFunctions.Clear();
					m_dragFunctions = null;
				}
			}
		}else{
			// With only one of the two scroll parts set, the scroll view stays but has no bar.
			if( m_scrollerBack != null && m_scroller != null ){
				//has scroller
				GameObject scrollUIObj = new GameObject();
				scrollUIObj.transform.parent = m_baseContainer.transform;
				scrollUIObj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
				scrollUIObj.transform.localPosition = new Vector3(0.0f, 0.0f, 5.0f*CI_XML_DrawableObject.ContainerZOffset);
				scrollUIObj.name = ToString()+"_scroll";
				int leftX = (int)(m_contentWidth - tempscrollerwidth);

				
				UIScrollBar scrollbar = scrollUIObj.AddComponent<UIScrollBar>();
				scrollbar.fillDirection = UIProgressBar.FillDirection.TopToBottom;
				// Precedence makes this eo - (padding*2 / scaling). For example, eo 320, padding
				// 20 and scaling 2 give 300 unscaled units.
				float innerHeight = eo-paddingAmount*2/CController.m_uiScaling;
				// The thumb's length is proportional to the visible part of the content. For
				// example, an inner height of 300 and content of 600 give 300 * 300/600 = 150.
				Rect scrollerRect = new Rect(0.0f,0.0f, m_scroller.GetWidth(), innerHeight* ((innerHeight)/m_contentHeight));
				Rect backgroundRect = new Rect(0.0f,0.0f, m_scroller.GetWidth(), innerHeight);
				scrollbar.backgroundWidget = GetSpriteForScrollBack( eo, scrollUIObj, backgroundRect );
				scrollbar.foregroundWidget = GetSpriteForScroller( eo, scrollUIObj, scrollerRect );
				// Both sprites share depth 2, overriding the depth they were given when created.
				scrollbar.backgroundWidget.depth = 2;
				scrollbar.foregroundWidget.depth = 2;

				// Colliders are added so the track and thumb receive input; their centres are
				// reset to the sprite pivot.
				BoxCollider collider = NGUITools.AddWidgetCollider(scrollbar.backgroundWidget.gameObject);
				Vector3 collCenterPos = collider.center;
				// The sprites are centred, so the colliders stay centred on them.
				collCenterPos.y = 0.0f;
				collCenterPos.z = 0.0f;
				collider.center = collCenterPos;

				// Dragging the thumb runs the same handler as dragging the content.
				UIEventListener.Get(scrollbar.foregroundWidget.gameObject).onDrag += this.panelDragged;
				collider = NGUITools.AddWidgetCollider(scrollbar.foregroundWidget.gameObject);
				collCenterPos = collider.center;
				collCenterPos.y = 0.0f;
				collCenterPos.z = 0.0f;
				collider.center = collCenterPos;

				m_dragContents.verticalScrollBar = scrollbar;
				// The sprites were sized in unscaled units, so the bar is scaled by m_uiScaling.
				// It sits at the right edge (content width minus scroller width, less half a
				// scroller width), moved by the alignment offset and the padding.
				scrollbar.transform.localScale = new Vector3((float)CController.m_uiScaling, (float)CController.m_uiScaling, 1.0f);
				scrollbar.transform.localPosition = new Vector3(m_scrollOffset.x + (leftX-tempscrollerwidth/2)-paddingAmount, m_scrollOffset.y-paddingAmount, 0);
			}
			if( m_dragContents != null ){
				m_dragContents.movement = UIScrollView.Movement.Vertical;
			}
		}
		// Puts the clipping panel at this container's draw depth.
		if( m_contentsPanel != null ){
			m_contentsPanel.depth = m_currentDepth;
		}
		
		// Pushes clip offsets down to the children starting from a zero parent offset, after every
		// offset above has been set.
		FinaliseClips(new Vector2(0.0f,0.0f));
		// Content drags are handled only while the scroll view exists.
		if( m_dragContents != null ){
			UIEventListener.Get(m_containerObject).onDrag += this.panelDragged;
		}
		if( m_collider != null ){
			m_collider.enabled = true;
		}
	}
	
	/// <summary>
	/// Drops any path before the last '/' ("folder/thumb" becomes "thumb") to get the sprite name.
	/// It then creates a centred, sliced sprite under root at the rect's centre, with its transform
	/// scaled to the rect size.
	/// </summary>
	private UISprite GetSpriteForScroller(int height, GameObject root, Rect rect ){
		CXML_Scroller scroller = m_scroller;
		scroller.SetUpAtlasInfo(this);

		int newDepth = m_currentDepth;
		string spriteName = scroller.GetTexture();
		if( spriteName != null && spriteName.Contains("/") ){
			spriteName = spriteName.Substring(spriteName.LastIndexOf('/') + 1);
		}
		
		UIAtlas atlas = GetAtlasForStrite(spriteName);
		GameObject newSpriteBack = new GameObject("scroller_"+scroller.GetID(), typeof(UISprite));
		newSpriteBack.layer = root.gameObject.layer;
		float depth = -1;
		newSpriteBack.transform.parent = root.transform;
		newSpriteBack.transform.localPosition = new Vector3(rect.x + rect.width/2, (-rect.y - rect.height/2), depth);
		newSpriteBack.transform.localScale = new Vector3(rect.width, rect.height, 1.0f);
		UISprite returnSprite = newSpriteBack.GetComponent<UISprite>();
		returnSprite.pivot = UIWidget.Pivot.Center;
		returnSprite.atlas = atlas;
		returnSprite.type = UISprite.Type.Sliced;
		returnSprite.depth = newDepth;
		returnSprite.spriteName = spriteName;
		return returnSprite;
	}
	/// <summary>
	/// Builds the scroll bar's track the same way as GetSpriteForScroller, using the scroll
	/// background's texture name.
	/// </summary>
	private UISprite GetSpriteForScrollBack(int height, GameObject root, Rect rect ){
		CXML_ScrollBackground scrollerBack = m_scrollerBack;
		int newDepth = m_currentDepth;
		string spriteName = scrollerBack.TextureName;
		scrollerBack.SetUpAtlasInfo(this);

		if( spriteName != null && spriteName.Contains("/") ){
			spriteName = spriteName.Substring(spriteName.LastIndexOf('/') + 1);
		}
		
		UIAtlas atlas = GetAtlasForStrite(spriteName);
		GameObject newSpriteBack = new GameObject("scrollback_"+scrollerBack.GetID(), typeof(UISprite));
		newSpriteBack.layer = root.gameObject.layer;
		float depth = -1;
		newSpriteBack.transform.parent = root.transform;
		newSpriteBack.transform.localPosition = new Vector3(rect.x + rect.width/2, (-rect.y - rect.height/2), depth);
		newSpriteBack.transform.localScale = new Vector3(rect.width, rect.height, 1.0f);
		UISprite returnSprite = newSpriteBack.GetComponent<UISprite>();
		returnSprite.pivot = UIWidget.Pivot.Center;
		returnSprite.atlas = atlas;
		returnSprite.type = UISprite.Type.Sliced;
		returnSprite.depth = newDepth;
		returnSprite.spriteName = spriteName;
		return returnSprite;
	}

	/// <summary>
	/// Measures the drag as the start position minus the panel's current local position. If the
	/// content has been dragged past its scaled height (for example 300 * 2 = 600), the panel is
	/// pinned at that limit. It then passes the clip range and the drag to every registered drag
	/// callback.
	/// </summary>
	internal void panelDragged( GameObject go, Vector2 drag ){
		if( m_contentsPanel == null ){ return; }
		Vector4 clippingPanel = m_contentsPanel.clipRange;
		Vector3 localPos = m_contentsPanel.transform.localPosition;
		Vector2 currentDrag = new Vector2(m_dragStartPos.x - localPos.x, m_dragStartPos.y - localPos.y);
		if( -currentDrag.y > (m_contentHeight*CController.m_uiScaling) ){
			currentDrag.y = -m_contentHeight*CController.m_uiScaling;
			localPos.y = m_dragStartPos.y - currentDrag.y;
			m_contentsPanel.transform.localPosition = localPos;
		}
		if( m_dragFunctions != null ) {
			for( int i=0; i<m_dragFunctions.Count; i++ ){
				CI_XML_DrawableObject.DraggedClipRange function = m_dragFunctions[i];
				function(clippingPanel, currentDrag);
			}
		}
	}

	/// <summary>
	/// Reuses a cached font only on an exact match of face, size, bold and italic. Otherwise it
	/// loads the font through HtEngine.Device and caches it, so different sizes of one face are
	/// separate entries.
	/// </summary>
	internal HtFont GetFontForVals(string fontName, int fontSize, bool fontBold, bool fontItal){
		HtFont returnFont = null;
		for( int i=0; i<m_fonts.Count && returnFont == null; i++ ){
			HtFont font = m_fonts[i];
			if( font.Face == fontName
			 && font.Size == fontSize
			 && font.Bold == fontBold
			 && font.Italic == fontItal ){
				returnFont = font;
			}
		}
		if( returnFont == null ){
			returnFont = HtEngine.Device.LoadFont(fontName, fontSize, fontBold, fontItal);
			m_fonts.Add(returnFont);
		}
		return returnFont;
	}



	/// <summary>
	/// Moves the position container within the screen; Left and Top need no move. For example, with
	/// a 1024x768 screen and a 960x640 container centred in the middle, the x shift is +32 and the
	/// y shift is -64, using integer division. m_scrollOffset is replaced each call, while the
	/// offsets add up.
	/// </summary>
	private void JustifyContents(int totalHeight, int totalWidth, TextAlign horizontalAlign, VertAlign vertAlign ){
		Vector3 postionContainerPos = m_positionContainer.transform.localPosition;
		float hOffsetCalc = 0.0f;
		float vOffsetCalc = 0.0f;
		switch( horizontalAlign ){
		case TextAlign.Left: break;
		case TextAlign.Right:postionContainerPos.x +=  UnityEngine.Screen.width - totalWidth; hOffsetCalc += UnityEngine.Screen.width - totalWidth;break;
		case TextAlign.Center:postionContainerPos.x +=  (UnityEngine.Screen.width - totalWidth)/2; hOffsetCalc += (UnityEngine.Screen.width - totalWidth)/2;break;
		default:break;
		}
		switch( vertAlign ){
		case VertAlign.Top: break;
		case VertAlign.Middle: postionContainerPos.y += -((UnityEngine.Screen.height - totalHeight)/2);vOffsetCalc += -((UnityEngine.Screen.height - totalHeight)/2);break;
		case VertAlign.Bottom: postionContainerPos.y += -(UnityEngine.Screen.height - totalHeight);vOffsetCalc += -(UnityEngine.Screen.height - totalHeight);break;
		
		}
		
		m_positionContainer.transform.localPosition = postionContainerPos;
		m_currentOffset.x += hOffsetCalc;
		m_currentOffset.y += vOffsetCalc;
		m_scrollOffset = new Vector2(hOffsetCalc,vOffsetCalc );

		// Records how far the actual placement is from centred. For the 1024/960 example, Center
		// gives 512 - 480 - 32 = 0 and Left gives 32; Top gives -64 and Bottom gives +64.
		m_displayOffset.x += UnityEngine.Screen.width/2 - totalWidth/2 - hOffsetCalc;
		m_displayOffset.y +=  -((UnityEngine.Screen.height - totalHeight)/2) - vOffsetCalc;
	}
	
	/// <summary>
	/// Sizes the framed background at UI size (scaled unless m_scaleUpBackground is set), lets
	/// width and height attributes override that, and clamps it to contentHeight when auto-scaling.
	/// The cap attributes are copied on, and the image is drawn on its own line, one screen high,
	/// under a new child of the base object.
	/// </summary>
	private void PrepareBackground( int width, float contentHeight, HTMLEngine.Core.DeviceChunkLine currentLine, List<DeviceChunkLine> lineList, TextAlign horizontalAlign, VertAlign vertAlign ){
		if( m_containerObject != null && m_strBackground != null && m_strBackground.Length > 0 ){
			CXML_Image background = new CXML_Image(null, m_controller, m_strBackground,  m_strBackground, this);
			CXML_AttributeHolder backgoundAttributes = new CXML_AttributeHolder();
			float actualBackWidth = (float)UI_WIDTH;
			float actualBackHeight = (float)UI_HEIGHT;
			if( ! m_scaleUpBackground ){
				actualBackWidth *= CController.m_uiScaling;
				actualBackHeight *= CController.m_uiScaling;
			}else{
				contentHeight /= CController.m_uiScaling;
			}
			if( m_attributes != null && !m_attributes.GetWidthForBaseValue(actualBackWidth, out actualBackWidth) ){

			}
			if( m_attributes != null && !m_attributes.GetHeightForBaseValue(actualBackHeight, out actualBackHeight) ){

			}
			if( actualBackHeight > contentHeight && m_autoScaleY ){
				actualBackHeight = contentHeight;
			}
			
			int backWidth = (int)actualBackWidth;
			int backHeight = (int)actualBackHeight;
			
			float left = 0.0f, right = 0.0f, bottom = 0.0f, top = 0.0f;
			backgoundAttributes.AddAttribute(CXML_Attributes.ATTRIBUTE_TYPE.AT_HEIGHT, backHeight, backHeight.ToString());
			backgoundAttributes.AddAttribute(CXML_Attributes.ATTRIBUTE_TYPE.AT_WIDTH, backWidth, backWidth.ToString());
			if( m_attributes != null ){
				CXML_Attributes setAttrib = m_attributes.GetAttributeForType(CXML_Attributes.ATTRIBUTE_TYPE.AT_CAP_BOTTOM);
				if( setAttrib != null ){
					bottom = (float)setAttrib.GetValue();
					backgoundAttributes.AddAttribute(setAttrib.GetType(), setAttrib.GetValue(), setAttrib.GetStringValue());
				}
				setAttrib = m_attributes.GetAttributeForType(CXML_Attributes.ATTRIBUTE_TYPE.AT_CAP_LEFT);
				if( setAttrib != null ){
					left = (float)setAttrib.GetValue();
					backgoundAttributes.AddAttribute(setAttrib.GetType(), setAttrib.GetValue(), setAttrib.GetStringValue());
				}
				setAttrib = m_attributes.GetAttributeForType(CXML_Attributes.ATTRIBUTE_TYPE.AT_CAP_RIGHT);
				if( setAttrib != null ){
					right = (float)setAttrib.GetValue();
					backgoundAttributes.AddAttribute(setAttrib.GetType(), setAttrib.GetValue(), setAttrib.GetStringValue());
				}
				setAttrib = m_attributes.GetAttributeForType(CXML_Attributes.ATTRIBUTE_TYPE.AT_CAP_TOP);
				if( setAttrib != null ){
					top = (float)setAttrib.GetValue();
					backgoundAttributes.AddAttribute(setAttrib.GetType(), setAttrib.GetValue(), setAttrib.GetStringValue());
				}
				setAttrib = m_attributes.GetAttributeForType(CXML_Attributes.ATTRIBUTE_TYPE.AT_CAPPING);
				if( setAttrib != null ){
					if( left != 0.0f ){ left = (float)setAttrib.GetValue(); }
					if( right != 0.0f ){ right = (float)setAttrib.GetValue(); }
					if( top != 0.0f ){ top = (float)setAttrib.GetValue(); }
					if( bottom != 0.0f ){ bottom = (float)setAttrib.GetValue(); }
					backgoundAttributes.AddAttribute(setAttrib.GetType(), setAttrib.GetValue(), setAttrib.GetStringValue());
				}
			}
			background.SetAttributes(backgoundAttributes);
			GameObject backgroundObj = new GameObject();
			backgroundObj.transform.parent = m_baseContainer.transform;
			int screenWidth = UnityEngine.Screen.width;
			int screenHeight = UnityEngine.Screen.height;
			backgroundObj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

			if( m_scaleUpBackground ){
				backgroundObj.transform.localScale = new Vector3(CController.m_uiScaling, CController.m_uiScaling, 1.0f);
				screenWidth = (int)((float)screenWidth/CController.m_uiScaling);
				screenHeight = (int)((float)screenHeight/CController.m_uiScaling);
			}

			backgroundObj.transform.localPosition = new Vector3(0.0f, 0.0f, 1.0f );
			backgroundObj.name = ToString()+"_background";
			DeviceChunkLine backgroundline = DeviceChunkCollection.SoftNewLine(currentLine, screenWidth, horizontalAlign, vertAlign);
			lineList.Add(backgroundline);
			backgroundline.Height = screenHeight;
			background.PrepareForDraw(backgroundObj, width, backgroundline, lineList);
			DeviceChunkCollection.FinishLine(backgroundline, horizontalAlign, vertAlign);
		}
	}
	
	/// <summary>
	/// Draws the full-screen background at screen size, behind the content in z. The *_FULL cap
	/// attributes are copied under the ordinary cap names so that the image reads them normally.
	/// </summary>
	private void PrepareFullBackground( HTMLEngine.Core.DeviceChunkLine currentLine, List<DeviceChunkLine> lineList ){
		if( m_containerObject != null && m_strFullBackground != null && m_strFullBackground.Length > 0 ){
			CXML_Image background = new CXML_Image(null, m_controller, m_strFullBackground,  m_strFullBackground, this);
			CXML_AttributeHolder backgoundAttributes = new CXML_AttributeHolder();
			backgoundAttributes.AddAttribute(CXML_Attributes.ATTRIBUTE_TYPE.AT_HEIGHT, UnityEngine.Screen.height, UnityEngine.Screen.height.ToString());
			backgoundAttributes.AddAttribute(CXML_Attributes.ATTRIBUTE_TYPE.AT_WIDTH, UnityEngine.Screen.width, UnityEngine.Screen.width.ToString());
			if( m_attributes != null ){
				CXML_Attributes setAttrib = m_attributes.GetAttributeForType(CXML_Attributes.ATTRIBUTE_TYPE.AT_CAP_BOTTOM_FULL);
				if( setAttrib != null ){
					backgoundAttributes.AddAttribute(CXML_Attributes.ATTRIBUTE_TYPE.AT_CAP_BOTTOM, setAttrib.GetValue(), setAttrib.GetStringValue());
				}
				setAttrib = m_attributes.GetAttributeForType(CXML_Attributes.ATTRIBUTE_TYPE.AT_CAP_LEFT_FULL);
				if( setAttrib != null ){
					backgoundAttributes.AddAttribute(CXML_Attributes.ATTRIBUTE_TYPE.AT_CAP_LEFT, setAttrib.GetValue(), setAttrib.GetStringValue());
				}
				setAttrib = m_attributes.GetAttributeForType(CXML_Attributes.ATTRIBUTE_TYPE.AT_CAP_RIGHT_FULL);
				if( setAttrib != null ){
					backgoundAttributes.AddAttribute(CXML_Attributes.ATTRIBUTE_TYPE.AT_CAP_RIGHT, setAttrib.GetValue(), setAttrib.GetStringValue());
				}
				setAttrib = m_attributes.GetAttributeForType(CXML_Attributes.ATTRIBUTE_TYPE.AT_CAP_TOP_FULL);
				if( setAttrib != null ){
					backgoundAttributes.AddAttribute(CXML_Attributes.ATTRIBUTE_TYPE.AT_CAP_TOP, setAttrib.GetValue(), setAttrib.GetStringValue());
				}
				setAttrib = m_attributes.GetAttributeForType(CXML_Attributes.ATTRIBUTE_TYPE.AT_CAPPING_FULL);
				if( setAttrib != null ){
					backgoundAttributes.AddAttribute(CXML_Attributes.ATTRIBUTE_TYPE.AT_CAPPING, setAttrib.GetValue(), setAttrib.GetStringValue());
				}
			}
			background.SetAttributes(backgoundAttributes);
			GameObject backgroundObj = new GameObject();
			backgroundObj.transform.parent = m_baseContainer.transform;
			backgroundObj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			backgroundObj.transform.localPosition = new Vector3(0.0f, 0.0f, (float)-CI_XML_DrawableObject.ContainerZOffset*2.0f );
			backgroundObj.name = ToString()+"_fullbackground";
			DeviceChunkLine backgroundline = DeviceChunkCollection.SoftNewLine(currentLine, UnityEngine.Screen.width, HTMLEngine.Core.TextAlign.Center, HTMLEngine.Core.VertAlign.Middle);
			lineList.Add(backgroundline);
			background.PrepareForDraw(backgroundObj, UnityEngine.Screen.width, backgroundline, lineList);
			DeviceChunkCollection.FinishLine(backgroundline, HTMLEngine.Core.TextAlign.Center, HTMLEngine.Core.VertAlign.Middle);
		}
	}

	/// <summary>
	/// Used as the prefix for created object names, such as "&lt;body&gt;_base" and
	/// "&lt;body&gt;_scroll".
	/// </summary>
	public override string ToString(){ return "<body>"; }

	/// <summary>
	/// Combines the parent, current and display offsets, then adds half the gap between screen and
	/// clip height (768 - 640 gives 64). It needs m_contentsPanel, so SetUpGameObject must have run
	/// first.
	/// </summary>
	internal override void FinaliseClips( Vector2 parentOffset ){
		Vector2 offset = parentOffset + m_currentOffset + m_displayOffset;
		Vector4 clippingPanel = m_contentsPanel.clipRange;
		offset.y += (UnityEngine.Screen.height-clippingPanel.w)/2.0f;
		int count = m_contents.Count;
		for( int i=0; i<count; i++ ){
			CI_XML_DrawableObject content = m_contents[i];
			content.FinaliseClips(offset);
		}
	}

	/// <summary>
	/// Records the scroll view's start position for panelDragged; this does nothing once the scroll
	/// view has been removed.
	/// </summary>
	internal override void SetUpDragInfo(){
		if( m_dragContents != null ){
			m_dragStartPos = m_dragContents.transform.localPosition;
			base.SetUpDragInfo();
		}
	}

	/// <summary>
	/// Must be called before SetUpGameObject, because OnClick is only hooked up when the content
	/// object is created.
	/// </summary>
	public void SetCloseButton( bool isActive ){
		m_shouldHaveCloseButton = isActive;
	}

	
	/// <summary>
	/// Works out the clicked object's top-left corner in window coordinates from its collider size,
	/// scale and local position. A click counts when it falls in a square 60 scaled units wide at
	/// that corner: with scaling 1, left 100 and top 700, x must be in 100..160 and y in 640..700.
	/// A hit sends option 2 and closes the popup.
	/// </summary>
	private void OnClick (GameObject go){
		Vector2 clickPos = (Vector2)CGame.getPointerPos();

    	float localWidth = go.GetComponent<BoxCollider>().size.x * go.transform.localScale.x/2;
        // x distance from panel start pos to relative zero
        float localLeftPosWithOffset = go.transform.localPosition.x -  localWidth;
        // x distance from window left edge to relative zero
        float winLeftPos = localLeftPosWithOffset + Screen.width/2;
        
        float localHeight = go.GetComponent<BoxCollider>().size.y * go.transform.localScale.y/2;
        // y distance from panel top left corner to relative zero
        float localTopPosWithOffset = go.transform.localPosition.y +  localHeight;
        // y distance from window top edge to relative zero
        float winTopPos = localTopPosWithOffset + Screen.height/2;

		bool shouldClose = false;
		Rect clickRect = new Rect(winLeftPos,winTopPos, 60.0f*CController.m_uiScaling, -60.0f*CController.m_uiScaling);

		if(clickPos.x > clickRect.xMin && clickPos.x < clickRect.xMax && 
           clickPos.y < clickRect.yMin && clickPos.y > clickRect.yMax){
			//intersects the button
			shouldClose = true;
		}
		if( shouldClose ){
			TakeAction("CLOSE_AND_SEND;2");
		}
	}

}
}
