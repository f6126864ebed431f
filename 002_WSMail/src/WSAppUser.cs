using System.Collections.Generic;
using UnityEngine;

// An app user: a Fuse user with the game data the app keeps for it
public class WSAppUser : FuseUser
{
	public static int dataVersion = 1;
	
	public AppScoreSet scores = new AppScoreSet();
	public Dictionary<string, int> info = new Dictionary<string, int>();
	public Texture2D image;
	public WebService.CompletionState scoresUpdated, infoUpdated, imageUpdated;
	
	public string Id { get { return Friend.fuseId; } }
	public string FacebookId { get { return Friend.accountId; } }
	public string Name { get { return Friend.alias; } }
	
	public WSAppUser(FuseUser user) : base(user.Friend)
	{
		facebookAuthorized = user.facebookAuthorized;
	}
}
