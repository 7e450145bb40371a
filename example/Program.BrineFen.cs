using System;
using System.Globalization;
using Jam;
using Jam.Text;

namespace Example
{
    internal static partial class Program
    {
        // Sets the product data on the core object and starts the kernel, as a host does first.
        static partial void StartKernel()
        {
            BrineFenObject lCore = BrineFen.CoreObject;
            lCore.Product = "Example Host";
            lCore.ProductVarName = "ExampleHost";
            lCore.Version = new Version(1, 2, 3, 4);
            lCore.ProductType = ProductType.Full;

            // Initialize comes after the product data, so it runs with the values just set.
            BrineFen.Initialize();

            // These lines read back the core object only after Initialize has run.
            Console.WriteLine("{0} {1}, {2}", lCore.Product, lCore.VersionShort, lCore.IsFullVersion ? "full version" : "evaluation version");
            Console.WriteLine(BrineFenObject.Copyright);
            Console.WriteLine("Licence: {0}", lCore.LicenseAdapter.Validate());
            Console.WriteLine("UI language: {0}", CultureInfo.CurrentUICulture.DisplayName);
            Console.WriteLine("Time unit names: {0}, {1}", TimeUnit.Hours.GetDisplayName(), TimeUnit.Days.GetDisplayName());
        }
    }
}
