/*
 * HsmException subtype for a system that is offline; catching HsmException also catches it, and
 * the constructors pass straight to the base.
 */
using System;

namespace ObbeRio.Model.Exceptions
{
    public class SystemOfflineException : HsmException
    {
        public SystemOfflineException() : base()
        {

        }

        public SystemOfflineException(string message) : base(message)
        {

        }

        public SystemOfflineException(string message, Exception innerException) : base(message, innerException)
        {

        }
    }
}
