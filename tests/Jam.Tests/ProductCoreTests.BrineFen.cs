using System;
using System.Globalization;
using System.Threading;
using Jam.Diagnostics.Logging.WindowsEventLog;
using Jam.License;
using Jam.TemplateEngine;
using Jam.Text;
using Microsoft.Win32;
using Xunit;

namespace Jam.Tests
{
    // The tests that need BrineFen.cs in Jam.dll (see Jam.Tests.csproj).
    public partial class ProductCoreTests
    {
        // The product data set by the host; the addresses built from hidden strings are empty.
        [Fact]
        public void CoreObjectCarriesTheProductData()
        {
            TestEnvironment.WithCoreObject(new BrineFenObject { Product = "Sample", ProductVarName = "Sample", Version = new Version(1, 2, 3, 4) }, () =>
            {
                // A new core object is not a full version until ProductType is set to Full.
                Assert.False(BrineFen.CoreObject.IsFullVersion);
                BrineFen.CoreObject.ProductType = ProductType.Full;
                Assert.True(BrineFen.CoreObject.IsFullVersion);
                Assert.Equal(new Version(1, 2, 3), BrineFen.CoreObject.VersionShort);
                Assert.Equal("", BrineFenObject.Homepage);
                Assert.Equal("", BrineFen.CoreObject.ProductPage);
                Assert.Equal("", BrineFen.CoreObject.ProductMailAddress);
            });
        }

        // Start-up registers the mappings and leaves the UI language alone (the host's company
        // name is null under Mono); a second start-up is refused.
        [Fact]
        public void InitializeRegistersTheMappingsOnce()
        {
            CultureInfo lCulture = Thread.CurrentThread.CurrentUICulture;

            // Initialize works only once per process, which is why the second call below throws.
            BrineFen.Initialize();

            // The UI culture is left unchanged.
            Assert.Equal(lCulture, Thread.CurrentThread.CurrentUICulture);
            Assert.Equal("Days", TimeUnit.Days.GetDisplayName());
            Assert.Equal("Warning", ResourceUtils.ResourceProvider.DefaultInstance.GetDisplayName(EventLogLevel.Warning));
            Assert.NotNull(ResourceUtils.ResourceProvider.DefaultInstance.GetDescription(typeof(TimeTemplateObject).GetProperty("Date")));
            Assert.Throws<InvalidOperationException>(() => BrineFen.Initialize());
        }

        // The edition flag comes from the product's settings key under HKLM ("True" gives 2,
        // anything else 0).
        [Fact]
        public void TrialLicenseReadsTheEditionFromTheSettingsKey()
        {
            // The key path contains the product name, so the core object's Product must match it.
            const string lProductKey = @"SOFTWARE\Cysaren Software\ProductCoreTrial";
            TestEnvironment.WithCoreObject(new BrineFenObject { Product = "ProductCoreTrial" }, () =>
            {
                var lLicense = new TrialLicense();
                // Without the key the flags are 0.
                Assert.Equal(0, lLicense.FeatureFlags);
                try
                {
                    using (RegistryKey lKey = Registry.LocalMachine.CreateSubKey(lProductKey + @"\IGK\Settings"))
                        lKey.SetValue("Edition", "True");
                    // The same instance now returns 2, so FeatureFlags reads the key on each
                    // access.
                    Assert.Equal(2, lLicense.FeatureFlags);
                }
                finally
                {
                    // The missing-key flag false keeps the delete from throwing. The vendor key is
                    // removed only if it is empty, so keys of other products stay.
                    Registry.LocalMachine.DeleteSubKeyTree(lProductKey, false);
                    using (RegistryKey lVendor = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Cysaren Software"))
                        if (lVendor != null && lVendor.SubKeyCount == 0)
                            Registry.LocalMachine.DeleteSubKey(@"SOFTWARE\Cysaren Software", false);
                }
            });
        }

        // A debug licence set on the core object answers with its fixed values; the default
        // licence of a core object still refuses.
        [Fact]
        public void DebugLicenseOnTheCoreObjectIsValid()
        {
            TestEnvironment.WithCoreObject(new BrineFenObject(), () =>
            {
                // A new core object's default licence adapter is invalid.
                Assert.Equal(LicenseKeyState.Invalid, BrineFen.CoreObject.LicenseAdapter.Validate());
                BrineFen.CoreObject.LicenseAdapter = new DebugLicense();
                ILicense lLicense = BrineFen.CoreObject.LicenseAdapter;

                Assert.Equal(LicenseKeyState.Valid, lLicense.Validate());
                Assert.Equal(123456, lLicense.CustomerID);
                Assert.Equal(255, lLicense.InstanceCount);
                Assert.Equal(2, lLicense.FeatureFlags);
            });
        }
    }
}
