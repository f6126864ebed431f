/*
 * Singleton that holds the current level's definition and per-run state: score, stars, nuclear
 * charge, activated powerups and the tile drop distribution. Level definitions come from the
 * MasterLevelsXml resource, parsed once in Awake, and are deserialized lazily into a cache with
 * overrides from WSFuse GameConfig "st_" entries. SetupLevel resets the run state, selects the
 * LevelDef, sets up objectives and powerups, and builds a normalized cumulative tile distribution
 * that PickRandomTileType samples during play. When a level ends, DelayedResult waits in real
 * time, then either computes win rewards or offers a continue. ReturnToMap refreshes challenges
 * and loads "Shell", where ShellFinishedLoading restores the map.
 */
using System;
using System.Xml;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Beans.Analytics;
using UnityEngine;

using ST = Defines.ScoreType;

public class GameMgr : MonoBehaviour
{
		#region Variables
		private static GameMgr _inst;

		/// <summary>
		/// Maps each boost to the level whose first scored clear unlocks it. Each level appears
		/// once, so reverse lookups find at most one boost. BoostUnlockedStage reads the digits
		/// after the fifth character, so values must keep the "LEVEL" plus number form.
		/// </summary>
		private static readonly Dictionary<Defines.InventoryItem, string> _boostUnlockLevels = new Dictionary<Defines.InventoryItem, string>
		{
				{ Defines.InventoryItem.ScoreBoost, "LEVEL004" },
				{ Defines.InventoryItem.BlastTiles, "LEVEL008" },
				{ Defines.InventoryItem.WildCard, "LEVEL015" },
				{ Defines.InventoryItem.ExtraMatches, "LEVEL022" },
				{ Defines.InventoryItem.ExtraTime, "LEVEL025" },
				{ Defines.InventoryItem.ClearRubble, "LEVEL033" },
				{ Defines.InventoryItem.LifeSteal, "LEVEL049" },
				{ Defines.InventoryItem.FreeBlast, "LEVEL007" },
				{ Defines.InventoryItem.FullAtomic, "LEVEL012" },
				{ Defines.InventoryItem.StunRoar, "LEVEL019" }
		};

		/// <summary>
		/// Icons for a level's first encounter. A value may hold several comma-separated icon
		/// names.
		/// </summary>
		private static readonly Dictionary<string, string> _levelMapIcons = new Dictionary<string, string>
		{
				{ "LEVEL006", "Icon_match_flat,icon_clearrubble" },
				{ "LEVEL009", "icon_time_flat" },
				{ "LEVEL011", "icon_drop" },
				{ "LEVEL021", "icon_clearreinforce" },
				{ "LEVEL036", "icon_clearexplosive" },
				{ "LEVEL051", "icon_clearspiky" },
				{ "LEVEL066", "icon_clearfire" }
		};

		private bool _skipTitle;
		/// <summary>
		/// Set by FlagBoostUnlock on a win and cleared to NoItem by ResetData.
		/// </summary>
		private Defines.InventoryItem _unlockedBoost;

		/// <summary>
		/// Pairs of tags: indices 0/1 wrap the score goal, 2/3 the matches goal.
		/// UpdateLevelDefFromFuse selects a pair by index 0 or 2.
		/// </summary>
		private static readonly string[] _objectiveSeparators = new string[] {
						"<GoalScore>", "</GoalScore>",
						"<GoalMatches>", "</GoalMatches>"
		};

		private XmlDocument _levelDefXmlDoc = new XmlDocument();
		/// <summary>
		/// Stays null until the first LoadLevelDef call, then is keyed by LevelID.
		/// </summary>
		private Dictionary<string, LevelDef> _levelDefs;

		/// <summary>
		/// Holds all per-run state. LevelData.ResetData sets levelDef to null, so properties that
		/// read levelDef need a level to be set up first.
		/// </summary>
		private LevelData _data = new LevelData();

		public bool PlayingCredits = false;

		/// <summary>
		/// Raised with the new charge only when clamping leaves the value changed.
		/// </summary>
		public event Action<float> NuclearPowerChanged = delegate { };

		[SerializeField]
		private GlobalConfig GlobalConfigPrefab;

		private GlobalConfig _Config;

		#endregion

		#region Properties

		public static GameMgr Inst
		{
				get { return _inst; }
		}

