// Stand-in for the obfuscator's hidden-string tables of the shipped assembly. The real tables are not in
// the code base and are not decoded here: every id gives an empty string.
namespace FxResources.Jam.Utils
{
    public static class Strings
    {
        public static string dvr(int id) => string.Empty;
    }
}

namespace Jam
{
    public static class ResourceStrings
    {
        public static string GetString(int id) => string.Empty;

        public static string dvr(int id) => string.Empty;
    }

    public static class StringResources
    {
        public static string GetString(int id) => string.Empty;
    }

    public static class codebase
    {
        public static string decrypt(string value) => string.Empty;
    }
}
