using UnityEngine;
using System.Collections;

public class LoadingScreen : GUIPanel
{
    public delegate void LoadStartedDelegate();
    public LoadStartedDelegate LoadStarted;

    public delegate IEnumerator LoadSceneObjectsAsyncDelegate();
    public LoadSceneObjectsAsyncDelegate LoadSceneObjectsAsync;

    public delegate void LoadFinishedDelegate();
    public LoadFinishedDelegate LoadFinished;

    const float _minLoadingTime = 1.0f;
    /// <summary>
    /// Set in Awake; the most recently awakened instance is the one returned.
    /// </summary>
    static LoadingScreen _inst;
    public static LoadingScreen Inst
    {
        get { return _inst; }
    }

    [SerializeField] GameObject _continueAnchor;
    [SerializeField] GameObject _loadAnchor;

    bool _isLoading;
    public bool IsLoading
    {
        get { return _isLoading; }
    }

    float _loadingTime;

    void Awake()
    {
        _inst = this;
    }

    public override void TransitionIn()
    {
        //needed to silence the active elements while loading a level when paused
        AudioController.StopAll();

        //needed to update the loading screen
        Time.timeScale = 1.0f;

        CommonScreensMgr.Inst.SetCommonCamera(this.name, true);

        _loadingTime = 0f;

        // LoadLevel calls LoadStarted before this point, so LoadStarted must be assigned before
        // calling LoadLevel. LoadSceneObjectsAsync and LoadFinished are cleared here and must be
        // assigned after LoadLevel returns.
        LoadStarted = null;
        LoadSceneObjectsAsync = null;
        LoadFinished = null;

        _continueAnchor.SetActive(false);
        _loadAnchor.SetActive(true);

        base.TransitionIn();
    }

    public override void TransitionComplete()
    {
        if (_transitionDir < 0)
            CommonScreensMgr.Inst.SetCommonCamera(this.name, false);

        base.TransitionComplete();
    }



    void Update()
    {
        // Advances in scaled time; TransitionIn sets timeScale to 1 so it keeps counting.
        _loadingTime += Time.deltaTime;
    }

    IEnumerator LoadLevelAsync(string levelName)
    {
        // The screen is shown for at least a second before the scene switch and again after it.
        yield return new WaitForSeconds(_minLoadingTime);

        Application.LoadLevel(levelName);
        yield return new WaitForSeconds(_minLoadingTime);

        // This was implemented as a coroutine so that we can load objects and wait for them
        // in an async way. No custom loading should occur before this is called.
        if (LoadSceneObjectsAsync != null)
            yield return StartCoroutine(LoadSceneObjectsAsync());

        // Wait the rest of the time we need to show up on the screen.
        while (_loadingTime < _minLoadingTime)
            yield return null;

        // Old clips are unloaded before the new scene's audio is preloaded.
        SingletonMonoBehaviour<AudioController>.Instance.UnloadAllAudioClips();

        // A game scene is recognised by GameSystem, GameMgr and a loaded level. Otherwise the
        // shell preloads title audio.
        if (GameSystem.Inst != null && GameMgr.Inst != null && GameMgr.Inst.Level != null)
        {
            //Play ambient music
            if(!GameMgr.Inst.PlayingCredits && GameSystem.Inst.GetCitySettings().AmbientMusic != string.Empty)
                AudioController.Play(GameSystem.Inst.GetCitySettings().AmbientMusic);

            _continueAnchor.SetActive(false);
            _loadAnchor.SetActive(true);

            // Unpause, set pause menu to state it should be in for the current mode, etc.
            GameSystem.Inst.PauseGame(false);

            //Asynchronously load the audio
            yield return StartCoroutine(GameSystem.Inst.PreloadAudio());
        }
        else if (ShellManager.Inst != null)
        {
            yield return StartCoroutine(ShellManager.Inst.PreloadTitleAudio());
        }

        if (LoadFinished != null)
            LoadFinished();

        // Runs after LoadFinished, so anything released there is also freed.
        Resources.UnloadUnusedAssets();
        System.GC.Collect();

        yield return new WaitForSeconds(0.1f);

        ClearLoadScreen();

        yield return null;
    }

    // Hide the loading window.
    void ClearLoadScreen()
    {
        TransitionOut();
        _isLoading = false;
    }

    // This continues the game by hiding the Loading Window.
    void OnClick()
    {
        if (_continueAnchor.activeSelf)
        {
            AudioController.Stop("sfx_Godzilla_footstep_loop");

            //Play ambient music
            if (GameSystem.Inst.GetCitySettings().AmbientMusic != string.Empty)
                AudioController.Play(GameSystem.Inst.GetCitySettings().AmbientMusic);

            _continueAnchor.SetActive(false);
            _loadAnchor.SetActive(true);

            // Game was paused so unpause it.
            GameSystem.Inst.PauseGame(false);

            ClearLoadScreen();
        }
    }

    // Show the loading window and load the new map.
    public void LoadLevel(string levelName)
    {
        // Stays true until ClearLoadScreen hides the screen.
        _isLoading = true;

        // Back-button handlers from the previous scene cannot fire during the load.
        AndroidBackButton.Inst.ClearCallbacks();

        if (LoadStarted != null)
            LoadStarted();

        TransitionIn();

        StartCoroutine(LoadLevelAsync(levelName));
    }
}
