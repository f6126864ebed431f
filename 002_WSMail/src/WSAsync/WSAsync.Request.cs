using System;

namespace WSAsync {
	/// <summary>
	/// One asynchronous call: Start runs _Start and lists the request with its manager as running,
	/// the subclass reports with RequestCompleted, which calls the start callback, and Finish ends it.
	/// </summary>
	public class Request {
		public object UserData;
		public string Error;
		public WebService.CompletionState CompState;
		
		Action<Request> callback;
		RequestManager manager;
		
		public void Start(Action<Request> callback, RequestManager manager)
		{
			this.callback = callback;
			this.manager = manager != null ? manager : RequestManager.Inst;
			if (this.manager != null) this.manager.Running.Add(this);
			CompState = WebService.CompletionState.COMP_FALSE;
			_Start();
		}
		
		// release: take the request off its manager's running list
		public void Finish(bool release)
		{
			_Finish();
			if (release && manager != null) manager.Running.Remove(this);
		}
		
		protected void RequestCompleted(WebService.CompletionState state, string error)
		{
			CompState = state;
			Error = error;
			if (callback != null) callback(this);
		}
		
		protected virtual void _Start()
		{
		}
		
		protected virtual void _Finish()
		{
		}
	}
}
