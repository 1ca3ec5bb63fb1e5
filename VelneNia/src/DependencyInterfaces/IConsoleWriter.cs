/*
 * Declares console output, writing text with or without a trailing line break.
 */
namespace VelneNia.DependencyInterfaces
{
	public interface IConsoleWriter
	{
		void Write (string value);

		void WriteLine(string value);
	}
}
