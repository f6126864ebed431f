/*
 * Keeps a list of challenges built from the WSFuse GameConfig and, while the "Shell" scene is
 * loaded, polls server time to mark the head challenge as started and later to drop it once it has
 * ended, raising OnChallengeDataUpdate at each change. UpdateChallenges asks WSApp for server
 * time; its callback rebuilds the list from every config key starting with "le_". It keeps only
 * entries that parse, that are running at that time, and whose level, zone and rewards are all
 * recognized. Each lookup treats list entry 0 as the active challenge. Every server-time callback
 * unsubscribes itself from ServerTimeUpdatedEvent before acting, so each request is handled once.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ChallengeMgr : MonoBehaviour
{
		/// <summary>
		/// Assigned in Awake. Inst returns null until this component has woken.
		/// </summary>
		private static ChallengeMgr _inst;

		/// <summary>
		/// Zones set on the component. A parsed challenge whose location matches no ZoneName here
		/// is rejected, and GetActiveChallengeNode searches this same array.
		/// </summary>
		public ChallengeNodeData[] NodePositions;

		/// <summary>
		/// Kept in config key enumeration order and replaced as a whole by
		/// UpdateChallengesCallback. Only index 0 is ever read as the active challenge.
		/// </summary>
		private List<ChallengeData> _activeChallenges = new List<ChallengeData>();

		/// <summary>
		/// Starts with an empty delegate so it can be raised without a null check.
		/// </summary>
		public event System.Action OnChallengeDataUpdate = delegate {};

		public static ChallengeMgr Inst
		{
				get { return _inst; }
		}

		/// <summary>
		/// Records whether the head challenge's start time has been reached, and chooses whether
		/// Update checks for a start or for an expiry.
		/// </summary>
		private bool ChallengeCurrentlyActive
		{
				get;
				set;
		}


		private void Awake()
		{
				// Keeps this object, and the challenge list with it, alive across scene loads.
				DontDestroyOnLoad(this);
				_inst = this;

				ChallengeCurrentlyActive = false;
		}

		private void Update()
		{
				// Every frame in "Shell" with a challenge listed, one callback is subscribed and
				// one server-time request is made.
				if(_activeChallenges.Count > 0 && Application.loadedLevelName == "Shell")
				{
						if(!ChallengeCurrentlyActive)
						{
								CheckChallengeBeginsAsync();
						}
						else
						{
								CheckChallengeExpiredAsync();
						}
				}
		}

		private void CheckChallengeBeginsAsync()
		{
				WSApp.Inst.ServerTimeUpdatedEvent += CheckChallengeBeginsCallback;
				WSApp.Inst.GetServerTime();
		}

		private void CheckChallengeBeginsCallback(DateTime cur_time, WSApp.StatusCode status_code)
		{
				WSApp.Inst.ServerTimeUpdatedEvent -= CheckChallengeBeginsCallback;

				ChallengeData active_challenge = GetActiveChallenge();
				// The flag flips as soon as server time reaches the start time.
				if (active_challenge != null && active_challenge.StartDateTime <= cur_time)
				{
						ChallengeCurrentlyActive = true;
						OnChallengeDataUpdate();
				}
		}

		private void CheckChallengeExpiredAsync()
		{
				WSApp.Inst.ServerTimeUpdatedEvent += CheckChallengeExpiredCallback;
				WSApp.Inst.GetServerTime();
		}

		private void CheckChallengeExpiredCallback(DateTime cur_time, WSApp.StatusCode status_code)
		{
				WSApp.Inst.ServerTimeUpdatedEvent -= CheckChallengeExpiredCallback;

				ChallengeData active_challenge = GetActiveChallenge();
				// Expiry is strictly after EndDateTime. Removing the head makes the next entry
				// active, and clearing the flag makes the next frame check that entry's start.
				if (active_challenge != null && active_challenge.EndDateTime < cur_time)
				{
						ChallengeCurrentlyActive = false;
						_activeChallenges.Remove(active_challenge);
						OnChallengeDataUpdate();
				}
		}

		public bool IsChallengeAvailable()
		{
				ChallengeData active_challenge = GetActiveChallenge();
				if (active_challenge == null) return false;

				return true;
		}

		public ChallengeData GetActiveChallenge()
		{
				if (_activeChallenges.Count > 0)
				{
						return _activeChallenges[0];
				}

				return null;
		}

		/// <summary>
		/// Only the active challenge's own level maps to its LeaderboardName. Any other level name
		/// comes back unchanged.
		/// </summary>
		public string GetLeaderboardName(string levelName)
		{
				ChallengeData cData = GetActiveChallenge();

				if(cData != null && levelName == cData.LevelID)
				{
						return cData.LeaderboardName;
				}

				return levelName;
		}


		/// <returns>The challenge node.</returns>
		public ChallengeNodeData GetActiveChallengeNode()
		{
				// The availability check guarantees that GetActiveChallenge is non-null before
				// LevelLocation is read.
				if(IsChallengeAvailable())
				{
						return GetActiveChallengeNode(GetActiveChallenge().LevelLocation);
				}

				return null;
		}

		/// <summary>
		/// zoneId must be the name of the zone, not the location of a node.
		/// </summary>
		/// <returns>The challenge node.</returns>
		/// <param name="zoneId">Zone identifier.</param>
		public ChallengeNodeData GetActiveChallengeNode(string zoneId)
		{
				// The first node whose ZoneName matches wins. It is updated in place with the
				// start date's day of month (1–31) before being returned, and this needs an active
				// challenge to exist.
				foreach(ChallengeNodeData node in NodePositions)
				{
						if(node.ZoneName == zoneId)
						{
								node.SetTodaysIndex(GetActiveChallenge().StartDateTime.Day);
								return node;
						}
				}

				return null;
		}


		//Load in our challenge data
		public void UpdateChallenges()
		{
				// Subscribing before requesting makes sure the reply is not missed.
				WSApp.Inst.ServerTimeUpdatedEvent += UpdateChallengesCallback;
				WSApp.Inst.GetServerTime();
		}

		private void UpdateChallengesCallback(DateTime cur_time, WSApp.StatusCode status_code)
		{
				WSApp.Inst.ServerTimeUpdatedEvent -= UpdateChallengesCallback;

				// Without a config the previous list is left as it was.
				if (WSApp.Inst.WSFuse.GameConfig == null)
				{
						return;
				}

				// Matching keys are gathered first, then each value is parsed in a second pass.
				List<string> challengeKeys = new List<string>();
				foreach(string key in WSApp.Inst.WSFuse.GameConfig.Keys)
				{
						if(key.StartsWith("le_"))
						{
								challengeKeys.Add(key);
						}
				}

				List<ChallengeData> challenges = new List<ChallengeData>();
				foreach(string key in challengeKeys)
				{
						if(!WSApp.Inst.WSFuse.GameConfig.ContainsKey(key))
						{
								continue;
						}

						ChallengeData cData = StringToChallengeData(WSApp.Inst.WSFuse.GameConfig[key], cur_time);
						if(cData != null)
						{
								challenges.Add(cData);
						}
				}

				// The whole list is swapped in. ChallengeCurrentlyActive is not changed here.
				_activeChallenges = challenges;
		}

		private ChallengeData StringToChallengeData(string challenge, DateTime cur_time)
		{
				// The value must split on commas into exactly seven fields, otherwise it is
				// dropped.
				string[] challengeComps = challenge.Split(',');
				//start time, end time, level name, location, Reward1, Reward2, Reward3
				if(challengeComps.Length != 7) return null;

				ChallengeData data = new ChallengeData();

				// Parsing uses the en-US culture, so month and day order does not depend on the
				// device's culture. DateTime.Parse throws on malformed text, and that exception
				// leaves the callback.
				data.StartDateTime = DateTime.Parse(challengeComps[0], new System.Globalization.CultureInfo("en-US"));
				// A challenge that has not started yet is skipped, so it only enters the list on a
				// later UpdateChallenges after its start.
				if(DateTime.Compare(cur_time, data.StartDateTime) < 0)
				{
						return null;
				}

				data.EndDateTime = DateTime.Parse(challengeComps[1], new System.Globalization.CultureInfo("en-US"));
				if(DateTime.Compare(cur_time, data.EndDateTime) > 0)
				{
						return null;
				}

				data.LevelID = challengeComps[2];
				if(!GameMgr.Inst.IsLevelDefined(data.LevelID))
				{
						return null;
				}

				// Uses the level ID plus the raw start-time text. For example, level "L1" with
				// start field "S" gives "L1,S".
				data.LeaderboardName = data.LevelID + "," + challengeComps[0];

				bool locationFound = false;
				data.LevelLocation = challengeComps[3];
				foreach(ChallengeNodeData node in NodePositions)
				{
						if(node.ZoneName == data.LevelLocation)
						{
								locationFound = true;
								break;
						}
				}
				
				// The location must name a zone in NodePositions.
				if(!locationFound) return null;

				data.Rewards[0] = challengeComps[4];
				data.Rewards[1] = challengeComps[5];
				data.Rewards[2] = challengeComps[6];

				// Each of the three rewards must be either a valid timed boost or a known
				// inventory item. One bad reward rejects the whole challenge.
				foreach(string reward in data.Rewards)
				{
						if (!TimedBoost.IsValidTimedBoost(reward) &&
						    PlayerProfile.Inst.GetInventoryTypeFromString(reward) == Defines.InventoryItem.NoItem)
						{
								return null;
						}
				}

				return data;
		}

		/// <summary>
		/// Gives total hours and two-digit minutes, so 1 day 2 h 5 min becomes "26:05". Under a
		/// minute it gives seconds, so 42 s becomes "0:42". With no challenge it gives "0:00".
		/// </summary>
		public string GetFormattedRemainingChallengeTime(DateTime cur_time)
		{
				ChallengeData cData = GetActiveChallenge();
				if(cData == null) return "0:00";

				TimeSpan remainingTime = cData.EndDateTime.Subtract(cur_time);

				if(remainingTime.TotalMinutes >= 1)
				{
						return (remainingTime.Days * 24 + remainingTime.Hours) + ":" + remainingTime.Minutes.ToString("D2");
				}
				else
				{
						return "0:" + remainingTime.Seconds.ToString("D2");
				}
		}


		/// <summary>
		/// Only Waves maps to a localized word. Every other goal type yields an empty string.
		/// </summary>
		public static string GetChallengeGoalSingleWordDescription(Defines.ScoreType goalType)
		{
				switch(goalType)
				{
				case Defines.ScoreType.Waves:
						return Localization.Localize("title_wave");
				}

				return string.Empty;
		}
}
