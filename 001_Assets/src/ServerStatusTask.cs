using System;
using System.IO;
using System.Net;
using Lidgren.Network;

/// <summary>
/// Fetches the server notice from the patch server: the first line of the reply is the alert
/// colour ("[RRGGBB]" or empty), the rest is the notice. No answer counts as no notice, so the
/// menu asks again after its recheck time.
/// </summary>
internal class ServerStatusTask : BaseTask
{
	internal ServerStatusTask()
	{
	}

	internal override bool TakeAction(CController controller)
	{
		string colour = string.Empty;
		string text = string.Empty;
		try
		{
			WebRequest request = NetworkManager.CreatePatchHttpRequest(CUtilities.PATCH_SERVER_ROOT + "ServerStatus.aspx");
			using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
			{
				if (response.StatusCode == HttpStatusCode.OK)
				{
					using (StreamReader reader = new StreamReader(response.GetResponseStream()))
					{
						string first = reader.ReadLine();
						if (first != null)
						{
							colour = first.Trim();
							text = reader.ReadToEnd().Trim();
						}
					}
				}
			}
		}
		catch (Exception e)
		{
			CUtilities.logDebug("Server status request failed: " + e.Message);
		}
		controller.ServerStatus.SetStatus(text, colour, NetTime.Now);
		return true;
	}
}