		public bool SkipTitle
		{
				set { _skipTitle = value; }
				get { return _skipTitle; }
		}

		public XmlDocument LevelDefXmlDoc
		{
				get { return _levelDefXmlDoc; }
		}

		public LevelDef Level
		{
				get { return _data.levelDef; }
		}

		public Defines.Cities LevelCity
		{
				get
				{
						return _data.levelDef.City;
				}
		}

		public int CurrentStars
		{
				set { _data._currentStars = value; }
				get { return _data._currentStars; }
		}

		public int NumObjectives
		{
				get { return _data.levelDef.NumObjectives; }
				set { _data.levelDef.NumObjectives = value; }
		}

		public EnemySpawnInfo[] EnemyPrefabs
		{
				get { return _data.levelDef.GetEnemyPrefabs(); }
		}

		public int ParTime
		{
				get { return _data.levelDef.ParTimeInSeconds; }
				set { _data.levelDef.ParTimeInSeconds = value; }
		}

		public int ParMoves
		{
				get { return _data.levelDef.MoveLimit; }
				set { _data.levelDef.MoveLimit = value; }
		}

		public ST ScoreType
		{
				get { return _data.levelDef.ScoreType; }
		}

		public int FirstStarGoal
		{
				// With no level, Int32.MaxValue means no score can reach the goal.
				get { return (_data.levelDef != null) ? _data.levelDef.FirstStarGoalScore : Int32.MaxValue; }
		}
		public int SecondStarGoal
		{
				get { return (_data.levelDef != null) ? _data.levelDef.SecondStarGoalScore : Int32.MaxValue; }
		}

		public int ThirdStarGoal
		{
				get { return (_data.levelDef != null) ? _data.levelDef.ThirdStarGoalScore : Int32.MaxValue; }
		}

		public int StarsReward
		{
				set { _data._starsReward = value; }
				get { return _data._starsReward; }
		}

		public int LevelScore
		{
				set { _data._levelScore = value; }
				get { return _data._levelScore; }
		}

		public int ExpReward
		{
				set { _data._expReward = value; }
				get { return _data._expReward; }
		}

		public int CurrentShields
		{
				set { _data._currentShields = value; }
				get { return _data._currentShields; }
		}

		public int CurrentNuclear
		{
				get
				{
						return _data._currentNuclear;
				}
		}

		public bool LevelEnd
		{
				set { _data._levelEnd = value; }
				get { return _data._levelEnd; }
		}

		public string CurrentLevel
		{
				get { return _data.levelDef.LevelID; }
		}

		public bool CurrentLevelIsChallenge
		{
				get { return LevelDef.IsChallengeLevel(_data.levelDef.LevelID); }
		}

		public string CurrentCity
		{
				get { return _data._currentCity; }
		}

		public int PreviousScore
		{
				get { return _data._previousLevelScore; }
		}

		public List<LevelDef.ObjectiveElement> MiscObjectives
		{
				get { return _data.levelDef.MiscObjectives; }
		}

		public List<LevelDef.AdvancedTileDef> AdvTileDefs
		{
				get { return _data.levelDef.AdvTileDefs; }
		}

		public int NumberOfAdvancedSpawns
		{
				set { _data.levelDef.NumberOfAdvancedSpawns = value; }
				get { return _data.levelDef.NumberOfAdvancedSpawns; }
		}

		public int AdvancedTileSpawnDelay
		{
				set { _data.levelDef.AdvanceTileSpawnDelay = value; }
				get { return _data.levelDef.AdvanceTileSpawnDelay; }
		}

		public Defines.LevelResultEnum LevelResult
		{
				set { _data._levelResult = value; }
				get { return _data._levelResult; }
		}

		public Defines.LevelType LevelType
		{
				get { return _data.levelDef.LevelType; }
		}

		public bool RandomizeEnemies
		{
				get { return _data.levelDef._randomizeEnemies; }
		}

		public bool DisablePowerNodes
		{
				get { return _data.levelDef.DisablePowerNodes; }
		}

		public Defines.InventoryItem UnlockedBoost
		{
				set { _unlockedBoost = value; }
				get { return _unlockedBoost; }
		}

		public GlobalConfig Config
		{
				get
				{
						if (_Config == null)
						{
								// The first access instantiates a copy of the prefab, and later
								// accesses return that same copy.
								_Config = Instantiate(GlobalConfigPrefab);
						}
						return _Config;
				}
		}

