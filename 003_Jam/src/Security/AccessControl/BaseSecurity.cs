/*
 * Wraps a native object's security descriptor so that rule edits made in memory can be written
 * back through a handle that gains write rights only when they are needed. A subclass builds the
 * base NativeObjectSecurity from a handle, typically one duplicated by GetReadHandle with
 * ReadControl only, and callers then add, set or remove rules through the public pass-throughs.
 * AcceptChanges collects the changed sections, reopens the handle with the extra rights those
 * sections need via restoreRight, persists just those sections and clears the change flags.
 * _handle and _right change together, since _right records the rights requested for the current
 * _handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Jam.Security.AccessControl
{

    #region  BaseSecurity
    public abstract class BaseSecurity : NativeObjectSecurity, IDisposable
    {
        #region private Fields
        /// <summary>
        /// Handle used for persisting; restoreRight may replace it with a duplicate that carries
        /// more rights, and Dispose closes it.
        /// </summary>
        private GenericSafeHandle _handle;

        /// <summary>
        /// Private variable backing the IsDisposed Property.
        /// </summary>
        private bool _isDisposed;

        /// <summary>
        /// Rights assumed for _handle. It starts at ReadControl, matching what GetReadHandle
        /// requests, and only grows as restoreRight adds write rights.
        /// </summary>
        private StandardAccessRights _right = StandardAccessRights.ReadControl;

        #endregion

        #region Constructors
        protected BaseSecurity(bool pIsContainer, ResourceType pResourceType, GenericSafeHandle pHandle, AccessControlSections pIncludeSections) :
            base(pIsContainer, pResourceType, pHandle, pIncludeSections)
        {
            // The same handle the base class read the descriptor from is kept for writing it back
            // later.
            _handle = pHandle;
        }
        #endregion

        #region Destructors
        ~BaseSecurity()
        {
            // Passes false, so only the disposed flag is set and _handle is not touched here.
            Dispose(false);
        }
        #endregion

        #region  Public Properties
        public bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }

            private set
            {
                _isDisposed = value;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Builds a flag set from the base class's modified flags, starting from no sections; if
        /// only access rules changed, the result is just Access.
        /// </summary>
        private AccessControlSections getModified()
        {
            AccessControlSections sections = 0;

            if (OwnerModified)
            {
                sections |= AccessControlSections.Owner;
            }

            if (GroupModified)
            {
                sections |= AccessControlSections.Group;
            }

            if (AccessRulesModified)
            {
                sections |= AccessControlSections.Access;
            }

            if (AuditRulesModified)
            {
                sections |= AccessControlSections.Audit;
            }

            return sections;
        }

        /// <summary>
        /// Clears every modified flag so the next AcceptChanges writes only what changes
        /// afterwards.
        /// </summary>
        private void modified()
        {
            OwnerModified = false;
            GroupModified = false;
            AccessRulesModified = false;
            AuditRulesModified = false;
        }
        #endregion

        #region  Public Methods
        /// <summary>
        /// Writes back only the sections edited since the last successful call, under the object's
        /// write lock.
        /// </summary>
        public void AcceptChanges()
        {
            WriteLock();

            try
            {
                var modifiedSections = getModified();

                // With nothing changed, no handle is reopened and nothing is persisted.
                if (modifiedSections != AccessControlSections.None)
                {
                    // Must run before Persist, because Persist writes through _handle and that
                    // handle needs the write rights for the changed sections.
                    restoreRight(modifiedSections);
                    Persist(_handle, modifiedSections);
                    // Reached only if Persist returned, so a thrown write leaves the flags set and
                    // a later call writes the same sections again.
                    modified();
                }
            }
            finally
            {
                WriteUnlock();
            }
        }

        /// <summary>
        /// The base rule-editing methods are protected in CommonObjectSecurity; these new public
        /// methods expose them and change only the in-memory descriptor until AcceptChanges.
        /// </summary>
        public new void AddAccessRule(AccessRule pAccessRule)
        {
            base.AddAccessRule(pAccessRule);
        }

        public new void AddAuditRule(AuditRule pAuditRule)
        {
            base.AddAuditRule(pAuditRule);
        }

        /// <summary>
        /// Disposes the handle and suppresses the finalizer, so the false path never runs after
        /// this call.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public new bool RemoveAccessRule(AccessRule pAccessRule)
        {
            return base.RemoveAccessRule(pAccessRule);
        }

        public new void RemoveAccessRuleAll(AccessRule pAccessRule)
        {
            base.RemoveAccessRuleAll(pAccessRule);
        }

        public new void RemoveAccessRuleSpecific(AccessRule pAccessRule)
        {
            base.RemoveAccessRuleSpecific(pAccessRule);
        }

        public new bool RemoveAuditRule(AuditRule pAuditRule)
        {
            return base.RemoveAuditRule(pAuditRule);
        }

        public new void RemoveAuditRuleAll(AuditRule pAuditRule)
        {
            base.RemoveAuditRuleAll(pAuditRule);
        }

        public new void RemoveAuditRuleSpecific(AuditRule pAuditRule)
        {
            base.RemoveAuditRuleSpecific(pAuditRule);
        }

        public new void ResetAccessRule(AccessRule pAccessRule)
        {
            base.ResetAccessRule(pAccessRule);
        }

        public new void SetAccessRule(AccessRule pAccessRule)
        {
            base.SetAccessRule(pAccessRule);
        }

        public new void SetAuditRule(AuditRule pAuditRule)
        {
            base.SetAuditRule(pAuditRule);
        }

        #endregion

        #region Helpers
        /// <summary>
        /// Duplicates the caller's handle with ReadControl only and has it closed through
        /// NativeMethods.CloseHandleCallback; the caller keeps ownership of pHandle.
        /// </summary>
        protected static GenericSafeHandle GetReadHandle(IntPtr pHandle)
        {
            return GetReadHandle(pHandle, new ReleaseHandleCallback(NativeMethods.CloseHandleCallback));
        }

        protected static GenericSafeHandle GetReadHandle(IntPtr pHandle, ReleaseHandleCallback pReleaseCallback)
        {
            // The duplicate, not the caller's handle, is wrapped and passed to the release
            // callback.
            return new GenericSafeHandle(ReOpenHandle(pHandle, (int)StandardAccessRights.ReadControl), pReleaseCallback);
        }
        #endregion


        #region Dispose Pattern Implementation

        #region Helpers
        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="pDisposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool pDisposing)
        {
            // Repeated calls do nothing after the first.
            if (IsDisposed)
            {
                return;
            }

            // Only an explicit Dispose closes the handle; the finalizer path leaves it alone.
            if (pDisposing && _handle != null)
            {
                _handle.Close();
                _handle = null;
            }

            IsDisposed = true;
        }

        /// <summary>
        /// Duplicates the handle with the given access rights.
        /// </summary>
        /// <exception cref="System.ComponentModel.Win32Exception"></exception>
        private static IntPtr ReOpenHandle(IntPtr pHandle, int pRightsMask)
        {
            IntPtr newHandle;

            // Duplicates within the current process, requesting exactly pRightsMask, with a
            // non-inheritable result and no options.
            if (NativeMethods.DuplicateHandle(NativeMethods.GetCurrentProcess(), pHandle,
                NativeMethods.GetCurrentProcess(), out newHandle, pRightsMask, 0, 0) != false)
            {
                return newHandle;
            }

            // The Win32 error code from the failed duplication is carried in the exception.
            throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
        }
        /// <summary>
        /// Duplicates the handle with the given access rights.
        /// </summary>
        /// <exception cref="System.ComponentModel.Win32Exception"></exception>
        private static IntPtr ReOpenHandle(SafeHandle pHandle, int pRightsMask)
        {
            IntPtr newHandle;

            // Same duplication as the IntPtr overload, taking the handle from a SafeHandle.
            if (NativeMethods.DuplicateHandle(NativeMethods.GetCurrentProcess(), pHandle,
                NativeMethods.GetCurrentProcess(), out newHandle, pRightsMask, 0, 0) != false)
            {
                return newHandle;
            }

            throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
        }

        /// <summary>
        /// Works out the rights each changed section needs and, if _right lacks any, reopens
        /// _handle with the union. For example, with _right at ReadControl and Access plus Audit
        /// changed, the result is ReadControl | WriteDac | AccessSystemSecurity.
        /// </summary>
        private void restoreRight(AccessControlSections pModifySections)
        {
            StandardAccessRights changedRights = _right;
            bool needSetRight = false;

            if (pModifySections.HasFlag(AccessControlSections.Access))
            {
                if (!_right.HasFlag(StandardAccessRights.WriteDac))
                {
                    changedRights |= StandardAccessRights.WriteDac;
                    needSetRight = true;
                }
            }

            // Both owner and group changes are covered by WriteOwner.
            if (pModifySections.HasFlag(AccessControlSections.Owner) || pModifySections.HasFlag(AccessControlSections.Group))
            {
                if (!_right.HasFlag(StandardAccessRights.WriteOwner))
                {
                    changedRights |= StandardAccessRights.WriteOwner;
                    needSetRight = true;
                }
            }

            // Audit rules (the SACL) need AccessSystemSecurity.
            if (pModifySections.HasFlag(AccessControlSections.Audit))
            {
                if ((_right & StandardAccessRights.AccessSystemSecurity) == 0)
                {
                    changedRights |= StandardAccessRights.AccessSystemSecurity;
                    needSetRight = true;
                }
            }

            // If the current handle already has every needed right, it is kept as is.
            if (!needSetRight)
            {
                return;
            }

            // The duplicate is taken from the current _handle, so the rights already granted are
            // requested again together with the new ones.
            IntPtr handle = ReOpenHandle(_handle, (int)changedRights);

            // The previous handle is passed to the new wrapper's constructor along with the
            // duplicate.
            _handle = new GenericSafeHandle(handle, _handle);

            // Updated only after a successful reopen, so a thrown Win32Exception leaves _right and
            // _handle unchanged.
            _right = changedRights;
        }

        #endregion

        #endregion
    }

    /// <summary>
    /// Access rule whose mask is a DesktopAccessRights value; it is built as non-inherited with no
    /// inheritance or propagation flags.
    /// </summary>
    public sealed class DesktopAccessRule : AccessRule
    {
        public DesktopAccessRule(IdentityReference pIdentityReference, DesktopAccessRights pAccessRights, AccessControlType pType) :
            base(pIdentityReference, (int)pAccessRights, false, InheritanceFlags.None, PropagationFlags.None, pType)
        { }

        /// <summary>
        /// Resolves the identity from domain and account names as an NTAccount.
        /// </summary>
        public DesktopAccessRule(string pDomainName, string pAccountName, DesktopAccessRights pAccessRights, AccessControlType pType) :
            this(new NTAccount(pDomainName, pAccountName), pAccessRights, pType)
        { }

        #region  Public Properties
        public DesktopAccessRights DesktopAccessRights
        {
            get
            {
                // Casts the stored integer mask back to the enum, which gives the rights passed to
                // the constructor.
                return (DesktopAccessRights)AccessMask;
            }
        }
        #endregion
    }

    /// <summary>
    /// Audit counterpart of DesktopAccessRule, using the same non-inherited settings and mask round
    /// trip.
    /// </summary>
    public sealed class DesktopAuditRule : AuditRule
    {
        #region Constructors
        public DesktopAuditRule(IdentityReference pIdentityReference, DesktopAccessRights pAccessRights, AuditFlags pType) :
            base(pIdentityReference, (int)pAccessRights, false, InheritanceFlags.None, PropagationFlags.None, pType)
        { }

        public DesktopAuditRule(string pDomainName, string pAccountName, DesktopAccessRights pAccessRights, AuditFlags pType) :
            this(new NTAccount(pDomainName, pAccountName), pAccessRights, pType)
        { }
        #endregion

        #region  Public Properties
        public DesktopAccessRights DesktopAccessRights
        {
            get
            {
                return (DesktopAccessRights)AccessMask;
            }
        }
        #endregion
    }

    #endregion
}
