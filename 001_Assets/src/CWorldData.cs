/// <summary>
/// A world (game server) of the world list: where it is, whether it takes logins, and how many
/// characters the account has there.
/// </summary>
internal class CWorldData
{
	internal enum StatusCode
	{
		Open,
		Busy,
		Full,
		Closed
	}

	private readonly int m_worldID;
	private readonly string m_name;
	private readonly string m_ip;
	private readonly int m_portNo;
	private StatusCode m_statusCode;
	private bool m_loginAvailable;
	private bool m_blocked;

	internal int m_numCharacters;
	internal int m_numMaxCharacters;

	internal CWorldData(int worldID, string name, string ip, int portNo, StatusCode statusCode, bool loginAvailable, bool blocked, int numCharacters, int numMaxCharacters)
	{
		m_worldID = worldID;
		m_name = name;
		m_ip = ip;
		m_portNo = portNo;
		m_statusCode = statusCode;
		m_loginAvailable = loginAvailable;
		m_blocked = blocked;
		m_numCharacters = numCharacters;
		m_numMaxCharacters = numMaxCharacters;
	}

	internal int GetWorldID()
	{
		return m_worldID;
	}

	internal string GetName()
	{
		return m_name;
	}

	internal string GetIP()
	{
		return m_ip;
	}

	internal int GetPortNo()
	{
		return m_portNo;
	}

	internal StatusCode GetStatusCode()
	{
		return m_statusCode;
	}

	internal bool GetLoginAvailable()
	{
		return m_loginAvailable;
	}

	internal bool GetBlocked()
	{
		return m_blocked;
	}

	/// <summary>
	/// A fresher state of the world, as its server reports it.
	/// </summary>
	internal void SetStatus(StatusCode statusCode, bool loginAvailable)
	{
		m_statusCode = statusCode;
		m_loginAvailable = loginAvailable;
	}
}
