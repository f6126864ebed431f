/*
 * Describes one purchasable product and the Quantity a purchase grants; the constructor sets only
 * catalogue fields, leaving TransactionId and both times at their defaults.
 */
using System;

public class WSAppSku
{
	public static bool InitialUpdateCompleted;
	
	public string PurchaseName;
	public string ProductId;
	public string Price;
	public int Quantity;
	public bool Consumable;
	public string TransactionId;
	public DateTime Updated;
	public DateTime LastPurchaseAttempt;
	
	public WSAppSku(string purchaseName, string productId, string price, int quantity, bool consumable)
	{
		PurchaseName = purchaseName;
		ProductId = productId;
		Price = price;
		Quantity = quantity;
		Consumable = consumable;
	}
}
