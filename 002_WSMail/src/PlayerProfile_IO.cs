using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public partial class PlayerProfile : MonoBehaviour {
	public string PlayerName;
	
	private GameData gameData;
	public SaveData MyData;

	private bool _newMail = false;
	public bool NewMail {
		get { return _newMail; }
		set { _newMail = value; }
	}

	public List<WSAppMail> UnreadMail {
		get { return MyData.SavedMail.Mail; }
	}

	public void ResetAdOccurrences() {
		MyData.AdMapOccurrences = 0;
		MyData.AdTitleOccurrences = 0;
		MyData.AdRetryOccurrences = 0;
		SaveLocalProfile();
	}

	public void SetRecentUser( string player_id ) {
		PlayerPrefs.SetString( "MostRecentUser", player_id );
		PlayerPrefs.Save();
	}

	public void AttachFacebookAccount() {
		if ( PlayerName != "DefaultUser" ) {
			return;
		}
		// The "DefaultUser" key is deleted before the profile is saved under the new id.
		PlayerPrefs.DeleteKey( "DefaultUser" );
		PlayerName = WSApp.Inst.Me.Id;
		SaveLocalProfile();
	}

	///<summary>
	///	ResolveIncomingMail is responsible for telling the server we are done
	///	with our current notification list of mail, and replacing it with a
	///	new one, merging the two lists
	///</summary>
	public void ResolveIncomingMail() {
		// Append the incoming mail to the queue
		List<WSAppMail> unreadMail = WSApp.Inst.ReceiveAllMail();
		// When ReceiveAllMail returns null, the existing mail is still deduplicated, sorted and
		// trimmed.
		if ( unreadMail != null ) {
			UnreadMail.AddRange( unreadMail );
		}
		
		// Delete all duplicates
		for ( int i = 0; i < UnreadMail.Count; i++ ) {
			// Duplicates share Item and Sender. The earlier entry is kept, and j steps back so the
			// entry shifted into slot j is checked too.
			for ( int j = i + 1; j < UnreadMail.Count; j++ ) {
				if ( UnreadMail[i].Item == UnreadMail[j].Item && UnreadMail[i].Sender == UnreadMail[j].Sender ) {
					UnreadMail.RemoveAt( j );
					j--;
				}
			}
		}
		
		// Sort by timestamp, oldest first
		UnreadMail.Sort( delegate( WSAppMail x, WSAppMail y ) {
			return DateTime.Compare( x.Timestamp, y.Timestamp );
		});
		
		// Keep the list at no more than 20 entries
		if ( UnreadMail.Count > 20 ) {
			// The list is sorted oldest first, so this drops the oldest entries and keeps the newest 20.
			UnreadMail.RemoveRange( 0, ( UnreadMail.Count - 20 ) );
		}
		
		// Save the player profile
		SaveLocalProfile();
		
		// Update even if we already had new mail
		if ( !_newMail ) {
			// Once set, the flag stays true here until cleared elsewhere. It is set when an incoming
			// mail is kept: 20 old plus 3 new, trimmed to the newest 20, reports new mail.
			_newMail = unreadMail != null && unreadMail.Exists( UnreadMail.Contains );
		}
	}
	
	/// <summary>
	/// Rebuilt from CurrentBoosts, so boosts pruned from the list are not saved.
	/// </summary>
	void SaveActiveBoostStrings() {
		MyData.Player.activeTimedBoosts.Clear();
		foreach( TimedBoost boost in PlayerProfile.Inst.CurrentBoosts ) {
			MyData.Player.activeTimedBoosts.Add( boost.BoostId, boost.GetExpiresAsString() );
		}
	}
	
	public void SaveLocalProfile() {
		if ( SetupController.Inst && SetupController.Inst.SkippedShell ) {
			return; // ignore calls signifying that the game just started
		}
		
		// Written with DateTime.ToString and read back with TryParse in LoadLocalProfile.
		MyData.Player.prevDate = _prevLifeTime.ToString();
		SaveActiveBoostStrings();
		
		// Don't allow overwriting of corrupt data
		if( MyData.Version != 0 ) {
			// The profile is stored as JSON under PlayerName.
			PlayerPrefs.SetString( PlayerName, MyData.SaveToJson() );
		}
		else {
			Hashtable saveMetric = new Hashtable();
			saveMetric.Add("SaveSkipped",1);
			WSApp.Inst.BI( "SaveData", saveMetric );
		}
		// Runs even when the write was skipped.
		PlayerPrefs.Save();
	}
	
	/// <summary>
	/// PlayerName is set to player_id even when no stored profile exists.
	/// </summary>
	public bool LoadLocalProfile( string player_id ) {
		// Don't always do this (really, only on autologin)
		if ( !PerformLoadLocalProfile ) {
			return false;
		}
		
		PlayerName = player_id;
		if ( PlayerPrefs.HasKey( PlayerName ) ) {
			// set data from local storage
			string profile = PlayerPrefs.GetString( PlayerName );
			MyData = new SaveData();
			// reconstitute from string
			MyData.LoadFromJson( profile );
		
			// Monster stats are recomputed before anything reads them.
			MyData.Player.currentMonster.UpdateAllStats();
			// Set previous health regain time
			if ( !DateTime.TryParse( MyData.Player.prevDate, out _prevLifeTime ) ) {
				// An unreadable date restarts the life timer from now.
				_prevLifeTime = DateTime.UtcNow;
			}
			foreach ( string boostId in MyData.Player.activeTimedBoosts.Keys ) {
				// Goes through AddTimedBoost, so stored boosts of the same type merge.
				AddTimedBoost( new TimedBoost( boostId, MyData.Player.activeTimedBoosts[boostId] ) );
			}
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// MyData must already exist, since it is cleared in place.
	/// </summary>
	public void ResetPlayerProfile( string player_id ) {
		//clear all data
		_newMail = false;
		MyData.SavedMail.Mail.Clear();
		MyData.Scores = new ScoreData();
		MyData.Achievements = new AchievementData();
		MyData.Scores.RefreshLevelData();
		MyData.Player.ResetAll();
		_prevLifeTime = DateTime.UtcNow;

		// Runs after Player.ResetAll so the tile tables match the reset monster.
		UpdateGameData( false );
		// Ensure that we clear all slots and set up last playable to Level 1 when updating account (because we can't call this with gameData ResetAll, different GameData)
		GameMgr.Inst.ResetData();

		// Reset Held Items and Timed Boosts
		CurrentBoosts.Clear();
		
		// Ensure that we reset any city information to guarantee that we don't try to play any cities that aren't on our save file
		if ( ShellManager.Inst != null ) {
			NewCityMapPanel cityScreen = (NewCityMapPanel)ShellManager.Inst.getPanel( "CityMapScreen" );
			if ( cityScreen ) {
				cityScreen.CityName = string.Empty;

				// If we're currently on the city, show the world instead
				if ( cityScreen.gameObject.activeSelf ) {
					cityScreen.TransitionOut();
					ShellManager.Inst.getPanel( "WorldMap" ).TransitionIn();
				}
			}
			// The 3 stars on the world map should be cleared too
			ShellManager.Inst.getPanel( "WorldMap" ).GetComponent<WorldMap>().UpdateButtonScaling( true );
			
			// Update PlayerHeader
			PlayerHeader plHeader = (PlayerHeader)ShellManager.Inst.getPanel("PlayerHeader");
			if( plHeader != null ) {
				plHeader.RefreshTimedBoostDisplays( false );
			}
		}
		
		// set the name of this player's profile
		PlayerName = player_id;
		
		// save their stats to disk when initialized
		SaveLocalProfile();
	}
}
