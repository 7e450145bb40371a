namespace Jam.IO
{
    // *********** Whenever changing entries here do not forget to update the FileFilters Enum ************ *
    public struct FileExtensionString
    {
        /// <summary>
        /// Each value includes the leading dot, for example ".zip", so it compares directly with
        /// Path.GetExtension results.
        /// </summary>
        public const string Zip = ".zip";
        public const string Cf = ".cf";
        public const string Dll = ".dll";
        public const string Config = ".config";
        public const string Eml = ".eml";

        public const string Msg = ".msg";

        // ReSharper disable once InconsistentNaming
        public const string Pfx = ".pfx";

        public const string Signer = ".cert";

        public const string Xml = ".xml";
    }
}
