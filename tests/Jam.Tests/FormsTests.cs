using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Jam.Forms;
using Jam.Forms.UserControls;
using Xunit;

namespace Jam.Tests
{
    // The WinForms screens, each run on an STA thread of its own and bounded in time (the test
    // command runs under xvfb-run). The splash and about tests read BrineFen.CoreObject, hence the collection.
    [Collection("BrineFen")]
    public partial class FormsTests
    {
        // Paints the bar as the window would and returns the picture.
        private static Bitmap Paint(Control pControl)
        {
            Bitmap lBitmap = new Bitmap(pControl.Width, pControl.Height);
            // Cleared first so pixels the control leaves unpainted read as white, like an empty
            // bar.
            using (Graphics lGraphics = Graphics.FromImage(lBitmap))
                lGraphics.Clear(System.Drawing.Color.White);
            pControl.DrawToBitmap(lBitmap, new Rectangle(0, 0, pControl.Width, pControl.Height));
            return lBitmap;
        }

        /// <summary>
        /// White has equal channels and never passes; only a clearly green pixel does.
        /// </summary>
        private static bool IsFill(System.Drawing.Color pColor)
        {
            // The fill is a green gradient; the empty part stays white.
            return pColor.G > pColor.R + 40 && pColor.G > pColor.B + 40;
        }

        private static string LabelText(LabelledProgressBar pBar)
        {
            // GetPercentageAsFormattedString is not public, so it is found by reflection; renaming
            // it makes lPercentage null here.
            MethodInfo lPercentage = typeof(LabelledProgressBar).GetMethod("GetPercentageAsFormattedString", BindingFlags.Instance | BindingFlags.NonPublic);
            // The label is the bar's Text followed by the percentage, e.g. "Copying " + "40%".
            return pBar.Text + (string)lPercentage.Invoke(pBar, null);
        }

        // {Width=200, Text="Copying ", Value=40} reads "Copying 40%" and fills 40 % of the bar (about 80 px).
        [Fact]
        public void ProgressBarShowsTheTextAndFillsToThePercentage()
        {
            TestEnvironment.RunSta(() =>
            {
                using (LabelledProgressBar lBar = new LabelledProgressBar { Width = 200, Height = 23, Text = "Copying ", Value = 40 })
                using (Bitmap lPicture = Paint(lBar))
                {
                    Assert.Equal("Copying 40%", LabelText(lBar));
                    // x = 20 of 200 px lies inside the 80 px fill, x = 180 well past it; y = 11 is
                    // the middle row of the 23 px bar.
                    Assert.True(IsFill(lPicture.GetPixel(20, 11)));
                    Assert.False(IsFill(lPicture.GetPixel(180, 11)));
                }
            });
        }

        // The Minimum slip: 100 in 50..150 is half way, so it reads 50 % and fills half the bar (it read 67 %
        // and filled all of it).
        [Fact]
        public void ProgressBarMeasuresFromMinimum()
        {
            TestEnvironment.RunSta(() =>
            {
                using (LabelledProgressBar lBar = new LabelledProgressBar { Width = 200, Height = 23, Maximum = 150, Minimum = 50, Value = 100, Text = "" })
                {
                    // (100 - 50) / (150 - 50) = 50 %.
                    Assert.Equal(50, lBar.Percent);
                    Assert.Equal("50%", LabelText(lBar));
                    // No label is drawn, so text cannot cover the pixels tested.
                    lBar.LabelKind = ProgressBarLabelKind.None;
                    using (Bitmap lPicture = Paint(lBar))
                    {
                        // Half of 200 px ends at 100; 94 and 104 sit either side of that edge, so
                        // a 67 % fill (134 px) fails at 104.
                        Assert.True(IsFill(lPicture.GetPixel(94, 11)));
                        Assert.False(IsFill(lPicture.GetPixel(104, 11)));
                    }
                }
            });
        }

        // The control shows the wait cursor inside the block and its old cursor after it; without a
        // control the application's cursor is switched.
        [Fact]
        public void CursorSwitchShowsTheWaitCursorAroundWork()
        {
            TestEnvironment.RunSta(() =>
            {
                using (Panel lPanel = new Panel())
                {
                    Cursor lOld = lPanel.Cursor;
                    using (new CursorSwitch(lPanel))
                        Assert.Same(Cursors.WaitCursor, lPanel.Cursor);
                    // Disposing the switch gives the control back its own cursor.
                    Assert.Same(lOld, lPanel.Cursor);
                }

                using (new CursorSwitch())
                {
                    Assert.True(Application.UseWaitCursor);
                    Assert.Same(Cursors.WaitCursor, Cursor.Current);
                }
                Assert.False(Application.UseWaitCursor);
                // After the block the current cursor must no longer be the wait cursor.
                Assert.NotSame(Cursors.WaitCursor, Cursor.Current);
            });
        }

        // The pages of a TablessControl are switched by code; only the selected one is shown.
        [Fact]
        public void TablessControlSwitchesPagesByCode()
        {
            TestEnvironment.RunSta(() =>
            {
                using (Form lForm = new Form { ShowInTaskbar = false })
                {
                    TablessControl lPages = new TablessControl { Dock = DockStyle.Fill };
                    TabPage lFirst = new TabPage("first");
                    TabPage lSecond = new TabPage("second");
                    lPages.TabPages.Add(lFirst);
                    lPages.TabPages.Add(lSecond);
                    lForm.Controls.Add(lPages);
                    lForm.Show();
                    // Lets the form lay out and select its first page before the check.
                    Application.DoEvents();
                    Assert.Same(lFirst, lPages.SelectedTab);

                    lPages.SelectedIndex = 1;
                    // The page switch is processed before Visible is read.
                    Application.DoEvents();

                    Assert.Same(lSecond, lPages.SelectedTab);
                    Assert.True(lSecond.Visible);
                    Assert.False(lFirst.Visible);
                    lForm.Close();
                }
            });
        }
    }
}
