/*
 * Adapts a Prime31 Facebook Graph API call to the WSAsync.Request lifecycle: _Start sends the
 * call, and GraphRequestCompletionHandler either reports COMP_FAIL with the error text or stores
 * the result in Results and reports COMP_TRUE.
 */
using System.Collections.Generic;
using Prime31;
using WSMail;
using WSAsync;
using UnityEngine;

namespace WSMail {
	public class Facebook_GraphRequest : WSAsync.Request {
		public string Request;
		public HTTPVerb Verb;
		public Dictionary<string, object> Parameters;
		public object Results;

		public Facebook_GraphRequest(string request, HTTPVerb verb = HTTPVerb.GET, Dictionary<string, object> parameters = null)
		{
			this.Request = request;
			Verb = verb;
			Parameters = parameters;
		}

		/// <summary>
		/// Error and Results are cleared first so that a restarted request carries nothing over
		/// from an earlier run.
		/// </summary>
		protected override void _Start()
		{
			Error = null;
			Results = null;
			Facebook.instance.graphRequest(this.Request, Verb, Parameters, GraphRequestCompletionHandler);
		}

		protected override void _Finish()
		{
			
		}
		
		void GraphRequestCompletionHandler( string error, object result )
		{
			if (error != null) {
				RequestCompleted(WebService.CompletionState.COMP_FAIL, error);
			} else {
				Results = result;
				RequestCompleted(WebService.CompletionState.COMP_TRUE, null);
			}
		}
	}



}
