namespace Jam.ErrorReporting
{
  using System.Configuration;
  using System.Xml.Serialization;

  /// <summary>Class serialize as xml with all informations required for sending error reports.</summary>
  [SettingsSerializeAs(SettingsSerializeAs.Xml)]
  public class ErrorReportSettings
  {
    /// <summary>
    /// Mail address of the user, stored with the user settings to be used when sending error
    /// reports.
    /// </summary>
    private string userMailAddress;

    /// <summary>
    /// Gets or sets the user mail address.
    /// </summary>
    /// <value>The user mail address.</value>
    public string UserMailAddress { get => this.userMailAddress; set => this.userMailAddress = value; }
  }
}
