/*
 * Builds and caches the display string for one chat line. The constructor stores the sender, text,
 * channel, color, time, an optional filtered version of the text and a suppress flag, then renders
 * the line once. The render picks the filtered or raw text according to the profanity flag, then
 * wraps it in the color, a channel-specific sender phrase and a closing "[-]". getProcessedText
 * returns the cached string. It re-renders only when the caller's profanity flag differs from the
 * one the string was built with and a filtered version exists.
 */
using System.Text;

public class CChatTextWrapper
{
	double m_timeRecieved;
	string m_theText;
	string m_theName;
	/// <summary>
	/// Cached result of CalcProcessedText; only SetProcessedText writes it.
	/// </summary>
	string m_processedText;
	string m_filteredText = string.Empty;
	/// <summary>
	/// Profanity setting that m_processedText was last built with, compared against the caller's
	/// flag in getProcessedText.
	/// </summary>
	bool m_profanityActive;
	bool m_suppress;
	int m_textID;
	HW_CHAT_BOX_CHANNEL m_textChannel;
	string m_color;
	
	/// <summary>
	/// Sender-phrase templates, chosen per channel in CalcProcessedText and passed with m_theName
	/// to CUtilities.CreateFormattedString.
	/// </summary>
	const string HW_C_INGAME_TEXT_BOX_NAME_SETUP_GLOBAL = "%@ tells the world";
	const string HW_C_INGAME_TEXT_BOX_NAME_SETUP_LOCAL = "%@ says";
	const string HW_C_INGAME_TEXT_BOX_NAME_SETUP_ZONE = "%@ shouts";
	const string HW_C_INGAME_TEXT_BOX_NAME_SETUP_WHISPER = "%@ whispers to you";
    const string HW_C_INGAME_TEXT_BOX_NAME_SETUP_WHISPER_OUT = "You whisper to %@";
    const string HW_C_INGAME_TEXT_BOX_NAME_SETUP_TEAM = "%@ tells the group";
	const string HW_C_INGAME_TEXT_BOX_NAME_SETUP_CLAN = "%@ tells the clan";
	
	public CChatTextWrapper(string theName, string theText, HW_CHAT_BOX_CHANNEL theChannel, int textID, double timeReceived, string filteredString, bool profanityActive, string color, bool suppress)
	{
		NilAllPointers();
		SetUpText (theName, theText, theChannel, textID, timeReceived, filteredString, profanityActive, color, suppress);
	}
	
	/// <summary>
	/// Defaults that SetUpText overwrites straight away when called from the constructor.
	/// </summary>
	void NilAllPointers()
	{
		m_theText = null;
		m_theName = null;
		m_textID = -1;
	}
	
	void SetUpText(string theName, string theText, HW_CHAT_BOX_CHANNEL theChannel, int textID, double timeReceived,  string filteredString, bool profanityActive, string color, bool suppress)
	{
		m_profanityActive = profanityActive;
		SetName(theName);
		SetText(theText);
		m_filteredText = filteredString;
		SetID(textID);
		SetChannel(theChannel);
		SetColor (color);
		SetTimeRecieved(timeReceived);
		// Runs after the other field setters because CalcProcessedText reads the name, text,
		// filtered text, channel and color.
		SetProcessedText (profanityActive);
		m_suppress = suppress;
	}
	
	public void SetText (string newVal) { m_theText = newVal; }
	
	public string GetText () { return m_theText; }
	
	public void SetName (string newVal) { m_theName = newVal; }
	
	public string GetName () { return m_theName; }
	
	public int GetID() {	return m_textID;	}
	
	public void SetID (int newVal) { m_textID = newVal; }
	
	public HW_CHAT_BOX_CHANNEL GetChannel() {	return m_textChannel;	}
	
	public void SetChannel(HW_CHAT_BOX_CHANNEL textChannel) { m_textChannel = textChannel; }
	
	public void SetColor(string color) { m_color = color; }
	
	public double GetTimeReceived() { return m_timeRecieved; }
	
	public void SetTimeRecieved (double newVal) { m_timeRecieved = newVal; }

	
	void SetProcessedText(bool profanityActive)
	{
		m_processedText = CalcProcessedText (profanityActive);
	}

	
	public string getProcessedText (bool profanityActive) 
	{ 
		// With an empty filtered string both flag values render the same text, so no re-render is
		// needed and the stored flag is left as it was.
		if(profanityActive != m_profanityActive && m_filteredText.Length > 0)
		{
			m_profanityActive = profanityActive;
			SetProcessedText (profanityActive);
		}
		return m_processedText; 
	}
	
	string CalcProcessedText (bool profanityActive)
	{
		StringBuilder nameAndText = new StringBuilder();
		string text = m_theText;
		// Filtered text is used only when filtering is on and a filtered version was supplied;
		// otherwise the raw text is shown.
		if(profanityActive && m_filteredText.Length > 0)
		{
			text = m_filteredText;
		}
		
		// Example: a LOCAL line yields m_color, then the "%@ says" template formatted with the
		// name, then ": ", the chosen text and "[-]". SYSTEM lines drop the sender phrase, and any
		// other channel returns the bare text with no color or "[-]".
		switch(m_textChannel)
		{
			case HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_LOCAL:
				return nameAndText.Append(m_color).Append(CUtilities.CreateFormattedString (HW_C_INGAME_TEXT_BOX_NAME_SETUP_LOCAL, m_theName)).Append(": ").Append(text).Append("[-]").ToString();
			case HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_GLOBAL:
				return nameAndText.Append(m_color).Append(CUtilities.CreateFormattedString (HW_C_INGAME_TEXT_BOX_NAME_SETUP_GLOBAL, m_theName)).Append(": ").Append(text).Append("[-]").ToString();
			case HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_ZONE:
				return nameAndText.Append(m_color).Append(CUtilities.CreateFormattedString (HW_C_INGAME_TEXT_BOX_NAME_SETUP_ZONE, m_theName)).Append(": ").Append(text).Append("[-]").ToString();
			case HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_TEAM:
				return nameAndText.Append(m_color).Append(CUtilities.CreateFormattedString (HW_C_INGAME_TEXT_BOX_NAME_SETUP_TEAM, m_theName)).Append(": ").Append(text).Append("[-]").ToString();
			case HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_GUILD:
				return nameAndText.Append(m_color).Append(CUtilities.CreateFormattedString (HW_C_INGAME_TEXT_BOX_NAME_SETUP_CLAN, m_theName)).Append(": ").Append(text).Append("[-]").ToString();
			case HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_WHISPER_INCOMING:
				return nameAndText.Append(m_color).Append(CUtilities.CreateFormattedString (HW_C_INGAME_TEXT_BOX_NAME_SETUP_WHISPER, m_theName)).Append(": ").Append(text).Append("[-]").ToString();
			case HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_WHISPER_OUTGOING:
				return nameAndText.Append(m_color).Append(CUtilities.CreateFormattedString (HW_C_INGAME_TEXT_BOX_NAME_SETUP_WHISPER_OUT, m_theName)).Append(": ").Append(text).Append("[-]").ToString();
			case HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM:
				return nameAndText.Append(m_color).Append(text).Append("[-]").ToString();
			default:
				return text;
		}
	}

	public bool IsSuppressed ()
	{
		return m_suppress;
	}
}
