// Stand-in for the module verifier of the protection wrapper of the shipped product, which tells whether a
// file carries the wrapper's protection. The real component is not in the code base: no file is protected.
namespace Jam.Security
{
    public static class ModuleVerifier
    {
        public static bool IsApplicationProtected(string pFilePath) => false;
    }
}
