namespace Assets.Engine.Enums
{
	/// <summary>
	/// Pending is -1, so 0 and 1 stay as rejected and accepted.
	/// </summary>
	public enum NetworkCommandStatus
	{
		Outstanding = -1, // the command is still pending results
		Rejected = 0, // the command was rejected by the server
		Accepted = 1, // the command was accepted by the server
		Unknown = 2, // the server could not handle the command

		// Other spellings of the values above.
		FAIL = Rejected,
		Failed = Rejected,
		Error = Rejected,
		NetworkCommandStatus_Failure = Rejected,
		Ok = Accepted
	}
}