		#endregion

		//Unity Methods
		void Awake()
		{
				DontDestroyOnLoad(this);
				_inst = this;

				//Load xml once at the beginning
				TextAsset fullDefinition = (TextAsset) Resources.Load("Levels/MasterLevelsXml", typeof(TextAsset));
				// With no resolver, the document does not fetch external resources such as DTDs
				// while loading.
				_levelDefXmlDoc.XmlResolver = null;
				_levelDefXmlDoc.LoadXml(fullDefinition.text);
		}

		public void PlayCredits()
		{
				// Credits reuse the normal level path: reset, load the "credits" definition, set
				// up objectives, then request the Game scene.
				_data.ResetData();
				_data.levelDef = LoadLevelDef("credits");
				ObjectiveMgr.Inst.SetupLevelObjectives();
				LoadingScreen.Inst.LoadLevel("Game");
				PlayingCredits = true;
		}

		public void SetupLevel( string levelName, 
														string returnMap, 
														int currentStars, 
														bool skipShell,
														List<Defines.InventoryItem> powerups = null
														)
		{
				// Resetting first gives fresh powerup flags and tile arrays before this level
				// fills them.
				_data.ResetData();
				
				PlayerProfile.Inst.SetFrenzyActive(false);

				_data.levelDef = LoadLevelDef(levelName);

				_data._currentStars = currentStars;
				_data._levelResult = Defines.LevelResultEnum.Incomplete;
				_data._currentCity = returnMap;
				// The stored best score is captured before play; ShellFinishedLoading later passes
				// it to the city map.
				_data._previousLevelScore = PlayerProfile.Inst.GetLevelScore(levelName);

				ObjectiveMgr.Inst.SetupLevelObjectives();
				((GoalSubPanel)CommonScreensMgr.Inst.getPanel("GoalSubScreen")).SetupGoalOverlay();

				// Normal path: each chosen powerup is flagged by its enum value as an index, then
				// the Game scene loads.
				if(!skipShell)
				{
						if (powerups != null) 
						{
								foreach(Defines.InventoryItem powerup in powerups)
								{
										_data._activatedPowerups[(int)powerup] = true;
								}

						}

						PlayerProfile.Inst.UpdateGameData(false);
						LoadingScreen.Inst.LoadLevel("Game");
				}
				else if(_data.levelDef.LevelID != levelName)
				{
						PlayerProfile.Inst.UpdateGameData(true);

						_data.levelDef.NumObjectives = GameSystem.Inst.NumObjectives;
						_data.levelDef.ParTimeInSeconds = GameSystem.Inst.ParTime;
						_data._activatedPowerups[(int)Defines.InventoryItem.ClearRubble] = GameSystem.Inst.ClearRubblePowerup;
						_data._activatedPowerups[(int)Defines.InventoryItem.ScoreBoost] = GameSystem.Inst.ScoreBoostPowerup;
						_data._activatedPowerups[(int)Defines.InventoryItem.FullAtomic] = GameSystem.Inst.FullAtomicPowerup;
						_data._activatedPowerups[(int)Defines.InventoryItem.LifeSteal] = GameSystem.Inst.LifeStealPowerup;
						_data._activatedPowerups[(int)Defines.InventoryItem.WildCard] = GameSystem.Inst.WildCardPowerup;

						_data.levelDef._randomizeEnemies = GameSystem.Inst.RandomizeEnemies;
				}
				else
				{
						PlayerProfile.Inst.UpdateGameData(false);
				}

				// An unlock level auto-activates its boost unless it is one of the five excluded
				// ones. For example, "LEVEL004" flags ScoreBoost, while "LEVEL012" (FullAtomic)
				// flags nothing.
				Defines.InventoryItem unlockedBoost = BoostForLevel(levelName);

				if(unlockedBoost != Defines.InventoryItem.NoItem && 
					 unlockedBoost != Defines.InventoryItem.FullAtomic &&
					 unlockedBoost != Defines.InventoryItem.FreeBlast &&
					 unlockedBoost != Defines.InventoryItem.StunRoar &&
					 unlockedBoost != Defines.InventoryItem.ExtraMatches &&
					 unlockedBoost != Defines.InventoryItem.ExtraTime
					)
				{
						_data._activatedPowerups[(int)unlockedBoost] = true;
				}

				// Builds a running sum over the seven colors, stored at enum value minus one. For
				// example, rates 1,1,2,0,0,0,0 give 1,2,4,4,4,4,4.
				if (_data.levelDef.OverwriteTileDrops)
				{
						for (int i = (int)Defines.TileTypes.TileColor1; i <= (int)Defines.TileTypes.TileColor7; ++i)
						{
								if (i == (int)Defines.TileTypes.TileColor1)
								{
										_data._tileDistribution[i - 1] = _data.levelDef.CustomDropRates[((Defines.TileTypes)i).ToString()];
								}
								else
								{
										_data._tileDistribution[i - 1] = _data._tileDistribution[i - 2] + _data.levelDef.CustomDropRates[((Defines.TileTypes)i).ToString()];
								}
						}
				}
				else
				{
						_data._tileDistribution = GetTileDistribution();
				}

				// Dividing by the last entry makes it 1. The example above becomes
				// 0.25,0.5,1,1,1,1,1, and an already normalized array is left unchanged.
				for (int i = 0; i < _data._tileDistribution.Length; ++i)
				{
						_data._tileDistribution[i] /= _data._tileDistribution[_data._tileDistribution.Length - 1];
				}

				AnalyticsMgr.Inst.LevelStarted (levelName, powerups);
				PlayerProfile.Inst.SaveLocalProfile();
		}

