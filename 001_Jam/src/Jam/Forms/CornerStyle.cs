/*
 * Lists the two corner shapes; Normal has the value zero and so is the default.
 */
using DRAWING = System.Drawing;
using WINFORMS = System.Windows.Forms;
using DESIGN = System.ComponentModel.Design;
using COMPONENT_MODEL = System.ComponentModel;

namespace Jam.Forms
{
    /// <summary>
    /// Corner Style
    /// </summary>
    public enum CornerStyle
    {
        Normal,
        Rounded
    }
}
