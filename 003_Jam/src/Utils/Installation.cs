using System;

namespace Jam.Utils
{
	/// <summary>
	/// Console helpers for installing programs from the command line.
	/// </summary>
	public static class Installation
	{
		/// <summary>
		/// Waits until the user enters a line on the console (for example after a usage hint was
		/// shown) and returns it; null when the input has ended.
		/// </summary>
		public static string ConsoleAskForOption()
		{
			// Blocks the calling thread until a line arrives; the line ending is not included.
			return Console.ReadLine();
		}
	}
}
