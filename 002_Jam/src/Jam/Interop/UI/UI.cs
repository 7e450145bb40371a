/*
 * Declares COM contracts for a hosted user control: a dual interface for its window handle,
 * visibility, bounds and JamCoreObject, and a dispatch-only event interface that raises Load.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Windows.Markup;

namespace Jam.Interop.UI
{
    /// <summary>
    /// A dual interface serves both early-bound vtable callers and late-bound IDispatch callers.
    /// </summary>
    [ComVisible(true), Guid("5B04D108-67A9-471C-A12B-C9DFD2B0C5DF"),
     InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ICOMUserControl
    {
        IntPtr Handle { get; }
        void Hide();
        void Show();
        void SetBounds(int x, int y, int width, int height);
        BrineFenCOMObject JamCoreObject { get; }
    }

    [ComVisible(true), Guid("EB90641B-4E5D-4526-A17A-0EF6C73CA7E2"),
     InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICOMUserControlEvents
    {
        /// <summary>
        /// The fixed DispId is what connected event sinks use to receive Load, so changing it
        /// breaks them.
        /// </summary>
        [DispId(1)] void Load(object pSender, EventArgs pEventArgs);
    }
}
