// a product as the platform store reports it
public class WSSku
{
	public string productId;
	public string title;
	public string description;
	public string price;
	public string transactionId;
}
