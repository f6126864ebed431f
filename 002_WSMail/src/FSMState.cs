using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One state of an FSMSystem: its id, the transitions leaving it, and the hooks the system calls
/// on entering, leaving and every update.
/// </summary>
public abstract class FSMState
{
	protected StateID stateID;
	public StateID ID { get { return stateID; } }

	private Dictionary<Transition, StateID> map = new Dictionary<Transition, StateID>();

	/// <summary>
	/// A transition already defined for this state keeps its first target.
	/// </summary>
	public void AddTransition(Transition trans, StateID id)
	{
		if (trans == Transition.NullTransition || id == StateID.NullStateID || map.ContainsKey(trans))
		{
			Debug.LogError("FSMState " + stateID + ": cannot add transition " + trans + " to " + id);
			return;
		}
		map.Add(trans, id);
	}

	/// <summary>
	/// NullStateID when the transition is not defined for this state.
	/// </summary>
	public StateID GetOutputState(Transition trans)
	{
		StateID id;
		return map.TryGetValue(trans, out id) ? id : StateID.NullStateID;
	}

	public virtual void DoBeforeEntering(GameObject self) { }
	public virtual void DoBeforeLeaving(GameObject self) { }
	public virtual void DoUpdate() { }
}
