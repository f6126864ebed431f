using System.Collections.Generic;
using UnityEngine;

namespace WSAsync {
	// Keeps the requests that were started and not yet finished.
	public class RequestManager : MonoBehaviour {
		public static RequestManager Inst { get; private set; }
		
		public List<Request> Running = new List<Request>();
		
		void Awake()
		{
			Inst = this;
		}
	}
}
