using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Windows.Markup;


namespace Jam.Interop
{
    #region Supporting structures & enums

    /// <summary>Interface for all string enumerators</summary>
    [ComVisible(true), Guid("2115E47A-DDAA-402C-903E-664E4ECC3D12"),
     InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IStringEnumerator : IEnumerator<string>
    {
        /// <summary>
        /// Redeclared with new so the IUnknown vtable exposes these members in this order;
        /// reordering changes the COM layout native callers bind to.
        /// </summary>
        new bool MoveNext();

        new string Current { get; }

        new void Reset();

        /// <summary>
        /// Lets a native host obtain a fresh enumerator from an existing one.
        /// </summary>
        IStringEnumerator GetEnumerator();
    }

    /// <summary>Just like the original enum (no docs needed), but with a COM-compatible GUID</summary>
    [ComVisible(true), Guid("0CE8A32A-C1C4-4B6C-8AB8-5F4BE6C7B543")]
    public enum ImageLayoutCOM
    {
        /// <summary>
        /// Values are sent across COM as integers, so each number must stay fixed; renumbering
        /// breaks existing native callers.
        /// </summary>
        None = 0,
        Tile = 1,
        Center = 2,
        Stretch = 3,
        Zoom = 4
    }

    /// <summary>Just like the original enum (no docs needed), but with a COM-compatible GUID</summary>
    [ComVisible(true), Guid("2FD631FE-089F-4610-9F81-93B97E4C9669")]
    public enum RightToLeftCOM
    {
        /// <summary>
        /// Values are sent across COM as integers and must stay fixed.
        /// </summary>
        No = 0,
        Yes = 1,
        Inherit = 2
    }

    #endregion
}
