using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Color     = System.Drawing.Color;
using ColorDlg  = System.Windows.Forms.ColorDialog;
using FontDlg   = System.Windows.Forms.FontDialog;
using Integrator = System.Windows.Forms.Integration.WindowsFormsHost;
using MsgBox    = System.Windows.MessageBox;
using ODlg      = System.Windows.Forms.OpenFileDialog;
using SDlg      = System.Windows.Forms.SaveFileDialog;
using Window    = System.Windows.Window;

#pragma warning disable


namespace Jam.Interop
{
    /// <summary>
    /// Each member is a distinct power of two so kinds combine with bitwise OR, for example Error |
    /// Warning gives 3 and Information | FailureAudit gives 20.
    /// </summary>
    [ComVisible(true)]
    [Flags]
    [Guid("0610B345-ED23-4A82-B4C3-9A3803795F41")]
    public enum EventLogEntryTypeCOM
    {
        /// <summary>
        /// Zero is the empty set; HasFlag(None) is true for every value, so test for it with ==
        /// instead.
        /// </summary>
        None = 0,
        Error = 1,
        Warning = 2,
        Information = 4,
        SuccessAudit = 8,
        FailureAudit = 16,
    }

    [ComVisible(true)]
    [Guid("CEEB410A-420D-495B-BAEA-7A888C280B3A")]
	[InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
	public interface IDoubleEnumerator : IEnumerator<double>
	{
        // Note: I have only specified here the members that need to be called from unmanaged code i.e.
        // ones from IEnumerator<double>. The members inherited from IDisposable and IEnumerator must
        // all be specified as if they were members of this interface, in the correct v-table order.
        new bool MoveNext();
        new double Current { get; }                           // VBA sees the Current property as Current_1()
        new void Reset();
        /// <summary>
        /// Slots follow declaration order here, so new members belong after this one; reordering
        /// would shift the slots callers already bind to.
        /// </summary>
        IDoubleEnumerator GetEnumerator();                    // Needed by the VBA editor's code navigation.
	}


    [ComVisible(true)]
    [Guid("67C7E941-DB69-41A0-B325-1C76ADEFFC32")]
	[InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
	public interface IIntEnumerator : IEnumerator<int>
	{
        // Note: I have only specified here the members that need to be called from unmanaged code i.e.
        // ones from IEnumerator<int>. The members inherited from IDisposable and IEnumerator must
        // all be specified as if they were members of this interface, in the correct v-table order.
        new bool MoveNext();
        new int Current { get; }                        // VBA sees the Current property as Current_1()
        new void Reset();
        /// <summary>
        /// The same slot-order rule as the double enumerator applies here.
        /// </summary>
        IIntEnumerator GetEnumerator();                 // Needed by the VBA editor's code navigation.
	}


    [ComVisible( true )]
    [Guid( "0D76185B-4C07-4E0F-A647-4B7E99F7A2F3" )]
    [InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
    [ComEvent()]
    public interface IInteropEvents
    {
        void DotNetException( IDotNetCOMExceptionWrapper pException );
    }

}
