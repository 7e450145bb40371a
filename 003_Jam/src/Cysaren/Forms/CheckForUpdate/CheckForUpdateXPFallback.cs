/*
 * Checks a web service for the newest release of the running product and shows the answer in a
 * small dialog. When the form loads, PerformUpdateCheck fetches a short version string, parses it
 * into m_LatestVersion and compares it with CoreObject.Version. The result picks the buttons, icon
 * and text. The Yes button then opens a download or customer page in the default browser through
 * VisitSite. Server lets every URL constant be redirected to another host through OnServer.
 */
namespace Jam.Forms.CheckForUpdate
{
	using System;
	using System.Data;
	using System.Diagnostics;
	using System.Drawing;
	using System.IO;
	using System.Net;
	using System.Threading;
	using System.Windows.Forms;

	using Jam.ExtensionMethods;
	using Jam.Net;
	using Jam.Properties;
	using Jam.Security;

	using static Jam.BrineFen;

	/// <summary>
	/// Zeigt einen Dialog um festzustellen, ob ein appropriate Update verfügbar ist.
	/// </summary>
	public partial class CheckForUpdateXPFallback : Form
	{
		private const string cUrlCustomersArea = "http://www.vendor.example/customers/?language={0}";
		private const string cUrlFullDownload = "https://www.vendor.example/customers/directDownload.php?directDownloadUsername={0}&directDownloadKey={1}&validateKey=1&language={2}";
		private const string cUrlGetCurrentVersion = "http://www.vendor.example/functions/getCurrentVersion.php?article={0}&full={1}";
		private const string cUrlTrialFreewareDownload = "https://www.vendor.example/customers/downloadTrial.php?article_no={1}&language={0}";

		/// <summary>
		/// Holds the last parsed server version. It stays null until a check succeeds and is reset
		/// to null when the reply cannot be parsed or the request fails.
		/// </summary>
		private Version m_LatestVersion;

		/// <summary>
		/// Die Adresse (Host[:Port]) des Update-Servers, auf der die URLs gebildet werden; standardmäßig www.vendor.example.
		/// </summary>
		public static string Server { get; set; } = "www.vendor.example";

		/// <summary>
		/// Swaps the fixed host in a URL constant for Server, so the constants keep one host
		/// literal and only Server needs changing.
		/// </summary>
		private static string OnServer( string pUrl ) => pUrl.Replace( "//www.vendor.example/", "//" + Server + "/" );

		public CheckForUpdateXPFallback()
		{
			InitializeComponent();
		}

		public CheckForUpdateXPFallback( bool pShowCheckRegularlyCheckbox )
		{
			InitializeComponent();

			// Without this constructor, the checkbox keeps the visibility set by the form's
			// resources.
			checkRegularlyCheckBox.Visible = pShowCheckRegularlyCheckbox;
		}

		public bool CheckRegularlyCheckboxChecked
		{
			get
			{
				return checkRegularlyCheckBox.Checked;
			}
			set
			{
				checkRegularlyCheckBox.Checked = value;
			}
		}

		public Version LatestVersion
		{
			get
			{
				// A failed check leaves the field null, so each later read of this property sends
				// a new request.
				if( m_LatestVersion == null )
					PerformUpdateCheck();

				return m_LatestVersion;
			}
		}

