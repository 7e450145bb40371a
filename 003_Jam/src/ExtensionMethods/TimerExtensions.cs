/*
 * Restarts a System.Timers.Timer.
 */
using System.Timers;

#pragma warning disable CS1591  // missing XML comment

namespace Jam.ExtensionMethods {
    /// <summary>
    ///     http://stackoverflow.com/questions/2215572/how-to-restart-timer-in-c-sharp
    /// </summary>
    public static class TimerExtensions {
        #region Public Methods and Operators

        public static void Reset(this System.Timers.Timer pTimer) {
            // Stopping before starting makes the interval count again from zero, so the next
            // Elapsed comes a full interval after this call.
            pTimer.Stop();
            pTimer.Start();
        }

        #endregion
    }
}
