/// <summary>
/// A change to the account made from the options pages: a password change (old and new password),
/// a password reset (user name and e-mail) or an e-mail address to register. The network manager
/// sends it once connected.
/// </summary>
internal class CAccountOptionsAction
{
	internal enum ACCOUNT_ACTION
	{
		AA_CHANGE_PASSWORD,
		AA_RESET_PASSWORD,
		AA_REGISTER_EMAIL
	}

	private readonly CController m_controller;
	private readonly ACCOUNT_ACTION m_action;
	private readonly string m_username;
	private readonly string m_oldPassword;
	private readonly string m_newPassword;
	private readonly string m_email;

	internal CAccountOptionsAction(CController controller, ACCOUNT_ACTION action, string username, string oldPassword, string newPassword, string email)
	{
		m_controller = controller;
		m_action = action;
		m_username = username ?? string.Empty;
		m_oldPassword = oldPassword ?? string.Empty;
		m_newPassword = newPassword ?? string.Empty;
		m_email = email ?? string.Empty;
	}

	internal ACCOUNT_ACTION GetAction()
	{
		return m_action;
	}

	internal string GetUsername()
	{
		return m_username;
	}

	internal string GetOldPassword()
	{
		return m_oldPassword;
	}

	internal string GetNewPassword()
	{
		return m_newPassword;
	}

	internal string GetEmail()
	{
		return m_email;
	}

	/// <summary>
	/// The server's answer, shown to the player. An accepted change is kept: the new password (saved
	/// only where the player saves it), the e-mail address registered.
	/// </summary>
	internal void Completed(bool success, string infoString)
	{
		if (success && m_action == ACCOUNT_ACTION.AA_CHANGE_PASSWORD)
		{
			m_controller.m_settings.SetLastLoginPassword(m_newPassword);
			m_controller.m_settings.SaveSettings();
		}
		else if (success && m_action == ACCOUNT_ACTION.AA_REGISTER_EMAIL)
		{
			m_controller.setEmailRegistered(true);
		}
		m_controller.OpenAccountOptionsFromAccountAction(this, success, infoString);
	}
}
