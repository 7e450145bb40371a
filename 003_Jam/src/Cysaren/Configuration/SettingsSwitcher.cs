/*
 * Swaps the per-user application settings file for one named on the command line while the program
 * runs, and supplies a settings provider that keeps every value as a child element of a single XML
 * document. SettingsSwitcher backs up the current user config as a ".org" file, copies the chosen
 * file in, and on ApplicationExit copies the config back to that file and restores the backup.
 * XmlFileSettingsProvider loads or creates its document once through SettingsXML.
 * GetPropertyValues reads each property from it, and SetPropertyValues writes the dirty values and
 * saves the whole document. The two small subclasses only pass a SettingsLocation value to their
 * base constructor.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Collections.Specialized;
using System.Xml;
using Jam.Reflection;

namespace Jam.Configuration {
    public static class SettingsSwitcher {

        private const string SETTINGS_FILE_ENDING = ".org";
        private const string SETTINGS_FILE_NAME = "user.config";
        /// <summary>
        /// The path to copy the config back to on exit. While it stays empty, the exit handler
        /// skips the copy-back.
        /// </summary>
        private static string mLocalSettingsFilePath = string.Empty;

        public static void SwitchSettings(string[] args) {
            SwitchSettings(args, SETTINGS_FILE_ENDING);
        }

        /// <summary>
        /// Only the first argument whose end matches the suffix, ignoring case, is used. For
        /// example, "D:\profile.ORG" matches ".org". If no argument matches, nothing is switched
        /// and no exit handler is registered.
        /// </summary>
        public static void SwitchSettings(string[] args, string pSettingsFileEnding) {
            for (int i = 0; i < args.Length; i++) {
                string lArgument = args[i];
                if (lArgument.ToLower(CultureInfo.InvariantCulture).EndsWith(pSettingsFileEnding, StringComparison.OrdinalIgnoreCase)) {
                    SwitchSettings(lArgument);
                    return;
                }
            }

        }

        public static void SwitchSettings(string pSettingsPath) {
            // The path is recorded even when the file does not exist, and the exit handler below
            // is still registered. On exit the running config is then copied to this path.
            mLocalSettingsFilePath = pSettingsPath;
            if (File.Exists(pSettingsPath)) {
                System.Configuration.Configuration lConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);

                // verschiebt vorhandene alte gesicherte settings
                if (File.Exists(lConfig.FilePath + ".org")) {
                    // Finds the first free backup number. If user.config.org and user.config1.org
                    // both exist, the loop stops at 2 and the old backup becomes user.config2.org.
                    // This keeps user.config.org free for the current settings.
                    int lCurrentNumberOfSettings = 1;
                    while (File.Exists(lConfig.FilePath + lCurrentNumberOfSettings.ToString(CultureInfo.CurrentCulture) + ".org")) {
                        lCurrentNumberOfSettings++;
                    }
                    File.Move(lConfig.FilePath + ".org", lConfig.FilePath + lCurrentNumberOfSettings.ToString(CultureInfo.CurrentCulture) + ".org");
                }

                //sichert aktuelle settings
                if (File.Exists(lConfig.FilePath)) {
                    // This backup is what Application_ApplicationExit moves back into place.
                    File.Move(lConfig.FilePath, lConfig.FilePath + ".org");
                }

                // The per-user config folder may not exist yet, and File.Copy would fail without
                // it.
                Directory.CreateDirectory(Path.GetDirectoryName(lConfig.FilePath));

                // Copies without overwrite. The move above has already cleared the target whenever
                // a config existed.
                File.Copy(pSettingsPath, lConfig.FilePath);
            }

            Application.ApplicationExit += Application_ApplicationExit;

        }

        /// <summary>
        /// Copying back comes first, so settings saved during the session reach the supplied file
        /// before the backup replaces the config.
        /// </summary>
        private static void Application_ApplicationExit(object pSender, EventArgs pE) {
            System.Configuration.Configuration lConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
            if (File.Exists(lConfig.FilePath)) {
                if (!string.IsNullOrEmpty(mLocalSettingsFilePath)) {
                    File.Copy(lConfig.FilePath, mLocalSettingsFilePath, true);
                }
            }

            // The config is restored only if a backup exists. If there was no config before the
            // switch, the copied file stays in place.
            if (File.Exists(lConfig.FilePath) && File.Exists(lConfig.FilePath + ".org")) {
                File.Delete(lConfig.FilePath);
                File.Move(lConfig.FilePath + ".org", lConfig.FilePath);
            }
        }

    }

    public class XmlFileEntryAssemblySettingsProviderEx : XmlFileSettingsProviderEx {

        public XmlFileEntryAssemblySettingsProviderEx()
            : base(SettingsLocation.EntryAssembly) {
        }
    }

    public class XmlFileExecutingAssemblySettingsProviderEx : XmlFileSettingsProviderEx {

        public XmlFileExecutingAssemblySettingsProviderEx()
            : base(SettingsLocation.ExecutingAssembly) {
        }
    }

    public class XmlFileSettingsProvider : SettingsProvider {

        private const string FILE_HEADER = "config.settings";
        private const string ROOT_ELEMENT = "Settings";
        private XmlDocument mXmlDocument = null;

        public static string CurrentVersionNumber {
            get { return Application.ProductVersion; }
        }

        public static string SettingsFileName {
            get { return FILE_HEADER + ".xml"; }
        }

        public override string ApplicationName {
            get { return Application.ProductName; }
            // Assignments are ignored, so the name always comes from Application.ProductName.
            set { }
        }

        public string SettingsPath {
            get {
                // Resolves to ApplicationData\Cysaren\<product name>. The folder is created on
                // every read if it is missing.
                string lSettingsPath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Cysaren"), this.ApplicationName);
                if (!Directory.Exists(lSettingsPath)) {
                    Directory.CreateDirectory(lSettingsPath);
                }
                return lSettingsPath;
            }
        }

        public XmlDocument SettingsXML {
            get {
                if (mXmlDocument == null) {
                    mXmlDocument = new XmlDocument();
                    // With no resolver, loading does not fetch external DTDs or entities.
                    mXmlDocument.XmlResolver = null;
                    try {
                        mXmlDocument.Load(System.IO.Path.Combine(SettingsPath, SettingsFileName));
                    } catch (Exception) {
                        XmlDeclaration xmldecl;
                        xmldecl = mXmlDocument.CreateXmlDeclaration("1.0", null, string.Empty);
                        mXmlDocument.AppendChild(xmldecl);
                        XmlNode root = mXmlDocument.CreateNode(XmlNodeType.Element, ROOT_ELEMENT, string.Empty);
                        mXmlDocument.AppendChild(root);
                    }
                }

                return mXmlDocument;
            }
        }

        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext pContext, SettingsPropertyCollection pCollection) {
            SettingsPropertyValueCollection lCollection = new SettingsPropertyValueCollection();

            foreach (SettingsProperty lSettingsProperty in pCollection) {
                SettingsPropertyValue lNewValue = GetPropertyValue(lSettingsProperty);
                lCollection.Add(lNewValue);
            }
            return lCollection;
        }

        public override void Initialize(string pName, NameValueCollection pConfig) {
            // The base is initialized with the product name, not with pName.
            base.Initialize(this.ApplicationName, pConfig);
        }

        public override void SetPropertyValues(SettingsContext pContext, SettingsPropertyValueCollection pCollection) {
            foreach (SettingsPropertyValue lValue in pCollection) {
                if (lValue.IsDirty) {
                    SetPropertyValue(lValue);
                }
            }
            // The document is saved on every call, even when no value was dirty.
            SettingsXML.Save(System.IO.Path.Combine(SettingsPath, SettingsFileName));
        }

        private SettingsPropertyValue GetPropertyValue(SettingsProperty pSettingsProperty) {
            SettingsPropertyValue lNewValue = new SettingsPropertyValue(pSettingsProperty);

            // The XPath is built from the property name, so each setting is a direct child of the
            // Settings root.
            XmlElement lLastValueNode = (XmlElement)SettingsXML.SelectSingleNode("/" + ROOT_ELEMENT + "/" + pSettingsProperty.Name);

            if (lLastValueNode == null) {
                // With no stored element, the default goes in as the serialized value and the
                // framework deserializes it when the value is read.
                lNewValue.SerializedValue = pSettingsProperty.DefaultValue;
            } else {
                if (pSettingsProperty.SerializeAs == SettingsSerializeAs.Binary) {
                    // Binary values are stored as element text and deserialized here directly into
                    // PropertyValue.
                    lNewValue.PropertyValue = ReflectionUtils.DeserializeFromBinary(lLastValueNode.InnerText);
                } else {
                    lNewValue.SerializedValue = lLastValueNode.InnerText;
                }
            }
            // Freshly loaded values are marked clean so SetPropertyValues does not write them back
            // unchanged.
            lNewValue.IsDirty = false;
            return lNewValue;
        }

        private void SetPropertyValue(SettingsPropertyValue pValue) {
            XmlElement lCurrentValueNode = (XmlElement)SettingsXML.SelectSingleNode("/" + ROOT_ELEMENT + "/" + pValue.Name);

            if (lCurrentValueNode == null) {
                lCurrentValueNode = SettingsXML.CreateElement(pValue.Name);
                // String content, or a String-serialized property, goes into a CDATA section. An
                // empty value leaves the element with no children.
                if (!string.IsNullOrEmpty(pValue.SerializedValue as string) || pValue.Property.SerializeAs == SettingsSerializeAs.String) {
                    lCurrentValueNode.InnerXml = string.Empty;
                    if (pValue.SerializedValue != null && !string.IsNullOrEmpty(pValue.SerializedValue.ToString())) {
                        lCurrentValueNode.AppendChild(SettingsXML.CreateCDataSection(pValue.SerializedValue.ToString()));
                    }
                } else {
                    bool lIsXmlSerialized = false;

                    if (pValue.Property.SerializeAs == SettingsSerializeAs.Xml) {
                        try {
                            // Xml-serialized objects become the element's inner markup. A
                            // NullReferenceException during serialization leaves the element
                            // empty.
                            lCurrentValueNode.InnerXml = ReflectionUtils.SerializeAsXML(pValue.PropertyValue);
                            lIsXmlSerialized = true;
                        } catch (NullReferenceException) {
                            lCurrentValueNode.InnerXml = string.Empty;
                            lIsXmlSerialized = true;
                        }
                    }

                    // Any value not stored as string or XML falls back to binary. The property is
                    // switched to Binary, so later reads through GetPropertyValue deserialize it
                    // that way.
                    if (!lIsXmlSerialized || pValue.Property.SerializeAs == SettingsSerializeAs.Binary) {
                        pValue.Property.SerializeAs = SettingsSerializeAs.Binary;
                        lCurrentValueNode.InnerText = ReflectionUtils.SerializeAsBinary(pValue.PropertyValue);
                    }
                }
                // New elements are appended under the root. An existing element is rewritten in
                // place below.
                SettingsXML.SelectSingleNode("/Settings").AppendChild(lCurrentValueNode);
            } else {
                lCurrentValueNode.InnerXml = string.Empty;
                if (pValue.Property.SerializeAs == SettingsSerializeAs.Binary) {
                    lCurrentValueNode.InnerText = ReflectionUtils.SerializeAsBinary(pValue.PropertyValue);
                } else if (pValue.SerializedValue == null) {
                    lCurrentValueNode.AppendChild(SettingsXML.CreateCDataSection(string.Empty));
                } else if (!string.IsNullOrEmpty(pValue.SerializedValue.ToString())) {
                    lCurrentValueNode.AppendChild(SettingsXML.CreateCDataSection(pValue.SerializedValue.ToString()));
                }
            }

            // Removes the first XML declaration child, if one ended up among the element's
            // children after the markup was set.
            XmlNode lDeclaration = null;
            foreach (XmlNode lXmlNode in lCurrentValueNode.ChildNodes) {
                if (lXmlNode.NodeType == XmlNodeType.XmlDeclaration) {
                    lDeclaration = lXmlNode;
                    break;
                }
            }
            if (lDeclaration != null) {
                lCurrentValueNode.RemoveChild(lDeclaration);
            }
            pValue.IsDirty = false;
        }
    }
}
