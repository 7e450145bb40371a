/*
 * Checks that a file carries a signing certificate whose DNS and simple names both equal
 * _cJamDistGmbh and that ModuleVerifier reports it as protected. Verify can either return the
 * result or, on a certificate load error, show an error message and end the process. VerifyAsync
 * runs two such checks in the background with random pauses between them.
 */
using Jam.Properties;
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Jam.Security.Cryptography
{
    public static class SignCheck
    {
        #region Constants and Fields

        private const string _cArmadilloData = "JAMAMD.dll";
        private const string _cJamDistGmbh = "Northwind Traders";

        #endregion

        #region Public Methods

        public static bool Verify(string pFilePath, bool pHandleResult = false)
        {
            try
            {
                // Loading an X509Certificate2 from a file path reads the file's signing
                // certificate; a file without one throws CryptographicException.
                using (X509Certificate2 certificate = new X509Certificate2(pFilePath))
                    return verifyCertificate(certificate) && ModuleVerifier.IsApplicationProtected(pFilePath);
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                if (pHandleResult)
                {
                    MessageBox.Show(Resources.ArmadilloInitializationError_MessageV, Resources.ArmadilloInitializationError_Caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // Only the exception path exits; a check that merely fails returns false even
                    // when pHandleResult is true.
                    Environment.Exit(-1);
                }

                return false;
            }
        }

        public static void VerifyAsync()
        {
            // Runs on a background task, and its results are discarded, so only the exit path
            // inside Verify has an effect.
            Task.Factory.StartNew(() =>
            {
                DateTime st = DateTime.Now;

                Verify(Assembly.GetExecutingAssembly().Location, true);

                Random rand = new Random((int)st.Ticks);
                // Random.Next excludes its upper bound, so this waits 10 to 29 seconds and the
                // later wait 3 to 9 seconds.
                Thread.Sleep(rand.Next(10, 30) * 1000);
                // The second file is looked up in the executing assembly's directory.
                Verify(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), _cArmadilloData), true);
                Thread.Sleep(rand.Next(3, 10) * 1000);
            });
        }

        #endregion

        #region Private Methods

        private static bool verifyCertificate(X509Certificate2 pCertificate)
        {
            // Both names must match the constant with case-sensitive ordinal equality.
            if (pCertificate.GetNameInfo(X509NameType.DnsName, false).Equals(_cJamDistGmbh))
                if (pCertificate.GetNameInfo(X509NameType.SimpleName, false).Equals(_cJamDistGmbh))
                    return true;
            return false;
        }
        #endregion
    }
}
