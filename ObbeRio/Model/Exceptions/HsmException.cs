/*
 * Base for ActionCanceledException and SystemOfflineException; its three constructors mirror those
 * of Exception.
 */
using System;

namespace ObbeRio.Model.Exceptions
{
    public class HsmException : Exception
    {
        public HsmException() : base()
        {

        }

        public HsmException(string message) : base(message)
        {

        }

        public HsmException(string message, Exception innerException) : base(message, innerException)
        {

        }
    }
}
