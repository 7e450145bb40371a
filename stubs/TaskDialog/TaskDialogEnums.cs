// Stand-in for the TaskDialog enums of the Windows API Code Pack (Microsoft.WindowsAPICodePack.Dialogs), which
// is not available here: only the members that Forms/CheckForUpdate/CheckForUpdate.cs uses (Icon's None is the
// value of a dialog with no icon set).
using System;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    /// <summary>The button that closed a task dialog.</summary>
    public enum TaskDialogResult
    {
        Ok = 1,
        /// <summary>
        /// In the Code Pack, Cancel is 8 and Close 32, unlike here.
        /// </summary>
        Cancel = 2,
        Close = 8
    }

    /// <summary>The standard buttons shown at the bottom of a task dialog.</summary>
    [Flags]
    public enum TaskDialogStandardButtons
    {
        None = 0,
        Ok = 0x1,
        Cancel = 0x8
    }

    /// <summary>The icon shown beside the texts of a task dialog.</summary>
    public enum TaskDialogStandardIcon
    {
        None = 0,
        Error = 1,
        Information = 2
    }

    /// <summary>Where a task dialog opens.</summary>
    public enum TaskDialogStartupLocation
    {
        CenterOwner = 1
    }

    /// <summary>Where the expanded details of a task dialog are shown.</summary>
    public enum TaskDialogExpandedDetailsLocation
    {
        ExpandContent = 1
    }

    /// <summary>How a task dialog's progress bar shows progress.</summary>
    public enum TaskDialogProgressBarState
    {
        Normal = 1,
        Marquee = 4
    }
}
