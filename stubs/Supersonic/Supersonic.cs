// Stand-in for the Supersonic offer-wall SDK. No ad network is reached: the calls are recorded and
// no offer wall opens.
using System.Collections.Generic;

public static class Supersonic
{
	public static void init()
	{
		SdkCalls.Record("Supersonic.init");
	}

	public static void showOfferWall(string applicationKey, string applicationUserId, Dictionary<string, object> parameters)
	{
		SdkCalls.Record("Supersonic.showOfferWall", applicationKey, applicationUserId, parameters);
	}
}
