/*
 * Builds a five-state game flow machine on FSMSystem and lets other components plug behavior into
 * it through public enter, exit and update delegate fields. Each nested state is a lazily created
 * singleton whose hooks look up GameFSM.Inst and call the matching delegate only when it is
 * assigned, so an unset hook does nothing. Awake stores the instance and builds the machine, and
 * Update forwards every frame to the current state's DoUpdate. Moves go through SetTransition and
 * are allowed only as registered in the state constructors: Init to Intro on FinishLoad, Intro or
 * InCombat to Traveling on StartTravel, Traveling to InCombat on EnterCombat, and Intro, Traveling
 * or InCombat to Outro on CompleteLevel.
 */
using UnityEngine;

public class GameFSM : MonoBehaviour {
	private static GameFSM _inst;
	
	#region FSM Members
	
	/// <summary>
	/// Created in Awake with this component's GameObject, so CurrentState, Update and SetTransition
	/// all rely on Awake having run first.
	/// </summary>
	private FSMSystem _fsm;
	
	#endregion
	
	#region Public Members
	
	/// <summary>
	/// Hook slots filled in by other components; a null field is skipped by the matching state, and
	/// reassigning one swaps the behavior without touching the machine.
	/// </summary>
	public InitState.EnterDelegate     InitEnter;
	public InitState.ExitDelegate      InitExit; 
	public InitState.UpdateDelegate    InitUpdate;
	
	public IntroState.EnterDelegate    IntroEnter;
	public IntroState.ExitDelegate     IntroExit;
	public IntroState.UpdateDelegate   IntroUpdate;
	
	public TravelingState.EnterDelegate  TravelingEnter;
	public TravelingState.ExitDelegate   TravelingExit;
	public TravelingState.UpdateDelegate TravelingUpdate;
	
	public InCombatState.EnterDelegate  InCombatEnter;
	public InCombatState.ExitDelegate   InCombatExit;
	public InCombatState.UpdateDelegate InCombatUpdate;
	
	public OutroState.EnterDelegate    OutroEnter;
	public OutroState.ExitDelegate     OutroExit;
	public OutroState.UpdateDelegate   OutroUpdate;
	
	#endregion
	
	#region Properties
	
	public static GameFSM Inst { get { return _inst; } }
	
	public StateID CurrentState { get { return _fsm.CurrentStateID; } }
	
	#endregion
	
	#region Mono functions
	
	void Awake()
	{
		_inst = this;
		
		MakeFSM();
	}
	
	void Update()
	{
		// Runs the current state's update hook once per frame, which in turn calls whichever
		// update delegate is assigned for that state.
		_fsm.CurrentState.DoUpdate();
	}
	
	#endregion
	
	#region Public Functions
	
	/// <summary>
	/// Hands the transition to FSMSystem, which decides from the pairs registered in each state's
	/// constructor whether and where the state changes.
	/// </summary>
	public void SetTransition(Transition t) { _fsm.PerformTransition(t); }
	
	#endregion
	
	#region Private Functions
	
    private void MakeFSM()
    {
        _fsm = new FSMSystem(gameObject);

		// State objects are static singletons, so every GameFSM adds the same instances, and their
		// hooks always call into whichever GameFSM last ran Awake.
		_fsm.AddState(InitState.Inst);
		_fsm.AddState(IntroState.Inst);
		_fsm.AddState(TravelingState.Inst);
		_fsm.AddState(InCombatState.Inst);
		_fsm.AddState(OutroState.Inst);
    }
	
	#endregion
	
	#region FSM States
	
	//Init state 
	public class InitState : FSMState
	{
		public delegate void EnterDelegate();
		public delegate void ExitDelegate();
		public delegate void UpdateDelegate();
		
        /// <summary>
        /// Private, so Inst is the only way to get the state; the constructor registers the state's
        /// ID and its one outgoing move.
        /// </summary>
        private InitState()
        {
            stateID = StateID.Init;
            AddTransition(Transition.FinishLoad, StateID.Intro);
        }
		
		private static InitState _inst = null;
		/// <summary>
		/// Built on first access and then reused for the lifetime of the program.
		/// </summary>
		public  static InitState Inst { get{ if(_inst == null) _inst = new InitState(); return _inst; } }
		
		public override void DoBeforeEntering(GameObject self)
		{
			// Null check lets the state run with no enter hook assigned.
			if(GameFSM.Inst.InitEnter != null)
				GameFSM.Inst.InitEnter();
		}
		
		public override void DoBeforeLeaving(GameObject self)
		{
			if(GameFSM.Inst.InitExit != null)
				GameFSM.Inst.InitExit();
		}
		
