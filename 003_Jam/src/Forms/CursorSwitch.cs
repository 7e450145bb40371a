/*
 * Shows a wait cursor for as long as an instance lives, then puts back the cursor that was in
 * effect before it when Dispose is called. Each constructor first records the current cursor.
 * SetWaitCursor then takes one of three routes: a given control's Cursor property, the Win32
 * SetCursor call, or the application-wide wait flag together with Cursor.Current. ResetCursor
 * undoes the change along the matching route, using the cursor saved at construction.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Jam.Forms
{
    public class CursorSwitch : IDisposable
    {
        private static class NativeMethods
        {
            [DllImport("user32.dll")]
            internal static extern IntPtr SetCursor(IntPtr cursorType);
        }

        private readonly Control _control;
        private readonly Cursor _currentCursor;
        /// <summary>
        /// When true and no control is given, both setting and restoring go through the native
        /// SetCursor call rather than Application.UseWaitCursor.
        /// </summary>
        private readonly bool _useAPI;

        private bool _disposed;

        public CursorSwitch()
        {
            this._currentCursor = Cursor.Current;
            this.SetWaitCursor();
        }

        public CursorSwitch(bool pUseWinAPI)
        {
            this._useAPI = pUseWinAPI;
            this._currentCursor = Cursor.Current;
            this.SetWaitCursor();
        }

        /// <summary>
        /// A null control falls back to the same process-wide route as the parameterless
        /// constructor.
        /// </summary>
        public CursorSwitch(Control pControl)
        {
            if (pControl != null) {
                this._control = pControl;
                this._currentCursor = pControl.Cursor;
                this.SetWaitCursor();
                return;
            }

            this._currentCursor = Cursor.Current;
            this.SetWaitCursor();
        }
        
        // This destructor will run only if the Dispose method
        // does not get called.
        ~CursorSwitch() 
        {
            this.Dispose(false);
        }


        //Implement IDisposable.
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) 
        {
            // Check to see if Dispose has already been called.
            if (!this._disposed) {
                // The cursor is restored only on the explicit Dispose path, so a finalizer run
                // leaves the wait cursor in place, and a second Dispose does nothing.
                if (disposing) {
                    this.ResetCursor();
                }
            }
            this._disposed = true;        
      }

        private void ResetCursor()
        {
            if (this._currentCursor != null)
            {
                if (this._useAPI)
                {
                    NativeMethods.SetCursor(this._currentCursor.Handle);
                }
                else if (this._control != null)
                {
                    this._control.Cursor = this._currentCursor;
                }
                else
                {
                    Application.UseWaitCursor = false;
                    Cursor.Current = this._currentCursor;
                }
            }
            else
            {
                // With no saved cursor there is nothing to put back, so only the application-wide
                // wait flag is cleared.
                Application.UseWaitCursor = false;
            }
        }
        
        private void SetWaitCursor()
        {
            if (this._control != null)
            {
                this._control.Cursor = Cursors.WaitCursor;
            }
            else if (this._useAPI)
            {
                NativeMethods.SetCursor(Cursors.WaitCursor.Handle);
            }
            else
            {
                Application.UseWaitCursor = true;
                Cursor.Current = Cursors.WaitCursor;
            }
        }

    }
}
