/*
 * Lets a parameterless delegate be posted or sent to a SynchronizationContext by wrapping it in a
 * lambda that discards the state argument, which is passed as null.
 */
using System.Threading;

namespace Jam.ExtensionMethods {
    public static class SynchronizationContextExtensions {
        #region Delegates

        public delegate void SendOrPostCallback();

        #endregion

        #region Public Methods and Operators

        public static void Post(this SynchronizationContext pSyncContext, SendOrPostCallback pDelegate) {
            pSyncContext.Post(e => pDelegate(), null);
        }

        public static void Send(this SynchronizationContext pSyncContext, SendOrPostCallback pDelegate) {
            pSyncContext.Send(e => pDelegate(), null);
        }

        #endregion
    }
}
