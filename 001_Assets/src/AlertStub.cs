using UnityEngine;

/// <summary>
/// Stores data for an alert icon stub with text etc.
/// </summary>
internal class AlertStub
{
	// Data store.
	private string m_title = string.Empty;
	/// <summary>
	/// Both fields default to empty but the constructor overwrites them, so a null argument stays
	/// null.
	/// </summary>
	private string m_mainText = string.Empty;
	
	/// <summary>
	/// Constructor for an alert stub.
	/// </summary>
	/// <param name='title'>Alert title.</param>
	/// <param name='mainText'>Alert text.</param>
	internal AlertStub(string title, string mainText)
	{
		// Title and text together are the identity AlertManager uses to reject duplicates.
		this.m_title = title;
		this.m_mainText = mainText;
	}
	
	/// <value>
	/// The title.
	/// </value>
	internal string Title
	{
		get { return m_title; }
	}
	
	/// <value>
	/// The text.
	/// </value>
	internal string MainText
	{
		get { return m_mainText; }
	}
}
