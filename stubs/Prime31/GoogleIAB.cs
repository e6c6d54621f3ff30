// Stand-in for the Prime31 Google In-App Billing plugin (Android in-app purchases): GoogleIAB,
// GoogleIABManager's events, GooglePurchase, GoogleSkuInfo. No store is reached and no purchase
// completes: billing answers as supported, an inventory query answers with no purchases and no
// products, a purchase request is answered with purchaseFailedEvent and a consume request with
// consumePurchaseFailedEvent; purchaseSucceededEvent is never raised.
using System;
using System.Collections.Generic;

// Events raised only by an answer the stand-in never gives (a sign-in, a completed purchase).
#pragma warning disable CS0067

public class GooglePurchase
{
	public string productId;
	public long purchaseTime;
	public string purchaseToken;

	public override string ToString()
	{
		return string.Format("<GooglePurchase> productId: {0}, purchaseTime: {1}, purchaseToken: {2}", productId, purchaseTime, purchaseToken);
	}
}

public class GoogleSkuInfo
{
	public string productId;
	public string title;
	public string description;
	public string price;

	public override string ToString()
	{
		return string.Format("<GoogleSkuInfo> productId: {0}, title: {1}, description: {2}, price: {3}", productId, title, description, price);
	}
}

public static class GoogleIABManager
{
	public static event Action billingSupportedEvent;
	public static event Action<string> billingNotSupportedEvent;
	public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
	public static event Action<string> queryInventoryFailedEvent;
	public static event Action<GooglePurchase> purchaseSucceededEvent;
	public static event Action<string> purchaseFailedEvent;
	public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
	public static event Action<string> consumePurchaseFailedEvent;

	internal static void RaiseBillingSupported()
	{
		if (billingSupportedEvent != null)
		{
			billingSupportedEvent();
		}
	}

	internal static void RaiseQueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
	{
		if (queryInventorySucceededEvent != null)
		{
			queryInventorySucceededEvent(purchases, skus);
		}
	}

	internal static void RaisePurchaseFailed(string error)
	{
		if (purchaseFailedEvent != null)
		{
			purchaseFailedEvent(error);
		}
	}

	internal static void RaiseConsumePurchaseFailed(string error)
	{
		if (consumePurchaseFailedEvent != null)
		{
			consumePurchaseFailedEvent(error);
		}
	}
}

public static class GoogleIAB
{
	public static void init(string publicKey)
	{
		SdkCalls.Record("GoogleIAB.init", publicKey);
		NativeCallbacks.Post(GoogleIABManager.RaiseBillingSupported);
	}

	public static void unbindService()
	{
		SdkCalls.Record("GoogleIAB.unbindService");
	}

	public static void queryInventory(string[] skus)
	{
		SdkCalls.Record("GoogleIAB.queryInventory", skus);
		NativeCallbacks.Post(() => GoogleIABManager.RaiseQueryInventorySucceeded(new List<GooglePurchase>(), new List<GoogleSkuInfo>()));
	}

	public static void purchaseProduct(string sku)
	{
		SdkCalls.Record("GoogleIAB.purchaseProduct", sku);
		NativeCallbacks.Post(() => GoogleIABManager.RaisePurchaseFailed("The store is not available: " + sku + " was not bought"));
	}

	public static void consumeProduct(string sku)
	{
		SdkCalls.Record("GoogleIAB.consumeProduct", sku);
		NativeCallbacks.Post(() => GoogleIABManager.RaiseConsumePurchaseFailed("No purchase of " + sku + " to consume"));
	}
}
