/*
 * Runs every frame. In the Shell scene it drops expired timed boosts and refreshes the header.
 * Whenever health is below 5 it converts elapsed time since _prevLifeTime into regained lives
 * through ModifyHealth. It also formats the wait until the next life for display.
 */
using UnityEngine;
using System;

public partial class PlayerProfile : MonoBehaviour {
	void Update () {
	
		DateTime currTime = DateTime.UtcNow;
		if ( UnityEngine.Application.loadedLevelName == "Shell" ) {
			bool refreshed = false;
			// FindAll builds a separate list, so removing from CurrentBoosts inside this loop is
			// allowed.
			foreach ( TimedBoost boost in CurrentBoosts.FindAll( x => x.Expires < currTime ) ) {
				CurrentBoosts.Remove( boost );
				refreshed = true;
			}
			if ( refreshed ) {
				( (PlayerHeader) ShellManager.Inst.getPanel( "PlayerHeader" ) ).RefreshTimedBoostDisplays( true );
			}
		}

		// If we have lost a life, every actual 30 minutes we should gain one out of 5
		if ( CurrentHealth < 5 ) {
			TimeSpan timePassed = currTime.Subtract( _prevLifeTime );
			
			double secondsPassed = timePassed.TotalSeconds;
			// Lives are granted in whole 1800-second steps. After 4000 seconds, 2 lives are added
			// and the timer moves forward by 3600 seconds, which keeps the 400 leftover seconds
			// toward the next life.
			if ( secondsPassed > GameData.healthRegenInSeconds ) {
				int livesRegained = (int)secondsPassed / GameData.healthRegenInSeconds;
				if ( livesRegained > 5 ) {
					livesRegained = 5;
				}
				else if ( livesRegained < 0 ) {
					livesRegained = 0;
				}
				ModifyHealth( livesRegained );
				// The timer is advanced by the lives granted, not reset to now, so partial
				// progress carries over. ModifyHealth still caps health at 5.
				_prevLifeTime = _prevLifeTime.Add( TimeSpan.FromSeconds( livesRegained * GameData.healthRegenInSeconds ) );
			}
		}
	}

	public string TimeUntilLifeLabel() {
		// The remaining seconds become MM:SS. For example, 125 seconds into a cycle leaves 1675,
		// shown as 27:55; at full health it shows 00:00.
		int timeLeft = GameData.healthRegenInSeconds - (int)DateTime.UtcNow.Subtract( _prevLifeTime ).TotalSeconds;
		if ( timeLeft < 0 || CurrentHealth == 5 ) {
			timeLeft = 0;
		}
		return ( ( timeLeft / 60 ).ToString("D2") + ":" + ( timeLeft % 60 ).ToString( "D2" ) );
	}
	
	public void UpdatePlayerHeader( bool doAnimation = true ) {
	}
}
