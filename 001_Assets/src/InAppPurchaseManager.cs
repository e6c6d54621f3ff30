/*
 * Defines the store-independent purchase API: game code attaches to the events and calls the
 * abstract request methods, while each platform subclass raises the events through the protected
 * On methods when its store replies. Payloads are typed object, so listeners cast to the
 * platform's own types, such as StoreKitTransaction or GooglePurchase.
 */
using System;
using System.Collections.Generic;

public abstract class InAppPurchaseManager
{
	public event Action< object > PurchaseSuccessfulEvent;
	public event Action< object > PurchaseFailedEvent;
	public event Action< object > PurchaseCancelledEvent;
	public event Action< object, object > QueryInventoryEvent;
	public event Action< object > ConsumeProductSuccessEvent;
    public event Action< object > BillingSupportedEvent;

	public bool BillingSupported { get; set; }
	
	/// <summary>
	/// Each raiser invokes its event directly, so a listener must be attached before the store's
	/// reply arrives, including again after ClearSubscriptions.
	/// </summary>
	protected virtual void OnPurchaseSuccess( object p ) { PurchaseSuccessfulEvent( p ); }
	protected virtual void OnPurchaseFailure( object p ) { PurchaseFailedEvent( p ); }
	protected virtual void OnPurchaseCancelled( object p ) { PurchaseCancelledEvent( p ); }
	protected virtual void OnQueryInventorySuccess( object p, object p2 ) { QueryInventoryEvent( p, p2 ); }
	protected virtual void OnConsumeSuccess( object p ) { ConsumeProductSuccessEvent( p ); }
    protected virtual void OnBillingSupported( object p ) { BillingSupportedEvent( p ); }

    // Abstract methods
    public abstract void Initialise();
    public abstract void Shutdown();
	public abstract void BeginPurchase(string inAppPurchase);
	public abstract void ConsumePurchase(string inAppPurchase);
	public abstract void QueryInventory( List< string > skus );
	public abstract void FinishPendingTransactions();

	/// <summary>
	/// Called from the subclasses' Shutdown; setting these event fields to null drops all of their
	/// listeners at once.
	/// </summary>
	protected void ClearSubscriptions()
	{
		PurchaseSuccessfulEvent = null;
		PurchaseFailedEvent = null;
		QueryInventoryEvent = null;
		ConsumeProductSuccessEvent = null;
        BillingSupportedEvent = null;
	}
}
