// Stand-in for the social sign-in plugin: a local account with its friends, scores and app requests read from
// facebook.json in the data folder; what the game posts, scores and sends is written back there. Answers come on a later frame.
using System;
using System.Collections.Generic;
using System.IO;
using LitJson;
using UnityEngine;

namespace Prime31
{
	public enum HTTPVerb { GET, DELETE }

	public enum FacebookSessionLoginBehavior { SSO_ONLY, SUPPRESS_SSO }

	public class P31Error
	{
		public string message;
		public Dictionary<string, object> userInfo = new Dictionary<string, object>();
		internal P31Error(string message) { this.message = message; }
		public override string ToString() { return message; }
	}

	public class JsonObject : Dictionary<string, object> { }

	public class JsonArray : List<object> { }

	public static class FacebookManager
	{
		public static event Action sessionOpenedEvent, reauthorizationSucceededEvent;
		public static event Action<P31Error> loginFailedEvent, dialogFailedEvent, graphRequestFailedEvent, reauthorizationFailedEvent, shareDialogFailedEvent;
		public static event Action<string> dialogCompletedWithUrlEvent;
		public static event Action<object> graphRequestCompletedEvent;
		public static event Action<bool> facebookComposerCompletedEvent;
		public static event Action<Dictionary<string, object>> shareDialogSucceededEvent;

		internal static void Login(Func<P31Error> work) { StandIns.Later(() => { P31Error e = work(); if (e == null) sessionOpenedEvent?.Invoke(); else loginFailedEvent?.Invoke(e); }); }
		internal static void Reauthorized(Func<P31Error> work) { StandIns.Later(() => { P31Error e = work(); if (e == null) reauthorizationSucceededEvent?.Invoke(); else reauthorizationFailedEvent?.Invoke(e); }); }
		internal static void Dialog(string url, P31Error e) { StandIns.Later(() => { if (e == null) dialogCompletedWithUrlEvent?.Invoke(url); else dialogFailedEvent?.Invoke(e); }); }
	}

	public static class FacebookAndroid
	{
		/// <summary>
		/// The behaviour is ignored in this stub, and login never shows a native app or web dialog.
		/// </summary>
		public static void setSessionLoginBehavior(FacebookSessionLoginBehavior loginBehavior) { }
	}

	public static class FacebookCombo
	{
		public static void init() { }

		public static void login() { loginWithReadPermissions(new string[0]); }

		/// <summary>The session opens, with these permissions granted, on a later frame.</summary>
		public static void loginWithReadPermissions(string[] permissions)
		{
			// No sign-in dialog appears: login fails only when facebook.json has no me member, and
			// otherwise every asked permission is granted without the user being asked.
			FacebookManager.Login(() => {
				JsonData fb = Facebook.Account();
				if (StandIns.Child(fb, "me") == null) return new P31Error("no local account in facebook.json");
				fb["logged_in"] = true;
				Grant(fb, permissions);
				return null;
			});
		}

		public static bool isSessionValid() { return Facebook.Session(Facebook.Account()) == null; }

		public static string getAccessToken()
		{
			JsonData fb = Facebook.Account();
			return Facebook.Session(fb) == null ? StandIns.Str(fb, "access_token") : string.Empty;
		}

		public static List<object> getSessionPermissions()
		{
			List<object> granted = new List<object>();
			JsonData fb = Facebook.Account();
			if (Facebook.Session(fb) == null) foreach (JsonData p in StandIns.Child(fb, "permissions", true, true)) granted.Add(p.ToString());
			return granted;
		}

		public static void logout()
		{
			JsonData fb = Facebook.Account();
			fb["logged_in"] = false;
			Facebook.Save(fb);
		}

		public static void reauthorizeWithReadPermissions(string[] permissions) { Reauthorize(permissions); }

		public static void reauthorizeWithPublishPermissions(string[] permissions, FacebookSessionDefaultAudience defaultAudience) { Reauthorize(permissions); }

		static void Reauthorize(string[] permissions)
		{
			FacebookManager.Reauthorized(() => {
				JsonData fb = Facebook.Account();
				string error = Facebook.Session(fb);
				if (error == null) Grant(fb, permissions);
				return error == null ? null : new P31Error(error);
			});
		}

		static void Grant(JsonData fb, string[] permissions)
		{
			JsonData list = StandIns.Child(fb, "permissions", true, true);
			List<string> granted = new List<string>();
			foreach (JsonData p in list) granted.Add(p.ToString());
			foreach (string p in permissions) if (!granted.Contains(p)) list.Add(p);
			Facebook.Save(fb);
		}

