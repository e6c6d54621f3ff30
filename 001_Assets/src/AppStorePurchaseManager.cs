/*
 * Adapts the StoreKit plugin to the shared InAppPurchaseManager contract. Initialise attaches
 * private handlers to StoreKitManager's static events, and the request methods call
 * StoreKitBinding, whose replies arrive later through those handlers. Only the product-list,
 * purchase-success, purchase-failed and purchase-cancelled callbacks are forwarded to the base
 * class events; the other handlers only log. Shutdown detaches the same handlers and drops the
 * base class listeners, so Initialise and Shutdown are meant to run in pairs: a second Initialise
 * without a Shutdown between them attaches each handler again, and its callbacks then run twice.
 */
using UnityEngine;
using System.Collections.Generic;

public class AppStorePurchaseManager : InAppPurchaseManager, System.IDisposable
{
	public AppStorePurchaseManager ()
	{
	}

	/// <summary>
	/// The handlers go onto static events, so they stay attached until Shutdown removes the same
	/// delegates; this list and the one in Shutdown must be kept in step.
	/// </summary>
	public override void Initialise()
	{
        CUtilities.logDebug("AppStorePurchaseManager Initialise() BEGIN");
		StoreKitManager.transactionUpdatedEvent += transactionUpdatedEvent;
		StoreKitManager.productPurchaseAwaitingConfirmationEvent += productPurchaseAwaitingConfirmationEvent;
		StoreKitManager.purchaseSuccessfulEvent += purchaseSuccessfulEvent;
		StoreKitManager.purchaseCancelledEvent += purchaseCancelledEvent;
		StoreKitManager.purchaseFailedEvent += purchaseFailedEvent;
		StoreKitManager.productListReceivedEvent += productListReceivedEvent;
		StoreKitManager.productListRequestFailedEvent += productListRequestFailedEvent;
		StoreKitManager.restoreTransactionsFailedEvent += restoreTransactionsFailedEvent;
		StoreKitManager.restoreTransactionsFinishedEvent += restoreTransactionsFinishedEvent;
		StoreKitManager.paymentQueueUpdatedDownloadsEvent += paymentQueueUpdatedDownloadsEvent;
        CUtilities.logDebug("AppStorePurchaseManager Initialise() -END-");
	}

	/// <summary>
	/// Lets a using block or an explicit Dispose tear down through the same path as Shutdown.
	/// </summary>
	public void Dispose()
	{
		// Add the unsubscriptions
		Shutdown();
	}

	public override void Shutdown()
	{
        CUtilities.logDebug("AppStorePurchaseManager Shutdown() BEGIN");
		// Removes the listeners game code attached to the base class events, then the lines below
		// remove the handlers this class attached to StoreKitManager.
		ClearSubscriptions();
		StoreKitManager.transactionUpdatedEvent -= transactionUpdatedEvent;
		StoreKitManager.productPurchaseAwaitingConfirmationEvent -= productPurchaseAwaitingConfirmationEvent;
		StoreKitManager.purchaseSuccessfulEvent -= purchaseSuccessfulEvent;
		StoreKitManager.purchaseCancelledEvent -= purchaseCancelledEvent;
		StoreKitManager.purchaseFailedEvent -= purchaseFailedEvent;
		StoreKitManager.productListReceivedEvent -= productListReceivedEvent;
		StoreKitManager.productListRequestFailedEvent -= productListRequestFailedEvent;
		StoreKitManager.restoreTransactionsFailedEvent -= restoreTransactionsFailedEvent;
		StoreKitManager.restoreTransactionsFinishedEvent -= restoreTransactionsFinishedEvent;
		StoreKitManager.paymentQueueUpdatedDownloadsEvent -= paymentQueueUpdatedDownloadsEvent;
        CUtilities.logDebug("AppStorePurchaseManager Shutdown() -END-");
	}

	public override void BeginPurchase ( string inAppPurchase )
	{
        CUtilities.logDebug("AppStorePurchaseManager BeginPurchase() \"" + inAppPurchase + "\" BEGIN");

		// Requests a quantity of one; the outcome is not returned here but reported later through
		// purchaseSuccessfulEvent, purchaseFailedEvent or purchaseCancelledEvent.
		StoreKitBinding.purchaseProduct( inAppPurchase, 1 );

        CUtilities.logDebug("AppStorePurchaseManager BeginPurchase() \"" + inAppPurchase + "\" -END-");
	}

	/// <summary>
	/// Does nothing on this platform, so callers can call it for either store without a platform
	/// check.
	/// </summary>
	public override void ConsumePurchase(string inAppPurchase)
	{
	}

