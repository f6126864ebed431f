/*
 * Singleton registry of the shell's GUI panels, gathered once in Awake from every GUIPanel under
 * GUIPanelRoot and looked up by object name. _inst is set in Awake and cleared in OnDestroy, so
 * Inst is null outside that span.
 */
using UnityEngine;
using HighlanderEngine;
using System.Collections;
using Prime31;

public sealed class ShellManager : MonoBehaviour {

    static ShellManager _inst;
    public static ShellManager Inst { get { return _inst; } }

    [SerializeField]
    private GameObject GUIPanelRoot;

    GUIPanel[] _guiPanels;
    public GUIPanel[] GUIPanels { get { return _guiPanels; } }

    /// <summary>
    /// True while any one of six overlay panels, from this registry or CommonScreensMgr, is active.
    /// </summary>
    public bool OverlayPanelActive
    {
        get { return getPanel("OptionsScreen").IsActive || getPanel("UpgradeScreen").IsActive ||
            getPanel("MessagesScreen").IsActive || CommonScreensMgr.Inst.getPanel("BoostUnlockScreen").IsActive ||
            CommonScreensMgr.Inst.getPanel("PreGameScreen").IsActive || CommonScreensMgr.Inst.getPanel("UnlockGateScreen").IsActive;
        }
    }

    void Awake()
    {
        _inst = this;
        _guiPanels = GUIPanelRoot.GetComponentsInChildren<GUIPanel>();
    }

    void OnDestroy()
    {
        _inst = null;
    }

    public GUIPanel getPanel(string panel)
    {
        // Returns null before Awake has filled the array; otherwise the first panel with a
        // matching name wins, and destroyed entries are passed over.
        if (_guiPanels == null)
            return null;

        for (int i = 0; i < _guiPanels.Length; ++i)
            if (_guiPanels[i] && _guiPanels[i].name == panel)
                return _guiPanels[i];

        return null;
    }

    /// <summary>
    /// The city map transitions out, the loading screen is left untouched and every other panel is
    /// deactivated at once; back-button callbacks are cleared as well.
    /// </summary>
    public void TransitionOutAllPanels()
    {
        foreach (GUIPanel panel in _guiPanels)
        {
            if (panel.name == "CityMapScreen")
                panel.TransitionOut();
            else if (panel.name != "LoadingScreen")
                panel.gameObject.SetActive(false);

            AndroidBackButton.Inst.ClearCallbacks();
        }
    }

    public void UpdateDisplays()
    {
        ((PlayerHeader)getPanel("PlayerHeader")).UpdateDisplay();
        ((NavBar)getPanel("NavBar")).UpdateDisplay();
    }

    public IEnumerator PreloadTitleAudio()
    {
        yield return StartCoroutine(GetComponent<SoundPreloader>().PreloadSounds());
    }
}
