// Stand-in for the Prime31 StoreKit plugin (iOS in-app purchases): StoreKitBinding, StoreKitManager's
// events, StoreKitProduct, StoreKitTransaction, StoreKitDownload. No store is reached and no
// purchase completes: a purchase request is answered with purchaseFailedEvent and a product request
// with an empty product list; purchaseSuccessfulEvent is never raised.
using System;
using System.Collections.Generic;

// Events raised only by an answer the stand-in never gives (a sign-in, a completed purchase).
#pragma warning disable CS0067

public enum StoreKitTransactionState
{
	/// <summary>
	/// Only two states are defined here, while StoreKit's transaction states also include purchased
	/// and restored.
	/// </summary>
	Purchasing,
	Failed
}

public class StoreKitTransaction
{
	public string productIdentifier;
	public string transactionIdentifier;
	public string base64EncodedTransactionReceipt;
	public StoreKitTransactionState transactionState;

	public override string ToString()
	{
		return string.Format("<StoreKitTransaction> ID: {0}, transactionIdentifier: {1}, transactionState: {2}", productIdentifier, transactionIdentifier, transactionState);
	}
}

public class StoreKitProduct
{
	public string productIdentifier;
	public string title;
	public string price;

	public override string ToString()
	{
		return string.Format("<StoreKitProduct> ID: {0}, title: {1}, price: {2}", productIdentifier, title, price);
	}
}

public class StoreKitDownload
{
	public string contentIdentifier;

	public override string ToString()
	{
		return string.Format("<StoreKitDownload> contentIdentifier: {0}", contentIdentifier);
	}
}

public static class StoreKitManager
{
	public static event Action<StoreKitTransaction> transactionUpdatedEvent;
	public static event Action<StoreKitTransaction> productPurchaseAwaitingConfirmationEvent;
	public static event Action<StoreKitTransaction> purchaseSuccessfulEvent;
	public static event Action<string> purchaseCancelledEvent;
	public static event Action<string> purchaseFailedEvent;
	public static event Action<List<StoreKitProduct>> productListReceivedEvent;
	public static event Action<string> productListRequestFailedEvent;
	public static event Action<string> restoreTransactionsFailedEvent;
	public static event Action restoreTransactionsFinishedEvent;
	public static event Action<List<StoreKitDownload>> paymentQueueUpdatedDownloadsEvent;

	internal static void RaisePurchaseFailed(string error)
	{
		if (purchaseFailedEvent != null)
		{
			purchaseFailedEvent(error);
		}
	}

	internal static void RaiseProductListReceived(List<StoreKitProduct> products)
	{
		if (productListReceivedEvent != null)
		{
			productListReceivedEvent(products);
		}
	}
}

public static class StoreKitBinding
{
	public static void requestProductData(string[] productIdentifiers)
	{
		SdkCalls.Record("StoreKitBinding.requestProductData", productIdentifiers);
		NativeCallbacks.Post(() => StoreKitManager.RaiseProductListReceived(new List<StoreKitProduct>()));
	}

	/// <summary>
	/// The quantity is only recorded, while the real plugin asks the App Store to buy that many.
	/// </summary>
	public static void purchaseProduct(string productIdentifier, int quantity)
	{
		SdkCalls.Record("StoreKitBinding.purchaseProduct", productIdentifier, quantity);
		NativeCallbacks.Post(() => StoreKitManager.RaisePurchaseFailed("The store is not available: " + productIdentifier + " was not bought"));
	}

	/// <summary>
	/// Only records the call, while the real plugin finishes the transactions still waiting in the
	/// payment queue.
	/// </summary>
	public static void finishPendingTransactions()
	{
		SdkCalls.Record("StoreKitBinding.finishPendingTransactions");
	}
}
