using System;
using System.Collections.Generic;

namespace IQToolCore.IQComm
{
    /// <summary>
    /// Exception for IQComm application exception handling
    /// </summary>
    [Serializable]
    public class IQCommAppException : Exception
    {
        /// <summary>
        /// Defines the error codes of application layer
        /// </summary>
        public enum ErrorCode
        {
            /// <summary>
            /// IQ Gadget is not supported or Version out of range .
            /// </summary>
            GadgetIsNotSupported,
            /// <summary>
            /// IQ Gadget is not supported this application.
            /// </summary>
            AppNotSupportedByGadget,
            /// <summary>
            /// Handshake is not supported.
            /// </summary>
            HandshakeNotSupported
        };

        /// <summary>
        /// Lets handlers branch on the cause without parsing the message text.
        /// </summary>
        public ErrorCode ErrCode;

        /// <summary>
        /// Initializes a new instance of the <see cref="IQCommAppException" /> class.
        /// </summary>
        /// <param name="errorCode">The error code</param>
        public IQCommAppException(ErrorCode errorCode)
            : base(ErrorMessages[errorCode])
        {
            // The message came from ErrorMessages in the base call. A new ErrorCode needs an entry
            // there, or constructing the exception with it throws KeyNotFoundException.
            ErrCode = errorCode;
        }

        /// <summary>
        /// Dictionary to get error description of error code.
        /// </summary>
        public static Dictionary<ErrorCode, string> ErrorMessages = new Dictionary<ErrorCode, string>
                                                                        {
                                                                            {ErrorCode.GadgetIsNotSupported, "Gadget is not supported."},
                                                                            {ErrorCode.AppNotSupportedByGadget, "Gadget does not support this application."},
                                                                            {ErrorCode.HandshakeNotSupported, "Gadget does not support handshake."}
                                                                        };
    }

}
