using System;
using System.Linq;
using System.Windows.Forms;
using Jam.Forms.UserControls;
using Jam.Forms.UserForms;
using Xunit;

namespace Jam.Tests
{
    // The tests that need AboutControl in Jam.dll (see Jam.Tests.csproj).
    public partial class FormsTests
    {
        // Shows the about box for the given product type and hands it to pCheck while it is up, with the
        // dialog's height before it was shown.
        private static void ShowAbout(ProductType pType, Action<InformationForm, AboutControl, int> pCheck)
        {
            TestEnvironment.WithCoreObject(new BrineFenObject { Product = "Sample", ProductVarName = "Sample", Edition = "Standard Edition", Version = new Version(2, 5, 1, 300), ProductType = pType }, () =>
                TestEnvironment.RunSta(() =>
                {
                    using (AboutControl lAbout = new AboutControl())
                    using (InformationForm lForm = new InformationForm(lAbout) { ShowInTaskbar = false })
                    {
                        // Read before Show so the freeware check can compare it with the height
                        // after layout has hidden the licence table.
                        int lHeight = lForm.Height;
                        lForm.Show();
                        // Lets the form finish its load and layout messages before pCheck reads
                        // visibility and sizes.
                        Application.DoEvents();
                        pCheck(lForm, lAbout, lHeight);
                        lForm.Close();
                    }
                }));
        }

        // The about box of a trial shows the product, its version and addresses with Copy/Open URL, and the
        // trial panel with no days left (the trial stand-in has none).
        [Fact]
        public void AboutBoxShowsTheProductAndTheTrialPanel()
        {
            ShowAbout(ProductType.Trial, (pForm, pAbout, pHeight) =>
            {
                Assert.Equal("Sample", pForm.Text);
                Assert.Equal("Sample", Find(pAbout, "labelApplicationName").Text);
                Assert.Equal("Version 2.5.1 (2.5.1.300)", Find(pAbout, "labelVersion").Text);
                Assert.Equal("Standard Edition", Find(pAbout, "labelEdition").Text);
                // The year comes from the clock, so the expected text is built at run time instead
                // of fixed.
                Assert.Equal("Copyright \u00a9 " + DateTime.Now.Year + " Cysaren Software. All rights reserved.", Find(pAbout, "labelCopyright").Text);
                LinkLabel lEmail = (LinkLabel)Find(pAbout, "linkLabelEmail");
                Assert.Equal("Sample@vendor-com.example", lEmail.Text);
                // Both context menu entries are compared, in order.
                Assert.Equal(new[] { "Copy URL", "Open URL" }, lEmail.ContextMenuStrip.Items.Cast<ToolStripItem>().Select(i => i.Text));
                Assert.Equal("http://www.vendor-com.example/products/sample", Find(pAbout, "linkLabelProductPage").Text);
                Assert.True(Find(pAbout, "panelTrial").Visible);
                Assert.False(Find(pAbout, "panelArmadillo").Visible);
                Assert.Equal("No days left", Find(pAbout, "labelDays").Text);
            });
        }

        // The licence part by product type: a full version shows the key panel and the customer area, a freeware
        // hides the licence table and the dialog shrinks by it, with the OK button still inside.
        [Fact]
        public void AboutBoxShowsTheLicensePartByProductType()
        {
            ShowAbout(ProductType.Registration, (pForm, pAbout, pHeight) =>
            {
                Assert.True(Find(pAbout, "panelArmadillo").Visible);
                Assert.False(Find(pAbout, "panelTrial").Visible);
                Assert.Equal("Customer area:", Find(pAbout, "labelOrderingOrCustomerArea").Text);
            });
            ShowAbout(ProductType.Freeware, (pForm, pAbout, pHeight) =>
            {
                Control lLicense = Find(pAbout, "tableLayoutPanelLicense");
                Assert.False(lLicense.Visible);
                Assert.True(Find(pAbout, "pBLogoFreeware").Visible);
                // The dialog must lose exactly the table's height, e.g. 400 px with a 120 px table
                // ends at 280 px.
                Assert.Equal(pHeight - lLicense.Height, pForm.Height);
                // Shrinking must not leave the OK button outside the client area.
                Assert.True(pForm.ClientRectangle.Contains(pForm.ButtonOk.Bounds));
            });
        }
    }
}
