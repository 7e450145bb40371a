/*
 * A Windows Forms control that paints a progress bar filled with a vertical gradient made from one
 * color. It can also draw a border, round the edges and show a centered label. Value, Minimum and
 * Maximum hold the state. Their setters and the step methods change it and call Refresh or
 * Invalidate, which leads to OnPaint. OnPaint works out the fill width from the range and hands
 * the paint Graphics to GraphicUtils, which draws the border and the fill. It then builds the
 * label from LabelKind, Text and the formatted percentage.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Jam.Forms.Drawing;

namespace Jam.Forms.UserControls
{
	[DefaultProperty("PercentageMode")]
	public class LabelledProgressBar : UserControl
	{
		private System.ComponentModel.Container components;
		/// <summary>
		/// Created once at construction; OnPaint gives it the current five-stop blend before every
		/// fill.
		/// </summary>
		private LinearGradientBrush m_Drawer;
		private Color m_DrawingColor;
		private int m_DrawingWidth;
		private ColorBlend m_GradientBlender;
		private ProgressBarLabelKind m_LabelKind;
		private int m_MaxValue;
		private int m_MinValue;
		private int m_StepValue;
		private string m_Text;
		/// <summary>
		/// Stored as a float, but the Value getter truncates it to an int.
		/// </summary>
		private float m_Value;
		private SolidBrush m_WritingBrush;
		private Color m_BorderColor = Color.Gray;
		private float m_EdgeRadius = 5.5f;
		private string m_PercentageFormatString = "{0:0,0}%";
		private bool m_Rounded = true;
		private bool m_ShowBorder = true;
		
		public LabelledProgressBar()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			
			m_MaxValue = 100;
			m_StepValue = 1;
			m_LabelKind = ProgressBarLabelKind.PercentageAndText;
			// Keeps the bar at least 50 by 10 pixels, so the 2-pixel border and the 4-pixel inset
			// of the fill always have room.
			MinimumSize = new Size(50, 10); //set this to be the min-size allowed
			AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;  //make sure it always tries to grow or shrink
			AutoSize = false;
			
			// Must exist before the DrawingColor assignment below, because that setter writes into
			// this blend's five-entry Colors array.
			m_GradientBlender = new ColorBlend(5);
			m_GradientBlender.Positions = new float[] { 0.0f, 0.35f, 0.5f, 0.65f, 1.0f };
			this.DrawingColor = Color.LimeGreen;
			
			m_WritingBrush = new SolidBrush(Color.Black);
			
			m_Drawer = new LinearGradientBrush(ClientRectangle, Color.Black, Color.White, LinearGradientMode.Vertical);
			
			// The control draws itself entirely in OnPaint, into a buffer, so the border, fill and
			// text show up together without flicker.
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.SupportsTransparentBackColor, true);
			BackColor = Color.Transparent;
		}

		[DefaultValue(false)]
		public override bool AutoSize {
			get {
				return base.AutoSize;
			}
			set {
				base.AutoSize = value;
			}
		}
		
		[Description("Set the color of the border of the control")]
		public Color BorderColor {
			get {
				return m_BorderColor;
			}
			set {
				m_BorderColor = value;
			}
		}
		
		[Category("Appearance"), Description("Specify the color used to draw the progress activities")]
		public Color DrawingColor {
			get {
				return m_DrawingColor;
			}
			set {
				m_DrawingColor = value;

				// The colors mirror around index 2, so the bar is lightest at its top and bottom
				// edges and strongest at the middle (position 0.5).
				m_GradientBlender.Colors[0] = ControlPaint.LightLight(value);
				m_GradientBlender.Colors[1] = ControlPaint.Light(value);
				m_GradientBlender.Colors[2] = value;
				m_GradientBlender.Colors[3] = ControlPaint.Light(value);
				m_GradientBlender.Colors[4] = ControlPaint.LightLight(value);

				Refresh();
			}
		}

		[DefaultValue(5.5f), Description("The radius at the edges if the control has the Rounded property set to true")]
		public float EdgeRadius {
			get {
				return m_EdgeRadius;
			}
			set {
				m_EdgeRadius = value;
			}
		}

		[Category("Appearance"), Description("Specify the color used to draw the Percentage value")]
		public override System.Drawing.Color ForeColor {
			get {
				return (m_WritingBrush.Color);
			}
			set {
				m_WritingBrush.Color = value;
				Invalidate(false);
			}
		}
		
		[DefaultValue(ProgressBarLabelKind.PercentageAndText)]
		public ProgressBarLabelKind LabelKind {
			get {
				return (m_LabelKind);
			}
			set {
				m_LabelKind = value;
				Invalidate();
			}
		}
		
		[Category("Layout"), Description("Specify the maximum value the progress can increased to")]
		public int Maximum {
			get {
				return (m_MaxValue);
			}
			set {
				m_MaxValue = value;
				Refresh();
			}
		}
		
		[Category("Layout")]
		public int Minimum {
			get { return m_MinValue; }
			set {
				m_MinValue = value;
				Refresh();
			}
		}
		
		public int Percent {
			get {
				// Math.Round rounds halves to even by default, so a PercentageValue of 12.5 gives
				// 12 and 13.5 gives 14.
				return (int)Math.Round(PercentageValue);
			}
		}
		
		[DefaultValue("{0:0,0}%")]
		public string PercentageFormatString {
			get {
				return m_PercentageFormatString;
			}
			set {
				m_PercentageFormatString = value;
			}
		}
		
		public float PercentageValue {
			get {
				// This is measured over the range from Minimum to Maximum. For example, 25 of 0..200
				// gives 12.5 and 100 of 50..150 gives 50. Maximum equal to Minimum yields infinity or
				// NaN through float division rather than an exception.
				return ((m_Value - m_MinValue) / (m_MaxValue - m_MinValue)) * 100.0f;
			}
		}

		[Description("If set to true (the default value) the Control is shown with rounded edges.")]
		[DefaultValue(true)]
		public bool Rounded {
			get {
				return m_Rounded;
			}
			set {
				m_Rounded = value;
			}
		}

		[Description("If set to true (the default value) the Control is shown with a border.")]
		[DefaultValue(true)]
		public bool ShowBorder {
			get {
				return m_ShowBorder;
			}
			set {
				m_ShowBorder = value;
			}
		}
		
		[Category("Layout")]
		public int Step {
			get {
				return m_StepValue;
			}
			set {
				m_StepValue = value;
				Refresh();
			}
		}
		
		public override string Text {
			get {
				return (m_Text);
			}
			set {
				m_Text = value;
				Refresh();
			}
		}
		
		[Category("Layout")]
		public int Value {
			get {
				return (int)m_Value;
			}
			set {
				// Bounds are inclusive. Changing Minimum or Maximum later does not recheck a value
				// that was already stored.
				if (value < m_MinValue) {
					throw new ArgumentOutOfRangeException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Value must not exceed bound given by Min- and MaxValue. (min:{0} max:{1} value:{2})", m_MinValue, m_MaxValue, value));
				} else if (value > m_MaxValue) {
					throw new ArgumentOutOfRangeException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Value must not exceed bound given by Min- and MaxValue. (min:{0} max:{1} value:{2})", m_MinValue, m_MaxValue, value));
				}
				m_Value = value;
				Refresh();
			}
		}
		
		public void StepBackward()
		{
			// Clamps at Minimum. With value 3, step 5 and minimum 0, 3 - 5 = -2 is not above 0, so
			// the value becomes 0 rather than -2.
			if (m_Value - m_StepValue > m_MinValue) {
				m_Value -= m_StepValue;
				Refresh();
			} else {
				m_Value = m_MinValue;
				Refresh();
			}
		}
		
		public void StepForward()
		{
			// Clamps at Maximum. With value 98, step 5 and maximum 100, 103 is not below 100, so
			// the value becomes 100.
			if (m_Value + m_StepValue < m_MaxValue) {
				m_Value += m_StepValue;
				Refresh();
			} else {
				m_Value = m_MaxValue;
				Refresh();
			}
		}
		
		protected override void Dispose(bool disposing)
		{
			// The two brushes are disposed only on the explicit-dispose path, together with the
			// designer container.
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
				m_WritingBrush.Dispose();
				m_Drawer.Dispose();
			}
			base.Dispose(disposing);
		}
		
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			
			// Maximum can be set below the current value, and in that case nothing is painted.
			if (m_Value > m_MaxValue) {
				return;
			}
			// Fill width grows in proportion to the value above the minimum. For example, Width 200,
			// value 50, minimum 0 and maximum 100 gives 200 * 50 / 100 = 100 pixels. The int cast
			// truncates before the division.
			m_DrawingWidth = (int)(this.Width * (m_Value - m_MinValue)) / (m_MaxValue - m_MinValue);

            m_Drawer.InterpolationColors = m_GradientBlender;

            // At design time a Graphics is created from the window handle instead of the one in
            // the paint arguments.
            if (!this.DesignMode)
            {
                GraphicUtils.Graphics = e.Graphics;
            }
            else
            {
                GraphicUtils.Graphics = Graphics.FromHwnd(this.Handle);
            }

		    if (ShowBorder)
			{
				using (Pen p1 = new Pen(BorderColor, 2))
				{
					// When Rounded is set, the border corner radius grows by 3, so with the
					// default 5.5 the border uses 8.5 around a fill that uses 5.5.
					GraphicUtils.DrawRoundRectangle(p1, new Rectangle(0, 0, this.Width, this.Height), this.EdgeRadius + (Rounded ? 3 : 0));
				}
			}
			
			// The fill is inset 2 pixels on every side so that it sits inside the 2-pixel border
			// pen. That is why 4 is taken off both its width and its height.
			if (m_Value > 0.0f) {
				GraphicUtils.FillRoundRectangle(this.m_Drawer, new Rectangle(2, 2, this.m_DrawingWidth - 4, this.Height - 4), this.EdgeRadius);
			}

		    string text = string.Empty;
		    SizeF textSize = new SizeF();
		    switch (this.m_LabelKind) {
		        case ProgressBarLabelKind.None:
		            // With no label there is nothing to measure, so painting ends here.
		            return;
		        case ProgressBarLabelKind.Text:
		            text = m_Text;
		            break;
		        case ProgressBarLabelKind.Percentage:
		            text = GetPercentageAsFormattedString();
		            break;
		        case ProgressBarLabelKind.PercentageAndText:
		            // The text and the percentage are joined with no separator, so any spacing
		            // must be part of Text.
		            text = m_Text + GetPercentageAsFormattedString();
		            break;
		        default:
		            Debug.Assert(false);
		            break;
		    }
		    textSize = e.Graphics.MeasureString(text, this.Font);
		    // The label is centered within the clip rectangle that the paint event received, using
		    // the size measured above.
		    e.Graphics.DrawString(text, this.Font, this.m_WritingBrush, e.ClipRectangle.Width/2 - textSize.Width/2, e.ClipRectangle.Height/2 - textSize.Height/2);

		}
		
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			// The fill width depends on Width, so a resize must repaint the whole control.
			Invalidate();
		}
		
		private string GetPercentageAsFormattedString()
		{
			// Uses the current culture, so group and decimal separators follow the user's locale;
			// the percentage is passed as argument 0 of the format string.
			return string.Format(System.Globalization.CultureInfo.CurrentCulture, this.PercentageFormatString, this.PercentageValue);
		}
		
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LabelledProgressBar));
			this.SuspendLayout();
			// 
			// $this
			// 
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Name = "LabelledProgressBar";
			resources.ApplyResources(this, "$this");
			this.ResumeLayout(false);
		}
	}
}
