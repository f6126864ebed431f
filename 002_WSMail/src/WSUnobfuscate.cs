// Hands the services their keys. The keys stay hidden: this build holds none, and each service
// gets an opaque placeholder naming the key it asked for.
public class WSUnobfuscate
{
	public enum KeyName
	{
		FA,
		FB,
		FZ,
		GP
	}
	
	public string GetKey(KeyName name)
	{
		return "key-" + name;
	}
}