		/// <summary>
		/// Same cumulative, normalized construction as SetupLevel, but using the profile's drop
		/// rates.
		/// </summary>
		public float[] GetTileDistribution()
		{
				float[] outputDistribution = new float[7];
				for (int i = (int)Defines.TileTypes.TileColor1; i <= (int)Defines.TileTypes.TileColor7; ++i)
				{
						if (i == (int)Defines.TileTypes.TileColor1)
						{
								outputDistribution[i - 1] = PlayerProfile.Inst.GetTileDropRate((Defines.TileTypes)i);
						}
						else
						{
								outputDistribution[i - 1] = outputDistribution[i - 2] + PlayerProfile.Inst.GetTileDropRate((Defines.TileTypes)i);
						}
				}

				for (int i = 0; i < outputDistribution.Length; ++i)
				{
						outputDistribution[i] /= outputDistribution[outputDistribution.Length - 1];
				}

				return outputDistribution;
		}

		public void ResetData()
		{
				_data.ResetData();
				_unlockedBoost = Defines.InventoryItem.NoItem;
		}

		public void AddNuclear(int nuclear)
		{
			// Zero changes nothing and raises no event.
			if (nuclear == 0)
			{
					return;
			}

			//Make sure the shaking doesn't continue if you lose some power below 100
			if( _data._currentNuclear >= 100 &&
			   nuclear < 0 && _data._currentNuclear + nuclear < 100)
			{
					GameSystem.Inst.Hud.UpdateNuclearDisplay(false);
			}

			int oldNuclear = _data._currentNuclear;
			// Capped at 100 per charge. With one bonus charge the cap is 200, so 180 + 50 gives
			// 200.
			_data._currentNuclear = Mathf.Clamp(oldNuclear + nuclear, 0, 100 * (1 + PlayerProfile.Inst.MonsterBonusNukeCharges));

			if(oldNuclear != _data._currentNuclear)
			{
					NuclearPowerChanged((float)_data._currentNuclear);
			}
		}

		public void AddScore(int score, ST score_type = ST.Points)
		{
				// Only scores of the level's own type count. With the default Points, calls on a
				// Waves level are ignored.
				if (score_type != this.ScoreType)
				{
						return;
				}

				_data._levelScore += score;
				GameSystem.Inst.Hud.SetScore(_data._levelScore, true);
				ObjectiveMgr.Inst.UpdateScoreObjective();
		}

		public void SetGameResult(Defines.LevelResultEnum result)
		{
				_data._levelResult = result;
		}

		public int ComputeBonusScore()
		{
				int bonusScore = 0;
				// Each term is truncated to an int. For example, 50/100 health with a 1000 bonus
				// adds 500, and a charge of 150 with a 200 bonus adds 300.
				if (GameSystem.Inst.pcControl.CurrentHealth > 0)
				{
						bonusScore += (int)((float)GameSystem.Inst.pcControl.CurrentHealth / GameSystem.Inst.pcControl.MaxHealth * PlayerProfile.Inst.HealthBonusScore);
				}
				bonusScore += (int)((float)CurrentNuclear / 100.0f * PlayerProfile.Inst.NuclearBonusScore);

				return bonusScore;
		}

