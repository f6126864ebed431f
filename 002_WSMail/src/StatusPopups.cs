/*
 * Shows a row of small status icons along the x axis, driven by the player's health and frenzy
 * events and by saved timed boosts. Initialize must run first: it subscribes to both events, fills
 * a pool of hidden sprites and adds icons for saved boosts. AddPopup takes a pooled sprite, or
 * clones the template when the pool is empty, and places it in the next slot. RemovePopup returns
 * a sprite to the pool and tweens the remaining icons left, so StatusIcons stays in slot order
 * with no sprite name shown twice.
 */
using UnityEngine;
using System.Collections.Generic;

public class StatusPopups : MonoBehaviour
{
	#region Member vars
	
	[SerializeField]
	UISprite StatusIcon;
	[SerializeField]
	int IconSpacing;
	[SerializeField]
	TweenController RegenTweens;
	
	/// <summary>
	/// An icon's index in this list is its slot, so its x target is IconSpacing times that index.
	/// </summary>
	List<UISprite> StatusIcons = new List<UISprite>();
	List<UISprite> UnusedSprites = new List<UISprite>();
	
	#endregion
	
	#region Methods
	
	public void Initialize() {
		PlayerLoader.Inst.pcControl.HealthChanged += OnHealthChanged;
		PlayerProfile.Inst.FrenzyChanged += OnFrenzyChanged;

		UnusedSprites.Add(StatusIcon);
		StatusIcon.gameObject.SetActive(false);
		
		// The template plus five clones leaves six pooled sprites before any icon is shown.
		for (int i = 1; i < 6; ++i)
		{
			UISprite newIcon = GameObject.Instantiate(StatusIcon.gameObject).GetComponent<UISprite>();
			newIcon.transform.parent = transform;
			newIcon.transform.localScale = Vector3.one;
			newIcon.transform.localPosition = Vector3.zero;
			UnusedSprites.Add(newIcon);
		}
		
		// Check saved boosts
		foreach (TimedBoost boost in PlayerProfile.Inst.GetTimedBoosts()) {
			// Infinite-lives boosts are skipped; any other type, None included, adds its game
			// icon, and None's empty name is dropped by AddPopup.
			if (boost.DisplayOnStatusBar) {
				AddPopup(boost.GetTimedBoostGameIcon());
			}
		}
	}
	
	void OnDestroy()
	{
		if (PlayerLoader.Inst != null && PlayerLoader.Inst.pcControl != null) {
			PlayerLoader.Inst.pcControl.HealthChanged -= OnHealthChanged;
		}
		if (PlayerProfile.Inst != null) {
			PlayerProfile.Inst.FrenzyChanged -= OnFrenzyChanged;
		}
	}
		
	void OnHealthChanged(float change, float normalizedHealth) {
		// Only while the multiplier is above 1 does enrage follow health: at or under the critical
		// threshold it is shown, above it removed; otherwise neither call is made.
		if ( PlayerProfile.Inst.MonsterAttackEnrageMultiplier > 1 ) {
			if ( normalizedHealth > PlayerProfile.Inst.CriticalHealthThreshold ) {
				RemovePopup("icon_enrage_sm");
			} else {
				AddPopup("icon_enrage_sm");
			}
		}
	}
	
	void OnFrenzyChanged(bool active) {
		if ( active ) {
			AddPopup("icon_frenzy_sm");
		} else {
			RemovePopup("icon_frenzy_sm");		
		}
	}
	
	void AddPopup(string iconName) {
		if (iconName == string.Empty) {
			return;
		}
		
		UISprite existingIcon = StatusIcons.Find(x=> { return x.spriteName == iconName; });
		if (existingIcon == null) {
			UISprite newIcon;
			// Fetch a saved icon
			if (UnusedSprites.Count > 0) {
				newIcon = UnusedSprites[0];
				UnusedSprites.RemoveAt(0);
				newIcon.spriteName = iconName;
			} else {
				newIcon = GameObject.Instantiate(StatusIcon.gameObject).GetComponent<UISprite>();
				newIcon.transform.parent = transform;
				newIcon.transform.localScale = Vector3.one;
				newIcon.transform.localPosition = Vector3.zero;
				newIcon.spriteName = iconName;
			}
			
			SetupNewIcon(newIcon);
		}
	}
	
	void RemovePopup(string iconName) {
		UISprite removedIcon = StatusIcons.Find(x=> { return x.spriteName == iconName; });
		if (removedIcon != null) {
			StatusIcons.Remove(removedIcon);
			removedIcon.gameObject.SetActive(false);
			UnusedSprites.Add(removedIcon);
			
			// Slots close up: removing the first of three icons with IconSpacing 40 moves the
			// others from 40 and 80 to 0 and 40, each tweening from where it is now.
			for (int i = 0; i < StatusIcons.Count; i++) {
				TweenPosition move = StatusIcons[i].GetComponent<TweenPosition>();
				move.from = move.position;
				move.to = new Vector3(IconSpacing * i, 0, 0);
				move.Reset();
				move.PlayForward();
			}
		}
	}
	
	void SetupNewIcon(UISprite newIcon) {
		// The slot is taken before the add, so with two icons shown and IconSpacing 40 the new one
		// sits at x 80.
		newIcon.transform.localPosition = new Vector3(IconSpacing * StatusIcons.Count, 0, 0);
		newIcon.gameObject.SetActive(true);
		StatusIcons.Add(newIcon);
		
		TweenScale scaleUp = newIcon.GetComponent<TweenScale>();
		scaleUp.Reset();
		scaleUp.PlayForward();
	}
	
	public void DoRegenPopup()
	{
		RegenTweens.ResetAndPlayAll(true);
	}
	
	#endregion
}
