/*
 * Replaces the scheduled local notifications whenever health changes. It first cancels every id
 * saved in MyData.NotificationIDs, then schedules one full-lives reminder when health is below 5,
 * plus comeback reminders after 3, 7 and 14 days. Each new id is stored so the next call can
 * cancel it. Message keys get a random suffix from 1 to NumPushMessages.
 */
using System;
using UnityEngine;

public partial class PlayerProfile : MonoBehaviour 
{
	/// <summary>
	/// Number of localized message variants; the random suffix runs from 1 to this value.
	/// </summary>
	private const int NumPushMessages = 5;

	private void InstallLocalPushNotifications () {
		ClearLocalPushNotifications();

		// If we still have lives to lose later, send those local notifications
		if ( CurrentHealth < 5 ) {
			// The delay is the time to refill all missing lives minus progress already made in the
			// current cycle. At 3 lives and 700 seconds in, that is 2 × 1800 − 700 = 2900 seconds.
			int timeToFullLives = ( 5 - CurrentHealth ) * GameData.healthRegenInSeconds;
			timeToFullLives -= ( (int)DateTime.UtcNow.Subtract( _prevLifeTime ).TotalSeconds % GameData.healthRegenInSeconds );
			MyData.NotificationIDs.Add( WSApp.Inst.SendLocalNotification( Localization.Localize( "title_livesreminder" ), Localization.Localize( "message_livesreminder" + ( UnityEngine.Random.Range( 0, NumPushMessages ) + 1 ) ), timeToFullLives, 0, 1 ) );
		}

		// Send comeback alerts at 3, 7 and 14 days
		MyData.NotificationIDs.Add( WSApp.Inst.SendLocalNotification( Localization.Localize( "title_comeback" ), Localization.Localize( "message_comeback" + ( UnityEngine.Random.Range( 0, NumPushMessages ) + 1 ) ), 259200 /*3 * 24 hours*/, 0, 1 ) );
		MyData.NotificationIDs.Add( WSApp.Inst.SendLocalNotification( Localization.Localize( "title_comeback" ), Localization.Localize( "message_comeback" + ( UnityEngine.Random.Range( 0, NumPushMessages ) + 1 ) ), 604800  /*7 * 24 hours*/, 0, 1 ) );
		MyData.NotificationIDs.Add( WSApp.Inst.SendLocalNotification( Localization.Localize( "title_comeback" ), Localization.Localize( "message_comeback" + ( UnityEngine.Random.Range( 0, NumPushMessages ) + 1 ) ), 1209600 /*14 * 24 hours*/, 0, 1 ) );
	}	
	
	/// <summary>
	/// Clearing the saved id list after cancelling keeps ids from piling up across repeated
	/// installs.
	/// </summary>
	private void ClearLocalPushNotifications() {
		// Clear Badge Now
		WSApp.Inst.ClearBadgeNotification( -1 );
		
		// Remove all stored push notifications
		foreach( int push_id in MyData.NotificationIDs ) {
			WSApp.Inst.CancelLocalNotification( push_id );
		}
		MyData.NotificationIDs.Clear();
	}
}