		public int NumberOfStarsByScore()
		{
				// Thresholds are checked from the highest down, so the best star count met is
				// returned.
				if (LevelScore >= _data.levelDef.ThirdStarGoalScore)
				{
						return 3;
				}
				else if (LevelScore >= _data.levelDef.SecondStarGoalScore)
				{
						return 2;
				}
				else if (LevelScore >= _data.levelDef.FirstStarGoalScore)
				{
						return 1;
				}

				return 0;
		}

		public void CalculateWinLevelRewards()
		{
				LevelEnd = true;
				_data._starsReward = NumberOfStarsByScore();

				// This must run before SetLevelMaxScore, because it treats a stored score of 0 as
				// the first clear.
				FlagBoostUnlock();

				if(LevelType != Defines.LevelType.Endless)
				{
						PlayerProfile.Inst.ModifyHealth(1);
				}
				else
				{
						GiveChallengeRewards();
				}

				PlayerProfile.Inst.SetLevelMaxScore(CurrentLevel, LevelScore);
				PlayerProfile.Inst.SaveLocalProfile();
		}

		private void FlagBoostUnlock()
		{
				// A boost unlocks only when this run scored, the level is an unlock level, and no
				// score had been stored for it yet.
				if( LevelScore > 0 && 
				    _boostUnlockLevels.ContainsValue(CurrentLevel) && 
				    PlayerProfile.Inst.GetLevelScore(CurrentLevel) == 0)
				{
						_unlockedBoost = _boostUnlockLevels.FirstOrDefault(x => x.Value == CurrentLevel).Key;
				}
				else
				{
						_unlockedBoost = Defines.InventoryItem.NoItem;
				}
		}

		private void GiveChallengeRewards()
		{
				ChallengeData currentChallenge = ChallengeMgr.Inst.GetActiveChallenge();

				// Awards the reward for each star tier newly reached. Going from 1 star to 3
				// awards Rewards[1] and Rewards[2]. This needs an active challenge.
				for(int i = 1; i <= 3; ++i)
				{
						if(_data._currentStars < i && _data._starsReward >= i)
						{
								PlayerProfile.Inst.AwardBoost(currentChallenge.Rewards[i - 1]);
						}
				}
		}

		public bool IsBoostUnlocked(Defines.InventoryItem boost)
		{
				// A boost missing from the map makes the dictionary lookup throw
				// KeyNotFoundException.
				return (PlayerProfile.Inst.GetLevelScore(_boostUnlockLevels[boost]) > 0);
		}

		public int BoostUnlockedStage(Defines.InventoryItem boost)
		{
				// This depends on the format of the map level name, e.g. "LEVEL00X".
				return System.Convert.ToInt32(_boostUnlockLevels[boost].Substring(5));
		}

		public Defines.InventoryItem BoostForLevel(string levelName = "")
		{
				// An empty name falls back to the loaded level's ID when a level is set up.
				if(levelName == string.Empty && Level != null)
				{
						levelName = Level.LevelID;
				}

				foreach(Defines.InventoryItem boost in _boostUnlockLevels.Keys)
				{
						if (_boostUnlockLevels[boost] == levelName)
						{
								return boost;
						}
				}

				return Defines.InventoryItem.NoItem;
		}

		public string FirstEncounterIconForLevel(string levelName)
		{
				if(_levelMapIcons.ContainsKey(levelName))
				{
						return _levelMapIcons[levelName];
				}

				return string.Empty;
		}

		public IEnumerator DelayedResult()
		{
				GameSystem.Inst.PauseGame(true);
				GameBoard.Inst.CancelMatch = true;

				// Uses realtimeSinceStartup, so Time.timeScale does not affect the wait.
				float delay_end_time = Time.realtimeSinceStartup + GameSystem.Inst.pauseBeforeEndLevel;

				GameSystem.Inst.ResultsPanel.PrewarmVictoryAnimation();

				while (Time.realtimeSinceStartup < delay_end_time)
				{
						yield return null;
				}

				// A win computes rewards and shows the results panel. Otherwise the continue panel
				// shows only if continuing is allowed and the player did not forfeit; in any other
				// case nothing is shown.
				if (_data._levelResult == Defines.LevelResultEnum.Win)
				{
						Inst.SetGameResult(Defines.LevelResultEnum.Win);
						Inst.CalculateWinLevelRewards();
						GameSystem.Inst.ResultsPanel.TransitionIn();
				}
				else if (ObjectiveMgr.Inst.CanContinue &&
								 _data._levelResult != Defines.LevelResultEnum.Forfeit)
				{
						GameSystem.Inst.ContinuePanel.TransitionIn();
				}
		}

