using System;
using System.IO;
using System.Collections.Specialized;
using System.Configuration;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

using Jam.ExtensionMethods;

namespace Jam.Configuration
{
	/// <summary>
	/// This custom settings provider stores settings values in an app.config-style settings file.
	/// </summary>
	/// <remarks>
	/// This expansion of the default settings provider allows custom settings locations.
	/// </remarks>

	public class XmlFileSettingsProviderEx : XmlSettingsProviderBase, IApplicationSettingsProvider, IDisposable
	{


		#region Constants

		/// <summary>The default extension of settings files.</summary>
		public const string cSettingsFileDefaultExtension = ".config";

		/// <summary>The default name of settings files.</summary>
		public const string cSettingsFilenameDefault = "Settings.config";

		#endregion

		#region Member vars


		/// <summary>Event Handler for the file change event.</summary>
		private EventHandler<FileSystemEventArgs> _fileChangedHandler;

		/// <summary>Event Handler for the settings load error event.</summary>
		private static EventHandler<SettingsLoadErrorEventArgs> _loadErrorHandler;

		/// <summary>A FileSystemWatcher object that watches this provider's settings file.</summary>
		private FileSystemWatcher _fileSystemWatcher;

		/// <summary>The contained settings.config file, as an XmlDocument.</summary>
		private XmlDocument _settingsXML;

		/// <summary>A Timer for the settings file write/save actions.</summary>
		private System.Timers.Timer _writeTimer;

		/// <summary>Holds the location the setting are stored.</summary>
		private readonly SettingsLocation _settingsLocation;

		/// <summary>Holds the setting the NotifyOnExternalChange property.</summary>
		private bool _notifyOnExternalChange;

		/// <summary>A privately maintained last modification time for this file.</summary>
		private DateTime _lastModificationTime = DateTime.Now;

		/// <summary>The synchronization object that is used to serialize access to our data.</summary>
		private readonly object m_syncObject = new object();

		/// <summary>Disposed flag.</summary>
		private bool _disposed;

		/// <summary>Holds a value indicating the config file name.</summary>
		private string _settingsFileName = "Settings";


		#endregion

		#region Constructors


		/// <summary>
		/// Initializes a new instance of the <see cref="XmlFileSettingsProviderEx"/> class.
		/// </summary>
		public XmlFileSettingsProviderEx()
			: base()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="XmlFileSettingsProviderEx"/> class.
		/// </summary>
		/// <param name="pLocation">A location filter for the settings file. Defines if a
		/// machine-wide or a user-specific settings location.</param>
		public XmlFileSettingsProviderEx(SettingsLocation pLocation)
			: base()
		{
			// Field initializers have already run before this constructor body, so these three
			// assignments set the same values again.
			m_syncObject = new object();
			_lastModificationTime = DateTime.Now;
			_settingsFileName = "Settings";

			_settingsLocation = pLocation;
		}


		#endregion

		#region Events

		/// <summary>Represents the settings file changed event callback function.</summary>
		public event EventHandler<FileSystemEventArgs> FileChanged
		{
			add
			{
				// Lock-free subscription: rebuild the invocation list from a snapshot and publish
				// it only if no other thread replaced the field meanwhile, otherwise retry with
				// the newer list.
				EventHandler<FileSystemEventArgs> handler = this._fileChangedHandler;
				while (true)
				{
					EventHandler<FileSystemEventArgs> snapshot = handler;
					EventHandler<FileSystemEventArgs> newHandler = (EventHandler<FileSystemEventArgs>)Delegate.Combine(snapshot, value);
					handler = System.Threading.Interlocked.CompareExchange<EventHandler<FileSystemEventArgs>>(ref this._fileChangedHandler, newHandler, snapshot);
					// Reference comparison of the delegates is what decides success, since
					// CompareExchange returns the value it found.
					if ((object)handler == (object)snapshot) return;
				}
			}
			remove
			{
				// Same compare-and-retry loop as add, so a concurrent add or remove is never lost.
				EventHandler<FileSystemEventArgs> handler = this._fileChangedHandler;
				while (true)
				{
					EventHandler<FileSystemEventArgs> snapshot = handler;
					EventHandler<FileSystemEventArgs> newHandler =
						(EventHandler<FileSystemEventArgs>)Delegate.Remove(snapshot, value);
					handler = System.Threading.Interlocked.CompareExchange<EventHandler<FileSystemEventArgs>>(ref this._fileChangedHandler, newHandler, snapshot);
					if ((object)handler == (object)snapshot) return;
				}
			}
		}	// end event: FileChanged

