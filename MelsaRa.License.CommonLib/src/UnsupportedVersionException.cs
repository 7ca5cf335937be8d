/*
 * Declares a serializable exception adding no state; constructors forward message and inner
 * exception unchanged to Exception.
 */
using System;

namespace MelsaRa.License.CommonLib
{
    [Serializable]
    public class UnsupportedVersionException : Exception
    {
        public UnsupportedVersionException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Leaves the message to Exception's default text.
        /// </summary>
        public UnsupportedVersionException() { }

        public UnsupportedVersionException(string message, Exception innerException) :
            base(message, innerException)
        { }
    }
}
