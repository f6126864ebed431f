/*
 * Runs the combat turn cycle as a scene singleton, with four nested states that are each created
 * lazily as singletons. Each state forwards its enter, leave and per-frame update hooks to public
 * delegate fields on the CombatFSM instance, so other components subscribe with += instead of
 * subclassing states. Awake stores the instance and builds the FSMSystem. Update drives the
 * current state's hook every frame, and SetTransition passes requested transitions to the system.
 * The constructors allow these moves: out of combat to player turn; player turn to monster action
 * or out; monster action to enemy action or out; enemy action to player turn or out.
 */
using UnityEngine;

public class CombatFSM : MonoBehaviour
{
	/// <summary>
	/// Assigned in Awake, and every state hook reads its delegate through Inst, so no hook may run
	/// before Awake.
	/// </summary>
	static CombatFSM _inst;
  public static CombatFSM Inst { get { return _inst; } }
	
	/// <summary>
	/// Built in MakeFSM during Awake; Update and SetTransition both expect it to exist.
	/// </summary>
	FSMSystem _fsm;		// state management system
	
	#region States
	
	public class OutOfCombatState : FSMState
	{
		/// <summary>
		/// Static, so one instance serves the whole program; the private constructor makes Inst the
		/// only way to obtain it.
		/// </summary>
		static OutOfCombatState _inst = null;
		public static OutOfCombatState Inst // singleton access
		{
			get 
			{ 
				if(_inst == null) _inst = new OutOfCombatState(); 
				return _inst; 
			}
		}
		
		/// <summary>
		/// Parameterless void signatures; the matching public fields on CombatFSM are where
		/// subscribers attach handlers.
		/// </summary>
		public delegate void EnterDelegate();
		public delegate void ExitDelegate();
		public delegate void UpdateDelegate();
		
		/// <summary>
		/// Registers the single transition this state allows: StartPlayerTurn leads to PlayerTurn.
		/// </summary>
		OutOfCombatState()
		{
			stateID = StateID.OutOfCombat;
			
			AddTransition( Transition.StartPlayerTurn, StateID.PlayerTurn );
		}
		
		public override void DoBeforeEntering( GameObject self )
		{
			// The null check is needed because a delegate field with no subscribers is null.
			if( CombatFSM.Inst.OutOfCombatEnter != null ) CombatFSM.Inst.OutOfCombatEnter();
		}
		
		public override void DoBeforeLeaving( GameObject self )
		{
			if( CombatFSM.Inst.OutOfCombatExit != null ) CombatFSM.Inst.OutOfCombatExit();
		}
		
		public override void DoUpdate()
		{
			if( CombatFSM.Inst.OutOfCombatUpdate != null ) CombatFSM.Inst.OutOfCombatUpdate();
		}
	}
	
	public class PlayerTurnState : FSMState
	{
		static PlayerTurnState _inst = null;
		public static PlayerTurnState Inst // singleton access
		{
			get 
			{ 
				if(_inst == null) _inst = new PlayerTurnState(); 
				return _inst; 
			}
		}
		
		public delegate void EnterDelegate();
		public delegate void ExitDelegate();
		public delegate void UpdateDelegate();
		
		/// <summary>
		/// Out of a player turn, only DoMonsterAction and ExitCombat are registered.
		/// </summary>
		PlayerTurnState()
		{
			stateID = StateID.PlayerTurn;
			
			AddTransition( Transition.DoMonsterAction, StateID.MonsterAction );
			AddTransition( Transition.ExitCombat, StateID.OutOfCombat );
		}
		
		public override void DoBeforeEntering( GameObject self )
		{
			if( CombatFSM.Inst.PlayerTurnEnter != null ) CombatFSM.Inst.PlayerTurnEnter();
		}
		
		public override void DoBeforeLeaving( GameObject self )
		{
			if( CombatFSM.Inst.PlayerTurnExit != null ) CombatFSM.Inst.PlayerTurnExit();
		}
		
		public override void DoUpdate()
		{
			if( CombatFSM.Inst.PlayerTurnUpdate != null ) CombatFSM.Inst.PlayerTurnUpdate();
		}
	}
	
	public class MonsterActionState : FSMState
	{
		static MonsterActionState _inst = null;
		public static MonsterActionState Inst // singleton access
		{
			get 
			{ 
				if(_inst == null) _inst = new MonsterActionState(); 
				return _inst; 
			}
		}
		
		public delegate void EnterDelegate();
		public delegate void ExitDelegate();
		public delegate void UpdateDelegate();
		