		/// <summary>Event: Settings load error.</summary>
		/// <remarks>This Event is executed whenever loading the settings file fails.
		/// The EventArgs return the appropriate LoadErrorBehavior used by this provider.</remarks>
		public static event EventHandler<SettingsLoadErrorEventArgs> LoadError
		{
			add
			{
				// The handler field is static, so subscribers receive load errors from every
				// provider instance, not just one.
				EventHandler<SettingsLoadErrorEventArgs> handler = _loadErrorHandler;
				while (true)
				{
					EventHandler<SettingsLoadErrorEventArgs> obj = handler;
					EventHandler<SettingsLoadErrorEventArgs> newHandler = (EventHandler<SettingsLoadErrorEventArgs>)Delegate.Combine(obj, value);
					handler = System.Threading.Interlocked.CompareExchange<EventHandler<SettingsLoadErrorEventArgs>>(ref _loadErrorHandler, newHandler, obj);
					if ((object)handler == (object)obj) return;
				}
			}
			remove
			{
				EventHandler<SettingsLoadErrorEventArgs> handler = _loadErrorHandler;
				while (true)
				{
					EventHandler<SettingsLoadErrorEventArgs> obj = handler;
					EventHandler<SettingsLoadErrorEventArgs> newHandler =
						(EventHandler<SettingsLoadErrorEventArgs>)Delegate.Remove(obj, value);
					handler = System.Threading.Interlocked.CompareExchange<EventHandler<SettingsLoadErrorEventArgs>>(ref _loadErrorHandler, newHandler, obj);
					if ((object)handler == (object)obj) return;
				}
			}
		}	// end event: LoadError



		#endregion

		#region Properties


		/// <summary>The currently used Version Number of this application.</summary>
		public static string CurrentVersionNumber
		{
			get
			{
				return System.Windows.Forms.Application.ProductVersion;
			}
		}	// end property: CurrentVersionNumber

		/// <summary>
		/// Detects whether the current settings file was modified externally.
		/// </summary>
		/// <value>If TRUE this provider's current settings file was modified
		/// externally.</value>
		public bool Modified
		{
			get
			{
				// If no file defined or file written since last load, is modified
				if (String.IsNullOrEmpty(this.SettingsFile) || (File.GetLastWriteTime(this.SettingsFile) >= _lastModificationTime))
				{
					return true;
				}

				return false;
			}
		}	// end property: Modified


		/// <summary>
		/// Allows us to get and set whether or not we are watching for changed settings files.
		/// </summary>
		public bool NotifyOnExternalChange
		{
			get
			{
				return _notifyOnExternalChange;
			}
			set
			{
				if (value)
				{
					// The watcher and the write timer are created together, so Save can rely on
					// the timer existing whenever notification is on.
					if (_fileSystemWatcher == null)
					{
						InitializeFileWatcher();
					}
				}

				// Turning notification off keeps the watcher object alive and only stops its
				// events, so turning it back on reuses it.
				if (_fileSystemWatcher != null)
				{
					_fileSystemWatcher.EnableRaisingEvents = value;
				}

				_notifyOnExternalChange = value;
			}
		}


		/// <summary>Gets the path to the current settings file.</summary>
		public string SettingsFile
		{
			get
			{
				// Reading SettingsPath creates the directory as a side effect, so this property
				// never returns a path whose folder is missing.
				return Path.Combine(this.SettingsPath, this.SettingsFileName);
			}
		}	// end property: SettingsFile


		/// <summary>Gets or sets the name of the settings file.</summary>
		///
		/// <remarks>
        ///	You must set the <see cref="SettingsFileName" /> before accessing settings.
        ///
        ///  The application must have permissions to write to/create the settings file.
		/// </remarks>
		public string SettingsFileName
		{
			get { return _settingsFileName; }
			set
            {
                _settingsFileName = value;
            }
		}	// end property: SettingsFileName


		/// <summary>
		/// Returns the path to the settings file.
		/// </summary>
		public virtual string SettingsPath
		{
			get
			{
				string settingsPath;

				// Detect the settings storage location
				switch(_settingsLocation)
				{
					case SettingsLocation.Machine:
						// Machine settings go under the common application data folder, user
						// settings (default case) under the roaming application data folder, both
						// keyed by ApplicationName.
						settingsPath = Jam.IO.Paths.GetProductPath(Environment.SpecialFolder.CommonApplicationData, this.ApplicationName);
						break;

					case SettingsLocation.ExecutingAssembly:
						settingsPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
						break;

					case SettingsLocation.EntryAssembly:
						// GetEntryAssembly returns null when called from unmanaged code or some
						// hosts, so fall back to the executing assembly's folder.
						if(Assembly.GetEntryAssembly() == null)
						{
							settingsPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
						}
						else
						{
							settingsPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
						}
						break;

					default:
						settingsPath = Jam.IO.Paths.GetProductPath(Environment.SpecialFolder.ApplicationData, this.ApplicationName);
						break;
				}

                // Set settings directory
                Directory.CreateDirectory(settingsPath);

				return settingsPath;
			}
		}	// end property: SettingsPath


