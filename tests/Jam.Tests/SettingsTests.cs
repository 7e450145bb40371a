using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Jam.Configuration;
using Jam.Reflection;
using Xunit;

namespace Jam.Tests
{
    [Collection("Settings")]
    public class SettingsTests
    {
        // Under the test host, Application.ProductName is empty inside Jam.dll (there is no entry
        // assembly); these providers stand for a program that has a product name.
        private const string Product = "Jam.Tests.Settings";

        public sealed class ProductSettingsProvider : XmlFileSettingsProviderEx
        {
            public ProductSettingsProvider() { ApplicationName = Product; }
        }

        public sealed class ProductLegacySettingsProvider : XmlFileSettingsProvider
        {
            public override string ApplicationName { get { return Product; } set { } }
        }

        [SettingsProvider(typeof(ProductSettingsProvider))]
        private sealed class CountSettings : ApplicationSettingsBase
        {
            [UserScopedSetting, DefaultSettingValue("0")]
            public int Count { get { return (int)this["Count"]; } set { this["Count"] = value; } }
        }

        [SettingsProvider(typeof(ProductLegacySettingsProvider))]
        private sealed class LegacySettings : ApplicationSettingsBase
        {
            [UserScopedSetting, DefaultSettingValue("")]
            public string Greeting { get { return (string)this["Greeting"]; } set { this["Greeting"] = value; } }

            [UserScopedSetting, SettingsSerializeAs(SettingsSerializeAs.Binary)]
            public int[] Numbers { get { return (int[])this["Numbers"]; } set { this["Numbers"] = value; } }
        }

        private sealed class ListSettings : ApplicationSettingsBase { }

        /// <summary>Keeps its settings file in a folder of the test's choosing.</summary>
        private sealed class FolderSettingsProvider : XmlFileSettingsProviderEx
        {
            public string Folder;
            public override string SettingsPath { get { return Folder; } }
        }

        public enum Colour { Red, Green, Blue }

        public class GlobalOptions
        {
            public int A { get; set; }
            public string B { get; set; }
            public bool C { get; set; }
            public double D { get; set; }
            public Colour E { get; set; }
            public Colour F { get; set; }
        }

