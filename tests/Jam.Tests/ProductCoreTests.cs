using System;
using System.IO;
using Jam.FeatureToggling;
using Jam.License;
using Jam.Reflection;
using Jam.Security.Cryptography;
using Jam.Text;
using Jam.Utils;
using Xunit;

namespace Jam.Tests
{
    // Resource base class of the test types below: its full name is the base name of ProductCoreTestResources.resx.
    public class ProductCoreTestResources
    {
    }

    /// <summary>
    /// Lookups for the attribute keys go to the resources named after ProductCoreTestResources.
    /// </summary>
    [ResourceClass(typeof(ProductCoreTestResources))]
    [ResourceDisplayName("Invoice_DisplayName")]
    public class Invoice
    {
        [ResourceDisplayName("Invoice_Total")]
        public decimal Total { get; set; }
    }

    public enum Color
    {
        Red,
        Green
    }

    public enum SampleFeatures
    {
        NewSearch,
        OldExport,
        Missing
    }

    public static class SampleFlags
    {
        /// <summary>
        /// Load fills these properties by name. Missing has no entry in the file, yet it still gets
        /// a disabled feature.
        /// </summary>
        public static Feature NewSearch { get; set; }

        public static Feature Missing { get; set; }
    }

    // Runs FeatureToggle inside a domain whose application configuration file is the one given.
    public class FeatureToggleProbe : MarshalByRefObject
    {
        public bool[] Run()
        {
            // FeatureToggle reads the configuration file of the current AppDomain, which is why
            // this probe runs in a domain of its own.
            FeatureToggle.Load(typeof(SampleFlags));
            return new[]
            {
                FeatureToggle.IsEnabled(SampleFeatures.NewSearch), FeatureToggle.IsEnabled(SampleFeatures.OldExport),
                FeatureToggle.IsEnabled(SampleFeatures.Missing), SampleFlags.NewSearch.IsEnabled,
                SampleFlags.Missing != null && !SampleFlags.Missing.IsEnabled
            };
        }
    }

    [Collection("BrineFen")]
    public partial class ProductCoreTests
    {
        // With no key installed the Armadillo licence is invalid and the customer falls back to 123.
        [Fact]
        public void ArmadilloLicenseRefusesWithoutAKey()
        {
            ILicense lLicense = new ArmadilloLicenseAdapter();

            Assert.Equal(LicenseKeyState.Invalid, lLicense.Validate());
            Assert.Equal(123, lLicense.CustomerID);
            Assert.Null(lLicense.LicenseKey);
            Assert.Equal(false, lLicense.OpenLicenseKeyDialog());
        }

        // A file without a signature does not pass the check.
        [Fact]
        public void SignCheckRefusesAnUnsignedFile()
        {
            // The Jam assembly built for the tests carries no signature, so the check fails.
            Assert.False(SignCheck.Verify(typeof(SignCheck).Assembly.Location));
        }

        // Switches come from the featuretoggle section of the application configuration file;
        // a feature without "enabled" or missing from the file is off, and Load fills every flag.
        [Fact]
        public void FeatureToggleReadsTheApplicationConfiguration()
        {
            string lConfig = Path.Combine(Path.GetTempPath(), "JamFeatures_" + Guid.NewGuid().ToString("N") + ".config");
            File.WriteAllText(lConfig,
                "<configuration><configSections><section name=\"featuretoggle\" type=\"Jam.FeatureToggling.FeatureToggle, Jam\" /></configSections>" +
                "<featuretoggle><feature name=\"NewSearch\" enabled=\"true\" /><feature name=\"OldExport\" /></featuretoggle></configuration>");
            // A domain's configuration file is fixed when the domain is created, so a new domain
            // is needed. ApplicationBase lets it load the test assembly.
            AppDomain lDomain = AppDomain.CreateDomain("FeatureToggle", null,
                new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = lConfig });
            try
            {
                // The probe is a MarshalByRefObject, so Run executes inside the new domain and
                // only the bool array comes back.
                var lProbe = (FeatureToggleProbe)lDomain.CreateInstanceAndUnwrap(typeof(FeatureToggleProbe).Assembly.FullName, typeof(FeatureToggleProbe).FullName);

                // NewSearch is on, OldExport (no "enabled") is off, Missing is off, its flag
                // property is on, and the Missing flag was filled as off.
                Assert.Equal(new[] { true, false, false, true, true }, lProbe.Run());
            }
            finally
            {
                // The domain is unloaded and the file deleted even when the assert fails.
                AppDomain.Unload(lDomain);
                File.Delete(lConfig);
            }
        }

        // A registered code mapping gives its text; an unmapped value, property or type gives its name.
        [Fact]
        public void CodeMappingsGiveTheMappedTextOrTheName()
        {
            var lProvider = new ResourceUtils.ResourceProvider();
            lProvider.Register(new TimeUnitResourceMapping());

            Assert.Equal("Days", lProvider.GetDisplayName(TimeUnit.Days));
            Assert.Equal("Red", lProvider.GetDisplayName(Color.Red));
            Assert.Equal("Total", lProvider.GetDisplayName(typeof(Invoice).GetProperty("Total")));
            Assert.Equal("Invoice", lProvider.GetDisplayName(typeof(Invoice)));
            // Registering a second mapping for the same type throws.
            Assert.Throws<ArgumentException>(() => lProvider.Register(new TimeUnitResourceMapping()));
        }

        // The TimeUnit .resources give the display name; there is no description or icon. A value
        // with no enum member (here a number) falls back to its name instead of throwing.
        [Fact]
        public void ResourceFilesGiveDisplayNamesAndFallBackForValuesWithoutMember()
        {
            Utils.ResourceProvider lProvider = Utils.ResourceProvider.Instance;

            Assert.Equal("Days", lProvider.GetDisplayName(TimeUnit.Days));
            Assert.Null(lProvider.GetDescription(TimeUnit.Days));
            Assert.Null(lProvider.GetIcon(TimeUnit.Days, IconSize.X16));
            // 99 has no member, so the number's own name "99" is returned.
            Assert.Equal("99", lProvider.GetDisplayName((TimeUnit)99));
        }

        // Strings, images and enum translations from the assemblies' .resources; a missing key
        // gives the element name.
        [Fact]
        public void RemoteResourceFindsStringsImagesAndEnumTranslations()
        {
            var lResources = new RemoteResource();

            Assert.Equal("com", lResources.GetString("DomainSuffix"));
            Assert.NotNull(lResources.GetImage("CYSAREN_Logo_150"));
            // A text under the name is no image.
            Assert.Null(lResources.GetImage("DomainSuffix"));
            // Red has a translation; Green has none and falls back to its member name.
            Assert.Equal("Bright red", lResources.GetEnumTranslation(typeof(Color), "Red"));
            Assert.Equal("Green", lResources.GetEnumTranslation(typeof(Color), "Green"));
        }

        // The resource attributes name the keys that a display tag shows.
        [Fact]
        public void DisplayNameTagShowsTheResourceDisplayName()
        {
            // The Invoice_DisplayName key gives "Sales invoice", whereas the provider above,
            // without these resources, gave the bare type name.
            Assert.Equal("Sales invoice", new DisplayNameTag(typeof(Invoice)).ToString());
            Assert.Equal("Invoice total", Utils.ResourceProvider.Instance.GetDisplayName(typeof(Invoice).GetProperty("Total")));
        }
    }
}
