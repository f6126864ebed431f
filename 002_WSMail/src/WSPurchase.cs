/*
 * Wraps the store billing plugin in coroutines. Each public call resets one CompletionState field
 * to COMP_FALSE, issues a Request call, and polls through WebService until a GoogleIABManager
 * handler sets that field to COMP_TRUE or COMP_FAIL, or the wait gives up with COMP_TIMEOUT. The
 * inventory handler fills Skus, keeps the owned purchases and lists each touched product in
 * RecentlyUpdatedProducts; a successful purchase adds to all three. StartServices must run first,
 * because it subscribes the handlers and calls init, which opens the session. Consume does not
 * wait; callers poll ConsumeWaitHandler themselves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The platform store. This base speaks to Google Play billing; WSAmazonPurchase overrides the
/// Request* calls for the Amazon store. The plugin callbacks only set the CompletionState flags
/// that the public coroutines wait on.
/// </summary>
public class WSPurchase : WebService
{
	public event Action InventoryUpdatedEvent;
	public event Action<string> RestoreTransaction;
	public Action PurchaseCancelledEvent;
	public Action ConsumeAborted;
	public Action ConsumeFailedItemNotOwnedResponse;
	
	public List<WSSku> Skus = new List<WSSku>();
	public List<string> RecentlyUpdatedProducts = new List<string>();
	public string LastError;
	
	/// <summary>
	/// COMP_FALSE in one of these fields means still waiting. Each coroutine clears its own field
	/// before the request, and the plugin handlers set it.
	/// </summary>
	protected CompletionState sessionOpened, inventoryKnown, purchaseComplete, consumeComplete, restoreComplete;
	
	/// <summary>
	/// Replaced by every inventory answer, added to on each purchase and pruned on consume;
	/// RequestConsume checks it before asking the store.
	/// </summary>
	List<GooglePurchase> ownedPurchases = new List<GooglePurchase>();
	
	public bool SessionOpened { get { return sessionOpened == CompletionState.COMP_TRUE; } }
	public CompletionState SessionWaitHandler(object arg = null) { return sessionOpened; }
	public CompletionState ConsumeWaitHandler(object arg = null) { return consumeComplete; }
	
	// The Amazon store when the app came from it, Google Play otherwise. Survives scene loads.
	public static WSPurchase AddTo(GameObject go)
	{
		WSPurchase purchase = WSApp.Inst.InstalledThroughAmazonStore() ? go.AddComponent<WSAmazonPurchase>() : go.AddComponent<WSPurchase>();
		DontDestroyOnLoad(purchase);
		return purchase;
	}
	
	public virtual void Start()
	{
	}
	
	protected void CallInventoryUpdatedEvent()
	{
		if(InventoryUpdatedEvent != null) InventoryUpdatedEvent();
	}
	
	public virtual IEnumerator StartServices(string key, Action<CompletionState> state = null)
	{
		LastError = string.Empty;
		sessionOpened = CompletionState.COMP_FALSE;
		// The guard stops a repeated StartServices, for example after EndServices, from adding
		// every handler again, since nothing here unsubscribes them.
		if(!subscribed)
		{
			subscribed = true;
			GoogleIABManager.billingSupportedEvent += billingSupportedEvent;
			GoogleIABManager.billingNotSupportedEvent += billingNotSupportedEvent;
			GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
			GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
			GoogleIABManager.purchaseSucceededEvent += purchaseSucceededEvent;
			GoogleIABManager.purchaseFailedEvent += purchaseFailedEvent;
			GoogleIABManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
			GoogleIABManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;
		}
		GoogleIAB.init(key);
		
		CompletionState result = CompletionState.COMP_FALSE;
		// The string-named overload falls back to WaitInterval (0.1 s unless changed) and a 10 s
		// timeout. If billingSupportedEvent never comes, result is COMP_TIMEOUT after 10 real
		// seconds.
		yield return StartCoroutine(WaitForCompletion(SessionWaitHandler, "PurchaseStartServices", null, x => result = x));
		if(state != null) state(result);
	}
	
	public virtual void EndServices()
	{
		// Only the flags are cleared; the plugin handlers stay subscribed, so late answers still
		// update state.
		sessionOpened = inventoryKnown = CompletionState.COMP_FALSE;
	}
	
	public IEnumerator UpdateInventory(string[] productIds, Action<CompletionState> state = null)
	{
		inventoryKnown = CompletionState.COMP_FALSE;
		RequestInventory(productIds);
		yield return StartCoroutine(WaitForCompletion(x => inventoryKnown, "PurchaseUpdateInventory", null, state));
	}
	
	// restored products that the store says are owned raise RestoreTransaction
	public IEnumerator RestoreTransactions(string[] productIds, Action<CompletionState> state = null)
	{
		restoreComplete = CompletionState.COMP_FALSE;
		// This is the same inventory query as UpdateInventory, so the success handler sets
		// restoreComplete and inventoryKnown together and refreshes Skus as well.
		RetrievePurchases(productIds);
		CompletionState result = CompletionState.COMP_FALSE;
		yield return StartCoroutine(WaitForCompletion(x => restoreComplete, "PurchaseRestoreTransactions", null, x => result = x));
		if(result == CompletionState.COMP_TRUE && RestoreTransaction != null)
		{
			// Only requested products that carry a transactionId count. With productIds {"a","b"},
			// where a has "order.1" and b has none, RestoreTransaction is raised once, with "a".
			// ToList takes a snapshot before any handler runs.
			foreach(WSSku sku in Skus.Where(x => productIds.Contains(x.productId) && !string.IsNullOrEmpty(x.transactionId)).ToList())
			{
				RestoreTransaction(sku.productId);
			}
		}
		if(state != null) state(result);
	}
	
	// waits as long as the store's purchase flow takes
	public IEnumerator Purchase(string productId, bool isConsumable, Action<CompletionState> state = null)
	{
		purchaseComplete = CompletionState.COMP_FALSE;
		LastError = string.Empty;
		RequestPurchase(productId, isConsumable);
		// There is no timeout, so if the plugin never answers, this coroutine never ends.
		yield return StartCoroutine(WaitForCompletionIndefinitely(x => purchaseComplete, state));
	}
	
	// the result is read through ConsumeWaitHandler
	public IEnumerator Consume(string productId)
	{
		consumeComplete = CompletionState.COMP_FALSE;
		// In the not-owned branch, RequestConsume can set COMP_FAIL before this method returns.
		RequestConsume(productId);
		yield break;
	}
	
	protected virtual void RequestInventory(string[] skus)
	{
		GoogleIAB.queryInventory(skus);
	}
	
	public virtual void RetrievePurchases(string[] skus)
	{
		GoogleIAB.queryInventory(skus);
	}
	
	protected virtual void RequestPurchase(string item, bool isConsumable)
	{
		GoogleIAB.purchaseProduct(item);
	}
	
	// an item the store does not list as owned has nothing to consume
	protected virtual void RequestConsume(string item)
	{
		// This reflects the last inventory answer plus any later purchases, not a fresh query.
		if(ownedPurchases.Any(x => x.productId == item))
		{
			GoogleIAB.consumeProduct(item);
		}
		else
		{
			consumeComplete = CompletionState.COMP_FAIL;
			if(ConsumeAborted != null) ConsumeAborted();
		}
	}
	
	#region GoogleIABManager
	
	bool subscribed;
	
	void billingSupportedEvent()
	{
		sessionOpened = CompletionState.COMP_TRUE;
	}
	
	void billingNotSupportedEvent(string error)
	{
		LastError = error;
		sessionOpened = CompletionState.COMP_FAIL;
	}
	
	void queryInventorySucceededEvent(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
	{
		// The list is replaced before FindOrAddSku appends to it. A product that is both listed in
		// skus and owned is therefore added twice: {"a"} listed and "a" owned gives ["a","a"].
		RecentlyUpdatedProducts = new List<string>();
		foreach(GoogleSkuInfo info in skus)
		{
			WSSku sku = FindOrAddSku(info.productId);
			sku.title = info.title;
			sku.description = info.description;
			sku.price = info.price;
		}
		ownedPurchases = purchases;
		foreach(GooglePurchase purchase in purchases)
		{
			FindOrAddSku(purchase.productId).transactionId = purchase.orderId;
		}
		// Both flags are set because one query answers either UpdateInventory or
		// RestoreTransactions, whichever is waiting.
		inventoryKnown = restoreComplete = CompletionState.COMP_TRUE;
		CallInventoryUpdatedEvent();
	}
	
	void queryInventoryFailedEvent(string error)
	{
		LastError = error;
		inventoryKnown = restoreComplete = CompletionState.COMP_FAIL;
	}
	
	void purchaseSucceededEvent(GooglePurchase purchase)
	{
		ownedPurchases.Add(purchase);
		// A fresh list, so after a purchase it holds just the bought product.
		RecentlyUpdatedProducts = new List<string>();
		FindOrAddSku(purchase.productId).transactionId = purchase.orderId;
		purchaseComplete = CompletionState.COMP_TRUE;
		CallInventoryUpdatedEvent();
	}
	
	// response 1 is the user cancelling (or the payment not going through)
	void purchaseFailedEvent(string error, int response)
	{
		LastError = error;
		// Only response 1 raises the cancel event; every failure still sets LastError and
		// COMP_FAIL.
		if(response == 1 && PurchaseCancelledEvent != null) PurchaseCancelledEvent();
		purchaseComplete = CompletionState.COMP_FAIL;
	}
	
	void consumePurchaseSucceededEvent(GooglePurchase purchase)
	{
		// This drops every owned entry with that productId, not just one.
		ownedPurchases.RemoveAll(x => x.productId == purchase.productId);
		consumeComplete = CompletionState.COMP_TRUE;
	}
	
	// response 8: the store says the item is not owned
	void consumePurchaseFailedEvent(string error)
	{
		LastError = error;
		// The not-owned case is recognised only by the text "response: 8" inside the error
		// message.
		if(error.Contains("response: 8") && ConsumeFailedItemNotOwnedResponse != null) ConsumeFailedItemNotOwnedResponse();
		consumeComplete = CompletionState.COMP_FAIL;
	}
	
	WSSku FindOrAddSku(string productId)
	{
		WSSku sku = Skus.FirstOrDefault(x => x.productId == productId);
		if(sku == null)
		{
			sku = new WSSku();
			sku.productId = productId;
			Skus.Add(sku);
		}
		// The product is appended even when its sku already existed, so RecentlyUpdatedProducts
		// counts touches, not new products.
		RecentlyUpdatedProducts.Add(productId);
		return sku;
	}
	
	#endregion
}
