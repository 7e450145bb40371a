// Stand-in for the TaskDialog of the Windows API Code Pack (Microsoft.WindowsAPICodePack.Dialogs), which wraps
// comctl32's TaskDialogIndirect and is not available here. Only the members that
// Forms/CheckForUpdate/CheckForUpdate.cs uses. Show() shows a plain modal WinForms dialog with the caption,
// instruction, text, icon, progress bars, command links, expandable details, footer check box and buttons, and
// returns the result it was closed with; texts, icon and progress set while it is shown update it (from any
// thread). Standard buttons close it with their result, custom buttons and command links only raise Click, and
// Close() closes it with Cancel, as in the Code Pack.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.WindowsAPICodePack.Dialogs.Controls;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public sealed class TaskDialog : IDisposable
    {
        private const int cMargin       = 12;
        private const int cContentWidth = 420;
        private const int cIconSize     = 32;

        private string _caption;
        private string _instructionText;
        private string _text;
        private TaskDialogStandardIcon _icon;
        private bool? _footerCheckBoxChecked;
        private bool _detailsExpanded;
        private bool _closingRaised;
        private TaskDialogResult _result;

        private Form _form;
        private Panel _contentPanel;
        private PictureBox _iconBox;
        private Label _instructionLabel;
        private Label _textLabel;
        private Label _detailsLabel;
        private Button _detailsButton;
        private CheckBox _footerCheckBox;

        public TaskDialog()
        {
            Controls = new DialogControlCollection<TaskDialogControl>();
        }

        /// <summary>Whether the dialog can be closed with Esc or its close box (with the result Cancel).</summary>
        public bool Cancelable { get; set; }

        public string Caption
        {
            get { return _caption; }
            set { _caption = value; Apply(() => _form.Text = value ?? string.Empty); }
        }

        public string InstructionText
        {
            get { return _instructionText; }
            set { _instructionText = value; Apply(() => { _instructionLabel.Text = value ?? string.Empty; LayOut(); }); }
        }

        public string Text
        {
            get { return _text; }
            set { _text = value; Apply(() => { _textLabel.Text = value ?? string.Empty; LayOut(); }); }
        }

        public TaskDialogStandardIcon Icon
        {
            get { return _icon; }
            set { _icon = value; Apply(() => { _iconBox.Image = IconImage(value); LayOut(); }); }
        }

        public IntPtr OwnerWindowHandle { get; set; }

        public TaskDialogStandardButtons StandardButtons { get; set; }

        public TaskDialogStartupLocation StartupLocation { get; set; }

        public string DetailsCollapsedLabel { get; set; }

        public string DetailsExpandedLabel { get; set; }

        public string DetailsExpandedText { get; set; }

        public TaskDialogExpandedDetailsLocation ExpansionMode { get; set; }

        public string FooterCheckBoxText { get; set; }

        public bool? FooterCheckBoxChecked
        {
            get
            {
                if (_form != null && _footerCheckBox != null)
                {
                    bool lChecked = false;
                    Apply(() => lChecked = _footerCheckBox.Checked);
                    return lChecked;
                }
                return _footerCheckBoxChecked;
            }
            set
            {
                _footerCheckBoxChecked = value;
                Apply(() => { if (_footerCheckBox != null) _footerCheckBox.Checked = value ?? false; });
            }
        }

        public DialogControlCollection<TaskDialogControl> Controls { get; }

        /// <summary>Raised once the dialog is shown.</summary>
        public event EventHandler Opened;

        /// <summary>Raised when the dialog closes, with the result it closes with.</summary>
        public event EventHandler<TaskDialogClosingEventArgs> Closing;

        /// <summary>Shows the dialog modally and returns the result it was closed with.</summary>
        public TaskDialogResult Show()
        {
            if (_form != null)
                throw new InvalidOperationException("The dialog is already shown.");

            _closingRaised = false;
            _result        = TaskDialogResult.Cancel;
            _detailsExpanded = false;

            Control lOwner = OwnerWindowHandle != IntPtr.Zero ? Control.FromHandle(OwnerWindowHandle) : null;

            using (_form = BuildForm(lOwner != null))
            {
                _form.Shown       += (pSender, pArgs) => Opened?.Invoke(this, EventArgs.Empty);
                _form.FormClosing += (pSender, pArgs) =>
                {
                    if (!_closingRaised)
                    {
                        if (!Cancelable && pArgs.CloseReason == CloseReason.UserClosing)
                        {
                            pArgs.Cancel = true;
                            return;
                        }
                        RaiseClosing(TaskDialogResult.Cancel);
                    }
                };

                LayOut();

                if (lOwner != null)
                    _form.ShowDialog(lOwner);
                else
                    _form.ShowDialog();

                if (_footerCheckBox != null)
                    _footerCheckBoxChecked = _footerCheckBox.Checked;
            }

            foreach (TaskDialogControl lControl in Controls)
                lControl.LiveControl = null;
            _form = null;

            return _result;
        }

        /// <summary>Closes the shown dialog with the result Cancel.</summary>
        public void Close()
        {
            Close(TaskDialogResult.Cancel);
        }

        /// <summary>Closes the shown dialog with pResult.</summary>
        public void Close(TaskDialogResult pResult)
        {
            Form lForm = _form;
            if (lForm == null)
                throw new InvalidOperationException("The dialog is not shown.");

            Apply(() =>
            {
                if (_closingRaised)
                    return;
                RaiseClosing(pResult);
                lForm.Close();
            });
        }

        public void Dispose()
        {
            _form?.Dispose();
        }

        private void RaiseClosing(TaskDialogResult pResult)
        {
            _closingRaised = true;
            _result        = pResult;
            Closing?.Invoke(this, new TaskDialogClosingEventArgs { TaskDialogResult = pResult });
        }

        /// <summary>Runs pAction on the dialog's thread when it is shown; does nothing otherwise.</summary>
        private void Apply(Action pAction)
        {
            Form lForm = _form;
            if (lForm == null || lForm.IsDisposed)
                return;

            if (lForm.IsHandleCreated && lForm.InvokeRequired)
                lForm.Invoke(pAction);
            else
                pAction();
        }

        private static Image IconImage(TaskDialogStandardIcon pIcon)
        {
            switch (pIcon)
            {
                case TaskDialogStandardIcon.Error:
                    return SystemIcons.Error.ToBitmap();
                case TaskDialogStandardIcon.Information:
                    return SystemIcons.Information.ToBitmap();
                default:
                    return null;
            }
        }

        private Form BuildForm(bool pHasOwner)
        {
            var lForm = new Form
            {
                Text            = _caption ?? string.Empty,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                MaximizeBox     = false,
                MinimizeBox     = false,
                ShowIcon        = false,
                ShowInTaskbar   = false,
                ControlBox      = Cancelable,
                KeyPreview      = true,
                StartPosition   = pHasOwner && StartupLocation == TaskDialogStartupLocation.CenterOwner ? FormStartPosition.CenterParent : FormStartPosition.CenterScreen
            };
            lForm.KeyDown += (pSender, pArgs) =>
            {
                if (pArgs.KeyCode == Keys.Escape && Cancelable)
                    Close(TaskDialogResult.Cancel);
            };

            _contentPanel = new Panel { BackColor = SystemColors.Window, Location = Point.Empty };
            lForm.Controls.Add(_contentPanel);

            _iconBox = new PictureBox { Size = new Size(cIconSize, cIconSize), SizeMode = PictureBoxSizeMode.StretchImage, Image = IconImage(_icon) };
            _instructionLabel = new Label
            {
                Text        = _instructionText ?? string.Empty,
                UseMnemonic = false,
                ForeColor   = Color.DarkBlue,
                Font        = new Font(SystemFonts.MessageBoxFont.FontFamily, 12f, FontStyle.Bold)
            };
            _textLabel    = new Label { Text = _text ?? string.Empty, UseMnemonic = false };
            _detailsLabel = new Label { Text = DetailsExpandedText ?? string.Empty, UseMnemonic = false };
            _contentPanel.Controls.AddRange(new Control[] { _iconBox, _instructionLabel, _textLabel, _detailsLabel });

            _detailsButton = null;
            if (!string.IsNullOrEmpty(DetailsExpandedText))
            {
                _detailsButton = new Button { Text = DetailsCollapsedLabel ?? string.Empty, AutoSize = true, UseMnemonic = false, UseVisualStyleBackColor = true };
                _detailsButton.Click += (pSender, pArgs) =>
                {
                    _detailsExpanded     = !_detailsExpanded;
                    _detailsButton.Text  = (_detailsExpanded ? DetailsExpandedLabel : DetailsCollapsedLabel) ?? string.Empty;
                    LayOut();
                };
                lForm.Controls.Add(_detailsButton);
            }

            _footerCheckBox = null;
            if (!string.IsNullOrEmpty(FooterCheckBoxText))
            {
                _footerCheckBox = new CheckBox { Text = FooterCheckBoxText, AutoSize = true, UseMnemonic = false, Checked = _footerCheckBoxChecked ?? false };
                lForm.Controls.Add(_footerCheckBox);
            }

            foreach (TaskDialogControl lControl in Controls)
            {
                Control lLive = lControl.CreateLiveControl();
                var lButton = lControl as TaskDialogButton;

                if (lButton != null && !lButton.InContent)
                {
                    lForm.Controls.Add(lLive);
                    if (lButton.Default)
                        lForm.AcceptButton = (IButtonControl)lLive;
                }
                else
                {
                    _contentPanel.Controls.Add(lLive);
                }
            }

            foreach (TaskDialogStandardButtons lStandard in new[] { TaskDialogStandardButtons.Ok, TaskDialogStandardButtons.Cancel })
            {
                if ((StandardButtons & lStandard) == 0)
                    continue;

                TaskDialogResult lResult = lStandard == TaskDialogStandardButtons.Ok ? TaskDialogResult.Ok : TaskDialogResult.Cancel;
                var lButton = new Button { Text = lStandard == TaskDialogStandardButtons.Ok ? "OK" : "Cancel", Tag = lStandard, UseVisualStyleBackColor = true };
                lButton.Click += (pSender, pArgs) => Close(lResult);
                lForm.Controls.Add(lButton);
                if (lForm.AcceptButton == null)
                    lForm.AcceptButton = lButton;
            }

            return lForm;
        }

        private static int TextHeight(Label pLabel, int pWidth)
        {
            if (string.IsNullOrEmpty(pLabel.Text))
                return 0;
            return TextRenderer.MeasureText(pLabel.Text, pLabel.Font, new Size(pWidth, int.MaxValue), TextFormatFlags.WordBreak).Height + 2;
        }

        /// <summary>Places the controls: the content (white) on top, details, check box and buttons below.</summary>
        private void LayOut()
        {
            if (_form == null)
                return;

            _form.SuspendLayout();

            bool lHasIcon = _iconBox.Image != null;
            _iconBox.Visible  = lHasIcon;
            _iconBox.Location = new Point(cMargin, cMargin);

            int lX = lHasIcon ? cMargin + cIconSize + cMargin : cMargin;
            int lY = cMargin;

            foreach (Label lLabel in new[] { _instructionLabel, _textLabel, _detailsLabel })
            {
                int lHeight = TextHeight(lLabel, cContentWidth);
                lLabel.Visible = lHeight > 0 && (lLabel != _detailsLabel || _detailsExpanded);
                if (!lLabel.Visible)
                    continue;
                lLabel.Bounds = new Rectangle(lX, lY, cContentWidth, lHeight);
                lY += lHeight + 8;
            }

            foreach (TaskDialogControl lControl in Controls)
            {
                Control lLive = lControl.LiveControl;
                if (lLive == null || lLive.Parent != _contentPanel)
                    continue;

                int lHeight = lLive is ProgressBar ? 16 : TextRenderer.MeasureText(lLive.Text ?? string.Empty, lLive.Font, new Size(cContentWidth - 24, int.MaxValue), TextFormatFlags.WordBreak).Height + 16;
                lLive.Bounds = new Rectangle(lX, lY, cContentWidth, lHeight);
                lY += lHeight + 6;
            }

            int lWidth = lX + cContentWidth + cMargin;
            _contentPanel.Size = new Size(lWidth, Math.Max(lY + cMargin - 8, cMargin + cIconSize + cMargin));

            // The row below the content: details button and footer check box on the left, buttons on the right.
            int lRowY   = _contentPanel.Bottom + 10;
            int lLeftY  = lRowY;
            if (_detailsButton != null)
            {
                _detailsButton.Location = new Point(cMargin, lLeftY);
                lLeftY += _detailsButton.Height + 6;
            }
            if (_footerCheckBox != null)
            {
                _footerCheckBox.Location = new Point(cMargin, lLeftY + 4);
                lLeftY += _footerCheckBox.Height + 6;
            }

            int lRight = lWidth - cMargin;
            var lButtons = _form.Controls.OfType<Button>().Where(pButton => pButton != _detailsButton).Reverse().ToList();
            foreach (Button lButton in lButtons)
            {
                int lButtonWidth = Math.Max(80, TextRenderer.MeasureText(lButton.Text ?? string.Empty, lButton.Font).Width + 20);
                lButton.Bounds = new Rectangle(lRight - lButtonWidth, lRowY, lButtonWidth, 26);
                lRight -= lButtonWidth + 6;
            }

            int lBottom = Math.Max(lLeftY, lButtons.Count > 0 ? lRowY + 26 + 6 : lLeftY);
            _form.ClientSize = new Size(lWidth, lBottom + cMargin - 6);

            _form.ResumeLayout();
        }
    }
}
