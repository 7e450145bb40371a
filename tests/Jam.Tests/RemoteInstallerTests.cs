using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Jam.Forms.UserControls;
using Jam.Reflection;
using Xunit;

namespace Jam.Tests
{
    public partial class RemoteInstallerTests
    {
        private const BindingFlags cPrivate = BindingFlags.Instance | BindingFlags.NonPublic;

        // K3: a prerequisite with alternatives below it, as RemoteInstallerControl.AddPrerequisite takes it.
        [Fact]
        public void PrerequisiteTree()
        {
            var lFramework = new Prerequisite(".NET Framework 4.8", @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full", null, null);
            lFramework.AddPrerequisite(new Prerequisite(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full", "Release", "528040"));
            lFramework.AddPrerequisite(new Prerequisite("4.8.1", @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full", "Release", "533320"));

            Assert.Equal(2, lFramework.Prerequisites.Count);
            Assert.Equal("Release", lFramework.Prerequisites[0].RegKey);
            Assert.Equal("528040", lFramework.Prerequisites[0].RequiredValue);
            Assert.Null(lFramework.Prerequisites[0].PrerequisiteName);
            Assert.Equal("4.8.1", lFramework.Prerequisites[1].PrerequisiteName);
            Assert.Empty(lFramework.Prerequisites[1].Prerequisites);
        }

        // Set from another thread: the value is set on the control's own thread.
        [Fact]
        public void SetObjectToControlSetsOnTheControlThread()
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
                lLabel.SetterThread = null;

                Task lSetter = Task.Run(() =>
                {
                    ReflectionUtils.SetObjectToControl(lLabel, "Text", "done");
                    ReflectionUtils.SetObjectWithSubObjectToControl(lView, lItem, "ImageIndex", 3);
                });
                WaitFor(() => lSetter.IsCompleted);
                Assert.Null(lSetter.Exception);

                Assert.Equal("done", lLabel.Text);
                Assert.Same(Thread.CurrentThread, lLabel.SetterThread);
                Assert.Equal(3, lItem.ImageIndex);
            }
        }

        private class ThreadLabel : Label
        {
            public Thread SetterThread;

            public override string Text
            {
                get { return base.Text; }
                set { SetterThread = Thread.CurrentThread; base.Text = value; }
            }
        }

        private static void WaitFor(Func<bool> pCondition)
        {
            Stopwatch lWatch = Stopwatch.StartNew();
            while (!pCondition())
            {
                Assert.True(lWatch.Elapsed < TimeSpan.FromSeconds(20), "timed out");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }
    }
}
