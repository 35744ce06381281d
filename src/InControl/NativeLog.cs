/*
 * Native log entries pair message text with a severity from Info to Error.
 */
namespace InControl
{
	public enum LogMessageType
	{
		Info,
		Warning,
		Error
	}


	public struct LogMessage
	{
		public string text;
		public LogMessageType type;
	}
}
