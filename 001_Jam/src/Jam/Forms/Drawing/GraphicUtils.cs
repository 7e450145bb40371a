using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Jam.Forms.Drawing
{
	/// <summary>
	/// Draws and fills rectangles with rounded corners on the Graphics set before the call.
	/// </summary>
	public static class GraphicUtils
	{
		/// <summary>
		/// This is one field shared by every caller, so each draw uses whatever Graphics was set
		/// last.
		/// </summary>
		private static Graphics m_Graphics;

		/// <summary>
		/// The surface the drawing methods draw on.
		/// </summary>
		public static Graphics Graphics {
			get {
				return m_Graphics;
			}
			set {
				m_Graphics = value;
			}
		}

		/// <summary>
		/// Draws the outline of pRectangle with corners of radius pRadius.
		/// </summary>
		public static void DrawRoundRectangle(Pen pPen, Rectangle pRectangle, float pRadius)
		{
			// An empty or negative-sized rectangle draws nothing and builds no path.
			if (pRectangle.Width <= 0 || pRectangle.Height <= 0)
				return;
			using (GraphicsPath lPath = GetRoundRectangle(pRectangle, pRadius)) {
				m_Graphics.DrawPath(pPen, lPath);
			}
		}

		/// <summary>
		/// Fills pRectangle with corners of radius pRadius.
		/// </summary>
		public static void FillRoundRectangle(Brush pBrush, Rectangle pRectangle, float pRadius)
		{
			if (pRectangle.Width <= 0 || pRectangle.Height <= 0)
				return;
			using (GraphicsPath lPath = GetRoundRectangle(pRectangle, pRadius)) {
				m_Graphics.FillPath(pBrush, lPath);
			}
		}

		/// <summary>
		/// The outline of a rounded rectangle: four corner arcs joined by the closing lines. The corner
		/// size is cut down to the rectangle where the rectangle is smaller than two radii.
		/// </summary>
		private static GraphicsPath GetRoundRectangle(Rectangle pRectangle, float pRadius)
		{
			// The diameter is cut to the shorter side. For example, radius 10 on a 30x12 rectangle
			// gives min(20, 12) = 12, so the short ends become half circles.
			float lDiameter = Math.Min(pRadius * 2, Math.Min(pRectangle.Width, pRectangle.Height));
			GraphicsPath lPath = new GraphicsPath();
			// A zero or negative radius gives a plain rectangle instead of arcs with no size.
			if (lDiameter <= 0) {
				lPath.AddRectangle(pRectangle);
				return lPath;
			}
			// The arcs go clockwise from the top left, each 90 degrees. The path joins them with
			// lines, and CloseFigure adds the last edge.
			lPath.AddArc(pRectangle.X, pRectangle.Y, lDiameter, lDiameter, 180, 90);
			lPath.AddArc(pRectangle.Right - lDiameter, pRectangle.Y, lDiameter, lDiameter, 270, 90);
			lPath.AddArc(pRectangle.Right - lDiameter, pRectangle.Bottom - lDiameter, lDiameter, lDiameter, 0, 90);
			lPath.AddArc(pRectangle.X, pRectangle.Bottom - lDiameter, lDiameter, lDiameter, 90, 90);
			lPath.CloseFigure();
			return lPath;
		}
	}
}
