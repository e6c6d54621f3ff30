/*
 * Pairs a placeholder, stored wrapped in square brackets ("hp" becomes "[hp]"), with its
 * replacement text.
 */
using UnityEngine;

internal class CStringSub
{
	public string m_originalString;
	public string m_replacementString;
	
	public CStringSub(string originalString)
	{
		m_originalString = "[" + originalString + "]";
		m_replacementString = null;
	}
	
	/// <summary>
	/// Keeps the first replacement given; later calls are ignored.
	/// </summary>
	public void setReplacementString(string replacementString)
	{
		if (m_replacementString == null)
		{
			m_replacementString = replacementString;
		}
	}
}
