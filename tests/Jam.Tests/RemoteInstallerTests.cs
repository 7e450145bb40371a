using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Jam.Forms.ProgressControls;
using Jam.Forms.UserControls;
using Jam.Net;
using Jam.Reflection;
using Xunit;

namespace Jam.Tests
{
    public class RemoteInstallerTests
    {
        /// <summary>
        /// Private instance fields are read by reflection. If a field is renamed, GetField returns
        /// null and the test fails with a NullReferenceException rather than an assertion.
        /// </summary>
        private const BindingFlags cPrivate = BindingFlags.Instance | BindingFlags.NonPublic;

        // A prerequisite with alternatives below it, as RemoteInstallerControl.AddPrerequisite takes it.
        [Fact]
        public void PrerequisiteTree()
        {
            var lFramework = new Prerequisite(".NET Framework 4.8", @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full", null, null);
            // The three-argument constructor leaves PrerequisiteName null (asserted below); the
            // four-argument one names the alternative.
            lFramework.AddPrerequisite(new Prerequisite(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full", "Release", "528040"));
            lFramework.AddPrerequisite(new Prerequisite("4.8.1", @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full", "Release", "533320"));

            Assert.Equal(2, lFramework.Prerequisites.Count);
            Assert.Equal("Release", lFramework.Prerequisites[0].RegKey);
            Assert.Equal("528040", lFramework.Prerequisites[0].RequiredValue);
            Assert.Null(lFramework.Prerequisites[0].PrerequisiteName);
            Assert.Equal("4.8.1", lFramework.Prerequisites[1].PrerequisiteName);
            Assert.Empty(lFramework.Prerequisites[1].Prerequisites);
        }

        // The control opens with the list view and the hidden progress panel of its .resx, lists what the
        // network browser finds (nothing without Netapi32) and hears of the listing once.
        [Fact]
        public void ControlOpensAndListsComputersOnce()
        {
            TestEnvironment.RunSta(() =>
            {
                using (var lControl = new RemoteInstallerControl())
                {
                    // Messages are pumped while waiting because this thread owns the control.
                    Assert.True(TestEnvironment.WaitUntil(() => lControl.ListPopulated, pDoEvents: true));

                    var lView = (NetComputerListView)typeof(RemoteInstallerControl).GetField("ComputersView", cPrivate).GetValue(lControl);
                    var lPanel = (ProgressPanel)typeof(RemoteInstallerControl).GetField("progressPanel", cPrivate).GetValue(lControl);
                    // The event's backing delegate is read directly; exactly one invocation entry
                    // shows the control subscribed once.
                    var lPopulated = (Delegate)typeof(NetComputerListView).GetField("ComputerListPopulated", cPrivate).GetValue(lView);

                    Assert.Single(lPopulated.GetInvocationList());
                    // computer, server, then the control's busy, success, error and information images
                    Assert.Equal(6, lView.SmallImageList.Images.Count);
                    Assert.Equal(ComputerTypes.Both, lControl.ShowComputer);
                    Assert.False(lPanel.Visible);
                    Assert.Equal("User name:", lControl.Controls.Find("UsernameLabel", true)[0].Text);
                }
            });
        }

        // The check runs in the background over every listed computer, with the progress panel shown;
        // a computer it cannot ask (no WMI here) is marked with the error image and the reason.
        [Fact]
        public void CheckMarksAComputerItCannotAsk()
        {
            TestEnvironment.RunSta(() =>
            {
                using (var lForm = new Form())
                {
                    var lControl = new RemoteInstallerControl { Dock = DockStyle.Fill };
                    lForm.Controls.Add(lControl);
                    lForm.Show();
                    Assert.True(TestEnvironment.WaitUntil(() => lControl.ListPopulated, pDoEvents: true));
                    lControl.InstallerPath = typeof(RemoteInstallerControl).Assembly.Location;
                    var lView = (NetComputerListView)typeof(RemoteInstallerControl).GetField("ComputersView", cPrivate).GetValue(lControl);
                    var lPanel = (ProgressPanel)typeof(RemoteInstallerControl).GetField("progressPanel", cPrivate).GetValue(lControl);
                    // The loopback entry is added by hand, so at least one computer is checked
                    // whatever the network browser found.
                    ListViewItem lItem = lView.Items.Add("127.0.0.1");

                    lControl.CheckIfProductIsInstalled();
                    // The panel is already visible before any pumping, so the call returns while
                    // the check still runs.
                    Assert.True(lPanel.Visible);
                    Assert.True(TestEnvironment.WaitUntil(() => !lPanel.Visible, pDoEvents: true));

                    // Index 4 follows the order above: computer 0, server 1, busy 2, success 3,
                    // error 4.
                    Assert.Equal(4, lItem.ImageIndex);
                    Assert.Equal(System.Drawing.Color.LightGray, lItem.BackColor);
                    Assert.NotEmpty(lItem.ToolTipText);
                }
            });
        }

        // Install() before CheckIfProductIsInstalled(): the product name comes from the installer, so a
        // computer fails on its own share path (here a name too long for any path), not on a missing
        // product name.
        [Fact]
        public void InstallFirstReadsTheProductName()
        {
            TestEnvironment.RunSta(() =>
            {
                using (var lControl = new RemoteInstallerControl())
                {
                    Assert.True(TestEnvironment.WaitUntil(() => lControl.ListPopulated, pDoEvents: true));
                    lControl.InstallerPath = typeof(RemoteInstallerControl).Assembly.Location;
                    var lView = (NetComputerListView)typeof(RemoteInstallerControl).GetField("ComputersView", cPrivate).GetValue(lControl);
                    // 300 characters; the tooltip must still name the share path built from this
                    // host.
                    string lHost = new string('h', 300);
                    ListViewItem lItem = lView.Items.Add(lHost);
                    // Only a checked item is expected to be taken up by Install.
                    lItem.Checked = true;

                    // No wait follows, so the per-computer failure must already be recorded when
                    // Install returns.
                    lControl.Install();

                    Assert.Equal(4, lItem.ImageIndex);
                    Assert.Contains(lHost + @"\C$\", lItem.ToolTipText);
                }
            });
        }

        // Set from another thread: the value is set on the control's own thread.
        [Fact]
        public void SetObjectToControlSetsOnTheControlThread()
        {
            TestEnvironment.RunSta(() =>
            {
                using (var lForm = new Form())
                {
                    var lLabel = new ThreadLabel();
                    var lView = new ListView();
                    ListViewItem lItem = lView.Items.Add("host");
                    lForm.Controls.Add(lLabel);
                    lForm.Controls.Add(lView);
                    // Handles make the controls belong to this thread.
                    IntPtr lHandle = lLabel.Handle;
                    lHandle = lView.Handle;
                    // Cleared after construction, so only a set made from here on is recorded.
                    lLabel.SetterThread = null;

                    Task lSetter = Task.Run(() =>
                    {
                        // This runs on a thread-pool thread, not the thread that owns the
                        // controls.
                        ReflectionUtils.SetObjectToControl(lLabel, "Text", "done");
                        ReflectionUtils.SetObjectWithSubObjectToControl(lView, lItem, "ImageIndex", 3);
                    });
                    // This thread keeps pumping while the task runs, so a set marshalled onto it
                    // can be processed. A plain lSetter.Wait() could block both threads.
                    Assert.True(TestEnvironment.WaitUntil(() => lSetter.IsCompleted, pDoEvents: true));
                    Assert.Null(lSetter.Exception);

                    Assert.Equal("done", lLabel.Text);
                    Assert.Same(Thread.CurrentThread, lLabel.SetterThread);
                    Assert.Equal(3, lItem.ImageIndex);
                }
            });
        }

        /// <summary>
        /// Records which thread last set Text.
        /// </summary>
        private class ThreadLabel : Label
        {
            public Thread SetterThread;

            public override string Text
            {
                get { return base.Text; }
                set { SetterThread = Thread.CurrentThread; base.Text = value; }
            }
        }

    }
}
