// one pending service request, found by the id the service returned
public class RequestTracker
{
	public int requestId;
	public WebService.CompletionState state;
	public object[] data;
}
