using Assets.Engine.Enums;

/// <summary>
/// Creates an account on the game server: the connection is started with the create-account
/// action, which sends the name and password once connected; the server's reply logs the new
/// account in.
/// </summary>
internal class CreateAccountTask : BaseTask
{
	private readonly string m_username;
	private readonly string m_password;
	private readonly Registration_Type m_regType;

	internal CreateAccountTask(string username, string password, Registration_Type regType)
	{
		m_username = username;
		m_password = password;
		m_regType = regType;
	}

	internal override bool TakeAction(CController controller)
	{
		CUtilities.logDebug("Creating " + m_regType + " account " + m_username);
		AccountCreate.Username = m_username;
		AccountCreate.Password = m_password;

		NetworkManager network = controller.m_networkManager;
		network.m_connectionstage = NetworkConnectionStatus.CS_NotStarted;
		network.PrepareConnection(POST_CONNECT_ACTION.PCON_ACT_CREATE_ACCOUNT);
		return true;
	}
}
