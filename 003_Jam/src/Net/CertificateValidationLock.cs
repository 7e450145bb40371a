using System;
using System.Net;
using System.Net.Security;

namespace Jam.Net
{
    /// <summary>
    /// Sets ServicePointManager.ServerCertificateValidationCallback for the lifetime of the lock and
    /// restores the callback that was set before on Dispose.
    /// </summary>
    public sealed class CertificateValidationLock : IDisposable
    {
        /// <summary>
        /// The callback that was set before this lock, possibly null; Dispose puts it back.
        /// </summary>
        private readonly RemoteCertificateValidationCallback _previousCallback;
        private bool _disposed;

        public CertificateValidationLock(RemoteCertificateValidationCallback pCallback)
        {
            _previousCallback = ServicePointManager.ServerCertificateValidationCallback;
            // The callback is process-wide, so every connection checked while the lock lives uses
            // it. Nested locks must be disposed in reverse order, or an older callback comes back
            // too early.
            ServicePointManager.ServerCertificateValidationCallback = pCallback;
        }

        public void Dispose()
        {
            // A second Dispose does nothing, so a later lock's callback is not overwritten.
            if (_disposed)
                return;

            ServicePointManager.ServerCertificateValidationCallback = _previousCallback;
            _disposed = true;
        }
    }
}
