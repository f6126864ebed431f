using UnityEngine;
using System.Collections;

/// <summary>
/// The game's start, made by ShellInit or GameLoader when no GameMgr exists yet. It creates the
/// persistent objects and loads the first scene again through the loading screen, so that the
/// scene's loading handlers run.
/// </summary>
public class SetupController : MonoBehaviour
{
	public static SetupController Inst;

	/// <summary>
	/// True when the game was started from the Game scene instead of the Shell.
	/// </summary>
	public bool SkippedShell;

	void Awake()
	{
		Inst = this;
		DontDestroyOnLoad(gameObject);
		SkippedShell = Application.loadedLevelName == "Game";

		DontDestroyOnLoad(Instantiate(Resources.Load("Prefabs/Persistent")));
		if (SkippedShell)
			PlayerProfile.Inst.SetupOnGameStart("DefaultUser");
	}

	IEnumerator Start()
	{
		// CommonScreensMgr hides every panel in its Start, so the loading screen is shown a frame later.
		yield return null;
		LoadingScreen.Inst.LoadLevel(Application.loadedLevelName);
	}
}
