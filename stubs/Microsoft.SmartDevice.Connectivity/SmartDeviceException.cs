// Part of the stand-in for the phone vendor's connectivity API (see Connectivity.cs).
using System;

namespace Microsoft.SmartDevice.Connectivity
{
    /// <summary>
    /// A failed device operation, with the error code that ExceptionProcessing maps to a message.
    /// </summary>
    public class SmartDeviceException : Exception
    {
        public SmartDeviceException(string message, int errorCode)
            : base(message)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; private set; }
    }
}
