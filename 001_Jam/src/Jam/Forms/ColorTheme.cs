/*
 * Three color themes; None is the last member, so the default value is Olive.
 */
using System.Drawing;
using System.ComponentModel.Design;

namespace Jam.Forms
{
    /// <summary>
    /// Color Theme
    /// </summary>
    public enum ColorTheme
    {
        Olive,
        LightGray,
        None
    }
}