		/// <summary>
		/// Returns the XML object of the settings file.
		/// </summary>
		public XmlDocument SettingsXML
		{
			get
			{
				// If no settings exist, gracefully recover.....
				if (_settingsXML == null)
				{
					// Create XML Document
					if (File.Exists(this.SettingsFile))
					{
						// Create an XML Document using the provided file;
						// Emergency handling intercepted
						try
						{
							_settingsXML = new XmlDocument();
							// The document is loaded only once; later reads return the cached copy
							// until Reset replaces it with an empty one.
							_settingsXML.Load(this.SettingsFile);
							_lastModificationTime = DateTime.Now;
						}
						catch (Exception ex)
						{
							// Prepare error recovery
							_settingsXML = null;
							// Any previous backup is overwritten, so only the most recent damaged
							// file is kept; the file is moved, not copied, so the next load finds
							// no file.
							String settingsBackupFile = this.SettingsFile + ".bak";	// Backup in case of failure

							// Make a backup of the current settings file
							if (File.Exists(settingsBackupFile))
							{
								File.Delete(settingsBackupFile);
							}
							File.Move(this.SettingsFile, settingsBackupFile);

							// Send a load error message and evaluate load error PassThroughBehavior
							SettingsLoadErrorEventArgs sea = new SettingsLoadErrorEventArgs(this.SettingsFileName);
							// With no subscriber the event args keep their default behavior, which
							// decides whether to throw or recreate below.
							if (_loadErrorHandler != null)
							{
								_loadErrorHandler(this, sea);
							}

							// Throw an exception if requested
							if (sea.Behavior == SettingsLoadErrorBehavior.ThrowException)
							{
								throw new SettingsLoadException(
									Properties.Resources.XmlFileSettingsProviderEx_LoadExceptionMessage.FormatString(this.SettingsFile, settingsBackupFile),
									ex);
							}
							// Create a new settings file
							else if (sea.Behavior == SettingsLoadErrorBehavior.CreateNewFile)
							{
								// For any behavior other than ThrowException or CreateNewFile,
								// _settingsXML stays null and this getter returns null.
								_settingsXML = SettingsXMLFile_Create();
							}

						}	// end try-catch
					}
					else
					{
						// If the specified settings file was not found, create a new settings file
						_settingsXML = SettingsXMLFile_Create();
					}	// end if.. else..
				}	// end if (_settingsXML == null)

				// A new document created here exists only in memory until Save writes it out.
				return _settingsXML;
			}
		}	// end property: SettingsXML


		#endregion

		#region Public methods


		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or
		/// resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}	// end method: Dispose


		/// <summary>
		/// Retrieves the previous settings value of the specified setting from the current
		/// setting property.
		/// </summary>
		public SettingsPropertyValue GetPreviousVersion(SettingsContext pContext, SettingsProperty pProperty)
		{
			// Unused
			throw new NotSupportedException();
		}	// end method: GetPreviousVersion


		/// <summary>
		/// Returns the collection of setting property values for the specified application
		/// instance and settings property group.
		/// </summary>
		public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext pContext, SettingsPropertyCollection pCollection)
		{
			SettingsPropertyValueCollection SettingCollection = new SettingsPropertyValueCollection();

			foreach (SettingsProperty sProp in pCollection)
			{
				SettingsPropertyValue SettingValue = GetPropertyValue(sProp);
				SettingCollection.Add(SettingValue);
			}

			return SettingCollection;
		}	// end method: GetPropertyValues


		/// <summary>
		/// Initialization Method.
		/// </summary>
		public override void Initialize(string pName, NameValueCollection pConfig)
		{
			// The passed provider name is ignored; the base is always initialized under
			// ApplicationName.
			base.Initialize(this.ApplicationName, pConfig);
		}	// end method: Initialize


		/// <summary>
		/// Resets all application settings properties associated with the specified settings
		/// context to their default values.
		/// </summary>
		public void Reset(SettingsContext pContext)
		{
			lock (m_syncObject)
			{
				// An empty document is written, so every setting reads its default value again.
				_settingsXML = SettingsXMLFile_Create();
				Save();
			}
		}	// end method: Reset


