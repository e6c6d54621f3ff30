namespace CodeStage.AdvancedFPSCounter
{
    /// <summary>
    /// Possible operation modes
    /// </summary>
    public enum AFPSCounterOperationMode : byte
    {
        /// <summary>
        /// Closed and unloaded
        /// </summary>
        Disabled,

        /// <summary>
        /// It is opened and loaded, but works from the background seamlessly. Sets TargetFrameRate to Application.targetFrameRate.
        /// </summary>
		Background,

        /// <summary>
        /// It is working in a special cycle and limits TargetFrameRate
        /// </summary>
		Normal
    }
}
