using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace Jam.Forms.UserControls
{
    /// <summary>
    /// Kind of progressBar Info
    /// </summary>
    public enum ProgressBarLabelKind
    {
        /// <summary>
        /// None is value zero, so by default no label is drawn.
        /// </summary>
        None,
        Text,
        Percentage,
        PercentageAndText
    }
}
