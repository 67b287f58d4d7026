// Stands in for FEIG's FEDM.Core SDK and a USB reader: the error that a call to a reader which is not connected throws.
using System;

namespace FEDM.Core
{
    public class FeException : Exception
    {
        internal FeException(int errorCode) : base(Core.ErrorCode.GetErrorText(errorCode))
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; }

        public string StatusText
        {
            get { return Message; }
        }
    }

    public static class ErrorCode
    {
        internal const int NotConnected = -1;

        public static string GetErrorText(int errorCode)
        {
            return errorCode == NotConnected ? "The reader is not connected" : "Unknown error " + errorCode;
        }
    }
}
