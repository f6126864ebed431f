/*
 * Sets up a game scene at load time. With no GameMgr present it creates a SetupController object
 * and stops; otherwise it registers three callbacks on LoadingScreen. The async callback sets up
 * the level when the shell was skipped, loads the player with the city's material, and builds one
 * parked EnemyGroup per enemy prefab entry with city lighting applied, then builds the enemy list
 * and objective HUD. The finish callback sets up the level and, unless credits are playing, the
 * board, header and tutorials, and keeps the screen awake.
 */
using UnityEngine;
using System.Collections;

public class GameLoader : MonoBehaviour {
	void Awake()
	{
		if(!GameMgr.Inst)
		{
			// If GameMgr isn't found, this must be a new scene.
			// Load up shell loader
			GameObject setupController = new GameObject("SetupController");
            setupController.AddComponent<SetupController>();
			// Returns before touching LoadingScreen, so no load callbacks are registered in this
			// case.
			return;
		}
		
		//hook into loading
		LoadingScreen.Inst.LoadStarted = StartedLoadingShell;
		LoadingScreen.Inst.LoadSceneObjectsAsync = LoadSceneObjectsAsync;
		LoadingScreen.Inst.LoadFinished = FinishedLoadingGame;
	}

    private void StartedLoadingShell() { }
	
	private IEnumerator LoadSceneObjectsAsync()
	{
		//Setup the level
		if( SetupController.Inst.SkippedShell )
		{
			if( GameSystem.Inst._loadLevelName == string.Empty )
			{
				GameMgr.Inst.SetupLevel( string.Empty, string.Empty, 0, true );
			}
			else
			{
				GameMgr.Inst.SetupLevel( GameSystem.Inst._loadLevelName, string.Empty, 0, true );
			}
		}
		
		CitySettings citySet = GameSystem.Inst.GetCitySettings();
		
		PlayerLoader.Inst.LoadPlayer(citySet.GodzillaMaterial);
		
		//Spawn the enemies.
		for(int i = 0; i < GameMgr.Inst.EnemyPrefabs.Length; ++i)
		{
			// One group per EnemyPrefabs entry; each entry is passed whole to SpawnEnemies.
			EnemyGroup enemyGroup = (new GameObject("Enemy Group", typeof(EnemyGroup))).GetComponent<EnemyGroup>();
			enemyGroup.SpawnEnemies(GameMgr.Inst.EnemyPrefabs[i]);
			
			foreach(NpcControl npc in enemyGroup.InitialEnemies)
			{
				if (npc == null) continue;
				
				foreach(Renderer rend in npc.gameObject.GetComponentsInChildren<Renderer>())
				{
					// Only materials that expose _Shininess receive the city's gloss value and its
					// diffuse and specular lighting cubemaps; others are left unchanged.
					if (rend.material.HasProperty("_Shininess"))
					{
						rend.material.SetFloat("_Shininess", citySet.UnitGlossiness);
						rend.material.SetTexture("_DiffCubeIBL", citySet.UnitDiffuseSky);
						rend.material.SetTexture("_SpecCubeIBL", citySet.UnitSpecularSky);
					}
				}
			}
			
			// Groups are parked at the Purgatory object's origin and queued as available before
			// GenerateEnemyList runs.
			enemyGroup.gameObject.transform.parent = GameSystem.Inst.Purgatory.transform;
			enemyGroup.gameObject.transform.localPosition = Vector3.zero;
			GameSystem.Inst.EnemyAvailableList.Add(enemyGroup);
		}
		
		GameSystem.Inst.GenerateEnemyList();
		
		//Final init step for objectives.
		ObjectiveMgr.Inst.InitializeObjectiveHud();
		
		// No yield occurs before this, so all of the setup above completes on the coroutine's
		// first step.
		yield break;
	}
	
	private void FinishedLoadingGame() {
		
		GameSystem.Inst.SetupLevel();
        
		// Board, header and tutorial setup happen only outside credits playback;
		// GameSystem.SetupLevel runs either way.
		if ( !GameMgr.Inst.PlayingCredits ) {
			GameBoard.Inst.SetupBoard();
			GameSystem.Inst.Hud.SetupHeader();
			
			//tutorial setup
			TutorialScreen.ActivateTutorial( GameMgr.Inst.CurrentLevel );
			TutorialScreen.ActivateBoostTutorial( GameMgr.Inst.BoostForLevel( string.Empty ) );
		}
		
		// Keeps the device from dimming or locking during play.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}
}
