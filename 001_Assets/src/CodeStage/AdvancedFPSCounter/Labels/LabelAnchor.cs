namespace CodeStage.AdvancedFPSCounter.Labels
{
	/// <summary>
	/// Possible label positions on screen
	/// </summary>
	public enum LabelAnchor:byte
	{
		/// <summary>
		/// The byte base keeps each anchor to one byte.
		/// </summary>
		UpperLeft,
		UpperRight,
		LowerLeft,
		LowerRight,
		LowerMiddle
	}
}
