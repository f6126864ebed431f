/*
 * Drives one city's button on the world map. It keeps the button over a world-space target through
 * a follow component, switches between unlocked, locked and coming-soon displays, and tints and
 * toggles the title and border objects. SetupColors and SetupFrameThresholds must run before
 * SetAccessibleState or UpdateStarLabel, because title colors and border tiers read the fields
 * they set. UpdateStarLabel tallies stars from level scores, writes the label and returns the
 * earned fraction. Once the city's last level has a score, it picks a bronze, silver or gold frame
 * and plays a one-time highlight, recorded as a key in the player profile.
 */
using UnityEngine;
using System;
using System.Collections;

public class CityMapButton : MonoBehaviour
{
	/// <summary>
	/// Seconds between starting the border tweens and playing the arrival sound in
	/// PlayBorderTweens.
	/// </summary>
	private const float BORDER_SOUND_DELAY = 0.25f;

	[SerializeField] private UIFollowTarget followTarget = null;

	[SerializeField] private GameObject CityInfoObject = null;
	[SerializeField] private GameObject CityLockObject = null;

	[SerializeField] private GameObject ComingSoonObject = null;

	[SerializeField] private UILabel StarLabel = null;
	[SerializeField] private UILabel LockedStarLabel = null;

	[SerializeField] private UILabel CityName = null;
	[SerializeField] private UILabel ComingSoonLabel = null;

	[SerializeField] private UISprite LockSprite = null;
	[SerializeField] private UISprite FrameSprite = null;

	[SerializeField] private GameObject UnlockedEnabledObjects = null;
	[SerializeField] private GameObject UnlockedStarObjects = null;

	[SerializeField] private GameObject LockedEnabledObjects = null;
	[SerializeField] private GameObject LockedStarObjects = null;

	[SerializeField] private GameObject StandardBorderObjects = null;
	[SerializeField] private GameObject FramedBorderObjects = null;
	[SerializeField] private TweenController BorderTweens = null;

	[SerializeField] private GameObject ChallengeGroup = null;

	Color TextEnabledColor;
	Color TextDisabledColor;

	/// <summary>
	/// Fractions of the city's total stars. With silver 0.5, gold 0.9 and 30 stars: under 15 is
	/// bronze, 15 to 26 is silver, 27 or more is gold.
	/// </summary>
	float SilverBorderThreshold;
	float GoldBorderThreshold;

	public Vector3 LocalScale {
		get { return transform.localScale; }
		set { transform.localScale = value; }
	}

	public void SetupFollowTarget( Camera GameCam, Camera UICam, Transform target )
	{
		followTarget.gameCamera = GameCam;
		followTarget.uiCamera = UICam;
		followTarget.target = target;
		// The follow component starts disabled; ActivateFollowTarget switches it on.
		followTarget.enabled = false;
	}

	public void SetupColors( Color enabled, Color disabled )
	{
		TextEnabledColor = enabled;
		TextDisabledColor = disabled;
	}

	public void SetupFrameThresholds( float silver, float gold )
	{
		SilverBorderThreshold = silver;
		GoldBorderThreshold = gold;
	}

	public void ActivateFollowTarget( bool active )
	{
		followTarget.enabled = active;
	}

	public void ActivateChallengeUI(bool active)
	{
		if (ChallengeGroup != null)
		{
			ChallengeGroup.SetActive( active );
		}
	}

	public void SetAccessibleState( bool prevLevelBeaten, bool lastLevelBeaten, bool cityGateUnlocked, bool currentlyActive )
	{
		// City info shows only when the previous level is beaten and the gate is unlocked; failing
		// either shows the lock instead.
		if (prevLevelBeaten && cityGateUnlocked)
		{
			if (CityInfoObject != null)
				CityInfoObject.SetActive( true );
			if (CityLockObject != null)
				CityLockObject.SetActive( false );
			if (ComingSoonObject != null)
				ComingSoonObject.SetActive( false );

			// gateBlocked is passed as false, so the unlocked star objects show whenever
			// currentlyActive is true.
			SetTitleEnabled( currentlyActive, false, prevLevelBeaten, lastLevelBeaten );
		}
		else
		{
			if (CityInfoObject != null)
				CityInfoObject.SetActive( false );
			if (CityLockObject != null)
				CityLockObject.SetActive( true );
			if (ComingSoonObject != null)
				ComingSoonObject.SetActive( false );
		}
	}

	public void SetComingSoon()
	{
		if (CityInfoObject != null)
			CityInfoObject.SetActive( false );
		if (CityLockObject != null)
			CityLockObject.SetActive( false );
		if (ComingSoonObject != null)
			ComingSoonObject.SetActive( true );
	}

	public void SetAlphas( float newAlpha )
	{
		if( CityName != null ) {
			CityName.alpha = newAlpha;
		}
		if( ComingSoonLabel != null ) {
			ComingSoonLabel.alpha = newAlpha;
		}
		if( LockSprite != null ) {
			LockSprite.alpha = newAlpha;
		}
	}

	/// <summary>
	/// Coroutine that uses LockSprite directly, so that sprite must be assigned.
	/// </summary>
	public IEnumerator ShakeLockIcon( float delay, float duration, float maxRad )
	{
		yield return new WaitForSeconds( delay );

		Vector3 oldPos = LockSprite.transform.localPosition;

		float timer = 0.0f;
		// Each frame offsets the icon from the saved position, not the current one, so the jitter
		// never drifts. The offset is a random direction times a random radius in [0, maxRad].
		while( timer <= duration ) {
			timer += Time.deltaTime;
			LockSprite.transform.localPosition = oldPos + (UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range( 0.0f, maxRad ) );
			yield return null;
		}
		AudioController.Play( "sfx_match_adv_reinforced_broken" );

		// Puts the icon back at its starting position after the shake.
		LockSprite.transform.localPosition = oldPos;
	}

