// Stand-in for the NativeX ads and offer-wall SDK (NativeXCore, NativeXAndroid, NativeXiOS,
// NativeXAdPlacement, NativeXHandler). No ad network is reached: the calls are recorded, the
// initialization reports that the service is not available, and no ad is fetched, shown or paid out.
using UnityEngine;

public enum NativeXAdPlacement
{
	PLAYERGENERATED
}

public class NativeXAndroid
{
	private readonly int m_appId;
	private readonly string m_packageName;
	private readonly string m_appName;
	private readonly string m_publisherUserId;

	public NativeXAndroid(int appId, string packageName, string appName, string publisherUserId)
	{
		m_appId = appId;
		m_packageName = packageName;
		m_appName = appName;
		m_publisherUserId = publisherUserId;
	}

	public override string ToString()
	{
		return "NativeXAndroid appId: " + m_appId + ", package: " + m_packageName + ", app: " + m_appName + ", publisherUserId: " + m_publisherUserId;
	}
}

public class NativeXiOS
{
	private readonly int m_appId;
	private readonly string m_appName;
	private readonly string m_publisherUserId;

	public NativeXiOS(int appId, string appName, string publisherUserId)
	{
		m_appId = appId;
		m_appName = appName;
		m_publisherUserId = publisherUserId;
	}

	public override string ToString()
	{
		return "NativeXiOS appId: " + m_appId + ", app: " + m_appName + ", publisherUserId: " + m_publisherUserId;
	}
}

// The scene object the SDK's native side reports to; nothing reports here.
public class NativeXHandler : MonoBehaviour
{
}

public static class NativeXCore
{
	// False: the ad service is not available.
	public static bool initialization(NativeXAndroid android, NativeXiOS iOS)
	{
		SdkCalls.Record("NativeXCore.initialization", android, iOS);
		return false;
	}

	public static void appWasRun()
	{
		SdkCalls.Record("NativeXCore.appWasRun");
	}

	public static void fetchAd(NativeXAdPlacement placement)
	{
		SdkCalls.Record("NativeXCore.fetchAd", placement);
	}

	public static void showAd(NativeXAdPlacement placement)
	{
		SdkCalls.Record("NativeXCore.showAd", placement);
	}

	public static void redeemCurrency()
	{
		SdkCalls.Record("NativeXCore.redeemCurrency");
	}
}
