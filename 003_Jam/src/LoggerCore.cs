namespace Jam
{
	/// <summary>
	/// Constants shared by the loggers.
	/// </summary>
	public static class LoggerCore
	{
		/// <summary>
		/// Stripped from the product name to make an event log name ("My App" gives "MyApp").
		/// </summary>
		public const string LOGTAG = " ";
	}
}
