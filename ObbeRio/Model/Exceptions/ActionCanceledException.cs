/*
 * HsmException subtype for a canceled action, so catching HsmException also catches it; the
 * constructors pass straight to the base.
 */
using System;

namespace ObbeRio.Model.Exceptions
{
    public class ActionCanceledException : HsmException
    {
        public ActionCanceledException() : base()
        {

        }

        public ActionCanceledException(string message) : base(message)
        {

        }

        public ActionCanceledException(string message, Exception innerException) : base( message, innerException )
        {

        }
    }
}
