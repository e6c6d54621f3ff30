using Assets.Engine.Enums;

/// <summary>
/// Turns the guest account into a named one. Over a live connection the guest's credentials go
/// with the new name and password; otherwise the connection is started with the create-account
/// action.
/// </summary>
internal class RegisterGuestAccountTask : BaseTask
{
	private readonly string m_username;
	private readonly string m_password;
	private readonly string m_guestPass;
	private readonly string m_guestUsername;

	internal RegisterGuestAccountTask(string username, string password, string guestPass, string guestUsername)
	{
		m_username = username;
		m_password = password;
		m_guestPass = guestPass;
		m_guestUsername = guestUsername;
	}

	internal override bool TakeAction(CController controller)
	{
		CUtilities.logDebug("Registering guest account " + m_guestUsername + " as " + m_username);
		AccountCreate.Username = m_username;
		AccountCreate.Password = m_password;

		NetworkManager network = controller.m_networkManager;
		if (network.m_connectionstage == NetworkConnectionStatus.CS_Connected)
		{
			network.m_PostConnectAction = POST_CONNECT_ACTION.PCON_ACT_CREATE_ACCOUNT;
			network.sendAccountCreate(m_guestPass, m_guestUsername, m_username, m_password);
			network.startWaitingForServerReply();
		}
		else
		{
			network.m_connectionstage = NetworkConnectionStatus.CS_NotStarted;
			network.PrepareConnection(POST_CONNECT_ACTION.PCON_ACT_CREATE_ACCOUNT);
		}
		return true;
	}
}
