/*
 * Holds one help topic's heading and description with its list button; setChecked ticks or clears
 * that button's UIToggle, and CUI_HelpPage matches clicked buttons against m_button.
 */
using UnityEngine;

class CHelpTopic
{
	
	private string m_heading;
	private string m_description;
	internal GameObject m_button;
	
	public CHelpTopic(string heading, string description, GameObject button)
	{
		this.m_heading = heading;
		this.m_description = description;
		this.m_button = button;
	}
	
	public string GetHeading()
	{
		return this.m_heading;
	}
	
	public string GetDescription()
	{
		return this.m_description;
	}
	
	public void setChecked(bool isChecked)
	{
		this.m_button.GetComponent<UIToggle>().value = isChecked;
	}
}
