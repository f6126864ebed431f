/*
 * Pairs a FuseAPI friend record with a flag telling whether Facebook access was authorized.
 */
using UnityEngine;

public class FuseUser {
	#region WebService state and data

	public FuseAPI.Friend Friend;
	#endregion

	public bool facebookAuthorized;

	#region Life cycle
	public FuseUser() { }
	public FuseUser(FuseAPI.Friend friend) { Friend = friend; }
	#endregion
}
