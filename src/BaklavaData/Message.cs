/*
 * Holds one incoming player message: sender, id, display name, parsed type, optional number and
 * processing flags.
 */
using Baklava;

namespace BaklavaData
{
	public class Message
	{
		public string fromPlayerId;
		public string messageId;
		public string displayName;
		
		public BaklavaMessageType messageType;
		public int? additionalParameter;

		public bool messageStartedProcessing = false;
		public bool messageCompletedProcessing = false;
		public bool messageCancelled = false;
	}
}
