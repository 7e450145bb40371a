using System;
using System.IO;

namespace Jam.IO
{
    /// <summary>
    /// Folder helpers: the product folders under the special folders, and UNC path checks.
    /// </summary>
    public static class Paths
    {
        /// <summary>
        /// The folder name under a special folder that holds the folders of the products.
        /// </summary>
        private const string cCompanyFolderName = "Cysaren";

        /// <summary>
        /// Folders that Environment.SpecialFolder names differently.
        /// </summary>
        public enum SpecialFolder
        {
            /// <summary>
            /// The folder for data of all users (Environment.SpecialFolder.CommonApplicationData).
            /// </summary>
            ProgramData
        }

        /// <summary>
        /// &lt;pFolder&gt;\Cysaren\&lt;pProduct&gt;; without a product, &lt;pFolder&gt;\Cysaren.
        /// The folder is not created here.
        /// </summary>
        public static string GetProductPath(Environment.SpecialFolder pFolder, string pProduct)
        {
            // A null or empty pProduct adds nothing, so the result ends at the company folder.
            return Path.Combine(Environment.GetFolderPath(pFolder), cCompanyFolderName, pProduct ?? string.Empty);
        }

        /// <summary>
        /// &lt;pFolder&gt;\Cysaren\&lt;BrineFen.CoreObject.Product&gt;.
        /// </summary>
        public static string GetProductPath(Environment.SpecialFolder pFolder)
        {
            // Uses BrineFen.CoreObject.Product as the product.
            return GetProductPath(pFolder, BrineFen.CoreObject.Product);
        }

        /// <summary>
        /// The path of one of the folders of <see cref="SpecialFolder" />.
        /// </summary>
        public static string GetFolderPath(SpecialFolder pFolder)
        {
            switch (pFolder)
            {
                case SpecialFolder.ProgramData:
                    return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                default:
                    // Thrown for a value cast from an int that has no member.
                    throw new ArgumentOutOfRangeException("pFolder");
            }
        }

        /// <summary>
        /// True for a UNC path such as \\server\share\folder.
        /// </summary>
        public static bool IsUncPath(string pPath)
        {
            Uri lUri;
            // A relative path cannot become an absolute Uri and gives false; "C:\folder" parses
            // but is not UNC.
            return Uri.TryCreate(pPath, UriKind.Absolute, out lUri) && lUri.IsUnc;
        }
    }
}
