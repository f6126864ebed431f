// Stand-in for the social sign-in plugin's payload types (the shapes its JSON answers map to) and the REST kit namespace.
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
	public class FacebookFriendsResult { public List<FacebookUser> data = new List<FacebookUser>(); }

	public class FacebookImagePayload { public FacebookImage data; }

	public class FacebookImage { public string url; }

	public class FacebookPageInfo { public string next; }

	public class FacebookApplication { public string id; }

	public class FacebookScore
	{
		public FacebookUser user;
		public int score;
		public FacebookApplication application;
	}

	public class FacebookScorePayload { public List<FacebookScore> data; }

	public class FacebookScorePackage { public FacebookScorePayload scores; }
}

namespace P31RestKit
{
	// The game imports this namespace and uses nothing from it.
	static class Unused { }
}

public enum FacebookSessionDefaultAudience { Friends }

public class FacebookUser
{
	public string id, name;
	public int score;
	public Texture2D profileImage;
	public FacebookUser() { }
	public FacebookUser(string name, string id) { this.name = name; this.id = id; }
}
