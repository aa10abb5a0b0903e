/*
 * Derives from Exception directly, not from HsmException, so a catch of HsmException does not
 * catch it; the constructors pass straight through.
 */
using System;

namespace ObbeRio.Model.Exceptions
{
    public class InvalidSessionException : Exception
    {
        public InvalidSessionException() : base()
        {

        }

        public InvalidSessionException(string message) : base(message)
        {

        }

        public InvalidSessionException(string message, Exception innerException) : base(message, innerException)
        {

        }
    }
}
