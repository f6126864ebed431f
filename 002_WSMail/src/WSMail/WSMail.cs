/*
 * Models mail messages and routes them between a MailBox and per-service Client objects. MailBox
 * keeps Inbox, Outbox and Trash lists plus a Client for each service name. Receive asks every
 * client for messages and merges each reply into Inbox. SendMessage queues a message in Outbox,
 * and Send hands each queued message to its client, whose reply to SendCallback decides whether
 * the message leaves Outbox. FacebookClient reads app requests through Graph API calls, sends
 * Request and Feed messages through a dialog, and deletes requests when they are marked read.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Prime31;
using WSMail;


////////////////////////////
//
namespace WSMail {
	public class Message {
		public System.DateTime Timestamp;
		public string Id;
		public string Sender;
		public string To;
		public string Subject;
		public string Body;
		/// <summary>
		/// The client that delivered this message or will send it; MoveToTrash marks the message
		/// read through it, and MailBox.ReceiveCallback uses it to prune Trash.
		/// </summary>
		public Client MailClient;
		/// <summary>
		/// Holds a MailBox.SendMailCallback typed as object, which MailBox.SendCallback casts back.
		/// </summary>
		public object SendCallback;
		/// <summary>
		/// Copied from the dialog's cancelled flag when a send fails; a cancelled message is
		/// dropped from Outbox just like a sent one.
		/// </summary>
		public bool Cancelled;

		/// <summary>
		/// Starts with the runtime type name, so a Gift prints as WSMail.Gift even through this
		/// method; Gift and Request append their own fields.
		/// </summary>
		public override string ToString()
		{
			return string.Empty
				+ base.GetType()
					+ "\n  Mail MessageId: " + Id
					+ "\n  Mail Timestamp: " + Timestamp
					+ "\n  Mail Sender: " + Sender
					+ "\n  Mail To: " + To
					+ "\n  Mail Subject: " + Subject
					+ "\n  Mail Body: " + Body
					+ string.Empty;
		}
	}

	public class Gift : Message {
		public int GiftId;
		public int GiftQuantity;

		public override string ToString()
		{
			return base.ToString() 
				+ "\n  Mail GiftId: " + GiftId
					+ "\n  Mail GiftQuantity: " + GiftQuantity
					+ string.Empty;
		}
	}

	public class Request : Message {
		public bool Frictionless;
		public string Data;
		
		public override string ToString()
		{
			return base.ToString() 
				+ "\n  Mail Frictionless: " + Frictionless
					+ "\n  Mail Data: " + Data
					+ string.Empty;
		}
	}

	public class Feed : Message {
		public string Link;
		public string Caption;
		public string Picture;
	}

	/// <summary>
	/// Base client whose methods do nothing; its Receive never invokes the callback, so only
	/// clients that override Receive produce replies.
	/// </summary>
	public class Client {

		[System.Diagnostics.Conditional("WSLOG")] public void Log(object message)
		{		}

		public delegate void ReceiveMailCallback(Client client, List<Message> messages, string error);
		public virtual void Receive(ReceiveMailCallback callback = null)
		{
		}

		public delegate void SendMailCallback(Message message, string error);
		public virtual void Send(Message message, SendMailCallback callback = null)
		{
		}
		
		public virtual void MarkRead(Message message)
		{
		}
	}

	public class MailBox : WebService
	{
		public delegate void ReceiveMailCallback(List<Message> messages, string error);
		public ReceiveMailCallback ReceiveCallbackFunc;

		public List<Message> Inbox { get; private set; }
		public List<Message> Outbox { private set; get; }
		public List<Message> Trash { private set; get; }
		
		Dictionary<string, Client> MailClients;

		[System.Diagnostics.Conditional("WSLOG")] public void Log(object message)
		{		}
		
		/// <summary>
		/// Client keys are lower case to match the lowercasing in SendMessage. Each MailBox creates
		/// its own client instances, but FacebookClient's InProgress list is static and shared.
		/// </summary>
		void Awake()
		{
			MailClients = new Dictionary<string, Client>();
			MailClients["fuse"] = new FuseClient();
			MailClients["facebook"] = new FacebookClient();
			Inbox = new List<Message>();
			Outbox = new List<Message>();
			Trash = new List<Message>();
		}
		
		/// <summary>
		/// Only messages leaving Inbox are marked read through their client; Trash is checked by
		/// reference, so a message is never added to it twice.
		/// </summary>
		public void MoveToTrash(Message message)
		{
			if (Inbox.Contains(message)) {
				if (message.MailClient != null) message.MailClient.MarkRead(message);

				Inbox.Remove(message);
			}
			if (Outbox.Contains(message)) Outbox.Remove(message);
			if (!Trash.Contains(message)) Trash.Add(message);
		}
		
		/// <summary>
		/// The callback is kept in a single field, so a later call replaces it for replies that
		/// have not yet arrived; it then fires once for each client reply, each time with the whole
		/// Inbox.
		/// </summary>
		public void Receive(ReceiveMailCallback callback = null)
		{
			ReceiveCallbackFunc = callback;
			foreach (Client mc in MailClients.Values) {
				mc.Receive(ReceiveCallback);
			}
		}
		
		/// <summary>
		/// On error, Inbox is left unchanged and the callback receives null messages. Otherwise a
		/// message is added unless its Id is already in Inbox or Trash, so a trashed message is not
		/// delivered again.
		/// </summary>
		void ReceiveCallback(Client client, List<Message> messages, string error)
		{
			if (error != null) {
				if (ReceiveCallbackFunc != null) ReceiveCallbackFunc(null, error);
				return;
			}
			
			//Add messages to inbox
			//skipping dupes
			foreach (Message m in messages) {
				Message message = m;
				if (!Inbox.Exists(msg => msg.Id == message.Id)
				    && !Trash.Exists(msg => msg.Id == message.Id)
				    ) Inbox.Add(message);
			}
			
			//clean up messages in trash from the client that have disappeared
			for (int i=Trash.Count-1; i>=0; --i) {
				// Trash is walked backwards so that RemoveAt keeps the remaining indices valid.
				// Example: Trash holds a and b from this client and the reply lists only b, so a
				// is removed; entries from other clients stay.
				Message message = Trash[i];
				if (message.MailClient == client
				    && !messages.Exists(msg => msg.Id == message.Id)
				    )
				{ Trash.RemoveAt(i); }
			}
			
			if (ReceiveCallbackFunc != null) ReceiveCallbackFunc(Inbox, null);
		}
		
		/// <summary>
		/// The name is matched without regard to case by lowercasing it; a null or unknown name
		/// leaves the message unqueued and nothing is reported.
		/// </summary>
		public void SendMessage(string client, Message message)
		{
			if (client != null && MailClients.ContainsKey(client.ToLower()) ) {
				message.MailClient = MailClients[client.ToLower()];
				Outbox.Add(message);
			}
		}
		
		public delegate void SendMailCallback(Message message, string error);
		/// <summary>
		/// Each queued message gets the same callback and has Cancelled cleared before its client
		/// is called; messages stay in Outbox until SendCallback removes them.
		/// </summary>
		public void Send(SendMailCallback callback = null)
		{
			foreach (Message m in Outbox) {
				m.SendCallback = callback;
				m.Cancelled = false;
				m.MailClient.Send(m, SendCallback);
			}
		}
		
		/// <summary>
		/// Success or a cancel by the user removes the message from Outbox; any other error leaves
		/// it queued for the next Send. The user callback runs in every case.
		/// </summary>
		void SendCallback(Message message, string error)
		{
			if (error == null || message.Cancelled) {
				if (Outbox.Contains(message)) Outbox.Remove(message);
			}

			SendMailCallback userCb = (SendMailCallback)message.SendCallback;
			if (userCb != null) userCb(message, error);
		}
	}




	public class FacebookClient : Client 
	{

		/// <summary>
		/// Shared by every FacebookClient; a message stays listed from the start of its dialog
		/// until ShowDialogCallback runs, and Send ignores it in the meantime.
		/// </summary>
		static List<Message> InProgress = new List<Message>();

		/// <summary>
		/// The callback travels in the request's UserData to GetAppRequestsCallback.
		/// </summary>
		public override void Receive(ReceiveMailCallback callback = null)
		{
			Facebook_GraphRequest gr = new Facebook_GraphRequest(
				"me/apprequests"
				, HTTPVerb.GET
				, null
				);
			gr.UserData = callback;
			gr.Start(GetAppRequestsCallback, null);
		}

		/// <summary>
		/// An entry becomes a Request only if it has an id, a sender (from.id, or else from.name)
		/// and a created_time; other entries are skipped. The entry's data field fills both Body
		/// and Data, and a created_time that fails to parse falls back to the current UTC time.
		/// </summary>
		public void GetAppRequestsCallback(WSAsync.Request _graphRequest)
		{
			Facebook_GraphRequest graphRequest = (Facebook_GraphRequest)_graphRequest;
			graphRequest.Finish(true);
			if (graphRequest.UserData == null) { Log("graph request fb api callback missing"); return; }

			ReceiveMailCallback userCb = (ReceiveMailCallback)graphRequest.UserData;

			switch (graphRequest.CompState) {
			case WebService.CompletionState.COMP_TRUE:
					JsonArray entries = null;
					JsonObject jsonResults = graphRequest.Results as JsonObject;
					if (jsonResults != null && jsonResults.ContainsKey("data"))
						entries = jsonResults["data"] as JsonArray;
					// A reply without a data array is reported as an error rather than as an empty
					// list.
					if (entries == null) 
						userCb(this, null, "Facebook graph results were incomplete");
					else {
						List<Message> mail = new List<Message>();
						foreach (JsonObject entry in entries) {
							if (!entry.ContainsKey("id")) 
								Log("Bad facebook request"); 
							else {
								string id = (string)entry["id"];
								string body = string.Empty;

								string appName = null;
								string fromId = null;
								string when = null;
								string data = null;
								
								if (entry.ContainsKey("application") &&
									((JsonObject)entry["application"]).ContainsKey("name"))
									appName = (string)((JsonObject)entry["application"])["name"];

								if (entry.ContainsKey("from") &&
									((JsonObject)entry["from"]).ContainsKey("id"))
									fromId = (string)((JsonObject)entry["from"])["id"];
								else if (entry.ContainsKey("from") &&
									((JsonObject)entry["from"]).ContainsKey("name"))
									fromId = (string)((JsonObject)entry["from"])["name"];

								if (entry.ContainsKey("created_time"))
									when = (string)entry["created_time"];
								
								if (entry.ContainsKey("data")) 
									body = (string)entry["data"];

								if (id != null && fromId != null && when != null) {
									Request request = new Request();
									request.Id = id;
									request.Sender = fromId;
									request.Body = (body!=null)?body:string.Empty;
									request.Data = body;
									
									if (!DateTime.TryParse(when, out request.Timestamp))
										request.Timestamp = DateTime.UtcNow;

									request.MailClient = this;
									mail.Add(request);
								}
							}
						} //foreach entry
						userCb(this, mail, graphRequest.Error);
					} //if entries
					break;
				default:
					if (graphRequest.Error != null) userCb(this, null, graphRequest.Error);
					else userCb(this, null, graphRequest.CompState.ToString());
					break;
				}
		}

		/// <summary>
		/// A Request maps Subject to title and Body to message, and a Feed maps Subject to name and
		/// Body to description; null fields are left out of the values. Any other Message type,
		/// including Gift, is rejected at once through the callback.
		/// </summary>
		public override void Send(Message message, SendMailCallback callback = null)
		{
			if (InProgress.Contains(message)) return; //Quash multiple submits while preventing a dialog

			Dictionary<string,string> values = new Dictionary<string,string>();

			string type = null;

			Request requestMessage = message as Request;
			if (requestMessage != null) {
				type = "apprequests";
				if (requestMessage.Subject != null) values["title"] = requestMessage.Subject;
				if (requestMessage.Body != null) values["message"] = requestMessage.Body;
				if (requestMessage.Data != null) values["data"] = requestMessage.Data;
				if (requestMessage.To != null) values["to"] = requestMessage.To; //facebook id
				if (requestMessage.Frictionless) values["frictionless"] = "1";
			}

			Feed feedMessage = message as Feed;
			if (feedMessage != null) {
				type = "feed";
					if (feedMessage.To != null) values["to"] = feedMessage.To;
					if (feedMessage.Link != null) values["link"] = feedMessage.Link;
					if (feedMessage.Picture != null) values["picture"] = feedMessage.Picture;
					if (feedMessage.Subject != null) values["name"] = feedMessage.Subject;
					if (feedMessage.Caption != null) values["caption"] = feedMessage.Caption;
					if (feedMessage.Body != null) values["description"] = feedMessage.Body;
			}

			if (type != null) {
				FacebookCombo_showDialog dialog = new FacebookCombo_showDialog(type, values);
				dialog.UserData = new Dictionary<string, object>() {
					{"callback", callback }
					, {"message", message }
				} ;
				InProgress.Add(message);
				dialog.Start(ShowDialogCallback, null);
			} else {
				if (callback != null) callback(message, "Message type not supported");
			}
			
		}

		/// <summary>
		/// The message leaves InProgress before the callback check, so it can be sent again even
		/// when no callback was given. On failure, the dialog's Cancelled flag is copied to the
		/// message, and MailBox.SendCallback uses it to drop the message from Outbox.
		/// </summary>
		public void ShowDialogCallback(WSAsync.Request _showDialog)
		{
			FacebookCombo_showDialog showDialog = (FacebookCombo_showDialog)_showDialog;
			showDialog.Finish(true);
			Dictionary<string, object> ud = showDialog.UserData as Dictionary<string, object>;
			SendMailCallback callback = ud["callback"] as SendMailCallback;
			Message message = ud["message"] as Message;
			if (InProgress.Contains(message)) InProgress.Remove(message);
			if (callback == null) { Log("fb api callback missing"); return; }

			switch (showDialog.CompState) {
				case WebService.CompletionState.COMP_TRUE:
					callback(message, showDialog.Error);
					break;
				default:
					message.Cancelled = showDialog.Cancelled;
					if (showDialog.Error != null) callback(message, showDialog.Error);
					else callback(message, showDialog.CompState.ToString());
					break;
			}

		}

		/// <summary>
		/// Only ids that contain an underscore are deleted, through a Graph DELETE; other ids are
		/// left alone, and the outcome of the delete is not reported.
		/// </summary>
		public override void MarkRead(Message message)
		{
			if (message.Id != null && message.Id.Contains("_"))
			{
				Facebook_GraphRequest graphRequest = new Facebook_GraphRequest(message.Id, HTTPVerb.DELETE);
				graphRequest.Start(DeleteRequestCompletionHandler, null);
			}
		}

		public void DeleteRequestCompletionHandler(WSAsync.Request _graphRequest)
		{
			Facebook_GraphRequest graphRequest = (Facebook_GraphRequest)_graphRequest;
			graphRequest.Finish(true);
		}
	}

}
