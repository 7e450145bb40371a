/*
 * Get-or-create for an ObjectCache using double-checked locking under a single lock shared by
 * every cache and key.
 */
namespace Jam.ExtensionMethods
{
    using System;
    using System.Runtime.Caching;
    using System.Threading;

    public static class ObjectCacheExtensions
    {
        /// <summary>
        /// The lock is static, so writers on different caches or keys still wait for one another.
        /// </summary>
        private static readonly ReaderWriterLockSlim LockSlim = new ReaderWriterLockSlim();

        public static object AddOrGetExisting(this ObjectCache pObjectCache,
                                              string pKey,
                                              Func<string, object> pValueFactory,
                                              DateTimeOffset pAbsoluteExpirationTime,
                                              string pRegionName = null)
        {
            // On the fast path, concurrent readers return a cached hit without blocking each
            // other.
            LockSlim.EnterReadLock();
            try
            {
                object value = pObjectCache.Get(pKey);
                if (value != null)
                    return value;
            }
            finally
            {
                LockSlim.ExitReadLock();
            }

            LockSlim.EnterWriteLock();
            try
            {
                // Checked again because another thread may have added the value between the read
                // lock being released and the write lock being taken.
                object value = pObjectCache.Get(pKey);
                if (value != null)
                    return value;

                // The factory runs while the write lock is held, so it cannot call this method
                // again on the same thread without the lock throwing.
                value = pValueFactory(pKey);

                pObjectCache.Add(pKey, value, pAbsoluteExpirationTime, pRegionName);
                return value;
            }
            finally
            {
                LockSlim.ExitWriteLock();
            }
        }
    }
}