        private static string NewTempFolder()
        {
            string lFolder = Path.Combine(Path.GetTempPath(), "JamSettingsTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(lFolder);
            return lFolder;
        }

        private static readonly string ProductFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Cysaren", Product);

        private static void DeleteProductFolder()
        {
            if (Directory.Exists(ProductFolder)) Directory.Delete(ProductFolder, true);
            string lCompanyFolder = Path.GetDirectoryName(ProductFolder);
            if (Directory.Exists(lCompanyFolder) && !Directory.EnumerateFileSystemEntries(lCompanyFolder).Any()) Directory.Delete(lCompanyFolder);
        }

        [Fact]
        public void XmlFileSettingsProviderExSavesToProductFolderAndReloads()
        {
            var lSettings = new CountSettings();
            var lProvider = (XmlFileSettingsProviderEx)lSettings.Properties["Count"].Provider;
            string lFile = Path.Combine(ProductFolder, "Settings");
            try
            {
                lSettings.Count = 42;
                lSettings.Save();

                Assert.Equal(lFile, lProvider.SettingsFile);
                Assert.Equal("42", new XmlDocument { InnerXml = File.ReadAllText(lFile) }.SelectSingleNode("/Settings/Count").InnerText);
                Assert.Equal(42, new CountSettings().Count);

                // Reset brings the default back, in this instance and in the file.
                lSettings.Reset();
                Assert.Equal(0, lSettings.Count);
                Assert.Equal(0, new CountSettings().Count);
            }
            finally
            {
                DeleteProductFolder();
            }
        }

        // Slip: the value was written as <Name> but read from /Settings/Setting[@name], and each save appended an element
        [Fact]
        public void XmlFileSettingsProviderReadsBackTheSavedValueAndReplacesIt()
        {
            var lSettings = new LegacySettings();
            string lFile = Path.Combine(ProductFolder, "config.settings.xml");
            try
            {
                lSettings.Greeting = "first";
                lSettings.Numbers = new[] { 1 };
                lSettings.Save();
                lSettings.Greeting = "hello <world>";
                lSettings.Numbers = new[] { 2, 3 };
                lSettings.Save();

                var lReloaded = new LegacySettings();
                Assert.Equal("hello <world>", lReloaded.Greeting);
                Assert.Equal(new[] { 2, 3 }, lReloaded.Numbers);
                var lDocument = new XmlDocument();
                lDocument.Load(lFile);
                Assert.Equal(1, lDocument.SelectNodes("/Settings/Greeting").Count);
            }
            finally
            {
                DeleteProductFolder();
            }
        }

        [Fact]
        public void SettingsSwitcherCopiesOrgFileOverUserConfigAndRestoresAtExit()
        {
            string lFolder = NewTempFolder();
            string lUserConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
            bool lHadUserConfig = File.Exists(lUserConfig);
            string lConfigFolder = Path.GetDirectoryName(Path.GetDirectoryName(lUserConfig));
            bool lHadConfigFolder = Directory.Exists(lConfigFolder);
            string lOwnText = lHadUserConfig ? File.ReadAllText(lUserConfig) : null;
            try
            {
                string lOrg = Path.Combine(lFolder, "customer.org");
                File.WriteAllText(lOrg, "<configuration><!-- customer --></configuration>");

                SettingsSwitcher.SwitchSettings(new[] { "/debug", lOrg });
                Assert.Equal("<configuration><!-- customer --></configuration>", File.ReadAllText(lUserConfig));

                // The program changes its settings, then ends its message loop.
                File.WriteAllText(lUserConfig, "<configuration><!-- changed --></configuration>");
                // A window that closes once shown ends the loop: under Mono a timer or ExitThread ends no loop on
                // a thread other than the one that first used WinForms in the process (another test may have).
                var lContext = new ApplicationContext(new Form { ShowInTaskbar = false });
                lContext.MainForm.Shown += (s, e) => lContext.MainForm.Close();
                Application.Run(lContext);

                Assert.Equal("<configuration><!-- changed --></configuration>", File.ReadAllText(lOrg));
                Assert.Equal(lOwnText, lHadUserConfig ? File.ReadAllText(lUserConfig) : null);
            }
            finally
            {
                if (!lHadUserConfig && File.Exists(lUserConfig)) File.Delete(lUserConfig);
                if (!lHadConfigFolder && Directory.Exists(lConfigFolder)) Directory.Delete(lConfigFolder, true);
                Directory.Delete(lFolder, true);
            }
        }

        [Fact]
        public void DelphiGlobalOptionsAreReadIntoProperties()
        {
            string lFolder = NewTempFolder();
            try
            {
                string lFile = Path.Combine(lFolder, "GlobalOptions.xml");
                File.WriteAllText(lFile, "<Root><GlobalOptions><A>17</A><B>text</B><C>True</C></GlobalOptions></Root>");

                GlobalOptions lOptions = DelphiGlobalOptionsSettingsReader.ReadGlobalOptions<GlobalOptions>(lFile);

                Assert.Equal(17, lOptions.A);
                Assert.Equal("text", lOptions.B);
                Assert.True(lOptions.C);
                Assert.Equal(0, DelphiGlobalOptionsSettingsReader.ReadGlobalOptions<GlobalOptions>(Path.Combine(lFolder, "missing.xml")).A);
            }
            finally
            {
                Directory.Delete(lFolder, true);
            }
        }

        [Fact]
        public void XmlEscaperEscapesAndUnescapes()
        {
            var lEscaper = new XmlEscaper();
            Assert.Equal("a&lt;b", lEscaper.Escape("a<b"));
            Assert.Equal("a<b", lEscaper.Unescape("a&lt;b"));
        }

        // Slip: enums kept their default, numbers parsed with the current culture
        [Fact]
        public void DelphiGlobalOptionsParseEnumsAndInvariantNumbers()
        {
            string lFolder = NewTempFolder();
            CultureInfo lCulture = Thread.CurrentThread.CurrentCulture;
            try
            {
                string lFile = Path.Combine(lFolder, "GlobalOptions.xml");
                File.WriteAllText(lFile, "<GlobalOptions><D>1.5</D><E>Blue</E><F>Purple</F></GlobalOptions>");
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");

                GlobalOptions lOptions = DelphiGlobalOptionsSettingsReader.ReadGlobalOptions<GlobalOptions>(lFile);

                Assert.Equal(1.5, lOptions.D);
                Assert.Equal(Colour.Blue, lOptions.E);
                Assert.Equal(Colour.Red, lOptions.F);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = lCulture;
                Directory.Delete(lFolder, true);
            }
        }

        // Slip: a StringCollection saved as XML read back as null
        [Fact]
        public void StringCollectionSettingAddedAtRunTimeReadsBack()
        {
            ApplicationSettingsBase lOldSettings = ReflectionUtils.Settings;
            var lSettings = new ListSettings();
            ReflectionUtils.Settings = lSettings;
            try
            {
                ReflectionUtils.CreateAndAddSetting("RecentFiles", typeof(StringCollection), lSettings).Provider.ApplicationName = Product;
                lSettings["RecentFiles"] = new StringCollection { "a.txt", "b & c.txt" };
                lSettings.Save();

                var lReloaded = new ListSettings();
                ReflectionUtils.CreateAndAddSetting("RecentFiles", typeof(StringCollection), lReloaded).Provider.ApplicationName = Product;
                Assert.Equal(new[] { "a.txt", "b & c.txt" }, ((StringCollection)lReloaded["RecentFiles"]).Cast<string>());
            }
            finally
            {
                ReflectionUtils.Settings = lOldSettings;
                DeleteProductFolder();
            }
        }

        // A damaged settings file is moved aside; by default loading throws, a LoadError handler may ask for a new file
        [Fact]
        public void DamagedSettingsFileIsBackedUpAndThrowsOrIsRecreated()
        {
            string lFolder = NewTempFolder();
            EventHandler<SettingsLoadErrorEventArgs> lCreateNew = (s, e) => e.Behavior = SettingsLoadErrorBehavior.CreateNewFile;
            try
            {
                var lProvider = new FolderSettingsProvider { Folder = lFolder };
                File.WriteAllText(lProvider.SettingsFile, "<Settings><Count>4");

                var lError = Assert.Throws<SettingsLoadException>(() => lProvider.SettingsXML);
                Assert.Contains(lProvider.SettingsFile + ".bak", lError.Message);
                Assert.Equal("<Settings><Count>4", File.ReadAllText(lProvider.SettingsFile + ".bak"));

                File.WriteAllText(lProvider.SettingsFile, "damaged again");
                XmlFileSettingsProviderEx.LoadError += lCreateNew;
                Assert.Equal(0, new FolderSettingsProvider { Folder = lFolder }.SettingsXML.SelectSingleNode("/Settings").ChildNodes.Count);
                Assert.Equal("damaged again", File.ReadAllText(lProvider.SettingsFile + ".bak"));
            }
            finally
            {
                XmlFileSettingsProviderEx.LoadError -= lCreateNew;
                Directory.Delete(lFolder, true);
            }
        }

        // Slip: the write timer never ticked without a message loop, so after a save outside changes were ignored
        [Fact]
        public void ExternalChangeAfterSaveWindowIsReported()
        {
            string lFolder = NewTempFolder();
            using (var lProvider = new FolderSettingsProvider { Folder = lFolder })
            using (var lChanged = new ManualResetEventSlim())
            {
                try
                {
                    var lProperty = new SettingsProperty("Count") { PropertyType = typeof(int), SerializeAs = SettingsSerializeAs.String, DefaultValue = "0" };
                    var lValues = new SettingsPropertyValueCollection { new SettingsPropertyValue(lProperty) { PropertyValue = 42 } };
                    lProvider.NotifyOnExternalChange = true;
                    lProvider.FileChanged += (s, e) => lChanged.Set();
                    lProvider.SetPropertyValues(new SettingsContext(), lValues);

                    // Our own write falls into the 3-second window after the save; the outside one after it
                    Thread.Sleep(3500);
                    File.WriteAllText(lProvider.SettingsFile, "<Settings><Count>2</Count></Settings>");
                    Assert.True(lChanged.Wait(5000));
                }
                finally
                {
                    lProvider.NotifyOnExternalChange = false;
                    Directory.Delete(lFolder, true);
                }
            }
        }
    }
}
