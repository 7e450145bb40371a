/*
 * Configuration for a console process, extending the base settings with an error-line buffer size.
 */
namespace Jam.ProcessControlling.Processes
{
	public class ControlledConsoleProcessConfig : ControlledProcessConfig
	{
		/// <summary>
		/// Capacity passed to the console process's error-line buffer.
		/// </summary>
		public int ConsoleErrorBufferSize { get; set; } = 10;

		public ControlledConsoleProcessConfig() { }
	}
}