		public void ReturnToMap(bool levelSuccess = true)
		{
				// The persisted map-ad counter is incremented before being passed to ShowAd, then
				// saved.
				WSApp.Inst.ShowAd("ad_map_frequency", ++PlayerProfile.Inst.MyData.AdMapOccurrences);
				PlayerProfile.Inst.SaveLocalProfile();
				// Refreshing here lets challenges that started or ended during the level be picked
				// up in the shell.
				ChallengeMgr.Inst.UpdateChallenges();

				LoadingScreen.Inst.LoadLevel("Shell");
		}

		public Defines.TileTypes PickRandomTileType()
		{
				// Picks the first cumulative entry above the roll, with the last index as the
				// fallback. For example, with 0.25,0.5,1,... a roll of 0.3 gives index 1, which is
				// tile type 2.
				float roll = UnityEngine.Random.value;
				
				int ret = 0;
				for (; ret < _data._tileDistribution.Length - 1; ++ret)
				{
						if (roll < _data._tileDistribution[ret])
						{
								break;
						}
				}

				return (Defines.TileTypes)(ret+1);
		}

		public bool IsLevelDefined(string levelName)
		{
				// Reads the cache that LoadLevelDef fills, so LoadLevelDef must have run at least
				// once.
				return _levelDefs.ContainsKey(levelName)? true : false;
		}

		public LevelDef LoadLevelDef(string levelName)
		{
				if(_levelDefs == null)
				{
						_levelDefs = new Dictionary<string, LevelDef>();

						// Every child needs a LevelID element. A duplicate ID makes Dictionary.Add
						// throw.
						foreach(XmlNode node in _levelDefXmlDoc.SelectSingleNode("Definitions").ChildNodes)
						{
								string id = node.SelectSingleNode("LevelID").InnerText;
								LevelDef loaded_level = LevelDef.Deserialize(node.OuterXml);
								loaded_level = UpdateLevelDefFromFuse(id, loaded_level);
								_levelDefs.Add(id, loaded_level);
						}
				}

				// An unknown name returns null.
				return _levelDefs.ContainsKey(levelName) ? _levelDefs[levelName] : null;
		}

		private LevelDef UpdateLevelDefFromFuse(string level_id, LevelDef level)
		{
				if (WSApp.Inst.WSFuse.GameConfig != null &&
				    WSApp.Inst.WSFuse.GameConfig.ContainsKey("st_" + level_id))
				{
						// The value is a comma list of key_value pairs such as "time_90,moves_20".
						// Pairs that don't split into exactly two parts, or whose value isn't an
						// integer, are skipped.
						string[] configComps = WSApp.Inst.WSFuse.GameConfig["st_" + level_id].Split(',');

						foreach(string config in configComps)
						{
								string[] keyValue = config.Split('_');

								if(keyValue.Length != 2) continue;

								string key = keyValue[0].Trim();

								int value = 0;
								if(!Int32.TryParse(keyValue[1], out value)) continue;

								if(level.LevelType == Defines.LevelType.Timed &&
									key == "time")
								{
										level.ParTimeInSeconds = value;
								}
								else if(level.LevelType == Defines.LevelType.MoveLimit &&
								        key == "moves")
								{
										level.MoveLimit = value;
								}
								else if(level.LevelType == Defines.LevelType.Objective)
								{
										//Which objective do we want to change?
										int objInd = level.MiscObjectives.Count;
										if(key == "obj1") objInd = 0;
										if(key == "obj2") objInd = 1;
										if(key == "obj3") objInd = 2;

										if(objInd >= level.MiscObjectives.Count) continue;

										//Which do we change? Score or matches?
										int scoreOrMatchIndex = (level.MiscObjectives[objInd].type == Objective.ObjectiveType.MinScore) ? 0 : 2;

										// Splitting on the tags leaves the text before, the
										// current goal and the text after. For example,
										// "A<GoalScore>500</GoalScore>B" with obj1_800 becomes
										// "A<GoalScore>800</GoalScore>B", and parts after the
										// third are dropped.
										string[] objectiveComps = level.MiscObjectives[objInd].serializedData.Split(_objectiveSeparators, StringSplitOptions.RemoveEmptyEntries);

										if(objectiveComps.Length < 3) continue;

										level.MiscObjectives[objInd].serializedData = 
												objectiveComps[0] + 
												_objectiveSeparators[scoreOrMatchIndex] + 
												value.ToString() + 
												_objectiveSeparators[scoreOrMatchIndex + 1] + 
												objectiveComps[2];

								}
						}
				}

				return level;
		}

