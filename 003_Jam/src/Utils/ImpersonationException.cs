/*
 * Carries impersonation failures. The parameterless constructor builds its message from the last
 * Win32 error code and also stores that code in ErrorCode.
 */
using System;
using System.Security.Policy;
using System.Security.Principal;
using Jam.Utils;
using Jam.Logging;
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace Jam.Utils
{
    [Serializable()]
    public class ImpersonationException : System.Exception
    {
        public ImpersonationException(string pMessage, System.Exception pInnerException) 
            :base(pMessage, pInnerException)
        {
        }

        public ImpersonationException(string pMessage)
            :base(pMessage) 
        {
        }

        /// <summary>
        /// The chained constructor runs first, reading the last Win32 error to build the message.
        /// The body then reads the error code again to fill ErrorCode.
        /// </summary>
        public ImpersonationException()
            :this(ImpersonationAPI.GetErrorMessage(System.Runtime.InteropServices.Marshal.GetLastWin32Error()))
        {
            this.ErrorCode = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
        }

        protected ImpersonationException(SerializationInfo pInfo, StreamingContext pContext)
            : base(pInfo, pContext)
        {
        }
        
        /// <summary>
        /// This value is set only by the parameterless constructor, so the other constructors leave
        /// it at 0.
        /// </summary>
        private int fieldErrorCode;
        public int ErrorCode
        {
            get
            {
                return this.fieldErrorCode;
            }

            set
            {
                this.fieldErrorCode = value;
            }
        }

        /// <summary>
        /// Only the base exception data is serialized, so ErrorCode is not written and reads as 0
        /// after deserialization.
        /// </summary>
        [System.Security.SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }
}
