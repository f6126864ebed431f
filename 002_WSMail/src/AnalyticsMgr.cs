/*
 * Sends the game's analytics events through WSApp.BI. Level events start from the Hashtable that
 * Values builds, holding the level name and IsFirstSession. LevelStarted adds the boosts, and
 * LevelEvent adds GameMgr's current level and score. The friend, purchase and ad events instead
 * pass one named field plus a table of extras.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Persistent manager that sends the game's analytics events through WSApp.BI, each with the
/// level it concerns.
/// </summary>
public class AnalyticsMgr : MonoBehaviour
{
	public static AnalyticsMgr Inst { get; private set; }

	// Set when this session starts the first level.
	public bool IsFirstSession;
	/// <summary>
	/// Counts this session's ads. It is pre-incremented on each AdsPerSession call, so the first
	/// event reports Count 1.
	/// </summary>
	private int _adsThisSession;

	void Awake()
	{
		Inst = this;
		DontDestroyOnLoad(this);
	}

	public void LevelStarted(string levelName, List<Defines.InventoryItem> powerups)
	{
		Hashtable values = Values(levelName);
		// Boosts become one comma-joined string of item names, such as "ScoreBoost,WildCard"; a
		// null list gives an empty string.
		values["Boosts"] = powerups == null ? string.Empty : string.Join(",", powerups.ConvertAll(p => p.ToString()).ToArray());
		WSApp.Inst.BI("LevelStarted", values);
	}

	public void LevelCompleted() { LevelEvent("LevelCompleted"); }
	public void LevelFailed() { LevelEvent("LevelFailed"); }
	public void LevelFailedHealth() { LevelEvent("LevelFailedHealth"); }
	public void LevelFailedMoves() { LevelEvent("LevelFailedMoves"); }
	public void LevelFailedTime() { LevelEvent("LevelFailedTime"); }
	public void PauseQuit() { LevelEvent("PauseQuit"); }
	public void PauseRetry() { LevelEvent("PauseRetry"); }
	public void UsedFullAtomic() { LevelEvent("UsedFullAtomic"); }
	public void UsedStunRoar() { LevelEvent("UsedStunRoar"); }

	public void FriendRequestMade(string requestType)
	{
		WSApp.Inst.BI("FriendRequestMade", "Type", requestType, new Hashtable());
	}

	public void IAPFailed(WSAppSku sku, WSApp.PurchaseFailureReason reason)
	{
		WSApp.Inst.BI("IAPFailed", "Reason", reason.ToString(), new Hashtable { { "Product", sku.ProductId } });
	}

	public void AdsPerSession(string service)
	{
		WSApp.Inst.BI("AdsPerSession", "Service", service, new Hashtable { { "Count", ++_adsThisSession } });
	}

	private void LevelEvent(string name)
	{
		// Level and score are read from GameMgr when the event fires, not when the level started.
		Hashtable values = Values(GameMgr.Inst.CurrentLevel);
		values["Score"] = GameMgr.Inst.LevelScore;
		WSApp.Inst.BI(name, values);
	}

	private Hashtable Values(string levelName)
	{
		// A new table each call, so callers can add keys without touching other events.
		return new Hashtable { { "Level", levelName }, { "FirstSession", IsFirstSession } };
	}
}