		public void ShellFinishedLoading()
		{
				TutorialScreen.DeleteGameTutorials();

				// A city is only set by SetupLevel. Without one, the world map is shown instead.
				if (CurrentCity != string.Empty)
				{
						NewCityMapPanel cityMap = (NewCityMapPanel) ShellManager.Inst.getPanel("CityMapScreen");
						if(!SetupController.Inst.SkippedShell)
						{
								cityMap.InitializeMap(CurrentCity, forceLoad: false);
								cityMap.GameLevelHasEnded(_data.levelDef.LevelID, _data._levelResult, _data._previousLevelScore);
						}
				}
				else
				{
						ShellManager.Inst.getPanel("WorldMap").TransitionIn();
				}

				WSApp.Inst.ReceiveMail();
		}

		public int GetNextStarGoal()
		{
				// Returns -1 once three stars are held, or for any other star count.
				int starGoalScore = -1;
				switch(_data._currentStars)
				{
						case 0:
								starGoalScore = _data.levelDef.FirstStarGoalScore;
								break;
						case 1:
								starGoalScore = _data.levelDef.SecondStarGoalScore;
								break;
						case 2:
								starGoalScore = _data.levelDef.ThirdStarGoalScore;
								break;
				}

				return starGoalScore;
		}

		public bool IsPowerupActive(Defines.InventoryItem powerup)
		{
				return _data._activatedPowerups[(int)powerup];
		}

		public IEnumerator FailLevelNoContinue()
		{
				// Ends immediately without yielding a value.
				yield break;
		}

		public IEnumerator WaitRealUnsuspendedTime(float interval)
		{
				WaitTime wait = new WaitTime(interval);
				// Counts real time, so it keeps waiting while the game is paused.
				while (Time.realtimeSinceStartup < wait.EndTime)
				{
						yield return 0;
				}
		}

		private class LevelData
		{
				public LevelDef levelDef;

				public string _currentCity = string.Empty;
				public Defines.LevelResultEnum _levelResult;
				public bool _levelEnd;
				public bool[] _activatedPowerups;
				public int _currentStars = 0;
				public int _previousLevelScore = 0;
				public int _starsReward = 0;
				/// <summary>
				/// Gold and stone start at 100 and 200, but ResetData sets both to 0.
				/// </summary>
				public int _goldReward = 100;
				public int _stoneReward = 200;
				public int _levelScore = 0;
				public int _expReward = 0;
				public int _currentShields = 0;
				public int _currentNuclear = 0;

				/// <summary>
				/// A single 1.0 until the first reset. ResetData then gives seven even steps, 1/7
				/// through 7/7.
				/// </summary>
				public float[] _tileDistribution = new float[] {1.0f};

				public void ResetData()
				{
						levelDef = null;
						_levelResult = Defines.LevelResultEnum.Incomplete;
						// After a reset the level counts as ended.
						_levelEnd = true;
						// Holds one flag per InventoryItem value below Count, indexed by the enum
						// value.
						_activatedPowerups = new bool[(int)Defines.InventoryItem.Count];

						_currentStars = 0;
						_currentCity = string.Empty;
						_previousLevelScore = 0;
						_starsReward = 0;
						_goldReward = 0;
						_stoneReward = 0;
						_levelScore = 0;
						_expReward = 0;
						_currentShields = 0;
						_currentNuclear = 0;

						_tileDistribution = new float[7];

						for (int i = 0; i < _tileDistribution.Length; ++i)
						{
								_tileDistribution[i] = (float)(i + 1) / (float)_tileDistribution.Length;
						}
				}
		}
}
