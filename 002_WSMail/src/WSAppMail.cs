using System;

// a received message as the player profile keeps it; Sender is a Facebook id
public class WSAppMail
{
	public string Sender;
	public MailItem Item;
	public DateTime Timestamp;
	
	public WSAppMail(string sender, MailItem item, DateTime timestamp)
	{
		Sender = sender;
		Item = item;
		Timestamp = timestamp;
	}
}