	public float UpdateStarLabel( CityMapDef MyCity, string cityName )
	{
		// Shows the requirement stored under the city's gate name; skipped when the city has no
		// gate.
		if( LockedStarLabel != null && MyCity.CityGate != string.Empty ) {
			LockedStarLabel.text = MyCity.GateLevelReqs[MyCity.CityGate].ToString();
		}

		int numStars = 0;
		int totalStars = 0;

		// Entries containing "GATE" earn no stars. Each other level adds 3 to the total and 3, 2
		// or 1 by checking goals from highest down. A score of 1500 against goals 1000/2000/3000
		// earns 1.
		for( int i = 0; i < MyCity.LevelList.Length; ++i ) {
			if( MyCity.LevelList[i].Contains( "GATE" ) )
				continue;

			totalStars += 3;

			LevelDef ld = GameMgr.Inst.LoadLevelDef( MyCity.LevelList[i] );
			int score = PlayerProfile.Inst.GetLevelScore( MyCity.LevelList[i] );
			if( score >= ld.ThirdStarGoalScore ) {
				numStars += 3;
			} else if( score >= ld.SecondStarGoalScore ) {
				numStars += 2;
			} else if( score >= ld.FirstStarGoalScore ) {
				numStars += 1;
			} else {
				// no score
			}
		}

		// D3 zero-pads both counts, so 7 of 30 reads "007/030".
		StarLabel.text = numStars.ToString( "D3" ) + "/" + totalStars.ToString( "D3" );

		// The border is only updated once the last entry in LevelList has a positive score.
		if( PlayerProfile.Inst.GetLevelScore( MyCity.LevelList[MyCity.LevelList.Length - 1] ) > 0 ) {
			UpdateBorder( numStars, totalStars, cityName );
		}

		// If every entry is a gate, both counts are 0 and the float division yields NaN.
		return ((float)numStars) / ((float)totalStars);
	}

	void UpdateBorder( int numStars, int totalStars, string cityName )
	{
		if (FrameSprite != null)
		{
			if( numStars < (SilverBorderThreshold * totalStars) ) { // bronze
				FrameSprite.spriteName = "border_bronze";

				// The key joins the city name and the tier. Each tier's highlight plays once per
				// city, and reaching a higher tier later plays that tier's highlight too.
				if (!PlayerProfile.Inst.PlayerHasFTUKey(cityName + "bronzeBorder"))
				{
					// Runs on CoroutineMgr's object, so the coroutine is not tied to this button's
					// own active state.
					CoroutineMgr.Inst.StartCoroutine(PlayBorderTweens( cityName +"bronzeBorder" ));
				}
			} else if( numStars < (GoldBorderThreshold * totalStars) ) { // silver
				FrameSprite.spriteName = "border_silver";

				if (!PlayerProfile.Inst.PlayerHasFTUKey(cityName + "silverBorder"))
				{
					CoroutineMgr.Inst.StartCoroutine(PlayBorderTweens( cityName + "silverBorder"));
				}
			} else { // gold
				FrameSprite.spriteName = "border_gold";

				if (!PlayerProfile.Inst.PlayerHasFTUKey(cityName + "goldBorder"))
				{
					CoroutineMgr.Inst.StartCoroutine(PlayBorderTweens( cityName + "goldBorder"));
				}
			}
		}
	}

	IEnumerator PlayBorderTweens( string key )
	{
		BorderTweens.ResetAndPlayAll( true, null );
		// The key is stored before the delay, so the highlight is already marked as seen when the
		// sound plays.
		PlayerProfile.Inst.AddFTUKey( key );
		
		((WorldMap)ShellManager.Inst.getPanel( "WorldMap" )).CenterOnCityButton( this );

		yield return new WaitForSeconds( BORDER_SOUND_DELAY );
		AudioController.Play( "sfx_match_adv_reinforced_arrive" );
	}

	public void DoActivateAnim( bool gateBlocked, bool prevLevelBeaten, bool lastLevelBeaten )
	{
		SetTitleEnabled( true, gateBlocked, prevLevelBeaten, lastLevelBeaten );		
	}
	public void DoDeactivateAnim( bool gateBlocked )
	{
		SetTitleEnabled( false, gateBlocked, false, false );		
	}

	void SetTitleEnabled( bool active, bool gateBlocked, bool prevLevelBeaten, bool lastLevelBeaten )
	{
		// Keeps the current alpha, which SetAlphas may have faded, so swapping the tint does not
		// reset the fade.
		float alpha = CityName.color.a;

		if( active && !gateBlocked )
			CityName.color = TextEnabledColor;
		else
			CityName.color = TextDisabledColor;

		Color temp = CityName.color;
		temp.a = alpha;
		CityName.color = temp;



		// Unlocked stars show when active and not blocked, and locked stars when active and
		// blocked. The framed border replaces the standard one once the last level is beaten.
		if (UnlockedStarObjects != null)
			UnlockedStarObjects.SetActive( active && !gateBlocked );

		if (LockedStarObjects != null)
			LockedStarObjects.SetActive( active && gateBlocked );

		if (UnlockedEnabledObjects != null)
			UnlockedEnabledObjects.SetActive( active );

		if (LockedEnabledObjects != null)
			LockedEnabledObjects.SetActive( active && prevLevelBeaten );




		if (StandardBorderObjects != null)
			StandardBorderObjects.SetActive( active && !lastLevelBeaten );

		if (FramedBorderObjects != null)
			FramedBorderObjects.SetActive( active && lastLevelBeaten );
	}
}
