using System;

namespace Jam.Win32Wrapper
{
	/// <summary>
	/// Simplified window api wrapper class.
	/// </summary>
	[Obsolete("Use Window class instead. (24.02.2017)")]
	public static class WindowApi
	{
		/// <summary>
		/// Modifies the User Interface Privilege Isolation (UIPI) message filter for the window.
		/// Window message that are blocked by UIPI are not posted to the queue associated with the window or broadcast to the window.
		/// UIPI blocks a message when a message is received from a higher privileged process, but will permit the wm_copydata, message_dde_*, 
        /// and wm_user messages that are not sent through an asynchronous call.
		/// </summary>
		/// <param name="pWindowHandle">A handle to the window.</param>
		/// <param name="pMessage">The identifier of the Windows message to be added to or removed from the window message filter.</param>
		/// <param name="pAction">An action to be performed on the filter.</param>
		public static void ChangeWindowMessageFilter(IntPtr pWindowHandle, int pMessage, MessageFilter pAction)
		{
			// Each wrapper builds a short-lived Window around the handle and delegates to it.
			new Window(pWindowHandle).ChangeWindowMessageFilter(pMessage, pAction);
		}

		/// <summary>
		/// Returns the <paramref name="pWindowHandle"/> window process id.
		/// </summary>
		/// <param name="pWindowHandle">The window to get the process id for.</param>
		/// <returns>The process id of the process that created the window.</returns>
		public static int GetProcessId(IntPtr pWindowHandle)
		{
			// A fresh Window is made for every call; no state is kept between calls.
			return new Window(pWindowHandle).ProcessId;
		}

		/// <summary>
		/// Copies the text of the window with handle <paramref name="pWindowHandle"/> into a string.
		/// If the target window is owned by the current process, window text is only retrieved for
		/// capable - user created - windows. These include overlapped and pop-up windows, and controls
		/// such as buttons, check boxes, combo boxes, edit controls, list boxes, and static controls.
		/// Components of other controls, including the following, cannot be retrieved.
		///   - Where no parent or owner: items such as menu items.
		///   - Edit control in a combo box
		///   - Static controls that do not have captions.
		///   - List box items in a combo box.
		/// Also cannot be used on controls in another process.
		/// </summary>
		/// <param name="pWindowHandle">Handle to the window or control.</param>
		/// <returns>The text of the window or control.</returns>
		public static string GetWindowText(IntPtr pWindowHandle)
		{
			// Read through a new Window each time, so repeated calls read the current text again.
			return new Window(pWindowHandle).WindowText;
		}

		/// <summary>
		/// Determines whether a window is minimized (iconic).
		/// </summary>
		/// <param name="pWindowHandle">A handle to the window to be tested.</param>
		/// <returns>If the window is iconic, true is returned; otherwise, false is returned.</returns>
		public static bool IsIconic(IntPtr pWindowHandle)
		{
			// Minimized state is read at call time and can change right after it returns.
			return new Window(pWindowHandle).IsIconic;
		}

		/// <summary>
		/// Determines the visibility state of the window <paramref name="pWindowHandle"/>.
		/// </summary>
		/// <param name="pWindowHandle">A handle to the window to be tested.</param>
		/// <returns>If the specified window, its parent window, its parent's parent window, 
		/// and so forth, have the WS_VISIBLE style, the return value is true otherwise, false.</returns>
		public static bool IsWindowVisible(IntPtr pWindowHandle)
		{
			// True only if the window and all its ancestors are visible, so a hidden parent makes
			// this false.
			return new Window(pWindowHandle).IsVisible;
		}

		/// <summary>
		/// Brings the thread that created the window <paramref name="pWindowHandle"/> into the foreground 
		/// and activates the window. Keyboard input is directed to the window, and various visual cues 
		/// are changed for the user. The system assigns a slightly higher priority to the thread that 
		/// created the foreground window than it does to other threads.
		/// </summary>
		/// <param name="pWindowHandle">A handle to the window to be activated.</param>
		public static void SetForegroundWindow(IntPtr pWindowHandle)
		{
			// The system may refuse to move focus; nothing is returned to show whether it did.
			new Window(pWindowHandle).SetForegroundWindow();
        }

		/// <summary>
		/// Sets the show state of a window.
		/// </summary>
		/// <param name="pWindowHandle">A handle to the window.</param>
		/// <param name="pOption">Specifies how the window is to be shown.</param>
		public static void ShowWindow(IntPtr pWindowHandle, ShowWindowOption pOption)
		{
			// The option is forwarded unchanged; its effect depends on the Window implementation.
			new Window(pWindowHandle).ShowWindow(pOption);
		}
	}
}
