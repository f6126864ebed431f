using System.Collections.Generic;
using UnityEngine;

// An app user: a Quabefen user with the game data the app keeps for it
public class WSAppUser : QuabefenUser
{
	public static int dataVersion = 1;
	
	public AppScoreSet scores = new AppScoreSet();
	public Dictionary<string, int> info = new Dictionary<string, int>();
	public Texture2D image;
	public WebService.CompletionState scoresUpdated, infoUpdated, imageUpdated;
	
	public string Id { get { return FuseUser.fuseId; } }
	public string FacebookId { get { return FuseUser.accountId; } }
	public string Name { get { return FuseUser.alias; } }
	
	public WSAppUser(QuabefenUser user) : base(user.FuseUser)
	{
		facebookAuthorized = user.facebookAuthorized;
	}
}
