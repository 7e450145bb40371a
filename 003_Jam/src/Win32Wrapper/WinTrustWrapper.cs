/*
 * Checks a file's embedded signature with WinVerifyTrust. VerifyEmbeddedSignature builds a Data
 * block describing the file, calls the native function, disposes Data, and maps the returned code
 * to true or false. Data and FileInfo are sequential-layout classes whose field order is the
 * memory layout the native call reads. The FileInfo copy lives in CoTaskMem owned by a
 * SafeUnmanagedMemoryHandle inside Data, so disposing Data frees it. The private enums supply the
 * numeric constants written into Data.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security.Permissions;

using Microsoft.Win32.SafeHandles;
using System.Security;

namespace Jam.Win32Wrapper
{
    [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId="Ignore"),
     SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId="Verify")]
    internal static class WinTrustWrapper
    {
        /// <summary>
        /// Action identifier handed to WinVerifyTrust on every call.
        /// </summary>
        private static readonly Guid cActionGenericVerifyV2 = new Guid("{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}");
        // compare to INVALID_HANDLE_VALUE found in <winbase.h> (uint)Minus1, ulong.MaxValue, (IntPtr) -1
        private static readonly IntPtr cInvalidHandleValue = new IntPtr(-1);

        [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId="fileHandle")]
        internal static bool VerifyEmbeddedSignature(string pFileName)
        {
            if (Environment.OSVersion.Version.Major < 6)
            {
                return true;
            }

            Data mData = new Data(pFileName);
            Result mResult;
            try
            {
                // The call is made under try so that Data, and with it the unmanaged FileInfo
                // copy, is disposed even if the native call throws.
                mResult = NativeMethods.WinVerifyTrust(cInvalidHandleValue, cActionGenericVerifyV2, mData);
            }
            finally
            {
                if (mData != null)
                {
                    mData.Dispose();
                }
            }
            // Success counts as valid, and so do the listed revocation and time-stamp outcomes.
            // Every other code, including NoSignature or a value not in Result, returns false.
            switch (mResult)
            {
                case Result.Success:
                case Result.CryptNoRevocationCheck:
                case Result.CryptRevocationOffline:
                case Result.CertificateTimeStamp:
                case Result.CertificateRevocationFailure:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The native return value is read directly as this enum. The switch compares only against
        /// these names, and unlisted values still reach its default branch.
        /// </summary>
        private enum Result : uint
        {
            Success = (uint)0,
            ProviderUnknown = unchecked((uint)0x800b0001),
            ActionUnknown = unchecked((uint)0x800b0002),
            SubjectFormUnknown = unchecked((uint)0x800b0003),
            SubjectNotTrusted = unchecked((uint)0x800b0004),
            NoSignature = unchecked((uint)0x800b0100),
            SubjectExplicitlyDistrusted = unchecked((uint)0x800b0111),
            BadDigest = unchecked((uint)0x80096010),
            SubjectCertExpired = unchecked((uint)0x800b0101),
            SubjectCertificateRevoked = unchecked((uint)0x0800b010),
            CryptNoRevocationCheck = unchecked((uint)0x80092012),
            CryptRevocationOffline = 0x80092013,
            CertificatePurpose = unchecked((uint)0x800b0106),
            CertificateRevoked = unchecked((uint)0x800b010c),
            CertificateRevocationFailure = unchecked((uint)0x800b010e),
            CertificateWrongUsage = unchecked((uint)0x800b0110),
            CertificateTimeStamp = unchecked((uint)0x80096005),
        }

        /// <summary>
        /// Bit flags combined with | and written into Data.m_ProvFlags. Data starts from
        /// RevocationCheckChainExcludeRoot and may add DisableMd2AndMd4.
        /// </summary>
        [Flags]
        private enum ProvFlags : uint
        {
            UseIe4Trust = 0x1,	
            NoIe4Chain = 0x2,
            NoPolicyUsage = 0x4,
            RevocationCheckNone = 0x10,
            RevocationCheckEndCert = 0x20,
            RevocationCheckChain = 0x40,
            RevocationCheckChainExcludeRoot = 0x80,
            Safer = 0x100,
            HashOnly = 0x200,
            UseDefaultOsVersionCheck = 0x400,
            LifetimeSigningFlag = 0x800,
            CacheOnlyUrlRetrieval = 0x1000,
            DisableMd2AndMd4 = 0x2000
        }

        /// <summary>
        /// Marshalled as a pointer to this field sequence. Adding, removing or reordering fields
        /// changes what the native side reads, and m_StructSize tells it how many bytes there are.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification="Use as Marshalled Structure for Interop.")]
        [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
        private sealed class Data : IDisposable
        {
            private int m_StructSize;
            private IntPtr m_PolicyCallbackData; // Extensibility Data
            private IntPtr m_SIPClientData; // Extensibility Data
            private UiChoice m_UIChoice;
            private RevocationChecks m_RevocationChecks;
            private UnionChoice m_UnionChoice;
            /// <summary>
            /// Owns the CoTaskMem block holding the marshalled FileInfo. m_UnionChoice = File marks
            /// it as file information for the native call.
            /// </summary>
            private SafeUnmanagedMemoryHandle m_FileInfo;
            private StateAction m_StateAction;
            private IntPtr m_StateData; // Extensibility Data
            [MarshalAs(UnmanagedType.LPWStr)]
            private string m_UrlReference = null; // Extensibility Data
            private ProvFlags m_ProvFlags;
            private UiContext m_UIContext;

            /// <summary>
            /// Fixes every field for a single file check with no UI, no stored state (Ignore) and
            /// no extensibility data. Only m_ProvFlags varies by OS version.
            /// </summary>
            public Data(string pFilePath)
            {
                this.m_StructSize = Marshal.SizeOf(typeof(Data));
                this.m_PolicyCallbackData = IntPtr.Zero;
                this.m_SIPClientData = IntPtr.Zero;
                this.m_UIChoice = UiChoice.None;
                this.m_RevocationChecks = RevocationChecks.None;
                this.m_UnionChoice = UnionChoice.File;
                this.m_StateAction = StateAction.Ignore;
                this.m_StateData = IntPtr.Zero;
                this.m_UrlReference = null;
                this.m_ProvFlags = ProvFlags.RevocationCheckChainExcludeRoot;
                this.m_UIContext = UiContext.Execute;
                // DisableMd2AndMd4 is added for versions above 6.1, or for exactly 6.1 with a
                // non-empty service-pack string. Example: 6.1 with "Service Pack 1" adds it, while
                // 6.1 with "" and 6.0 do not.
                if (Environment.OSVersion.Version.Major > 6 || (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor > 1) || (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 1 && !string.IsNullOrEmpty(Environment.OSVersion.ServicePack)))
                {
                    this.m_ProvFlags = this.m_ProvFlags | ProvFlags.DisableMd2AndMd4;
                }
                // Copies the managed FileInfo into freshly allocated memory. false is passed
                // because the block holds no previous structure to release.
                FileInfo mTmp = new FileInfo(pFilePath);
                IntPtr mTmpFileInfo = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(FileInfo)));
                Marshal.StructureToPtr(mTmp, mTmpFileInfo, false);
                this.m_FileInfo = new SafeUnmanagedMemoryHandle(mTmpFileInfo, true);
            }

            public bool IsDisposed
            {
                get { return this.m_Disposed; }
            }

            public void Dispose()
            {
                this.Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Releases the memory handle only on explicit disposal. On the finalizer path the
            /// SafeHandle is left to its own finalization. m_Disposed makes repeated calls do
            /// nothing.
            /// </summary>
            private void Dispose(bool pDisposing)
            {
                if (this.m_Disposed)
                {
                    return;
                }
                if (pDisposing)
                {
                    this.m_FileInfo.Close();
                }
                this.m_Disposed = true;
            }

            ~Data()
            {
                this.Dispose(false);
            }

            private bool m_Disposed = false;
        }

        /// <summary>
        /// Native file-information layout: its own size, the path, a file handle and a
        /// known-subject pointer. The handle and subject are left zero, so the path alone
        /// identifies the file.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification="Use as Marshalled Structure for Interop."),
         SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", MessageId="structSize")]
        [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
        private class FileInfo
        {
            private int m_StructSize;
            private string m_FilePath;
            private IntPtr m_FileHandle;
            private IntPtr m_KnownSubject;

            public FileInfo(string pFilePath)
            {
                this.m_StructSize = Marshal.SizeOf(typeof(FileInfo));
                this.m_FilePath = pFilePath;
                this.m_FileHandle = IntPtr.Zero;
                this.m_KnownSubject = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Owns one CoTaskMem pointer. Close or finalization calls ReleaseHandle once for a valid
        /// handle, and zero or -1 counts as invalid.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification="See https://connect.microsoft.com/VisualStudio/feedback/ViewFeedback.aspx?FeedbackID=291167 and http://msdn.microsoft.com/en-us/library/system.runtime.compilerservices.runtimehelpers.cleanupcode.aspx.")]
        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        private sealed class SafeUnmanagedMemoryHandle : SafeHandleZeroOrMinusOneIsInvalid
        {
            internal SafeUnmanagedMemoryHandle() : base(true)
            {
            }

            internal SafeUnmanagedMemoryHandle(IntPtr pPreexistingHandle, bool pOwnsHandle) : base(pOwnsHandle)
            {
                this.SetHandle(pPreexistingHandle);
            }

            /// <summary>
            /// Frees the block and zeroes the field. Returns false only when there was nothing to
            /// free.
            /// </summary>
            protected override bool ReleaseHandle()
            {
                if (this.handle != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(this.handle);
                    this.handle = IntPtr.Zero;
                    return true;
                }
                return false;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1060:MoveP/InvokeDeclarationsFromSourceFileNameToNativeMethodClass", Justification="Design Decission."),
         SuppressMessage("Microsoft.Interoperability", "CA1401:PInvokesShouldNotBeVisible", Justification="Design Decission.")]
        private static class NativeMethods
        {
            [SuppressMessage("Microsoft.Interoperability", "CA1404:CallGetLastErrorImmediatelyAfterPInvoke", Justification="Is not needed, because we cannot get any Information if it's failing (as any Method-Information is lost) -> Debug-Statement which prints LastError not possible.")]
            [DllImport("wintrust.dll", EntryPoint = "WinVerifyTrust", CharSet = CharSet.Unicode, ExactSpelling = true)]
            internal static extern Result WinVerifyTrust([In] IntPtr pCallerWindowsHandle, [In, MarshalAs(UnmanagedType.LPStruct)] Guid pActionGuid, [In] Data pData);
        }

        /// <summary>
        /// These values, like the other enums below, are written as uint into Data, so each numeric
        /// value must stay as defined.
        /// </summary>
        private enum RevocationChecks : uint
        {
            None = (uint)0,
            WholeChain = 1
        }

        /// <summary>
        /// Data uses Ignore, so the single WinVerifyTrust call keeps no state and is not followed
        /// by a Close call.
        /// </summary>
        private enum StateAction : uint
        {
            Ignore = 0,
            Verify = 1,
            Close = 2,
            AutoCache = 3,
            AutoCacheFlush = 4
        }

        private enum UiChoice : uint
        {
            All = 1,
            None = 2,
            NoBad = 3,
            NoGood = 4
        }

        private enum UiContext : uint
        {
            Execute = 0,
            Install = 1
        }

        /// <summary>
        /// The values after File continue by one each: Catalog is 2 and Certificate is 5.
        /// </summary>
        private enum UnionChoice : uint
        {
            File = 1,
            Catalog,
            Blob,
            Signer,
            Certificate
        }
    }
}
