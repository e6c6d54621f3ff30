/// <summary>
/// Defines a storage bank for popups
/// </summary>
internal class PopupDataContainer
{
    // Timeout of the popup if less than 0 never timeout.
    private double m_timeToLive;

    // Time we started the popup.
    private double m_startTime;

    // Is it an ok only popup?
    private bool m_confirmOnly;

    // I am the type of popup.
    private POPUP_TYPE m_popupType;

    // If I'm shown, here I am.
    protected BasePopupContainer m_popupLink;

	/// <summary>
	/// Values are stored and returned only; nothing in this class acts on the type.
	/// </summary>
	public enum POPUP_TYPE
	{
		POPUP_NONE,
		POPUP_TRADE,
		POPUP_TRADE_PENDING,
		POPUP_ZONE,
		POPUP_FRIEND,
		POPUP_GROUP,
		POPUP_CLAN_INVITE,
		POPUP_DEATH,
		POPUP_DUEL,
		POPUP_BLOCK,
		POPUP_NO_ZONE,
		POPUP_OPEN_MAIL,
		POPUP_RETURN_MAIL,
		POPUP_DELETE_MAIL,
		POPUP_TO_ITEM_SHOP,
		POPUP_TELEPORT,
        POPUP_NO_TELEPORT,
        POPUP_SELL_ITEM,
		POPUP_BUY_ITEM,
        POPUP_CLAN_CREATE,
        POPUP_CLAN_PROMOTE,
        POPUP_CLAN_DEMOTE,
        POPUP_CLAN_LEAVE,
        POPUP_CLAN_DISBAND,
        POPUP_RES_TO_ITEMSHOP,
        POPUP_REGISTER_ACCOUNT,
		POPUP_BIND,
		POPUP_LEAVE_GAME,
        POPUP_GRAPHICS_RESTART,
        POPUP_UNMUTE_CHANNEL_SEND_MESSAGE,
        POPUP_CONFIRM_RES,
		POPUP_MYSTERY_CHEST_ITEM_SHOP,
        POPUP_TELEPORT_USING_ITEM,
		POPUP_SETTING_LEAVE_GAME
    }

	#region BASE FUNCS

    /// <summary>
    /// startTime should come from the same clock as timeToLive is measured against.
    /// </summary>
    internal PopupDataContainer(
		double startTime,
		double timeToLive,
        bool confirmOnly,
        string title,
        string mainText,
		POPUP_TYPE popupType)
    {
        m_title = title;
        m_mainText = mainText;

        m_timeToLive = timeToLive;
        m_startTime = startTime;
        m_confirmOnly = confirmOnly;
		
        m_popupType = popupType;
    }
	
	#endregion

    #region PUBLIC VARIABLES

    // Text store.
    private string m_title = string.Empty;
    private string m_mainText = string.Empty;
    /// <value>
    /// Title for the popup.
    /// </value>
    internal string Title
    {
        get { return m_title; }
    }
    /// <value>
    /// Main text for the popup.
    /// </value>
    internal string MainText
    {
        get { return m_mainText; }
    }
	
    /// <value>
	/// Amount of time before the popup should be removed (if > 0).
    /// </value>
    internal double TimeToLive
    {
        get { return m_timeToLive; }
    }
	
    /// <value>
	/// Time the popup was created.
    /// </value>
    internal double StartTime
    {
        get { return m_startTime; }
    }
	
    /// <value>
	/// Whether it's an OK only popup.
    /// </value>
    internal bool ConfirmOnly
    {
        get { return m_confirmOnly; }
    }

    /// <value>
    /// The type of popup.
    /// </value>
    internal POPUP_TYPE PopupType
    {
        get { return m_popupType; }
    }

    /// <value>
    /// the popup.
    /// </value>
    internal virtual BasePopupContainer PopupLink
    {
        // Set while the popup is on screen; virtual so a subclass can change how the link is kept.
        set { m_popupLink = value; }
        get { return m_popupLink; }
    }

    #endregion
}
