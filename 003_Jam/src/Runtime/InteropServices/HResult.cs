/*
 * Wraps a raw 32-bit HRESULT. It converts implicitly to and from uint and from SystemErrorCode,
 * and exposes named instances that the static constructor builds once. Each conversion creates a
 * new instance, so equality compares the stored value, not references. The only == overload takes
 * an int on the left, so it matches signed HRESULT integers against the unsigned value stored
 * here.
 */
using System;
using Jam.Win32Wrapper;

namespace Jam.Runtime.InteropServices
{
    public sealed class HResult : IEquatable<HResult>
    {
        private readonly uint mHResult;

        private static readonly HResult sAccessDenied;

        private static readonly HResult sAdsBadPathname;

        private static readonly HResult sClassNotRegistered;

        private static readonly HResult sFail;

        private static readonly HResult sSecurityBufferTooSmall;

        private static readonly HResult sSecurityMessageAltered;

        private static readonly HResult sServiceDisabled;

        private static readonly HResult sSharingViolation;

        private static readonly HResult sRpcDisconnected;

        private static readonly HResult sRpcServerUnavailable;

        private static readonly HResult sWorkspaceManagerDefaultAuthIPAddress;

        private static readonly HResult sWorkspaceManagerDestinationUnreachable;

        private static readonly HResult sWorkspaceManagerNetworkTimeout;

        public static HResult AccessDenied => sAccessDenied;

        public static HResult AdsBadPathname => sAdsBadPathname;

        public static HResult ClassNotRegistered => sClassNotRegistered;

        public static HResult Fail => sFail;

        public static HResult SecurityBufferTooSmall => sSecurityBufferTooSmall;

        public static HResult SecurityMessageAltered => sSecurityMessageAltered;

        public static HResult ServiceDisabled => sServiceDisabled;

        public static HResult SharingViolation => sSharingViolation;

        public static HResult RpcDisconnected => sRpcDisconnected;

        public static HResult RpcServerUnavailable => sRpcServerUnavailable;

        public static HResult WorkspaceManagerDefaultAuthIPAddress => sWorkspaceManagerDefaultAuthIPAddress;

        public static HResult WorkspaceManagerDestinationUnreachable => sWorkspaceManagerDestinationUnreachable;

        public static HResult WorkspaceManagerNetworkTimeout => sWorkspaceManagerNetworkTimeout;

        private HResult(uint pValue)
        {
            mHResult = pValue;
        }

        private HResult(SystemErrorCode pSystemErrorCode)
        {
            // & binds tighter than |, so this keeps the low 16 bits of the code, sets facility 7
            // in bits 16 and up, and sets severity bit 31. A code of 2 gives 2 | 0x70000 |
            // 0x80000000 = 0x80070002. A code of 0 also gets the high bits, giving 0x80070000.
            mHResult = (uint) pSystemErrorCode & 0xFFFF | 0x70000u | unchecked((uint) -2147483648);
        }

        public static implicit operator HResult(uint pValue) => new (pValue);

        /// <summary>
        /// Converting a null HResult to uint throws NullReferenceException.
        /// </summary>
        public static implicit operator uint(HResult pValue) => pValue.mHResult;

        public static implicit operator HResult(SystemErrorCode pSystemErrorCode) => new (pSystemErrorCode);

        public bool Equals(HResult pOther)
        {
            if (pOther is null)
            {
                return false;
            }

            if (ReferenceEquals(this, pOther))
            {
                return true;
            }

            return mHResult == pOther.mHResult;
        }

        public override bool Equals(object pObject)
        {
            if (pObject is null)
            {
                return false;
            }

            if (ReferenceEquals(this, pObject))
            {
                return true;
            }

            // The type check keeps the cast below from throwing when the object is something else,
            // such as a boxed uint.
            if (pObject.GetType() != GetType())
            {
                return false;
            }

            return Equals((HResult) pObject);
        }

        /// <summary>
        /// Reinterprets the bits as int, so equal values give equal hashes, which keeps this
        /// consistent with Equals.
        /// </summary>
        public override int GetHashCode() => (int) mHResult;

        public static bool operator ==(int pLeft, HResult pRight)
        {
            if (pRight is null)
            {
                return false;
            }

            // The unsigned value is reinterpreted as signed before comparing, so 0x80000000 stored
            // here equals an int of -2147483648.
            return pLeft == (int) pRight.mHResult;
        }

        public static bool operator !=(int pLeft, HResult pRight) => !(pLeft == pRight);

        /// <summary>
        /// Runs once, before the first use of any static member. Some entries go through the
        /// SystemErrorCode conversion and others are raw values stored as given through the uint
        /// conversion.
        /// </summary>
        static HResult()
        {
            sAccessDenied = (HResult) SystemErrorCode.AccessDenied;
            sSecurityMessageAltered = 2148074255u;
            sRpcServerUnavailable = (HResult) SystemErrorCode.RpcServerUnavailable;
            sRpcDisconnected = 2147549448u;
            sServiceDisabled = (HResult) SystemErrorCode.ServiceDisabled;
            sSharingViolation = (HResult) SystemErrorCode.SharingViolation;
            sSecurityBufferTooSmall = 2148074273u;
            sClassNotRegistered = 2147746132u;
            sFail = 2147500037u;
            sWorkspaceManagerDestinationUnreachable = 2150858770u;
            sWorkspaceManagerDefaultAuthIPAddress = 2150859195u;
            sAdsBadPathname = 2147504128u;
            sWorkspaceManagerNetworkTimeout = 2150859046u;
        }
    }
}
