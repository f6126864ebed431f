/*
 * Describes one timed boost: its type, effect value, duration in hours and expiry, plus the icon,
 * value text and localized text the UI shows for it. The constructor sorts an id such as
 * "Damage_med" by substring into a type, and by its size suffix into a value and a duration. A new
 * boost gets its expiry from ActivateTimer; a loaded one parses a string in the form
 * GetExpiresAsString writes, both using the en-US culture. The static lookups accept a full id or
 * a bare type name, which is what the instance methods pass through Type.ToString().
 */
using UnityEngine;
using System.Globalization;
using System;

#region TimedBoost Serialized Object

[Serializable]
public class TimedBoost
{
	public enum BoostIds
	{
		InfLives_sm,
		InfLives_med,
		InfLives_lrg,
		Damage_sm,
		Damage_med,
		Damage_lrg,
		Defense_sm,
		Defense_med,
		Defense_lrg,
		
		/// <summary>
		/// As the last member its value equals the number of ids before it, nine.
		/// </summary>
		Count
	}
	
	public enum BoostType
	{
		None,
		InfLives,
		Damage,
		Defense
	}
	
	public DateTime Expires;
	public BoostType Type;
	public int value;
	private int durationInHours;
	public string BoostId;
	
	// Loaded boost from local save
	public TimedBoost(string boostId, string expires) : this(boostId)
	{
		// Runs after the boostId constructor, so type, value and duration are already set.
		Expires = DateTime.Parse(expires, new CultureInfo("en-US"));
	}
	
	/// <summary>
	/// Each array is indexed by size: 0 small, 1 medium, 2 large; durations are in hours.
	/// </summary>
	int[] durations = new int[] { 2, 4, 6};
	int[] damageValues = new int[] { 10, 10, 10};
	int[] defenseValues = new int[] { 10, 10, 10};
	
	// New boost, such as a reward; ActivateTimer sets its expiry
	public TimedBoost(string boostId)
	{
		BoostId = boostId;
		// An id matching none of the three leaves Type None with value and duration 0, so its
		// icons, value text and description all come back empty.
		if ( boostId.Contains("InfLives") )
		{
			SetupInfiniteLivesBoost(boostId);
		}
		else if ( boostId.Contains("Damage") ) 
		{
			SetupDamageBoost(boostId);
		}
		else if ( boostId.Contains("Defense") )	
		{
			SetupDefenseBoost(boostId);
		}
	}
	
	public bool InfiniteValue { get { return TypeIsInfinite(Type.ToString()); } }
	
	public bool DisplayOnStatusBar { get { return Type != BoostType.InfLives; } }
	
	public int DurationInHours	{ get { return durationInHours; } }
	
	void SetupInfiniteLivesBoost(string boostId)
	{
		Type = BoostType.InfLives;
		// Any id without "_lrg" or "_med", "_sm" included, gets the small duration.
		if ( boostId.Contains("_lrg") ) {
			durationInHours = durations[2];
		} else if ( boostId.Contains("_med") ) {
			durationInHours = durations[1];
		} else {
			durationInHours = durations[0];
		}
	}
	
	void SetupDamageBoost(string boostId)
	{
		Type = BoostType.Damage;
		// For example "Damage_med" gives value 10 and a 4-hour duration.
		if ( boostId.Contains("_lrg") ) {
			value = damageValues[2];
			durationInHours = durations[2];
		} else if ( boostId.Contains("_med") ) {
			value = damageValues[1];
			durationInHours = durations[1];
		} else {
			value = damageValues[0];
			durationInHours = durations[0];
		}
	}
	
	void SetupDefenseBoost(string boostId)
	{
		Type = BoostType.Defense;
		if ( boostId.Contains("_lrg") ) {
			value = defenseValues[2];
			durationInHours = durations[2];
		} else if ( boostId.Contains("_med") ) {		
			value = defenseValues[1];
			durationInHours = durations[1];
		} else {
			value = defenseValues[0];
			durationInHours = durations[0];
		}
	}
	
	public void ActivateTimer()
	{
		// Counts from the current UTC time, so calling it again restarts the full duration.
		Expires = DateTime.UtcNow.AddHours(DurationInHours);
	}
	
