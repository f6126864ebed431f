/*
 * Tracks the active timed boosts, merging a new boost into an existing one of the same type. It
 * also supplies icons, titles and descriptions for any boost id. An id that TimedBoost accepts is
 * handled by TimedBoost. Any other id is mapped to an inventory item by enum name. Item-based
 * descriptions fill in the boost quantities set in the Inspector. Unknown items yield empty
 * strings.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public partial class PlayerProfile : MonoBehaviour {

	/// <summary>
	/// Rebuilt on load from the saved expiry strings and written back on each save. Update removes
	/// expired entries while in the Shell scene.
	/// </summary>
	List< TimedBoost > CurrentBoosts = new List< TimedBoost >();

	/// <summary>
	/// Keeps one entry per type among boosts added here. The later expiry and the larger value are
	/// merged separately, so a shorter but stronger boost still raises the value.
	/// </summary>
	public void AddTimedBoost( TimedBoost boost ) {
		TimedBoost boostFound = CurrentBoosts.Find( x => x.Type == boost.Type );
		if ( boostFound != null ) {
			// DateTime.Compare is positive only when the new boost expires later. An equal or
			// earlier expiry leaves the stored one.
			if ( DateTime.Compare( boost.Expires, boostFound.Expires ) > 0 ) {
				boostFound.Expires = boost.Expires;
			}
			if ( boost.value > boostFound.value ) {
				boostFound.value = boost.value;
			}
		}
		else {
			// A boost of a new type is stored as given, so later merges change that same instance.
			CurrentBoosts.Add( boost );
		}
		// The header is refreshed only when a shell manager exists. Nothing is saved here, so
		// callers such as AwardBoost save afterwards.
		if ( ShellManager.Inst != null ) {
			( (PlayerHeader) ShellManager.Inst.getPanel( "PlayerHeader" ) ).RefreshTimedBoostDisplays( false );
		}
	}

	/// <summary>
	/// Returns the live list, not a copy, so callers that change it also change CurrentBoosts.
	/// </summary>
	public List<TimedBoost> GetTimedBoosts() {
		return CurrentBoosts;
	}
	
	///<summary>
	///	Returns a common icon representation of the boost id specified - either from a timed boost or level boost
	///</summary>
	public string GetGenericBoostCommonSprite( string boostId ) {
		// Timed boost ids take priority. Anything else is treated as a level boost inventory item.
		if ( TimedBoost.IsValidTimedBoost( boostId ) ) {
			return TimedBoost.GetTimedBoostCommonIcon( boostId );
		}
		else {
			return GetLevelBoostCommonIcon( boostId );
		}
	}
	
	///<summary>
	///	Returns a common description of the boost id specified - either from a timed boost or level boost
	///</summary>
	public string GetGenericBoostDescription( string boostId ) {
		if ( TimedBoost.IsValidTimedBoost( boostId ) ) {
			// A throwaway TimedBoost is built only to read its description.
			return new TimedBoost( boostId ).GetTimedBoostDescription();
		}
		else {
			return GetLevelBoostDescription( boostId );
		}
	}
	
	///<summary>
	///	returns the sprite for a given item id
	///</summary>
	public string GetLevelBoostCommonIcon( string boostId ) {
		// The string overloads map the id through GetInventoryTypeFromString. An unknown id
		// becomes NoItem and falls through to an empty string.
		return GetLevelBoostCommonIcon( GetInventoryTypeFromString( boostId ) );
	}
	
	/// <summary>
	/// Icon sprite names for level boost items. Items not listed return an empty string.
	/// </summary>
	public string GetLevelBoostCommonIcon( Defines.InventoryItem item ) {
		switch ( item ) {
			case Defines.InventoryItem.ClearRubble:		return "icon_demo";
			case Defines.InventoryItem.ScoreBoost:		return "icon_crit";
			case Defines.InventoryItem.FullAtomic:		return "icon_instant";
			case Defines.InventoryItem.StunRoar:		return "icon_atomicroar";
			case Defines.InventoryItem.LifeSteal:		return "icon_healsteal";
			case Defines.InventoryItem.WildCard:		return "icon_wild";
			case Defines.InventoryItem.BlastTiles:		return "icon_powernode";
			case Defines.InventoryItem.ExtraMatches:	return "icon_extramoves";
			case Defines.InventoryItem.ExtraTime:		return "icon_extratime";
			case Defines.InventoryItem.FreeBlast:	return "icon_fingerblast";
		}
		return string.Empty;
	}
	public string GetLevelBoostDescription( string boostId ) {
		return GetLevelBoostDescription( GetInventoryTypeFromString( boostId ) );
	}
	
	/// <summary>
	/// Three descriptions insert an Inspector quantity into the localized text: blast tiles, extra
	/// matches and extra time.
	/// </summary>
	public string GetLevelBoostDescription( Defines.InventoryItem item ) {
		switch ( item ) {
			case Defines.InventoryItem.ClearRubble:		return Localization.Localize( "purchase_rubbleclear" );
			case Defines.InventoryItem.ScoreBoost:		return Localization.Localize( "purchase_scoreboost" );
			case Defines.InventoryItem.FullAtomic:		return Localization.Localize( "purchase_fullatomic" );
			case Defines.InventoryItem.StunRoar:		return Localization.Localize( "purchase_stunroar" );
			case Defines.InventoryItem.LifeSteal:		return Localization.Localize( "purchase_lifesteal" );
			case Defines.InventoryItem.WildCard:		return Localization.Localize( "purchase_wildcard" );
			case Defines.InventoryItem.BlastTiles:		return string.Format( Localization.Localize( "purchase_blasttiles" ), BlastBoostQuantity );
			case Defines.InventoryItem.ExtraMatches:	return string.Format( Localization.Localize( "purchase_extramoves" ), MatchesBoostQuantity );
			case Defines.InventoryItem.ExtraTime:		return string.Format( Localization.Localize( "purchase_extratime" ), TimeBoostQuantity );
			case Defines.InventoryItem.FreeBlast:	return Localization.Localize( "purchase_fingerblast" );
		}
		return string.Empty;
	}

	public string GetGenericBoostTitle( string boostId ) {
		if ( TimedBoost.IsValidTimedBoost( boostId ) ) {
			return TimedBoost.GetTimedBoostTitle( boostId );
		}
		else {
			return GetLevelBoostTitle( boostId );
		}
	}

	public string GetLevelBoostTitle( string boostId ) {
		return GetLevelBoostTitle( GetInventoryTypeFromString( boostId ) );
	}
	
	/// <summary>
	/// Titles use the powerup_ keys, while descriptions use the purchase_ keys for the same items.
	/// </summary>
	public string GetLevelBoostTitle( Defines.InventoryItem item ) {
		switch ( item ) {
			case Defines.InventoryItem.ClearRubble:		return Localization.Localize( "powerup_rubbleclear" );
			case Defines.InventoryItem.ScoreBoost:		return Localization.Localize( "powerup_scoreboost" );
			case Defines.InventoryItem.FullAtomic:		return Localization.Localize( "powerup_fullatomic" );
			case Defines.InventoryItem.StunRoar:		return Localization.Localize( "powerup_stunroar" );
			case Defines.InventoryItem.LifeSteal:		return Localization.Localize( "powerup_lifesteal" );
			case Defines.InventoryItem.WildCard:		return Localization.Localize( "powerup_wildcard" );
			case Defines.InventoryItem.BlastTiles:		return Localization.Localize( "powerup_blasttiles" );
			case Defines.InventoryItem.ExtraMatches:	return Localization.Localize( "powerup_extramoves" );
			case Defines.InventoryItem.ExtraTime:		return Localization.Localize( "powerup_extratime" );
			case Defines.InventoryItem.FreeBlast:		return Localization.Localize( "powerup_fingerblast" );
		}
		return string.Empty;
	}
}
