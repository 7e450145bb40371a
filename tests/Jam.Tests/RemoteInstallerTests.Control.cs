using System;
using System.Windows.Forms;
using Jam.Forms.ProgressControls;
using Jam.Forms.UserControls;
using Jam.Net;
using Xunit;

namespace Jam.Tests
{
    public partial class RemoteInstallerTests
    {
        // The control opens with the list view and the hidden progress panel of its .resx, lists what the
        // network browser finds (nothing without Netapi32) and hears of the listing once.
        [Fact]
        public void ControlOpensAndListsComputersOnce()
        {
            using (var lControl = new RemoteInstallerControl())
            {
                WaitFor(() => lControl.ListPopulated);

                var lView = (NetComputerListView)typeof(RemoteInstallerControl).GetField("ComputersView", cPrivate).GetValue(lControl);
                var lPanel = (ProgressPanel)typeof(RemoteInstallerControl).GetField("progressPanel", cPrivate).GetValue(lControl);
                var lPopulated = (Delegate)typeof(NetComputerListView).GetField("ComputerListPopulated", cPrivate).GetValue(lView);

                Assert.Single(lPopulated.GetInvocationList());
                // computer, server, then the control's busy, success, error and information images
                Assert.Equal(6, lView.SmallImageList.Images.Count);
                Assert.Equal(ComputerTypes.Both, lControl.ShowComputer);
                Assert.False(lPanel.Visible);
                Assert.Equal("User name:", lControl.Controls.Find("UsernameLabel", true)[0].Text);
            }
        }

        // The check runs in the background over every listed computer, with the progress panel shown;
        // a computer it cannot ask (no WMI here) is marked with the error image and the reason.
        [Fact]
        public void CheckMarksAComputerItCannotAsk()
        {
            using (var lForm = new Form())
            {
                var lControl = new RemoteInstallerControl { Dock = DockStyle.Fill };
                lForm.Controls.Add(lControl);
                lForm.Show();
                WaitFor(() => lControl.ListPopulated);
                lControl.InstallerPath = typeof(RemoteInstallerControl).Assembly.Location;
                var lView = (NetComputerListView)typeof(RemoteInstallerControl).GetField("ComputersView", cPrivate).GetValue(lControl);
                var lPanel = (ProgressPanel)typeof(RemoteInstallerControl).GetField("progressPanel", cPrivate).GetValue(lControl);
                ListViewItem lItem = lView.Items.Add("127.0.0.1");

                lControl.CheckIfProductIsInstalled();
                Assert.True(lPanel.Visible);
                WaitFor(() => !lPanel.Visible);

                Assert.Equal(4, lItem.ImageIndex);
                Assert.Equal(System.Drawing.Color.LightGray, lItem.BackColor);
                Assert.NotEmpty(lItem.ToolTipText);
            }
        }

        // Install() before CheckIfProductIsInstalled(): the product name comes from the installer, so a
        // computer fails on its own share path (here a name too long for any path), not on a missing
        // product name.
        [Fact]
        public void InstallFirstReadsTheProductName()
        {
            using (var lControl = new RemoteInstallerControl())
            {
                WaitFor(() => lControl.ListPopulated);
                lControl.InstallerPath = typeof(RemoteInstallerControl).Assembly.Location;
                var lView = (NetComputerListView)typeof(RemoteInstallerControl).GetField("ComputersView", cPrivate).GetValue(lControl);
                string lHost = new string('h', 300);
                ListViewItem lItem = lView.Items.Add(lHost);
                lItem.Checked = true;

                lControl.Install();

                Assert.Equal(4, lItem.ImageIndex);
                Assert.Contains(lHost + @"\C$\", lItem.ToolTipText);
            }
        }
    }
}
