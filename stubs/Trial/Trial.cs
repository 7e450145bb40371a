// Stand-in for the trial component of the shipped product (trial period kept in an encrypted registry value).
// The real component is not in the code base. This stand-in keeps its settings as plain values, installs
// nothing and has no trial days left.
namespace Jam
{
    public sealed class Trial
    {
        private static readonly Trial instance = new Trial();

        private Trial()
        {
        }

        public static Trial Instance => instance;

        public string AppName { get; set; }

        public string PathToEncSerialKey { get; set; }

        public string SupportEmail { get; set; }

        public bool UseHKeyLM { get; set; }

        public bool Enabled { get; set; }

        public int DaysLeft => 0;

        public void Install()
        {
        }
    }
}
