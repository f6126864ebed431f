// Stand-in for the store billing plugin: product details from store.json in the data folder; every purchase answers
// cancelled unless a test sets TestPaid; nothing is owned from before. Answers come on a later frame.
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public class GoogleSkuInfo { public string productId, title, description, price; }

public class GooglePurchase { public string productId, orderId; }

public static class GoogleIABManager
{
	public static event Action billingSupportedEvent;
	public static event Action<string> billingNotSupportedEvent, queryInventoryFailedEvent, consumePurchaseFailedEvent;
	public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
	public static event Action<GooglePurchase> purchaseSucceededEvent, consumePurchaseSucceededEvent;
	public static event Action<string, int> purchaseFailedEvent;

	internal static void Supported() { StandIns.Later(() => billingSupportedEvent?.Invoke()); }
	internal static void Inventory(List<GooglePurchase> owned, List<GoogleSkuInfo> skus) { StandIns.Later(() => queryInventorySucceededEvent?.Invoke(owned, skus)); }
	internal static void Purchased(GooglePurchase p, string error, int response) { StandIns.Later(() => { if (p != null) purchaseSucceededEvent?.Invoke(p); else purchaseFailedEvent?.Invoke(error, response); }); }
	internal static void Consumed(GooglePurchase p, string error) { StandIns.Later(() => { if (p != null) consumePurchaseSucceededEvent?.Invoke(p); else consumePurchaseFailedEvent?.Invoke(error); }); }
}

public static class GoogleIAB
{
	/// <summary>Test-only: while true, purchases are paid. Nothing in the game or its data sets it.</summary>
	public static bool TestPaid;
	static readonly List<GooglePurchase> owned = new List<GooglePurchase>();
	static int orders;

	static GoogleIAB() { Host.Resetting += () => { TestPaid = false; owned.Clear(); }; }

	internal static JsonData Product(string sku) { return sku == null ? null : StandIns.Child(StandIns.Load("store.json"), sku); }

	public static void init(string publicKey) { GoogleIABManager.Supported(); }

	/// <summary>Details of the listed products; the owned ones are those paid (by a test) and not consumed.</summary>
	public static void queryInventory(string[] skus)
	{
		List<GoogleSkuInfo> found = new List<GoogleSkuInfo>();
		foreach (string sku in skus)
		{
			JsonData p = Product(sku);
			if (p != null) found.Add(new GoogleSkuInfo { productId = sku, title = StandIns.Str(p, "title"), description = StandIns.Str(p, "description"), price = StandIns.Str(p, "price") });
		}
		GoogleIABManager.Inventory(owned.FindAll(o => Array.IndexOf(skus, o.productId) >= 0), found);
	}

	public static void purchaseProduct(string sku)
	{
		if (Product(sku) == null) { GoogleIABManager.Purchased(null, "Item unavailable (response: 4)", 4); return; }
		if (!TestPaid) { GoogleIABManager.Purchased(null, "User canceled (response: 1)", 1); return; }
		GooglePurchase p = new GooglePurchase { productId = sku, orderId = "order." + ++orders };
		owned.Add(p);
		GoogleIABManager.Purchased(p, null, 0);
	}

	public static void consumeProduct(string sku)
	{
		GooglePurchase p = owned.Find(o => o.productId == sku);
		owned.Remove(p);
		GoogleIABManager.Consumed(p, "Item not owned (response: 8)");
	}
}
