/*
 * String key constants for the PlayerPrefs entries that hold durable inventory, transaction state
 * and bad IAP transactions.
 */
using UnityEngine;

public static class PlayerPrefsKeys
{
	public const string DurableInventory  = "DurableInventory";
	public const string TransactionState  = "TransactionState";
	public const string BadTransactions   = "BadIAPTransactions";
}