	public override void FinishPendingTransactions()
	{
        CUtilities.logDebug("AppStorePurchaseManager FinishPendingTransactions() BEGIN");
        
        // This iOS method works differently to Android and we need to ensure that once iOS purchases are completed locally that we confirm this with the App Store backend
        StoreKitBinding.finishPendingTransactions();

        CUtilities.logDebug("AppStorePurchaseManager FinishPendingTransactions() -END-");
    }

	public override void QueryInventory( List< string > skus )
	{
	    // Copied to an array because the binding takes string[]; a null list throws here, before
	    // anything is logged.
	    string[] skusAsStr = skus.ToArray();

        CUtilities.logDebug("AppStorePurchaseManager QueryInventory() BEGIN");
        
        // Gather info about our products (like price)
        StoreKitBinding.requestProductData(skusAsStr);
        
        CUtilities.logDebug("AppStorePurchaseManager QueryInventory() -END-");
	}

	private void transactionUpdatedEvent( StoreKitTransaction transaction )
	{
		CUtilities.logDebug( "AppStorePurchaseManager transactionUpdatedEvent().  Transaction: " + transaction );
	}

	private void productListReceivedEvent( List< StoreKitProduct > productList )
	{
		// This list is the asynchronous reply to requestProductData from QueryInventory.
		CUtilities.logDebug( "AppStorePurchaseManager productListReceivedEvent().  Total products received: " + productList.Count );

		foreach( StoreKitProduct product in productList )
		{
			CUtilities.logDebug( product.ToString() + "\n" );
		}

        CUtilities.logDebug("AppStorePurchaseManager OnQueryInventorySuccess(null, productList).  BEGIN");
        // The first argument is null because this reply carries only product data; Google Play
        // fills that slot with its owned purchases, so QueryInventoryEvent listeners must accept
        // null there.
        OnQueryInventorySuccess(null, productList);
        CUtilities.logDebug("AppStorePurchaseManager OnQueryInventorySuccess(null, productList).  -END-");

    }

	private void productListRequestFailedEvent( string error )
	{
		// Only logs, so a failed product request raises no base class event and
		// QueryInventoryEvent listeners get no reply at all.
		CUtilities.logDebug( "AppStorePurchaseManager productListRequestFailedEvent().  Error: " + error );
	}

	private void purchaseFailedEvent( string error )
	{
	    CUtilities.logDebug("AppStorePurchaseManager purchaseFailedEvent() BEGIN.  Error: " + error);

        // The raw error string becomes the event payload.
        OnPurchaseFailure( error );

	    CUtilities.logDebug("AppStorePurchaseManager purchaseFailedEvent() -END-.  Error: " + error);
	}

	private void purchaseCancelledEvent( string error )
	{
        CUtilities.logDebug("AppStorePurchaseManager purchaseCancelledEvent() BEGIN.  Error: " + error);

        // Cancellation has its own event, separate from failure, again with the error string as
        // payload.
        OnPurchaseCancelled( error );

        CUtilities.logDebug("AppStorePurchaseManager purchaseCancelledEvent() -END-.  Error: " + error);
    }

	private void productPurchaseAwaitingConfirmationEvent( StoreKitTransaction transaction )
	{
		CUtilities.logDebug( "AppStorePurchaseManager productPurchaseAwaitingConfirmationEvent().  Transaction: " + transaction );
	}

	private void purchaseSuccessfulEvent( StoreKitTransaction transaction )
	{
		CUtilities.logDebug( "AppStorePurchaseManager purchaseSuccessfulEvent() BEGIN.  Transaction: " + transaction );
        
        string productId = transaction.productIdentifier;
        string transactionId = transaction.transactionIdentifier;
        string receipt = transaction.base64EncodedTransactionReceipt;
        string message = string.Format( "purchaseSuccessfulEvent Prod:{0} Tran:{1} State:{2} Receipt:{3}", productId, transactionId, transaction.transactionState, receipt );

        // The whole StoreKitTransaction is passed on, so listeners read the product id,
        // transaction id and receipt from it themselves.
        OnPurchaseSuccess(transaction);

        CUtilities.logDebug("AppStorePurchaseManager purchaseSuccessfulEvent() -END-.  Transaction: " + transaction);
    }

	private void restoreTransactionsFailedEvent( string error )
	{
		// Restore results are only logged; no base class event exists for them.
		CUtilities.logDebug( "AppStorePurchaseManager restoreTransactionsFailedEvent().  Error: " + error );
	}

	private void restoreTransactionsFinishedEvent()
	{
		CUtilities.logDebug( "AppStorePurchaseManager restoreTransactionsFinished()" );
	}

	private void paymentQueueUpdatedDownloadsEvent( List< StoreKitDownload > downloads )
	{
		// Download updates are only logged, one line per StoreKitDownload.
		CUtilities.logDebug( "AppStorePurchaseManager paymentQueueUpdatedDownloadsEvent(): " );
		foreach( var dl in downloads )
			CUtilities.logDebug( dl.ToString() );
	}
}