		/// <summary>The apprequests and feed dialogs: the user always sends; the request or post is written to the file.</summary>
		public static void showDialog(string dialogType, Dictionary<string, string> options)
		{
			JsonData fb = Facebook.Account();
			string error = Facebook.Session(fb);
			if (error == null && dialogType != "apprequests" && dialogType != "feed") error = "unknown dialog " + dialogType;
			if (error != null) { FacebookManager.Dialog(null, new P31Error(error)); return; }
			JsonData entry = StandIns.Obj();
			foreach (KeyValuePair<string, string> o in options) entry[o.Key] = o.Value;
			string id = Facebook.Add(fb, dialogType == "feed" ? "posts" : "sent_requests", entry);
			string to = options.ContainsKey("to") ? "&to%5B0%5D=" + options["to"] : "";
			FacebookManager.Dialog(dialogType == "feed" ? "fbconnect://success?post_id=" + id : "fbconnect://success?request=" + id + to, null);
		}
	}

	public class Facebook
	{
		public static readonly Facebook instance = new Facebook();

		internal static JsonData Account() { return StandIns.Load("facebook.json"); }
		internal static void Save(JsonData fb) { StandIns.Save("facebook.json", fb); }
		internal static string Session(JsonData fb) { return StandIns.Flag(fb, "logged_in") ? null : "no open session"; }

