/// <summary>
/// The latest notice from the server about its state, shared between the main menu and the
/// background task that fetches it. An empty string means there is nothing to report.
/// </summary>
public class ServerStatus
{
	private string m_statusString = string.Empty;
	private string m_statusColor = string.Empty;
	private double m_checkTime;
	private bool m_valid;
	private bool m_requested;

	public string ServerStatusString
	{
		get { return m_statusString; }
	}

	/// <summary>
	/// Colour of the alert icon as "[RRGGBB]", empty for the default.
	/// </summary>
	public string ServerStatusColor
	{
		get { return m_statusColor; }
	}

	public double ServerStatusCheckTime
	{
		get { return m_checkTime; }
	}

	public bool ServerStatusStringValid
	{
		get { return m_valid; }
	}

	public bool ServerStatusStringRequested
	{
		get { return m_requested; }
	}

	public void ServerStatusRequested()
	{
		m_requested = true;
	}

	/// <summary>
	/// Stores a fetched notice; the request is answered and the next check counts from checkTime.
	/// </summary>
	internal void SetStatus(string statusString, string statusColor, double checkTime)
	{
		lock (this)
		{
			m_statusString = statusString ?? string.Empty;
			m_statusColor = statusColor ?? string.Empty;
			m_checkTime = checkTime;
			m_valid = true;
			m_requested = false;
		}
	}

	/// <summary>
	/// Forgets the notice, so the next main menu update fetches it again.
	/// </summary>
	public void Reset()
	{
		lock (this)
		{
			m_statusString = string.Empty;
			m_statusColor = string.Empty;
			m_checkTime = 0;
			m_valid = false;
			m_requested = false;
		}
	}
}
