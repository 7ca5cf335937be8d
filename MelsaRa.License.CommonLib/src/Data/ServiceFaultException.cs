/*
 * Declares an exception adding no state; constructors pass message and inner exception unchanged
 * to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace MelsaRa.License.CommonLib.Data
{
    [DataContract]
    [Serializable]
    public class ServiceFaultException : Exception
    {
        public ServiceFaultException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// With no message given, Exception supplies its own default text.
        /// </summary>
        public ServiceFaultException() { }

        public ServiceFaultException(string message, Exception innerException) :
            base(message, innerException)
        { }
    }
}
