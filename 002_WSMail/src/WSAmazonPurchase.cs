/*
 * Amazon in-app purchase backend, where Start rewrites the app's SKU ids and creates a persistent
 * AmazonIAPManager object, and OnEnable and OnDisable attach and detach handlers on its static
 * events. Those handlers only buffer item data and receipts or record failures. Update drains the
 * buffers each frame, merging item details into Skus and receipt tokens into matching entries,
 * then sets the base completion states and raises the inventory-updated event. Inventory, purchase
 * and restore requests go straight to AmazonIAP, and their answers come back through the same
 * buffered path.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

public class WSAmazonPurchase : WSPurchase
{
    GameObject AmazonIAPManagerGameObject;

    /// <summary>
    /// These buffers are filled by AmazonIAPManager callbacks and emptied by Update.
    /// </summary>
    List<AmazonItem> AvailableItems = new List<AmazonItem>();
    List<string> UnavailableSkus = new List<string>();
    List<AmazonReceipt> Receipts = new List<AmazonReceipt>();

    public WSAmazonPurchase()
	{
	}

    [System.Diagnostics.Conditional("WSLOG")]
    void Log(object message)
    {
    }

//////////////////////////////////////////////////////////////////////
// MonoBehaviour
//////////////////////////////////////////////////////////////////////

#region MonoBehaviour

void OnEnable()
{
	// These are static events, so every handler added here has to be removed in OnDisable to stop
	// the component receiving them after it is disabled.
	AmazonIAPManager.itemDataRequestFailedEvent += itemDataRequestFailedEvent;
	AmazonIAPManager.itemDataRequestFinishedEvent += itemDataRequestFinishedEvent;
	AmazonIAPManager.purchaseFailedEvent += purchaseFailedEvent;
	AmazonIAPManager.purchaseSuccessfulEvent += purchaseSuccessfulEvent;
	AmazonIAPManager.purchaseUpdatesRequestFailedEvent += purchaseUpdatesRequestFailedEvent;
	AmazonIAPManager.purchaseUpdatesRequestSuccessfulEvent += purchaseUpdatesRequestSuccessfulEvent;
    AmazonIAPManager.onSdkAvailableEvent += onSdkAvailableEvent;
    AmazonIAPManager.onGetUserIdResponseEvent += onGetUserIdResponseEvent;
}


void OnDisable()
{
	// Remove all event handlers
	AmazonIAPManager.itemDataRequestFailedEvent -= itemDataRequestFailedEvent;
	AmazonIAPManager.itemDataRequestFinishedEvent -= itemDataRequestFinishedEvent;
	AmazonIAPManager.purchaseFailedEvent -= purchaseFailedEvent;
	AmazonIAPManager.purchaseSuccessfulEvent -= purchaseSuccessfulEvent;
	AmazonIAPManager.purchaseUpdatesRequestFailedEvent -= purchaseUpdatesRequestFailedEvent;
	AmazonIAPManager.purchaseUpdatesRequestSuccessfulEvent -= purchaseUpdatesRequestSuccessfulEvent;
    AmazonIAPManager.onSdkAvailableEvent -= onSdkAvailableEvent;
    AmazonIAPManager.onGetUserIdResponseEvent -= onGetUserIdResponseEvent;
}

#endregion


#region AmazonIAPManager

void itemDataRequestFailedEvent()
{
    // A failure is recorded at once, while success only counts once Update runs ProcessItems.
    inventoryKnown = CompletionState.COMP_FAIL;
    LastError = "itemDataRequestFailed";
}

void itemDataRequestFinishedEvent( List<string> unavailableSkus, List<AmazonItem> availableItems )
{
	AvailableItems.AddRange(availableItems);
	UnavailableSkus.AddRange(unavailableSkus);
}

void purchaseFailedEvent( string reason )
{
	purchaseComplete = CompletionState.COMP_FAIL;
	LastError = reason;
}

void purchaseSuccessfulEvent( AmazonReceipt receipt )
{
	// purchaseComplete is set later, in ProcessReceipts, after the receipt is matched against
	// Skus.
	Receipts.Add(receipt);
}


void purchaseUpdatesRequestFailedEvent()
{
	purchaseComplete = CompletionState.COMP_FAIL;
}

void purchaseUpdatesRequestSuccessfulEvent( List<string> revokedSkus, List<AmazonReceipt> receipts )
{
	// Revoked SKUs are not used, and only the receipts are queued.
	Receipts.AddRange(receipts);
}
	
void onSdkAvailableEvent( bool isTestMode )
{
}

void onGetUserIdResponseEvent( string userId )
{
}

#endregion

    public override void Start()
    {
        foreach (WSAppSku appSku in WSApp.SkuList)
        {
            // Ids are rewritten in place in the shared WSApp.SkuList, so every later reader of
            // that list sees the prefixed form.
            appSku.ProductId = "com.rogue.smash3." + appSku.ProductId;
        }

        AmazonIAPManagerGameObject = new GameObject("AmazonIAPManager");
        DontDestroyOnLoad(AmazonIAPManagerGameObject);
        AmazonIAPManagerGameObject.AddComponent<AmazonIAPManager>();

        base.Start();
    }

    void Update()
    {
        // Process any pending items
        if( AvailableItems.Any() || UnavailableSkus.Any() )
        {
            // Items are processed before receipts, so SKUs created from item data in this frame
            // can already take receipt tokens below.
            ProcessItems();
        }

        // Process any pending receipts
        if( Receipts.Any() && Skus.Any() )
        {
            // Receipts stay in the buffer until Skus has at least one entry, because tokens are
            // only stored on existing Skus.
            ProcessReceipts();
        }
    }

    void ProcessItems()
    {
        // RecentlyUpdatedProducts is replaced for each batch, so inventory listeners see only this
        // batch's skus.
        RecentlyUpdatedProducts = new List<string>();
        foreach( AmazonItem item in AvailableItems )
        {
            RecentlyUpdatedProducts.Add( item.sku );

            var existingSku = Skus.FirstOrDefault( x => x.productId == item.sku );
            if (existingSku == null)
            {
                existingSku = new WSSku();
                existingSku.productId = item.sku;
                Skus.Add( existingSku );
            }
            
            existingSku.title = item.title;
            existingSku.description = item.description;
			existingSku.price = item.price;
        }
        AvailableItems.Clear();
        // Unavailable SKUs are cleared without changing Skus.
        UnavailableSkus.Clear();

        inventoryKnown = CompletionState.COMP_TRUE;
        CallInventoryUpdatedEvent();
    }

    void ProcessReceipts()
    {
        RecentlyUpdatedProducts = new List<string>();
        foreach( AmazonReceipt receipt in Receipts )
        {
            RecentlyUpdatedProducts.Add( receipt.sku );

            var existingSku = Skus.FirstOrDefault( x => x.productId == receipt.sku );
            if (existingSku == null)
            {
                // Receipts for unknown SKUs are still listed as updated and still cleared, so
                // receipts for a and b with only a in Skus put both in RecentlyUpdatedProducts but
                // store a token only on a.
                continue;
            }
            
            existingSku.transactionId = receipt.token;
        }
        Receipts.Clear();

        restoreComplete = CompletionState.COMP_TRUE;
        purchaseComplete = CompletionState.COMP_TRUE;

        CallInventoryUpdatedEvent();
    }

    public override IEnumerator StartServices( string key, Action<CompletionState> state = null )
    {
        // The key is not used, the session counts as open at once, and the callback gets COMP_TRUE
        // before any Amazon call.
        LastError = string.Empty;
        inventoryKnown = CompletionState.COMP_FALSE;
	    sessionOpened = CompletionState.COMP_TRUE;

        if( state != null )
        {
            state(CompletionState.COMP_TRUE);
        }

        yield break;
    }

    public override void EndServices()
    {
        sessionOpened = inventoryKnown = CompletionState.COMP_FALSE; 
    }

    protected override void RequestInventory( string[] skus )
    {
        AmazonIAP.initiateItemDataRequest(skus);
    }

    public override void RetrievePurchases( string[] skus )
    {
        StartCoroutine(RetrieveAllPurchases(skus));
    }

    IEnumerator RetrieveAllPurchases( string[] skus )
    {
        // The P31Offset preference is reset to BEGINNING and saved, then one frame passes before
        // an item data request is made for the given skus.
        PlayerPrefs.SetString("P31Offset", "BEGINNING");
        PlayerPrefs.Save();
        
        yield return null;
        
        AmazonIAP.initiateItemDataRequest(skus);
    }

    protected override void RequestPurchase( string item, bool isConsumable )
    {
        AmazonIAP.initiatePurchaseRequest(item);
    }

    protected override void RequestConsume( string item )
    {
        // No Amazon call is made, and consumption is reported complete at once.
        consumeComplete = CompletionState.COMP_TRUE;
    }
}