		public bool PerformUpdateCheck()
		{
			try
			{
				WebRequest lWebRequest;
				// The full flag is sent as 1 or 0, and the article number picks which product's
				// version the server reports.
				lWebRequest = WebRequest.Create( new Uri( OnServer( cUrlGetCurrentVersion ).FormatString( CoreObject.ArticleNumber, CoreObject.IsFullVersion ? 1 : 0 )));
				
				if( InternetSettingsProxy.IsEnabled )
				{
					lWebRequest.Proxy = new WebProxy( InternetSettingsProxy.HttpProxyURL );
				}

				using( WebResponse lWebResponse = lWebRequest.GetResponse() )
				{
					Stream lStream = lWebResponse.GetResponseStream();

					// Only the first ten bytes of the reply are read, so the version text must fit
					// in that length.
					Byte[] lBytes = new Byte[ 10 ];
					lStream.Read( lBytes, 0, lBytes.Length );

					string lResponseBytesAsString = System.Text.Encoding.ASCII.GetString( lBytes );

					// danach trennen wir den String nach Groß- und Minor-Ziffern wie in der AppVersion.iss hinterlegt
					string[] lVersionParts = lResponseBytesAsString.Split( '.' );
					
					// A reply without a dot or with nothing after it throws
					// IndexOutOfRangeException here, which is reported like an unparsable
					// version number.
					try
					{
						// dabei Trennen wird den String in MajorDigit, MinorDigit, Build auf 
						String lMajorDigit = lVersionParts[ 0 ];
						String lMinorDigitBuild = lVersionParts[ 1 ];
						
						// Only one digit is taken as the minor part and the rest is the build. For
						// example, the text 5.123 splits into 5 and 123, giving minor 1 and build
						// 23, so the result is 5.1.23.
						char lCharMinorDigit = lMinorDigitBuild[ 0 ];
						
						// wir erstellen die Versionsnummer im Format Major.Minor.Build
						this.m_LatestVersion = new System.Version( int.Parse( lMajorDigit, System.Globalization.CultureInfo.InvariantCulture ), 
																   int.Parse( lCharMinorDigit.ToString(), System.Globalization.CultureInfo.InvariantCulture ), 
																   int.Parse( lMinorDigitBuild.Substring( 1 ), System.Globalization.CultureInfo.InvariantCulture ));
					}
					catch( Exception lEx ) when ( lEx is FormatException || lEx is IndexOutOfRangeException || lEx is OverflowException )
					{
						this.m_LatestVersion = null;
						
						Trace.WriteLine( "Version number could not be parsed! " + lEx.GetType() + " : {0}", lEx.Message );
												
						return false;
					}
					catch
					{
						Trace.WriteLine( "Exception was thrown after trying to parse Versionnumber!" );
						
						throw;
					}
				}
			}
			catch( WebException )
			{
				// With a null latest version, the comparison below is false, and OnLoad then
				// reports that the check could not be done.
				this.m_LatestVersion = null;
			}
			catch( UriFormatException lEx )
			{
				// This path leaves m_LatestVersion at whatever it held before.
				EventLog.WriteEntry( CoreObject.Product, Resources.CheckForUpdate_AnErrorOccuredWhileCheckingForUpdate0.FormatString( lEx ), EventLogEntryType.Error );
			}
			
			Version lCurVersion = CoreObject.Version;
			// Adding a revision of 0 makes the current version compare greater than a three-part
			// server version with the same first three parts, whose revision is undefined. So
			// equal versions give false.
			lCurVersion = new Version( lCurVersion.Major, lCurVersion.Minor, lCurVersion.Build, 0 );
			
			return ( lCurVersion < this.m_LatestVersion );
		}

		static private void VisitSite()
		{
			// Any UI language other than German falls back to the English pages.
			string lLanguage = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName == "de" ? "DE" : "EN";

			// Product types without a case here open nothing.
			switch( CoreObject.ProductType )
			{
				case ProductType.Evaluate:
					// For evaluation copies with licensing data available, the direct download
					// link carries the embedded user ID and product key. Otherwise the user is
					// sent to the customer area.
					if( Armadillo.Instance.IsAvailable() )
					{
						Process.Start( String.Format( System.Globalization.CultureInfo.InvariantCulture, OnServer( cUrlFullDownload ), Armadillo.Instance.EmbeddedUserIDAsString(), Armadillo.Instance.ProductKey(), lLanguage ) );
					}
					else
					{
						Process.Start( String.Format( System.Globalization.CultureInfo.InvariantCulture, OnServer( cUrlCustomersArea ), lLanguage ) );
					}
					break;
				case ProductType.Freeware:
					Process.Start( String.Format( System.Globalization.CultureInfo.InvariantCulture, OnServer( cUrlTrialFreewareDownload ), lLanguage, CoreObject.ArticleNumber ) );
					break;
				case ProductType.Full:
					Process.Start( String.Format( System.Globalization.CultureInfo.InvariantCulture, OnServer( cUrlCustomersArea ), lLanguage ) );
					break;
			}
		}

		private void OnLoad( object sender, EventArgs e )
		{
			using( new CursorSwitch() )
			{
				Text = CoreObject.Product;

				if( PerformUpdateCheck() )
				{
					yesButton.Visible = true;
					AcceptButton = yesButton;
					noButton.Text = Resources.CheckForUpdateButtonNo;

					iconPanel.BackgroundImage = SystemIcons.Question.ToBitmap();
					textLabel.Text = string.Format( System.Globalization.CultureInfo.CurrentCulture, Resources.CheckForUpdateNewVersionAvailable, this.m_LatestVersion, CoreObject.Product );
				}
				else
				{
					yesButton.Visible = false;
					AcceptButton = noButton;
					noButton.Text = Resources.CheckForUpdateButtonOk;

					iconPanel.BackgroundImage = SystemIcons.Information.ToBitmap();
					
					// A non-null version here means the server answered but is not newer. Null
					// means the check failed.
					if( this.m_LatestVersion != null )
					{
						Version lCurVersion = CoreObject.Version;
						// The current version is shown with three parts, matching the server
						// format.
						lCurVersion = new Version( lCurVersion.Major, lCurVersion.Minor, lCurVersion.Build );
						textLabel.Text = string.Format( System.Globalization.CultureInfo.CurrentCulture, Resources.CheckForUpdateNoUpdateAvailable, lCurVersion, CoreObject.Product );
					}
					else
						textLabel.Text = string.Format( System.Globalization.CultureInfo.CurrentCulture, Resources.CheckForUpdateCouldNotCheck );
				}
			}
		}

		private void OnYesButtonClick( object sender, EventArgs e )
		{
			VisitSite();
			
			// Hiding the form ends it after the browser has been started.
			Visible = false;
		}
	}
}
