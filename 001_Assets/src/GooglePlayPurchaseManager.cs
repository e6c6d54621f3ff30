/*
 * Adapts the Google Play billing plugin to the InAppPurchaseManager contract. Initialise attaches
 * handlers to GoogleIABManager's static events before calling GoogleIAB.init, so they are in place
 * for its billing-supported or not-supported reply, which sets BillingSupported. Purchase, consume
 * and inventory requests go straight to GoogleIAB and their replies return through those handlers;
 * purchase and inventory results reach the base class events, while consume results are only
 * logged. Shutdown removes the handlers and unbinds the billing service.
 */
using System.Collections.Generic;
using System;

public class GooglePlayPurchaseManager: InAppPurchaseManager, IDisposable
{
	/// <summary>
	/// Handed to GoogleIAB.init in Initialise as the public key.
	/// </summary>
	private const string AppKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";
    
	public GooglePlayPurchaseManager ()
	{
    }

	public override void Initialise()
	{
		GoogleIABManager.consumePurchaseSucceededEvent += GoogleIABManager_consumePurchaseSucceededEvent;
		GoogleIABManager.consumePurchaseFailedEvent += GoogleIABManager_consumePurchaseFailedEvent;
		GoogleIABManager.billingSupportedEvent += GoogleIABManager_billingSupportedEvent;
		GoogleIABManager.billingNotSupportedEvent += GoogleIABManager_billingNotSupportedEvent;
		GoogleIABManager.purchaseSucceededEvent += GoogleIABManager_purchaseSucceededEvent;
		GoogleIABManager.purchaseFailedEvent += GoogleIABManager_purchaseFailedEvent;
		GoogleIABManager.queryInventorySucceededEvent += GoogleIABManager_queryInventorySucceededEvent;
		GoogleIABManager.queryInventoryFailedEvent += GoogleIABManager_queryInventoryFailedEvent;

		// Initialize the GooglePlay Manager with your base64 encoded public key
		GoogleIAB.init( AppKey );
	}

	private void GoogleIABManager_queryInventoryFailedEvent( string obj )
	{
		CUtilities.logDebug( "Query inventory failed: " + obj );
	}

	/// <summary>
	/// arg1 holds owned purchases and arg2 SKU details; both go on unchanged in that order, where
	/// the App Store version passes null and its product list.
	/// </summary>
	private void GoogleIABManager_queryInventorySucceededEvent( List< GooglePurchase > arg1, List< GoogleSkuInfo > arg2 )
	{
		CUtilities.logDebug( "Query inventory succeeded" );
		OnQueryInventorySuccess(arg1, arg2);
	}

	private void GoogleIABManager_billingNotSupportedEvent( string obj )
	{
		CUtilities.logDebug( "Billing not supported: " + obj );
        // Set only by these two callbacks; until one arrives BillingSupported keeps its default of
        // false.
        BillingSupported = false;
    }

	private void GoogleIABManager_billingSupportedEvent()
	{
        // Raised before BillingSupported becomes true, so a listener that reads the property
        // inside its handler still sees the previous value.
        OnBillingSupported(null);
        BillingSupported = true;
		CUtilities.logDebug( "Billing supported" );
	}

	private void GoogleIABManager_purchaseSucceededEvent( GooglePurchase obj )
	{
		OnPurchaseSuccess(obj);
	}

	private void GoogleIABManager_purchaseFailedEvent( string reason )
	{
		OnPurchaseFailure(reason);
	}

	private void GoogleIABManager_consumePurchaseFailedEvent( string obj )
	{
		CUtilities.logDebug( "Consuming Purchase failed: " + obj );
	}

	private void GoogleIABManager_consumePurchaseSucceededEvent( GooglePurchase obj )
	{
		// Only logged; ConsumeProductSuccessEvent is not raised from here.
		CUtilities.logDebug("Consuming purchase succeeded: " + obj.ToString());
	}

	public void Dispose()
	{
		// Add the unsubscriptions
		Shutdown();
	}

	public override void Shutdown()
	{
		ClearSubscriptions();
		GoogleIABManager.consumePurchaseSucceededEvent -= GoogleIABManager_consumePurchaseSucceededEvent;
		GoogleIABManager.consumePurchaseFailedEvent -= GoogleIABManager_consumePurchaseFailedEvent;
		GoogleIABManager.purchaseSucceededEvent -= GoogleIABManager_purchaseSucceededEvent;
		GoogleIABManager.purchaseFailedEvent -= GoogleIABManager_purchaseFailedEvent;
		GoogleIABManager.billingNotSupportedEvent -= GoogleIABManager_billingNotSupportedEvent;
		GoogleIABManager.billingSupportedEvent -= GoogleIABManager_billingSupportedEvent;
		GoogleIABManager.queryInventorySucceededEvent -= GoogleIABManager_queryInventorySucceededEvent;
		GoogleIABManager.queryInventoryFailedEvent -= GoogleIABManager_queryInventoryFailedEvent;
		// Runs after the handlers are detached; a later Initialise calls GoogleIAB.init again.
		GoogleIAB.unbindService();

	}

	public override void BeginPurchase ( string inAppPurchase )
	{
		GoogleIAB.purchaseProduct(inAppPurchase);
	}

	public override void ConsumePurchase(string inAppPurchase)
	{
		// The outcome arrives through the consume events attached in Initialise.
		GoogleIAB.consumeProduct(inAppPurchase);
	}

	public override void QueryInventory( List<string> skus )
	{
	    string[] skusAsStrArray = skus.ToArray();
        CUtilities.logDebug("Android GoogleIAB.queryInventory BEGIN");
        GoogleIAB.queryInventory( skusAsStrArray );
        CUtilities.logDebug("Android GoogleIAB.queryInventory -END-"); 
	}

	public override void FinishPendingTransactions()
	{
		// This Android method is called automatically via the AppStore so manual intervention is not required.
	}
}
