namespace Jam.Diagnostics
{
	/// <summary>
	/// Stores the names used for the windows event log.
	///</summary>
	public static class WindowsEventLogData
	{
		/// <summary>
		/// Size in kilobytes; 100480 KB is about 98 MB.
		/// </summary>
		public const int cMinMaximumEventLogSize = 100480;

		#region Fields

		/// <summary>
		/// Alternative name for the log.
		///</summary>
		private static string fAlternativeName;

		/// <summary>
		/// Name for the log.
		///</summary>
		private static string fName;

		#endregion
		#region Properties

		///<summary>
		///Default alternative name for the log.
		///</summary>
		public static string AlternativeName
		{
			get	{   return fAlternativeName;  }
			set	{   fAlternativeName = value; }
		}

		///<summary>
		///Default name for the log.
		///</summary>
		public static string Name
		{
			// Set this to a non-empty value before the first write; a null or empty name makes log
			// creation throw.
			get	{   return fName;   }
			set	{   fName = value;  }
		}
		#endregion
	} //WindowsEventLogData
}
