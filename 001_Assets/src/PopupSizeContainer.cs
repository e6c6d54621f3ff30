/// <summary>
/// Defines a size object containing the positioning and sizing for a popup.
/// </summary>
internal class PopupSizeContainer
{
	// The true size of the scrolling panel in pixels.
	private float m_textOffsetY;
	
	/// <summary>
	/// Defaults describe the large popup layout; the parameterless constructor keeps them.
	/// </summary>
	private float m_backgroundHeight = 300.0f; 
	private float m_textboxHeight = 178.0f; 
	
	/// <summary>
	/// Offsets are relative anchor offsets, fractions of the anchor area rather than pixels.
	/// </summary>
	private float m_scrollbarOffsetY = 0.3f;
	private float m_titleOffsetY = -0.15f;
	private float m_buttonOffsetY = 0.12f;		
	

	/// <summary>
	/// Initializes a new instance of the PopupSizeContainer class.
	/// </summary>
	internal PopupSizeContainer()
	{
		// Setup the intial defaults for a larger sized popup.
	}

	/// <summary>
	/// Initializes a new instance of the PopupSizeContainer class.
	/// </summary>
	/// <param name="backgroundHeight">Background sprite height.</param>
	/// <param name="textboxHeight">Clip area for the text in pixels.</param>
	/// <param name="textOffsetY">How much to offset the text box by in local scace.</param>
	/// <param name="scrollbarOffsetY">Y axis offset for the scroll bar in local units.</param>
	/// <param name="titleOffsetY">Y axis offset for the title text in local units.</param>
	/// <param name="buttonOffsetY">Y axis offset for the buttons in local units.</param>
	internal PopupSizeContainer(float backgroundHeight, float textboxHeight,
		float textOffsetY, float scrollbarOffsetY, float titleOffsetY, float buttonOffsetY)
	{
		// All six values are taken as given; no range checks, so a negative height passes straight
		// to the widgets.
		m_backgroundHeight = backgroundHeight;
		m_textboxHeight = textboxHeight;
		m_textOffsetY = textOffsetY;
		m_scrollbarOffsetY = scrollbarOffsetY;
		m_titleOffsetY = titleOffsetY;
		m_buttonOffsetY = buttonOffsetY;
	}

	/// <value>
	/// Background sprite height.
	/// </value>
	internal float BackgroundHeight
	{
		get { return m_backgroundHeight; }
	}

	/// <value>
	/// Texty clip panel height.
	/// </value>
	internal float TextboxHeight
	{
		get { return m_textboxHeight; }
	}
	
	/// <value>
	/// Y axis offset for the text in local units.
	/// </value>
	internal float TextOffsetY
	{
		// Stored but not read by ApplySizeChange.
		get { return m_textOffsetY; }
	}
	
	/// <value>
	/// Y axis offset for the scrolling bar in local units.
	/// </value>
	internal float ScrollbarOffsetY
	{
		get { return m_scrollbarOffsetY; }
	}
	
	/// <value>
	/// Y axis offset for the title in local units.
	/// </value>
	internal float TitleOffsetY
	{
		get { return m_titleOffsetY; }
	}
	
	/// <value>
	/// Y Axis offset of the buttons in local units.
	/// </value>
	internal float ButtonOffsetY
	{
		get { return m_buttonOffsetY; }
	}
}
