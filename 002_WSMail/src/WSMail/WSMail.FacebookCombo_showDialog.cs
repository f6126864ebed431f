using System.Collections.Generic;
using Prime31;

namespace WSMail {
	/// <summary>
	/// Shows one Facebook dialog (apprequests, feed) in the WSAsync.Request start/finish cycle. A
	/// dialog closed without sending anything is COMP_FAIL with Cancelled set.
	/// </summary>
	public class FacebookCombo_showDialog : WSAsync.Request {
		public string DialogType;
		public Dictionary<string, string> Parameters;
		public bool Cancelled;

		public FacebookCombo_showDialog(string dialogType, Dictionary<string, string> parameters)
		{
			DialogType = dialogType;
			Parameters = parameters;
		}

		protected override void _Start()
		{
			Error = null;
			Cancelled = false;
			FacebookManager.dialogCompletedWithUrlEvent += DialogCompletedWithUrlEvent;
			FacebookManager.dialogFailedEvent += DialogFailedEvent;
			FacebookCombo.showDialog(DialogType, Parameters);
		}

		protected override void _Finish()
		{
			FacebookManager.dialogCompletedWithUrlEvent -= DialogCompletedWithUrlEvent;
			FacebookManager.dialogFailedEvent -= DialogFailedEvent;
		}

		// Only a sent dialog returns a request id or a post id in its url.
		void DialogCompletedWithUrlEvent(string url)
		{
			_Finish();
			Cancelled = url == null || !(url.Contains("request=") || url.Contains("post_id="));
			RequestCompleted(Cancelled ? WebService.CompletionState.COMP_FAIL : WebService.CompletionState.COMP_TRUE, null);
		}

		void DialogFailedEvent(P31Error error)
		{
			_Finish();
			RequestCompleted(WebService.CompletionState.COMP_FAIL, error.ToString());
		}
	}
}
