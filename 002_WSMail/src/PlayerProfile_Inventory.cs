/*
 * Manages the saved inventory counts and the player's lives. Inventory items are keyed by the
 * InventoryItem enum name, and every change is saved straight away. AwardBoost sends a boost id
 * either to the timed boost list or to the inventory. ModifyHealth keeps lives between 0 and 5,
 * restarts the regen timer, updates the header, reinstalls local notifications and saves.
 */
using UnityEngine;
using System;

public partial class PlayerProfile : MonoBehaviour {
	public int AttackFourDrops;
	public int AttackFiveDrops;
	public int TimeBoostQuantity;
	public int MatchesBoostQuantity;
	public int BlastBoostQuantity;
	public int StunRoarBoostDuration;
	public int TimeContMainQuantity;
	public int TimeContBonusQuantity;
	public int MovesContMainQuantity;
	public int MovesContBonusQuantity;
	public int NukeContBonusQuantity;
	public int HealthContMainPercentage;
	public int HealthContBonusPercentage;


	//Life and Purchasing
	private DateTime _prevLifeTime;

	/// <summary>
	/// Each stored count is clamped to 0..15 before it is summed. For example, counts of 20 and -2
	/// add 15 and 0, giving 15.
	/// </summary>
	public int GetAllInventoryQuantities() {
		int quantity = 0;
		foreach ( int number in MyData.Player.inventory.Values ) {
			quantity += Mathf.Clamp( number, 0, 15 );
		}
		return quantity;
	}
	
	/// <summary>
	/// Indexes the dictionary directly, so an item name that was never stored makes the indexer
	/// throw instead of returning zero.
	/// </summary>
	public int GetInventoryQuantity( Defines.InventoryItem item ) {
		return MyData.Player.inventory[item.ToString()];
	}
	
	/// <summary>
	/// Only items already present are decremented; the profile is saved whether or not anything
	/// changed.
	/// </summary>
	public void RemoveInventory( Defines.InventoryItem item ) {
		if ( MyData.Player.inventory.ContainsKey( item.ToString() ) ) {
			MyData.Player.inventory[item.ToString()]--;
		}
		SaveLocalProfile();
	}

	public void AddInventory( Defines.InventoryItem item, int quantity ) {
		// NoItem and Count are enum markers rather than real items, so they are ignored and
		// nothing is saved.
		if ( item == Defines.InventoryItem.NoItem || item == Defines.InventoryItem.Count ) {
			return;
		}
		if ( MyData.Player.inventory.ContainsKey( item.ToString() ) ) {
			MyData.Player.inventory[item.ToString()] += quantity;
		}
		SaveLocalProfile();
	}

	/// <summary>
	/// A valid timed boost id starts its timer and is merged into CurrentBoosts. Any other id is
	/// treated as an inventory item name and adds one of that item.
	/// </summary>
	public void AwardBoost( string boostId ) {
		if ( TimedBoost.IsValidTimedBoost( boostId ) ) {
			TimedBoost boost = new TimedBoost( boostId );
			boost.ActivateTimer();
			AddTimedBoost( boost );
			PlayerProfile.Inst.SaveLocalProfile();
		}
		else {
			AddInventory( GetInventoryTypeFromString( boostId ), 1 );
		}
	}

	public Defines.InventoryItem GetInventoryTypeFromString( string inventoryId ) {
		// Matches the id against the enum names from value 1 up to, but not including, Count.
		// Value 0 is never matched, and an unknown id returns NoItem.
		for ( int i = 1; i < (int)Defines.InventoryItem.Count; i++ ) {
			if ( ( (Defines.InventoryItem)i ).ToString() == inventoryId ) {
				return (Defines.InventoryItem)i;
			}
		}
		return Defines.InventoryItem.NoItem;
	}
	
	/// <summary>
	/// Healing and damage share this path. Losses are skipped entirely while infinite lives are
	/// active.
	/// </summary>
	public void ModifyHealth( int amount, bool doAnimation = true ) {
		if ( amount < 0 && InfiniteLives ) {
			return; // unlimited lives!
		}
		// Take a life, the timer starts again NOW
		if ( amount < 0 && CurrentHealth == 5 ) {
			// The regen timer restarts only when a life is lost from full health. Losing one at 3
			// lives keeps the running countdown, while losing one at 5 starts a new 30-minute
			// wait.
			_prevLifeTime = DateTime.UtcNow;
		}
		
		// Applies the change and then clamps to 0..5. For example, 4 + 3 becomes 5 and 1 - 2
		// becomes 0.
		CurrentHealth += amount;
		if ( CurrentHealth >= 5 ) {
			CurrentHealth = 5;
		}
		if ( CurrentHealth < 0 ) {
			CurrentHealth = 0;
		}
		if ( ShellManager.Inst ) {
			PlayerHeader ph = (PlayerHeader) ShellManager.Inst.getPanel( "PlayerHeader" );
			if ( ph ) {
				ph.SetHealth ( CurrentHealth );
			}
		}

		// re-push notifications
		InstallLocalPushNotifications();

		// Just save now, audiably and visibly the current lifecount
		PlayerProfile.Inst.SaveLocalProfile();
	}
}
