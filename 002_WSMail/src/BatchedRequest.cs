using System;
using System.Collections.Generic;

// several wait handlers polled as one
public class BatchedRequest
{
	bool failFast;
	List<KeyValuePair<Func<object, WebService.CompletionState>, object>> requests = new List<KeyValuePair<Func<object, WebService.CompletionState>, object>>();
	
	// failFast: the first request that does not succeed ends the batch with its state
	public BatchedRequest(bool failFast)
	{
		this.failFast = failFast;
	}
	
	public void AddRequest(string name, Func<object, WebService.CompletionState> handler, object arg = null)
	{
		requests.Add(new KeyValuePair<Func<object, WebService.CompletionState>, object>(handler, arg));
	}
	
	// COMP_TRUE once all succeeded (an empty batch too), COMP_FALSE while any is pending
	public WebService.CompletionState GetCompletionState(object arg = null)
	{
		WebService.CompletionState result = WebService.CompletionState.COMP_TRUE;
		foreach(KeyValuePair<Func<object, WebService.CompletionState>, object> r in requests)
		{
			WebService.CompletionState state = r.Key(r.Value);
			if(state == WebService.CompletionState.COMP_FALSE)
			{
				result = state;
			}
			else if(state != WebService.CompletionState.COMP_TRUE)
			{
				if(failFast) return state;
				if(result != WebService.CompletionState.COMP_FALSE) result = state;
			}
		}
		return result;
	}
}
