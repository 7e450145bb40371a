/*
 * Holds the settings for controlling one process: the executable name, working directory and
 * arguments (empty by default), a wait timeout, and a display name.
 */
namespace Jam.ProcessControlling.Controllers
{
	using System;

	public class SingleProcessControllerConfig
	{
		/// <summary>
		/// Hours, minutes, seconds: the default is 20 seconds.
		/// </summary>
		private TimeSpan waitTimeout = new TimeSpan(0, 0, 20);
		private string controllerDisplayName;
		private string processFileName;
		private string processDirectory;
		private string processArguments = string.Empty;

		public string ProcessFileName
		{
			get { return processFileName; }
			set { processFileName = value; }
		}

		public string ProcessDirectory
		{
			get { return processDirectory; }
			set { processDirectory = value; }
		}

		public string ProcessArguments
		{
			get { return processArguments; }
			set { processArguments = value; }
		}

		public TimeSpan WaitTimeout
		{
			get { return waitTimeout; }
			set { waitTimeout = value; }
		}

		public string ControllerDisplayName
		{
			get { return controllerDisplayName; }
			set { controllerDisplayName = value; }
		}
	}
}
