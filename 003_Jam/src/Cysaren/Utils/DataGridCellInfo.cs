using System.Drawing;

namespace Jam.Utils
{
	/// <summary>
	/// Contains cell attribute.
	/// </summary>
	public class DataGridCellInfo
	{
		/// <summary>
		/// Both members are simple holders; nothing here copies or disposes the image, so its
		/// lifetime stays with whoever supplied it.
		/// </summary>
		private Image icon;
		private string toolTip;
		/// <summary>
		/// Gets or sets the status icon.
		/// </summary>
		/// <value>The status icon.</value>
		public Image Icon
		{
			get { return icon; }
			set { icon = value; }
		}

		/// <summary>
		/// Gets or sets the tool tip.
		/// </summary>
		/// <value>The tool tip.</value>
		public string ToolTip
		{
			get { return toolTip; }
			set { toolTip = value; }
		}
	}
}
