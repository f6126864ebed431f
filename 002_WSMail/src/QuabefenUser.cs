using UnityEngine;

/// <summary>
/// Pairs a Fuse friend with a Facebook authorization flag; both start unset.
/// </summary>
public class QuabefenUser {
	#region WebService state and data

	public FuseAPI.Friend FuseUser;
	#endregion

	public bool facebookAuthorized;

	#region Life cycle
	public QuabefenUser() { }
	public QuabefenUser(FuseAPI.Friend user) { FuseUser = user; }
	#endregion
}
