using System;
using System.Windows.Forms;
using Jam.Forms.UserForms;
using Xunit;

namespace Jam.Tests
{
    // The tests that need SplashForm in Jam.dll, which reads BrineFen.CoreObject (see Jam.Tests.csproj).
    public partial class FormsTests
    {
        private static Form FindOpenForm(string pName)
        {
            // OpenForms lists only forms still open, so null after Close means the splash is gone.
            foreach (Form lForm in Application.OpenForms)
                if (lForm.Name == pName)
                    return lForm;
            return null;
        }

        private static Control Find(Control pParent, string pName)
        {
            // Searches all descendants; a missing name throws at [0], failing the test at the
            // lookup.
            return pParent.Controls.Find(pName, true)[0];
        }

        // Mono's WinForms stays bound to the first thread that used it in a domain (a timer on a later thread
        // never ticks), so each splash test runs in an AppDomain of its own.
        private static void InNewDomain(CrossAppDomainDelegate pAction)
        {
            // The new domain takes the current setup, so it loads the test assemblies from the
            // same base folder.
            AppDomain lDomain = AppDomain.CreateDomain("SplashTests", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                lDomain.DoCallBack(pAction);
            }
            finally
            {
                // Unloading in finally drops the domain's WinForms state even when an assertion
                // throws.
                AppDomain.Unload(lDomain);
            }
        }

        // The splash screen comes up on its own thread with the product data, the executable's icon (the
        // Mono bridge) and "Loading...", takes a new status message and is gone after Close(0).
        [Fact]
        public void SplashScreenShowsTheProductAndCloses()
        {
            InNewDomain(ShowTheProductAndClose);
        }

        private static void ShowTheProductAndClose()
        {
            TestEnvironment.WithCoreObject(new BrineFenObject { Product = "Sample", ProductVarName = "Sample", Edition = "Standard Edition" }, () =>
            {
                SplashScreen.Show();
                try
                {
                    Form lSplash = FindOpenForm("SplashForm");
                    Assert.NotNull(lSplash);
                    Assert.True(lSplash.Visible);
                    Assert.Equal("Standard Edition", Find(lSplash, "editionLabel").Text);
                    Assert.StartsWith("Version: ", Find(lSplash, "versionLabel").Text);
                    Assert.NotNull(((PictureBox)Find(lSplash, "applicationIcon")).Image);
                    Assert.Equal("Loading...", Find(lSplash, "statusLabel").Text);

                    SplashScreen.StatusMessage = "Reading the settings";

                    Assert.Equal("Reading the settings", Find(lSplash, "statusLabel").Text);
                }
                finally
                {
                    // In finally, so a failed assertion does not leave the splash thread running.
                    SplashScreen.Close(0);
                }
                // The splash closes on its own thread, so the test polls instead of checking at
                // once.
                Assert.True(TestEnvironment.WaitUntil(() => FindOpenForm("SplashForm") == null));
            });
        }

        // Close with a delay starts the splash screen's timer on its own thread; the tick closes it.
        [Fact]
        public void SplashScreenClosesAfterTheDelay()
        {
            InNewDomain(CloseAfterTheDelay);
        }

        private static void CloseAfterTheDelay()
        {
            SplashScreen.Show();
            SplashScreen.Close(300);

            // Checked right after Close(300): the form must stay open until the timer ticks.
            Assert.NotNull(FindOpenForm("SplashForm"));
            Assert.True(TestEnvironment.WaitUntil(() => FindOpenForm("SplashForm") == null));
        }
    }
}
