/*
 * Wraps a numeric Win32 system error code in an immutable reference type that converts implicitly
 * to and from UInt32, so native return values can be assigned directly and compared with named
 * codes such as AccessDenied. Equality and hashing both go through the stored value, and the
 * int-first operators let a raw number be compared with an instance.
 */
using System;

namespace Jam.Win32Wrapper {
    public sealed class SystemErrorCode : IEquatable<SystemErrorCode> {
        #region // static interface

        /// <summary>
        /// Each cached instance is built through the implicit UInt32 conversion below, with the int
        /// literals converted to UInt32 as constants; every property read returns the same
        /// instance.
        /// </summary>
        private static readonly SystemErrorCode s_Success = 0;
        private static readonly SystemErrorCode s_InvalidFunction = 1;
        private static readonly SystemErrorCode s_AccessDenied = 5;
        private static readonly SystemErrorCode s_BadNetPath = 53;
        private static readonly SystemErrorCode s_IOPending = 997;
        private static readonly SystemErrorCode s_Cancelled = 1223;
        private static readonly SystemErrorCode s_LogonFailure = 1326;
        private static readonly SystemErrorCode s_NotAuthenticated = 1244;
        private static readonly SystemErrorCode s_NoLogonServers = 1311;
        private static readonly SystemErrorCode s_RpcServerUnavailable = 1722;
        private static readonly SystemErrorCode s_ServiceDisabled = 1058;
        private static readonly SystemErrorCode s_ServiceDoesNotExist = 1060;
        private static readonly SystemErrorCode s_SharingViolation = 32;

        #region // Properties

        public static SystemErrorCode Success => s_Success;

        public static SystemErrorCode InvalidFunction => s_InvalidFunction;

        public static SystemErrorCode AccessDenied => s_AccessDenied;

        public static SystemErrorCode BadNetPath => s_BadNetPath;

        public static SystemErrorCode IOPending => s_IOPending;

        public static SystemErrorCode Cancelled => s_Cancelled;

        public static SystemErrorCode LogonFailure => s_LogonFailure;

        public static SystemErrorCode NotAuthenticated => s_NotAuthenticated;

        public static SystemErrorCode NoLogonServers => s_NoLogonServers;

        public static SystemErrorCode RpcServerUnavailable => s_RpcServerUnavailable;

        public static SystemErrorCode ServiceDisabled => s_ServiceDisabled;

        public static SystemErrorCode ServiceDoesNotExist => s_ServiceDoesNotExist;

        public static SystemErrorCode SharingViolation => s_SharingViolation;

        #endregion

        #region // Implicit conversion

        /// <summary>
        /// A new instance is created on every conversion, so a converted value is never the same
        /// reference as a cached property; use Equals, not reference identity, to compare codes.
        /// </summary>
        public static implicit operator SystemErrorCode(UInt32 pValue) {
            return new SystemErrorCode(pValue);
        }

        /// <summary>
        /// The field is read without a null check, so converting a null reference throws
        /// NullReferenceException.
        /// </summary>
        public static implicit operator UInt32(SystemErrorCode pValue) {
            return pValue.m_Value;
        }

        #endregion

        #endregion

        #region // Equals

        /// <summary>Compairing SystemErrorCode with SystemErrorCode</summary>
        public bool Equals(SystemErrorCode pOther) {
            if(pOther == null) return false;
            if(ReferenceEquals(this, pOther)) return true;

            return m_Value == pOther.m_Value;
        }

        /// <summary>Compairing SystemErrorCode with object</summary>
        public override bool Equals(object pObject) {
            if(pObject == null) return false;

            if(ReferenceEquals(this, pObject)) return true;
            if(pObject.GetType() != GetType()) return false;

            return Equals((SystemErrorCode)pObject);
        }

        #endregion

        #region // GetHashCode

        public override int GetHashCode() {
            // The cast keeps equal values hashing equally; codes above Int32.MaxValue wrap to
            // negative hashes, e.g. 0x80004005 gives -2147467259.
            return (int)m_Value;
        }

        #endregion

        #region // equal

        /// <summary>
        /// Only an int on the left is defined, e.g. 5 == SystemErrorCode.AccessDenied is true; the
        /// stored value is cast to int as in GetHashCode, and a null right side yields false, so !=
        /// yields true.
        /// </summary>
        public static bool operator==(int pLeft, SystemErrorCode pRight) {
            if(pRight == null) return false;

            return (pLeft == (int)pRight.m_Value);
        }

        public static bool operator !=(int pLeft, SystemErrorCode pRight) {
            return !(pLeft == pRight);
        }

        #endregion

        #region // Member

        private readonly UInt32 m_Value;

        private SystemErrorCode(UInt32 pValue) {
            m_Value = pValue;
        }

        #endregion
    }
}