		/// <summary>Adds entry, stamped with the time, to the list key; returns its id (the account's id, '_', its number).</summary>
		internal static string Add(JsonData fb, string key, JsonData entry)
		{
			JsonData list = StandIns.Child(fb, key, true, true);
			// Ids take the user_post shape but count from the list length: with account id 42 and
			// two entries already there, the new one is 42_3.
			string id = StandIns.Str(fb["me"], "id") + "_" + (list.Count + 1);
			entry["id"] = id;
			entry["created_time"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss+0000");
			list.Add(entry);
			Save(fb);
			return id;
		}

		static JsonData Find(JsonData fb, string id)
		{
			JsonData me = StandIns.Child(fb, "me");
			if (id == "me" || StandIns.Str(me, "id") == id) return me;
			foreach (JsonData f in StandIns.Child(fb, "friends", true, true)) if (StandIns.Str(f, "id") == id) return f;
			return null;
		}

		static JsonObject Data(JsonArray list) { return new JsonObject { { "data", list } }; }

		static object Plain(JsonData d)
		{
			if (d == null) return null;
			if (d.IsObject) { JsonObject o = new JsonObject(); foreach (string k in d.Keys) o[k] = Plain(d[k]); return o; }
			if (d.IsArray) { JsonArray a = new JsonArray(); foreach (JsonData e in d) a.Add(Plain(e)); return a; }
			if (d.IsBoolean) return (bool)d;
			if (d.IsInt) return (int)d;
			if (d.IsLong) return (long)d;
			if (d.IsDouble) return (double)d;
			return d.ToString();
		}

		static JsonObject Score(JsonData fb, JsonData user)
		{
			return new JsonObject {
				{ "user", new JsonObject { { "id", StandIns.Str(user, "id") }, { "name", StandIns.Str(user, "name") } } },
				{ "score", (int)StandIns.Num(user, "score") },
				{ "application", new JsonObject { { "id", StandIns.Str(fb, "app_id") } } } };
		}

		static JsonArray Scores(JsonData fb, JsonData user)
		{
			JsonArray list = new JsonArray();
			if (StandIns.Child(user, "score") != null) list.Add(Score(fb, user));
			return list;
		}

		/// <summary>A user node: its id, its name when no fields are asked, else the asked scores and picture.</summary>
		static JsonObject User(JsonData fb, JsonData user, string fields)
		{
			JsonObject o = new JsonObject { { "id", StandIns.Str(user, "id") } };
			if (fields.Length == 0) o["name"] = StandIns.Str(user, "name");
			if (fields.Contains("scores") && StandIns.Child(user, "score") != null) o["scores"] = Data(Scores(fb, user));
			string picture = StandIns.Str(user, "picture");
			// The picture URL is a file URI into the data folder, where the Graph API gives a web
			// address.
			if (fields.Contains("picture") && picture != null)
				o["picture"] = new JsonObject { { "data", new JsonObject { { "url", new Uri(Path.Combine(Application.persistentDataPath, picture)).AbsoluteUri } } } };
			return o;
		}

		public void graphRequest(string graphPath, Action<string, object> completionHandler)
		{
			graphRequest(graphPath, HTTPVerb.GET, null, completionHandler);
		}

		/// <summary>Answers me, USER_ID[?fields=picture|scores], me/friends[?fields=scores], me/apprequests, and DELETE of a request id.</summary>
		public void graphRequest(string graphPath, HTTPVerb httpMethod, Dictionary<string, object> parameters, Action<string, object> completionHandler)
		{
			JsonData fb = Account();
			string error = Session(fb);
			object result = null;
			string[] parts = graphPath.Split('?');
			string node = parts[0], fields = parts.Length > 1 ? parts[1] : "";
			if (error != null) { }
			else if (httpMethod == HTTPVerb.DELETE)
			{
				JsonData requests = StandIns.Child(fb, "apprequests", true, true);
				error = "unknown object " + node;
				// A DELETE here only removes an app request; any other id, even a post just made,
				// answers unknown object.
				for (int i = 0; i < requests.Count; i++)
					if (StandIns.Str(requests[i], "id") == node) { ((System.Collections.IList)requests).RemoveAt(i); Save(fb); error = null; result = true; break; }
			}
			else if (node == "me/apprequests") result = Data((JsonArray)Plain(StandIns.Child(fb, "apprequests", true, true)));
			else if (node == "me/friends")
			{
				JsonArray friends = new JsonArray();
				foreach (JsonData f in StandIns.Child(fb, "friends", true, true))
					if (!fields.Contains("scores") || StandIns.Child(f, "score") != null) friends.Add(User(fb, f, fields));
				result = Data(friends);
			}
			else
			{
				JsonData user = Find(fb, node);
				if (user == null) error = "unknown object " + node; else result = User(fb, user, fields);
			}
			StandIns.Later(() => completionHandler(error, result));
		}

		public void getFriends(Action<string, FacebookFriendsResult> completionHandler)
		{
			JsonData fb = Account();
			string error = Session(fb);
			FacebookFriendsResult result = new FacebookFriendsResult();
			foreach (JsonData f in StandIns.Child(fb, "friends", true, true)) result.data.Add(new FacebookUser(StandIns.Str(f, "name"), StandIns.Str(f, "id")));
			StandIns.Later(() => completionHandler(error, error == null ? result : null));
		}

		public void getScores(string userId, Action<string, object> completionHandler)
		{
			JsonData fb = Account(), user = Find(fb, userId);
			string error = Session(fb) ?? (user == null ? "unknown object " + userId : null);
			object result = error == null ? Data(Scores(fb, user)) : null;
			StandIns.Later(() => completionHandler(error, result));
		}

		public void postScore(int score, Action<bool> completionHandler)
		{
			JsonData fb = Account();
			bool ok = Session(fb) == null;
			if (ok) { fb["me"]["score"] = score; Save(fb); }
			StandIns.Later(() => completionHandler(ok));
		}

		public void postMessage(string message, Action<string, object> completionHandler)
		{
			Post(new Dictionary<string, string> { { "message", message } }, completionHandler);
		}

		public void postMessageWithLinkAndLinkToImage(string message, string link, string linkName, string linkToImage, string caption, Action<string, object> completionHandler)
		{
			Post(new Dictionary<string, string> { { "message", message }, { "link", link }, { "name", linkName }, { "picture", linkToImage }, { "caption", caption } }, completionHandler);
		}

		public void postImage(byte[] image, string message, Action<string, object> completionHandler)
		{
			// The image bytes are not kept: only their count is written to the post, as for
			// example "2048 bytes".
			Post(new Dictionary<string, string> { { "message", message }, { "image", image.Length + " bytes" } }, completionHandler);
		}

		/// <summary>Posting needs the publish_actions permission, as on the real service.</summary>
		static void Post(Dictionary<string, string> fields, Action<string, object> completionHandler)
		{
			JsonData fb = Account();
			string error = Session(fb) ?? (FacebookCombo.getSessionPermissions().Contains("publish_actions") ? null : "(#200) publish_actions permission needed");
			object result = null;
			if (error == null)
			{
				JsonData entry = StandIns.Obj();
				foreach (KeyValuePair<string, string> f in fields) if (f.Value != null) entry[f.Key] = f.Value;
				result = new JsonObject { { "id", Add(fb, "posts", entry) } };
			}
			StandIns.Later(() => completionHandler(error, result));
		}
	}
}
