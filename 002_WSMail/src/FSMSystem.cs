using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A finite state machine over FSMState objects. The first state added is the current one (it is
/// not entered); PerformTransition leaves the current state and enters the transition's target.
/// </summary>
public class FSMSystem
{
	private List<FSMState> states = new List<FSMState>();
	private GameObject self;

	public StateID CurrentStateID { get; private set; }
	public FSMState CurrentState { get; private set; }

	public FSMSystem(GameObject owner)
	{
		self = owner;
	}

	public void AddState(FSMState s)
	{
		if (s == null || states.Exists(x => x.ID == s.ID))
		{
			Debug.LogError("FSMSystem: cannot add state " + (s == null ? "null" : s.ID.ToString()));
			return;
		}
		states.Add(s);
		if (states.Count == 1)
		{
			CurrentState = s;
			CurrentStateID = s.ID;
		}
	}

	/// <summary>
	/// A transition that the current state does not define is logged and ignored.
	/// </summary>
	public void PerformTransition(Transition trans)
	{
		StateID id = CurrentState == null ? StateID.NullStateID : CurrentState.GetOutputState(trans);
		FSMState next = states.Find(x => x.ID == id);
		if (next == null)
		{
			Debug.LogError("FSMSystem: " + CurrentStateID + " has no transition " + trans);
			return;
		}
		CurrentState.DoBeforeLeaving(self);
		CurrentStateID = id;
		CurrentState = next;
		CurrentState.DoBeforeEntering(self);
	}
}
