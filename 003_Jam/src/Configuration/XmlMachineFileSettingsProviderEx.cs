namespace Jam.Configuration
{
	/// <summary>
	/// This custom settings provider stores machine-wide settings values in an app.config-style settings file.
	/// </summary>
	public class XmlMachineFileSettingsProviderEx : XmlFileSettingsProviderEx
	{

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="XmlMachineFileSettingsProviderEx"/> class.
		/// </summary>
		public XmlMachineFileSettingsProviderEx()
			: base(SettingsLocation.Machine)
		{
		}
		#endregion

	}	// end class definition: XmlMachineFileSettingsProviderEx
}	// end namespace
