// Stand-in for the Armadillo licence component (the protection wrapper's licence API of the shipped product).
// The real component is not in the code base. This stand-in always refuses: no key is installed, there is
// no embedded user id, no licence counts, no dialog is shown and the component is never available.
namespace Jam.Security
{
    public sealed class Armadillo
    {
        private static readonly Armadillo instance = new Armadillo();

        private Armadillo()
        {
        }

        public static Armadillo Instance => instance;

        public string EmbeddedUserIDAsString() => null;

        public string ProductKey() => null;

        public string GetShortProductKey() => null;

        public int GetLicenseCount() => 0;

        public bool IsValidKeyInstalled() => false;

        public bool UsingStolenKey() => false;

        public bool? QuerySerialDialog() => false;

        public bool IsAvailable() => false;
    }
}
