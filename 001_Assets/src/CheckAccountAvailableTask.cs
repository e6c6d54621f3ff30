using System;
using System.IO;
using System.Net;

/// <summary>
/// Asks the patch server whether an account name is still free. The first line of the reply is
/// "Y" (free) or "N" (taken). A free name sets AccountCreate.AccountPassed, which the account page
/// polls to go on and create the account.
/// </summary>
internal class CheckAccountAvailableTask : BaseTask
{
	private readonly string m_username;

	internal CheckAccountAvailableTask(string username)
	{
		m_username = username;
	}

	internal override bool TakeAction(CController controller)
	{
		try
		{
			string addr = AccountCreate.USER_AVAILABILITY_ADDR + "?uname=" + Uri.EscapeDataString(m_username.ToLowerInvariant());
			CUtilities.logDebug("testAccountAvailability address=" + addr);

			WebRequest request = NetworkManager.CreatePatchHttpRequest(addr);
			string status = string.Empty;
			HttpStatusCode code;
			using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
			{
				code = response.StatusCode;
				using (StreamReader reader = new StreamReader(response.GetResponseStream()))
				{
					string[] lines = reader.ReadToEnd().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
					if (lines.Length > 0)
					{
						status = lines[0].Trim();
					}
				}
			}

			if (code != HttpStatusCode.OK)
			{
				controller.CreateAlert("Account Creation", "Unable to check Account Availability.\nPlease try again.");
			}
			else if (status == "Y")
			{
				AccountCreate.AccountPassed = true;
			}
			else if (status == "N")
			{
				controller.CreateAlert("Account Creation", "Account Name is already in use.\nPlease try another");
			}
			else
			{
				controller.CreateAlert("Account Creation", "Unable to check Account Availability.\nPlease try again");
			}
			return true;
		}
		catch (WebException e)
		{
			CUtilities.logDebug("Account availability request failed: " + e.Message);
			controller.CreateAlert("Account Creation", "Unable to check Account Availability.\nPlease try again.");
			return false;
		}
		finally
		{
			AccountCreate.RequestingAccountAvailable = false;
		}
	}
}