		public override void DoUpdate()
		{
			if(GameFSM.Inst.InitUpdate != null)
				GameFSM.Inst.InitUpdate();
		}
	}
	
	//Intro 
	public class IntroState : FSMState
	{
		public delegate void EnterDelegate();
		public delegate void ExitDelegate();
		public delegate void UpdateDelegate();
		
        private IntroState()
        {
            stateID = StateID.Intro;
            AddTransition(Transition.StartTravel, StateID.Traveling);
            // CompleteLevel from Intro goes straight to Outro, skipping travel and combat.
            AddTransition(Transition.CompleteLevel, StateID.Outro);
        }
		
		private static IntroState _inst = null;
		public  static IntroState Inst { get{ if(_inst == null) _inst = new IntroState(); return _inst; } }
		
		public override void DoBeforeEntering(GameObject self)
		{
			if(GameFSM.Inst.IntroEnter != null)
				GameFSM.Inst.IntroEnter();
		}
		
		public override void DoBeforeLeaving(GameObject self)
		{
			if(GameFSM.Inst.IntroExit != null)
				GameFSM.Inst.IntroExit();
		}
		
		public override void DoUpdate()
		{
			if(GameFSM.Inst.IntroUpdate != null)
				GameFSM.Inst.IntroUpdate();
		}
	}
	
	//Traveling state 
	public class TravelingState : FSMState
	{
		public delegate void EnterDelegate();
		public delegate void ExitDelegate();
		public delegate void UpdateDelegate();
		
        private TravelingState()
        {
            stateID = StateID.Traveling;
            AddTransition(Transition.EnterCombat, StateID.InCombat);
            AddTransition(Transition.CompleteLevel, StateID.Outro);
        }
		
		private static TravelingState _inst = null;
		public  static TravelingState Inst { get{ if(_inst == null) _inst = new TravelingState(); return _inst; } }
		
		public override void DoBeforeEntering(GameObject self)
		{
			if(GameFSM.Inst.TravelingEnter != null)
				GameFSM.Inst.TravelingEnter();
		}
		
		public override void DoBeforeLeaving(GameObject self)
		{
			if(GameFSM.Inst.TravelingExit != null)
				GameFSM.Inst.TravelingExit();
		}
		
		public override void DoUpdate()
		{
			if(GameFSM.Inst.TravelingUpdate != null)
				GameFSM.Inst.TravelingUpdate();
		}
	}
	
	//InCombat state 
	public class InCombatState : FSMState
	{
		public delegate void EnterDelegate();
		public delegate void ExitDelegate();
		public delegate void UpdateDelegate();
		
        private InCombatState()
        {
            stateID = StateID.InCombat;
            // StartTravel sends combat back to Traveling, closing the loop with Traveling's
            // EnterCombat move.
            AddTransition(Transition.StartTravel, StateID.Traveling);
            AddTransition(Transition.CompleteLevel, StateID.Outro);
        }
		
		private static InCombatState _inst = null;
		public  static InCombatState Inst { get{ if(_inst == null) _inst = new InCombatState(); return _inst; } }
		
		public override void DoBeforeEntering(GameObject self)
		{
			if(GameFSM.Inst.InCombatEnter != null)
				GameFSM.Inst.InCombatEnter();
		}
		
		public override void DoBeforeLeaving(GameObject self)
		{
			if(GameFSM.Inst.InCombatExit != null)
				GameFSM.Inst.InCombatExit();
		}
		
		public override void DoUpdate()
		{
			if(GameFSM.Inst.InCombatUpdate != null)
				GameFSM.Inst.InCombatUpdate();
		}
	}
	
	//Outro state 
	public class OutroState : FSMState
	{
		public delegate void EnterDelegate();
		public delegate void ExitDelegate();
		public delegate void UpdateDelegate();
		
        /// <summary>
        /// Registers no transitions, so once in Outro no Transition value moves the machine on.
        /// </summary>
        private OutroState()
        {
            stateID = StateID.Outro;
        }
		
		private static OutroState _inst = null;
		public  static OutroState Inst { get{ if(_inst == null) _inst = new OutroState(); return _inst; } }
		
		public override void DoBeforeEntering(GameObject self)
		{
			if(GameFSM.Inst.OutroEnter != null)
				GameFSM.Inst.OutroEnter();
		}
		
		public override void DoBeforeLeaving(GameObject self)
		{
			if(GameFSM.Inst.OutroExit != null)
				GameFSM.Inst.OutroExit();
		}
		
		public override void DoUpdate()
		{
			if(GameFSM.Inst.OutroUpdate != null)
				GameFSM.Inst.OutroUpdate();
		}
	}
	
	#endregion
}
