/*
 * Two steady panel states and two transitional ones; Expanded is the default value.
 */
using System.Windows.Forms;

namespace Jam.Forms
{
    /// <summary>
    /// ExtendedPanel State
    /// </summary>
    public enum ExtendedPanelState
    {
        Expanded,
        Collapsed,
        Collapsing,
        Expanding
    }
}