		/// <summary>
		/// Sets the values of the specified group of property settings.
		/// </summary>
		public override void SetPropertyValues(SettingsContext pContext, SettingsPropertyValueCollection pCollection)
		{
			foreach (SettingsPropertyValue sValue in pCollection)
			{
				// Clean values are skipped, but Save runs even when nothing changed.
				if (sValue.IsDirty) { SetPropertyValue(sValue); }
			}

			// Writes the whole document to disk on every call.
			Save();
		}	// end method: SetPropertyValues


		/// <summary>
		/// Updates old application settings to conform to a new application or assembly version.
		/// </summary>
		public void Upgrade(SettingsContext pContext, SettingsPropertyCollection pProperties)
		{
			// Unused
			throw new NotSupportedException();
		}	// end method: Upgrade


		#endregion

		#region Protected methods


		/// <summary>
		/// Overloaded Dispose method.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!this._disposed)
			{
				if (disposing)
				{
					if (_fileSystemWatcher != null)
					{
						_fileSystemWatcher.Dispose();
					}

					if (_writeTimer != null)
					{
						_writeTimer.Dispose();
					}
				}

				_disposed = true;
			}
		}	// end method: Dispose


		/// <summary>Saves changed settings for this provider.</summary>
		protected virtual void Save()
		{
			// Stop file watcher temporarily, reset timer and write settings file
			if (this.NotifyOnExternalChange && _writeTimer.Enabled == false)
			{
				// Set and start file watcher timeout timer
				_writeTimer.Enabled = true;
				// The running timer marks a 3-second window in which OnWatcherChanged ignores
				// events, so our own write is not reported as an external change.
				_writeTimer.Start();
			}

			// Save settings
			this.SettingsXML.Save(this.SettingsFile);
		}	// end method: Save


		#endregion

		#region Private methods


		/// <summary>
		/// Creates and returns an empty XML document.
		/// </summary>
		private static XmlDocument SettingsXMLFile_Create()
		{
			// Create an XML document
			XmlDocument newSettingsFile = new XmlDocument();

			// Set the used encoding
			XmlDeclaration newSettingsFileDeclaration = newSettingsFile.CreateXmlDeclaration("1.0", "utf-8", string.Empty);

			// Define the Root Element
			XmlNode settingsFileSettingsNode = newSettingsFile.CreateNode(XmlNodeType.Element, "Settings", string.Empty);

			// Append the nodes
			newSettingsFile.AppendChild(newSettingsFileDeclaration);
			// The declaration must be appended before the root element so the file begins with it.
			newSettingsFile.AppendChild(settingsFileSettingsNode);

			// Return the newly created document
			return newSettingsFile;
		}	// end method: SettingsXMLFile_Create


		/// <summary>Initializes the file system watcher.</summary>
		private void InitializeFileWatcher()
		{
			// Prepare FileSystemWatcher timer
			_writeTimer = new System.Timers.Timer();
			// 3000 ms is the suppression window after each save; without a SynchronizingObject this
			// System.Timers.Timer raises Elapsed on a thread-pool thread, so it needs no message loop.
			_writeTimer.Interval = 3000;
			_writeTimer.Elapsed += OnWriteTimerElapsed;

			_fileSystemWatcher = new FileSystemWatcher();
			_fileSystemWatcher.Path = this.SettingsPath;
			_fileSystemWatcher.NotifyFilter = NotifyFilters.LastWrite;
			// Watches only the current file name; changing SettingsFileName later does not
			// retarget the watcher.
			_fileSystemWatcher.Filter = this.SettingsFileName;
			_fileSystemWatcher.Changed += OnWatcherChanged;
			_fileSystemWatcher.EnableRaisingEvents = true;
		}	// end method: InitializeFileWatcher

		/// <summary>Calls the event handler for this providers changed-event.</summary>
		private void OnFileChanged(FileSystemEventArgs pEvent)
		{
			if (_fileChangedHandler == null)
			{
				// Without a subscriber there is nobody to tell; the change is ignored.
				return;
			}

			try
			{
				// Temporarily override the notify change setting so they canot interfere with our save
				this.NotifyOnExternalChange = false;

				_fileChangedHandler(this, pEvent);
			}
			finally
			{
				// Notification is switched back on unconditionally, even if a handler turned it
				// off on purpose.
				this.NotifyOnExternalChange = true;
			}
		}	// end method: OnFileChanged

		/// <summary>Returns a Configuration.SettingsPropertyValue.</summary>
		private SettingsPropertyValue GetPropertyValue(SettingsProperty pProperty)
		{
			// Create a new value container
			SettingsPropertyValue sValue = new SettingsPropertyValue(pProperty);

			// Retrieve the settings path
			XmlNode settingsPath = this.SettingsXML.SelectSingleNode(XmlSettingsProviderBase.C_SETTING_MEMBER_XPATH + pProperty.Name);

			// If the specified setting-xpath is not found, store the defaults
			if (settingsPath == null)
			{
				// The default is stored as the serialized form, so it goes through the normal
				// deserialization of SettingsPropertyValue.
				sValue.SerializedValue = pProperty.DefaultValue;
			}
			// Extract the setting value and store it inside the SettingsPropertyValue instance
			else
			{
				// Determine if the value is serialized as an Xml value
				if (pProperty.SerializeAs == SettingsSerializeAs.Binary)
				{
					// Binary settings are stored as Base64 text in the element.
					sValue.SerializedValue = Convert.FromBase64String(settingsPath.InnerText);
				}
				else if (pProperty.PropertyType.Name == "StringCollection")
				{
					XmlSerializer cxs = new XmlSerializer(typeof(StringCollection));
					// Uses the inner markup when the collection is stored as XML (or has no text),
					// otherwise the element's text, which holds the escaped collection.
					using (XmlReader reader = new XmlTextReader((pProperty.SerializeAs == SettingsSerializeAs.Xml || String.IsNullOrEmpty(settingsPath.InnerText) ? settingsPath.InnerXml : settingsPath.InnerText),
							XmlNodeType.Element, null))
					{
						StringCollection cValue = cxs.Deserialize(reader) as StringCollection;

						sValue.SerializedValue = cValue;
					}

					// An empty collection leaves PropertyValue unset, so it is deserialized from
					// SerializedValue on first access.
					if (sValue.SerializedValue != null && (sValue.SerializedValue as StringCollection).Count > 0)
					{
						sValue.PropertyValue = sValue.SerializedValue;
					}
				}
				else
				{
					if (pProperty.SerializeAs == SettingsSerializeAs.Xml)
					{
						// Xml-serialized values keep their child markup; string values use only
						// the text content.
						sValue.SerializedValue = settingsPath.InnerXml;
					}
					else
					{
						sValue.SerializedValue = settingsPath.InnerText;
					}
				}	// end if.. else..
			}	// end if..else..

			// Flag the new setting as not modified
			// This prevents that settings created out of default settings
			// are permanent by default
			sValue.IsDirty = false;

			return sValue;
		}	// end method: GetPropertyValue


		/// <summary>Sets a specific settings value.</summary>
		private void SetPropertyValue(SettingsPropertyValue pValue)
		{
			// Builds the lookup from a different constant class than GetPropertyValue; both must
			// produce the same path for reads and writes to match.
			XmlNode settingsPath = this.SettingsXML.SelectSingleNode(ConstantStrings.C_SETTING_MEMBER_XPATH + pValue.Name);
			XmlNode currentValueNode;

			// Serialize the property value
			currentValueNode = XmlSettingsProviderBase.SerializeToXmlElement(pValue.Property, pValue);

			// If the settings path was not found, create the missing element
			if (settingsPath == null)
			{
				// Assumes the section node exists; a document without it makes SelectSingleNode
				// return null here.
				settingsPath = this.SettingsXML.SelectSingleNode(ConstantStrings.C_SETTING_SECTION_XPATH).AppendChild(
					this.SettingsXML.CreateElement(pValue.Name));
			}	// end if

			// Store the modified value in the retrieved node
			settingsPath.InnerXml = currentValueNode.InnerXml;

			// Flag the new setting as unmodified
			pValue.IsDirty = false;
		}	// end method: SetPropertyValue



		private void OnWatcherChanged(object pSender, FileSystemEventArgs pEventArguments)
		{
			// Events during the post-save window are treated as our own write and dropped.
			if (_writeTimer.Enabled == false)
			{
				// Propergate changes
				OnFileChanged(pEventArguments);
			}
		}	// end method: OnWatcherChanged

		private void OnWriteTimerElapsed(object pSender, EventArgs pEventArguments)
		{
			// Stop and disable write timer
			_writeTimer.Stop();
			// Stop and Enabled = false are equivalent; the timer runs once per save window.
			_writeTimer.Enabled = false;
		}	// end method: OnWriteTimerElapsed

		#endregion

	}	// end class definition: XmlFileSettingsProviderEx
}	// end namespace
