// Stand-in for the task dialog controls of the Windows API Code Pack (Microsoft.WindowsAPICodePack.Dialogs and
// .Dialogs.Controls), which is not available here: the progress bar, the custom button, the command link, the
// closing event data and the controls collection, each with only the members that
// Forms/CheckForUpdate/CheckForUpdate.cs uses. While their dialog is shown, each stands for a WinForms control on
// the stand-in's plain dialog (see TaskDialog.cs); the collection is in .Dialogs.Controls here so that the file's
// using of that namespace has something to name.
using System;
using System.Collections.ObjectModel;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    /// <summary>A control that can be added to a task dialog's Controls.</summary>
    public abstract class TaskDialogControl
    {
        /// <summary>The WinForms control that shows this one while its dialog is open, else null.</summary>
        internal Control LiveControl { get; set; }

        /// <summary>Creates the WinForms control that shows this one.</summary>
        internal abstract Control CreateLiveControl();

        /// <summary>Runs pAction on the thread of the shown control (at once when nothing is shown).</summary>
        internal void Apply(Action pAction)
        {
            Control lControl = LiveControl;

            if (lControl != null && lControl.IsHandleCreated && lControl.InvokeRequired)
                lControl.Invoke(pAction);
            else
                pAction();
        }
    }

    /// <summary>A progress bar in a task dialog.</summary>
    public class TaskDialogProgressBar : TaskDialogControl
    {
        private int _minimum;
        private int _maximum = 100;
        private int _value;
        private TaskDialogProgressBarState _state = TaskDialogProgressBarState.Normal;

        public int Minimum
        {
            get { return _minimum; }
            set { _minimum = value; Update(); }
        }

        public int Maximum
        {
            get { return _maximum; }
            set { _maximum = value; Update(); }
        }

        public int Value
        {
            get { return _value; }
            set { _value = value; Update(); }
        }

        public TaskDialogProgressBarState State
        {
            get { return _state; }
            set { _state = value; Update(); }
        }

        internal override Control CreateLiveControl()
        {
            var lBar = new ProgressBar { Height = 16 };
            LiveControl = lBar;
            Update();
            return lBar;
        }

        private void Update()
        {
            Apply(() =>
            {
                var lBar = LiveControl as ProgressBar;
                if (lBar == null)
                    return;

                lBar.Style   = _state == TaskDialogProgressBarState.Marquee ? ProgressBarStyle.Marquee : ProgressBarStyle.Continuous;
                lBar.Minimum = _minimum;
                lBar.Maximum = Math.Max(_minimum, _maximum);
                // A value outside Minimum..Maximum is clamped here, whereas the Code Pack's Value
                // setter throws ArgumentException.
                lBar.Value   = Math.Min(Math.Max(_value, lBar.Minimum), lBar.Maximum);
            });
        }
    }

    /// <summary>A custom button of a task dialog. Pressing it raises Click and leaves the dialog open.</summary>
    public class TaskDialogButton : TaskDialogControl
    {
        private string _text;

        public TaskDialogButton()
        {
        }

        /// <summary>Whether Enter presses this button.</summary>
        public bool Default { get; set; }

        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                Apply(() => { if (LiveControl != null) LiveControl.Text = value; });
            }
        }

        public event EventHandler Click;

        /// <summary>Whether the button is shown among the content (command links) rather than in the button row.</summary>
        internal virtual bool InContent => false;

        internal override Control CreateLiveControl()
        {
            var lButton = new Button { Text = _text, UseMnemonic = false, UseVisualStyleBackColor = true };
            lButton.Click += (pSender, pArgs) => Click?.Invoke(this, EventArgs.Empty);
            LiveControl = lButton;
            return lButton;
        }
    }

    /// <summary>
    /// A command link of a task dialog: a large button in the content whose text is a title, a line break and a
    /// note. Pressing it raises Click and leaves the dialog open.
    /// </summary>
    public class TaskDialogCommandLink : TaskDialogButton
    {
        private readonly string _name;

        public TaskDialogCommandLink(string name, string text)
        {
            _name = name;
            Text  = text;
        }

        internal override bool InContent => true;

        internal override Control CreateLiveControl()
        {
            Control lButton = base.CreateLiveControl();
            lButton.Name = _name;
            ((Button)lButton).TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            return lButton;
        }
    }

    /// <summary>Data of the TaskDialog.Closing event.</summary>
    public class TaskDialogClosingEventArgs : EventArgs
    {
        /// <summary>The result the dialog closes with.</summary>
        public TaskDialogResult TaskDialogResult { get; set; }
    }
}

namespace Microsoft.WindowsAPICodePack.Dialogs.Controls
{
    /// <summary>The controls of a task dialog, shown in the order they were added.</summary>
    public sealed class DialogControlCollection<T> : Collection<T> where T : TaskDialogControl
    {
        internal DialogControlCollection()
        {
        }
    }
}
