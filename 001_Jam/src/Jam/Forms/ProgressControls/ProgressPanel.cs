using System;
using System.Drawing;
using System.Windows.Forms;
using Jam.Forms.UserControls;
using Jam.Properties;

namespace Jam.Forms.ProgressControls
{
	/// <summary>
	/// A panel with a status message, a progress bar and a cancel button, to be laid over a screen
	/// while it works. Its IProgressCallback members may be called from any thread.
	/// </summary>
	public class ProgressPanel : UserControl, IProgressCallback
	{
		private Button m_CancelButton;
		private Color m_DrawingColor;
		private bool m_IsAborting;

		public event EventHandler CancelButtonClicked;

		public ProgressPanel()
		{
			InitializeComponent();
			// The bar's starting colour is kept so that Begin can restore it after ErrorOccured
			// has turned the bar red.
			m_DrawingColor = ProgressBar.DrawingColor;
		}

		#region Properties

		public bool IsAborting
		{
			get
			{
				return m_IsAborting;
			}
		}

		public Label LabelStatusMessage { get; private set; }

		public LabelledProgressBar ProgressBar { get; private set; }

		#endregion

		#region IProgressCallback

		public void Begin(int pMinimum, int pMaximum)
		{
			// Begin resets Value against the old range, then SetRange sets the new range and moves
			// Value to its minimum.
			Begin();
			SetRange(pMinimum, pMaximum);
		}

		public void Begin()
		{
			// Invoke is synchronous: the calling worker waits until the UI thread has applied the
			// change.
			if (InvokeRequired)
			{
				Invoke(new MethodInvoker(Begin));
				return;
			}
			m_IsAborting = false;
			ProgressBar.DrawingColor = m_DrawingColor;
			ProgressBar.Value = ProgressBar.Minimum;
		}

		public void ErrorOccured()
		{
			if (InvokeRequired)
			{
				Invoke(new MethodInvoker(ErrorOccured));
				return;
			}
			ProgressBar.DrawingColor = Color.Red;
		}

		public void Finish()
		{
			// Finish goes through StepTo, so it is marshalled to the UI thread as well.
			StepTo(ProgressBar.Maximum);
		}

		public void Increment(int pVal)
		{
			if (InvokeRequired)
			{
				Invoke(new IncrementInvoker(Increment), pVal);
				return;
			}
			// The value is capped at Maximum. For example, value 95 with Maximum 100 plus 10 gives
			// 100. A negative pVal is not checked against Minimum.
			ProgressBar.Value = Math.Min(ProgressBar.Value + pVal, ProgressBar.Maximum);
		}

		public void SetCustomObject(object pValue)
		{
			if (InvokeRequired)
			{
				Invoke(new Action<object>(SetCustomObject), pValue);
				return;
			}
			Tag = pValue;
		}

		public void SetRange(int pMinimum, int pMaximum)
		{
			if (InvokeRequired)
			{
				Invoke(new RangeInvoker(SetRange), pMinimum, pMaximum);
				return;
			}
			ProgressBar.Minimum = pMinimum;
			ProgressBar.Maximum = pMaximum;
			ProgressBar.Value = pMinimum;
		}

		public void SetText(string pText)
		{
			SetText(pText, false);
		}

		public void SetText(string pText, bool pErrorOccurred)
		{
			if (InvokeRequired)
			{
				Invoke(new SetTextInvoker(SetText), pText, pErrorOccurred);
				return;
			}
			LabelStatusMessage.Text = pText;
			if (pErrorOccurred)
			{
				ErrorOccured();
			}
		}

		public void StepTo(int pVal)
		{
			if (InvokeRequired)
			{
				Invoke(new StepToInvoker(StepTo), pVal);
				return;
			}
			ProgressBar.Value = pVal;
		}

		#endregion

		private void OnCancelButtonClick(object sender, EventArgs e)
		{
			// This only sets a flag. The work has to poll IsAborting to stop, and the next Begin
			// clears the flag.
			m_IsAborting = true;
			CancelButtonClicked?.Invoke(this, e);
		}

		private void InitializeComponent()
		{
			this.LabelStatusMessage = new Label();
			this.ProgressBar = new LabelledProgressBar();
			this.m_CancelButton = new Button();
			this.SuspendLayout();
			this.LabelStatusMessage.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.LabelStatusMessage.AutoEllipsis = true;
			this.LabelStatusMessage.Location = new Point(8, 8);
			this.LabelStatusMessage.Name = "LabelStatusMessage";
			this.LabelStatusMessage.Size = new Size(344, 20);
			this.LabelStatusMessage.Text = Resources.ProgressWindowStatusString;
			this.ProgressBar.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.ProgressBar.Location = new Point(8, 32);
			this.ProgressBar.Name = "ProgressBar";
			this.ProgressBar.Size = new Size(256, 23);
			this.ProgressBar.Text = string.Empty;
			this.m_CancelButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.m_CancelButton.Location = new Point(272, 32);
			this.m_CancelButton.Name = "CancelButton";
			this.m_CancelButton.Size = new Size(80, 23);
			this.m_CancelButton.Text = Resources.ProgressWindowCancelButtonText;
			this.m_CancelButton.UseVisualStyleBackColor = true;
			this.m_CancelButton.Click += OnCancelButtonClick;
			this.Controls.Add(this.LabelStatusMessage);
			this.Controls.Add(this.ProgressBar);
			this.Controls.Add(this.m_CancelButton);
			this.Name = "ProgressPanel";
			this.Size = new Size(360, 64);
			this.ResumeLayout(false);
		}
	}
}