		/// <summary>
		/// Monster action can move on only to enemy action or leave combat.
		/// </summary>
		MonsterActionState()
		{
			stateID = StateID.MonsterAction;
			
			AddTransition( Transition.DoEnemyAction, StateID.EnemyAction );
			AddTransition( Transition.ExitCombat, StateID.OutOfCombat );
		}
		
		public override void DoBeforeEntering( GameObject self )
		{
			if( CombatFSM.Inst.MonsterActionEnter != null ) CombatFSM.Inst.MonsterActionEnter();
		}
		
		public override void DoBeforeLeaving( GameObject self )
		{
			if( CombatFSM.Inst.MonsterActionExit != null ) CombatFSM.Inst.MonsterActionExit();
		}
		
		public override void DoUpdate()
		{
			if( CombatFSM.Inst.MonsterActionUpdate != null ) CombatFSM.Inst.MonsterActionUpdate();
		}
	}
	
	public class EnemyActionState : FSMState
	{
		static EnemyActionState _inst = null;
		public static EnemyActionState Inst // singleton access
		{
			get 
			{ 
				if(_inst == null) _inst = new EnemyActionState(); 
				return _inst; 
			}
		}
		
		public delegate void EnterDelegate();
		public delegate void ExitDelegate();
		public delegate void UpdateDelegate();
		
		/// <summary>
		/// Enemy action closes the loop back to PlayerTurn, or leaves combat.
		/// </summary>
		EnemyActionState()
		{
			stateID = StateID.EnemyAction;
			
			AddTransition( Transition.StartPlayerTurn, StateID.PlayerTurn );
			AddTransition( Transition.ExitCombat, StateID.OutOfCombat );
		}
		
		public override void DoBeforeEntering( GameObject self )
		{
			if( CombatFSM.Inst.EnemyActionEnter != null ) CombatFSM.Inst.EnemyActionEnter();
		}
		
		public override void DoBeforeLeaving( GameObject self )
		{
			if( CombatFSM.Inst.EnemyActionExit != null ) CombatFSM.Inst.EnemyActionExit();
		}
		
		public override void DoUpdate()
		{
			if( CombatFSM.Inst.EnemyActionUpdate != null ) CombatFSM.Inst.EnemyActionUpdate();
		}
	}
	
	#endregion
	
	/// <summary>
	/// All Awake calls in a scene run before any Start, so subscribers that attach in Start can
	/// rely on Inst being set.
	/// </summary>
	void Awake()
	{
		_inst = this;
		MakeFSM();
	}
	
	/// <summary>
	/// Handlers called from here may request a transition through SetTransition during the same
	/// frame.
	/// </summary>
	void Update()
	{
		_fsm.CurrentState.DoUpdate();
	}
	
	void MakeFSM()
	{
		_fsm = new FSMSystem( this.gameObject );
		_fsm.AddState( OutOfCombatState.Inst );
		_fsm.AddState( PlayerTurnState.Inst );
		_fsm.AddState( MonsterActionState.Inst);
		_fsm.AddState( EnemyActionState.Inst );
	}
	
	/// <summary>
	/// Allowed moves depend on the current state's table, for example DoMonsterAction from
	/// PlayerTurn leads to MonsterAction.
	/// </summary>
	public void SetTransition( Transition t )
	{
		_fsm.PerformTransition( t );
	}
	
	public StateID CurrentState
	{
		get { return _fsm.CurrentStateID; }
	}
	
	// state enter & update delegates
	public OutOfCombatState.EnterDelegate		OutOfCombatEnter;
	/// <summary>
	/// These multicast fields start null; each state's hook invokes the matching field on Inst.
	/// </summary>
	public OutOfCombatState.ExitDelegate		OutOfCombatExit;
	public OutOfCombatState.UpdateDelegate		OutOfCombatUpdate;
	
	public PlayerTurnState.EnterDelegate		PlayerTurnEnter;
	public PlayerTurnState.ExitDelegate			PlayerTurnExit;
	public PlayerTurnState.UpdateDelegate		PlayerTurnUpdate;
	
	public MonsterActionState.EnterDelegate		MonsterActionEnter;
	public MonsterActionState.ExitDelegate		MonsterActionExit;
	public MonsterActionState.UpdateDelegate	MonsterActionUpdate;
	
	public EnemyActionState.EnterDelegate		EnemyActionEnter;
	public EnemyActionState.ExitDelegate		EnemyActionExit;
	public EnemyActionState.UpdateDelegate		EnemyActionUpdate;
}
