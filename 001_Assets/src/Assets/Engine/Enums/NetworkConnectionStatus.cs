/*
 * Enum listing connection states in declaration order, from CS_NotStarted (0) to CS_ConnectionLost
 * (13).
 */
using Assets.Engine.Enums;


namespace Assets.Engine.Enums
{
	public enum NetworkConnectionStatus
	{
		CS_NotStarted = 0,
		CS_ConnectingToPatch,
		CS_FinishedConnectingToPatch,
		CS_StartPatching,
    	CS_Patching,
		CS_FinishedPatching,
		CS_NoSelectedWorld,
		CS_NeedWorldSelect,
		CS_OpeningPorts,
		CS_ReadyToConnect,
		CS_Disconnected,
		CS_Connecting,
		CS_Connected,
		CS_ConnectionLost,
		/// <summary>
		/// This is an alias of CS_Connecting, so it equals 11 and adds no new state.
		/// </summary>
		CS_ConnectingToWorldServer = CS_Connecting
	}
}
