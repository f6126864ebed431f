/*
 * Sends and receives gift mail through FuseAPI's static events, turning each server Mail into a
 * Gift that points back to this client. Receive keeps one callback and listens to the mail-list
 * events only until the next list or error arrives. Send files each outstanding gift under the
 * request id that FuseAPI returns, and it holds the acknowledgement and error handlers only while
 * that table has entries. MarkRead passes the message id back to the server, and only when it
 * parses as an int.
 */
using System.Collections.Generic;

namespace WSMail {
	/// <summary>
	/// Gifts between players through the Fuse mail service. A gift goes to the receiver's
	/// fuse id; Body carries the sender's Facebook id.
	/// </summary>
	public class FuseClient : Client {
		ReceiveMailCallback receiveCallback;
		/// <summary>
		/// Keyed by the request id that SendMailWithGift returns, because MailAcknowledged names
		/// only that id and not the message.
		/// </summary>
		Dictionary<int, KeyValuePair<Message, SendMailCallback>> sending = new Dictionary<int, KeyValuePair<Message, SendMailCallback>>();

		public override void Receive(ReceiveMailCallback callback = null)
		{
			receiveCallback = callback;
			// Unsubscribing first keeps a repeated Receive from adding the handlers twice. Because
			// the callback field is overwritten, the next answer goes to the latest caller only.
			StopReceiving();
			FuseAPI.MailListReceived += MailListReceived;
			FuseAPI.MailListError += MailListError;
			FuseAPI.GetMailListFromServer();
		}

		void MailListReceived(List<FuseAPI.Mail> mailList, string mailFuseId)
		{
			StopReceiving();
			List<Message> mail = new List<Message>();
			foreach (FuseAPI.Mail m in mailList) {
				Gift gift = new Gift();
				gift.Id = m.messageId.ToString();
				gift.Timestamp = m.timestamp;
				gift.Sender = m.alias;
				gift.Body = m.message;
				gift.GiftId = m.giftId;
				gift.GiftQuantity = m.giftAmount;
				gift.MailClient = this;
				mail.Add(gift);
			}
			if (receiveCallback != null) receiveCallback(this, mail, null);
		}

		void MailListError(int error)
		{
			StopReceiving();
			if (receiveCallback != null) receiveCallback(this, null, "MailListError: " + error);
		}

		void StopReceiving()
		{
			FuseAPI.MailListReceived -= MailListReceived;
			FuseAPI.MailListError -= MailListError;
		}

		public override void Send(Message message, SendMailCallback callback = null)
		{
			Gift gift = message as Gift;
			if (gift == null) {
				if (callback != null) callback(message, "Message type not supported");
				return;
			}
			// The match is by reference. Sending the same Message object again while it is pending
			// does nothing, and the new callback is never called; the first callback still gets
			// the answer.
			foreach (KeyValuePair<Message, SendMailCallback> s in sending.Values) if (s.Key == message) return; //already on its way
			// The handlers are attached only on the change from zero pending sends to one, so they
			// are never subscribed twice; Sent detaches them when the table empties again.
			if (sending.Count == 0) {
				FuseAPI.MailAcknowledged += MailAcknowledged;
				FuseAPI.MailError += MailError;
			}
			int requestId = FuseAPI.SendMailWithGift(gift.To, gift.Body, gift.GiftId, gift.GiftQuantity);
			sending[requestId] = new KeyValuePair<Message, SendMailCallback>(message, callback);
		}

		void MailAcknowledged(int messageId, string fuseId, int requestId)
		{
			KeyValuePair<Message, SendMailCallback> sent;
			// An acknowledgement whose request id is not in the table is ignored.
			if (!sending.TryGetValue(requestId, out sent)) return;
			Sent(requestId);
			if (sent.Value != null) sent.Value(sent.Key, null);
		}

		// the error names no request, so every send still waiting failed
		void MailError(int error)
		{
			// The keys are copied first because Sent removes entries from the dictionary during
			// the loop.
			foreach (int requestId in new List<int>(sending.Keys)) {
				KeyValuePair<Message, SendMailCallback> sent = sending[requestId];
				Sent(requestId);
				if (sent.Value != null) sent.Value(sent.Key, "MailError: " + error);
			}
		}

		void Sent(int requestId)
		{
			sending.Remove(requestId);
			if (sending.Count == 0) {
				FuseAPI.MailAcknowledged -= MailAcknowledged;
				FuseAPI.MailError -= MailError;
			}
		}

		public override void MarkRead(Message message)
		{
			int messageId;
			// A message whose Id is not numeric is silently left unmarked.
			if (int.TryParse(message.Id, out messageId)) FuseAPI.SetMailAsReceived(messageId);
		}
	}
}
