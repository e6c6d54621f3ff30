using Lidgren.Network;

/// <summary>
/// This is an extremely small class dedicated solely to calculating the lag for the game.
/// </summary>
public class NetworkLatency
{
	private readonly NetworkManager m_networkManager;

	/// <summary>
	/// Stores the last calculated RTT, which we can access outside this class.
	/// </summary>
	private double LastAverageRTT = 0.0;

	/// <summary>
	/// Initiates the NetworkLatency packet calculator.
	/// </summary>
	/// <param name="networkManager"></param>
	internal NetworkLatency(NetworkManager networkManager)
	{
		this.m_networkManager = networkManager;
	}

	/// <summary>
	/// Calculates the latency as half of the network manager's current lag.
	/// </summary>
	internal double CalcLag()
	{
		// Returns 0.0 and leaves the stored value unchanged when there is no network manager.
		if (m_networkManager == null) return 0.0;
		// Half the reported lag, e.g. 120 becomes 60.0, taken as the one-way latency.
		LastAverageRTT = m_networkManager.GetLag() / 2.0;
		return LastAverageRTT;
	}
}
