/*
 * A singleton, kept across scene loads, that holds every GUIPanel found at Awake and finds them by
 * object name. It keeps the shared UI root on while at least one name is registered through
 * SetCommonCamera. Tutorial and debug screens are created under the root's "Camera/Anchor" child.
 */
using UnityEngine;
using System.Collections.Generic;

public sealed class CommonScreensMgr : MonoBehaviour
{
	static CommonScreensMgr _inst;
	public static CommonScreensMgr Inst {
		get { return _inst; }
	}

	[SerializeField] private GameObject _uiRoot = null;
	[SerializeField] private GameObject _debugPanel = null;

	GUIPanel[] _guiPanels = null;
	public GUIPanel[] GUIPanels {
		get{ return _guiPanels; }
	}

	List<string> activePanels = new List<string>();

	void Awake ()
	{
		DontDestroyOnLoad( this );

		_inst = this;

		// FindObjectsOfType returns only active objects, so panels must be active at Awake. Start
		// then deactivates them all.
		_guiPanels = FindObjectsOfType( typeof( GUIPanel )) as GUIPanel[];
	}

	void Start()
	{
		// turn off all panels just to start fresh
		foreach( GUIPanel panel in _guiPanels )
		{
			panel.gameObject.SetActive( false );
		}
	}

	void OnDestroy()
	{
		_inst = null;
	}

	public GUIPanel getPanel( string panel )
	{
		if( _guiPanels == null )
			return null;

		for( int i = 0; i < _guiPanels.Length; i++ ) {
			// Finds the first panel whose GameObject name matches; destroyed entries test false
			// and are skipped.
			if( _guiPanels[ i ] && _guiPanels[ i ].name == panel ) {
				return _guiPanels[ i ];
			}
		}

		return null;
	}

	public bool IsPanelActive( string name )
	{
		GUIPanel panel =  getPanel(name);

		if( panel )
			return panel.IsActive;

		return false;

	}

	/// <summary>
	/// Names work as a set: duplicates are ignored, and the root hides only when the last name is
	/// removed. After A and B, removing A keeps it on; removing B turns it off.
	/// </summary>
	public void SetCommonCamera( string name, bool active )
	{
		if( active ) {
			if( !activePanels.Contains( name ) ) {
				activePanels.Add( name );
				_uiRoot.SetActive( true );
			}
		} else {
			if( activePanels.Contains( name ) ) {
				activePanels.Remove( name );

				if( activePanels.Count == 0 ) {
					_uiRoot.SetActive( false );
				}
			}
		}
	}

	public void CreateTutorial(TutorialScreen.Tutorial currentTut, bool inShell )
	{
		TutorialScreen tut = null;

		if( inShell ) {
			tut = ((GameObject)Instantiate( Resources.Load( "Prefabs/Tutorials/TutorialScreenShell" ) )).GetComponent< TutorialScreen >();
		} else {
			tut = ((GameObject)Instantiate( Resources.Load( "Prefabs/Tutorials/TutorialScreenGame" ) )).GetComponent< TutorialScreen >();
		}

		tut.transform.parent = _uiRoot.transform.FindChild("Camera/Anchor");
		// After parenting, position and scale are reset so the screen sits at the anchor at unit
		// scale.
		tut.transform.localPosition = Vector3.zero;
		tut.transform.localScale = Vector3.one;

		tut.InitializeTutorial(currentTut);
	}

	public DebugScreen CreateDebugPanel()
	{
		DebugScreen panel = Instantiate( _debugPanel ).GetComponent< DebugScreen >();
		panel.transform.parent = _uiRoot.transform.FindChild("Camera/Anchor");
		panel.transform.localPosition = Vector3.zero;
		panel.transform.localScale = Vector3.one;

		return panel;
	}

	public void TransitionOutAllPanels()
	{
		foreach( GUIPanel panel in _guiPanels )
		{
			// The loading screen is left in its current state.
			if( panel.name != "LoadingScreen" )
			{
				panel.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Recurses through the whole subtree, including root, adding depthShift to every UIWidget it
	/// finds.
	/// </summary>
	public static void AdjustWidgetDepth( Transform root, int depthShift )
	{
		UIWidget w = root.GetComponent< UIWidget >();
		if( w != null )
			w.depth += depthShift;

		foreach( Transform child in root ) {
			AdjustWidgetDepth( child, depthShift );
		}
	}
}
