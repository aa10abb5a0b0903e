/*
 * Base event data that reports failure as state rather than by throwing: the message and exception
 * constructors set IsFaulted, while the parameterless one leaves a success result.
 */
using System;

namespace ObbeRio.Model.EventArguments
{
    public class HsmEventArgs : EventArgs
    {
        public bool IsFaulted { get; set; }
        public Exception InnerException { get; set; }

        public HsmEventArgs(string message)
        {
            IsFaulted = true;
            InnerException = new Exception(message);
        }

        public HsmEventArgs(Exception exception)
        {
            IsFaulted = true;
            InnerException = exception;
        }

        public HsmEventArgs()
        {
        }
    }
}
