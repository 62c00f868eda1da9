/*
 * Pairs a string payload with a string naming its type; only the constructor sets either.
 */
namespace Fit.ZenmeNix.Shared
{
	public class HostMessage
	{

		public HostMessage( string payload, string payloadType )
		{
			Payload = payload;
			PayloadType = payloadType;
		}

		public string Payload { get; private set; }
		public string PayloadType { get; private set; }

	}
}