	public string GetTimedBoostCommonIcon()
	{
		return GetTimedBoostCommonIcon(Type.ToString());
	}

	public static string GetTimedBoostCommonIcon(string boostId)
	{
		if (IsInfiniteLivesBoost(boostId)) {
			return "icon_TimedInfLives";
		} else if (IsDamageBoost(boostId)) {						
			return "icon_TimedDamBoost";
		} else if (IsDefenseBoost(boostId)) {	
			return "icon_TimedDefBoost";
		}
		return string.Empty;
	}
		
	public string GetTimedBoostGameIcon()
	{
		return GetTimedBoostGameIcon(Type.ToString());
	}
	
	public static string GetTimedBoostGameIcon(string boostId)
	{
		if (IsInfiniteLivesBoost(boostId)) {
			return "icon_TimedInfLives_sm";
		} else if (IsDamageBoost(boostId)) {						
			return "icon_TimedDamBoost_sm";
		} else if (IsDefenseBoost(boostId)) {	
			return "icon_TimedDefBoost_sm";
		}
		return string.Empty;
	}
	
	public string GetTimedBoostValue()
	{
		// A damage value of 10 reads "10%"; infinite lives and None get an empty string.
		switch(Type) {
		case BoostType.Damage:
		case BoostType.Defense:
			return value.ToString() + "%";
		}
		return string.Empty;
	}
	
	public string GetTimedBoostDescription()
	{
		switch(Type) {
		case BoostType.Damage:
			// The localized template receives the value and the duration text as arguments; the
			// infinite-lives template receives only the duration.
			return String.Format(Localization.Localize("purchase_timeddamage"),value.ToString(),DurationFormattedForDescription());
		case BoostType.Defense:			
			return String.Format(Localization.Localize("purchase_timeddefense"),value.ToString(),DurationFormattedForDescription());
		case BoostType.InfLives:
			return String.Format(Localization.Localize("purchase_unlimitedlives"),DurationFormattedForDescription());
		}
		return string.Empty;
	}

	public static string GetTimedBoostTitle(string boostId)
	{
		if (IsInfiniteLivesBoost(boostId)) {
			return Localization.Localize("powerup_infinitelives");
		} else if (IsDamageBoost(boostId)) {						
			return Localization.Localize("powerup_damagebuff");
		} else if (IsDefenseBoost(boostId)) {	
			return Localization.Localize("powerup_defensebuff");
		}
		return string.Empty;
	}
	
	string DurationFormattedForDescription()
	{
		// A 6-hour boost reads "6:00".
		return durationInHours.ToString() + ":00"; 
	}
	
	public TimeSpan GetRemainingDuration()
	{
		// Goes negative once the expiry has passed.
		return Expires.Subtract(DateTime.UtcNow);
	}
	
	public string GetExpiresAsString()
	{
		return Expires.ToString(new CultureInfo("en-US"));
	}
	
	public static bool TypeIsInfinite(string boostId)
	{
		return IsInfiniteLivesBoost(boostId);
	}
	
	/// <summary>
	/// The bare type name is listed so Type.ToString() matches as well as full ids.
	/// </summary>
	static bool IsInfiniteLivesBoost(string boostId)
	{
		switch(boostId) {
		case "InfLives":
		case "InfLives_sm":
		case "InfLives_med":
		case "InfLives_lrg":
			return true;
		}
		return false;
	}
	
	static bool IsDamageBoost(string boostId)
	{
		switch(boostId) {
		case "Damage":
		case "Damage_sm":
		case "Damage_med":
		case "Damage_lrg":
			return true;
		}
		return false;		
	}
	
	static bool IsDefenseBoost(string boostId)
	{
		switch(boostId) {
		case "Defense":
		case "Defense_sm":
		case "Defense_med":
		case "Defense_lrg":
			return true;
		}
		return false;				
	}
	
	public static bool IsValidTimedBoost(string boostId)
	{
		return IsInfiniteLivesBoost(boostId) || IsDamageBoost(boostId) || IsDefenseBoost(boostId);
	}
}
#endregion
