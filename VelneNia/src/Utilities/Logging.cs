/*
 * Declares log levels from Debug to Off and output targets where None is -1, making Console the
 * default 0.
 */
namespace VelneNia.Utilities
{
	public enum LogLevel
	{
		Debug,
		Info,
		Warn,
		Error,
		Fatal,
		Off
	}

	public enum LogOutput
	{
		None = -1,
		Console = 0
	}
}
