/*
 * Wraps the saved health, notification and volume settings as properties backed by MyData.Player,
 * plus two derived flags.
 */
using UnityEngine;
using System;

public partial class PlayerProfile : MonoBehaviour {
	/// <summary>
	/// Saved data with version 0 counts as corrupt. SaveLocalProfile refuses to write such data
	/// over the stored profile.
	/// </summary>
	public bool CorruptData			{ get { return ( MyData != null && MyData.Version == 0 ); } }

	public bool InfiniteLives {
		get {
			// True while any entry in CurrentBoosts has the InfLives type. ModifyHealth then
			// ignores losses.
			return ( CurrentBoosts.Find( x => x.Type == TimedBoost.BoostType.InfLives ) != null );
		}
	}

	public int CurrentHealth {
		get { return MyData.Player.currentHealth; }
		set { MyData.Player.currentHealth = value; }
	}

	public bool NotificationsActive {
		get { return MyData.Player.notifications; }
		set { MyData.Player.notifications = value; }
	}

	public float MusicVolume {
		get { return (float)MyData.Player.musicVolume; }
		set { MyData.Player.musicVolume = value; }
	}

	public float SFXVolume {
		get { return (float)MyData.Player.sfxVolume; }
		set { MyData.Player.sfxVolume = value; }
	}
}
