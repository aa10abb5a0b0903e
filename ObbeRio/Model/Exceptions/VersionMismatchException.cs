/*
 * Exception that takes either a ready message or one built from the license and the versions.
 */
using System;

namespace ObbeRio.Model.Exceptions
{
    public class VersionMismatchException : Exception
    {
        public VersionMismatchException(string message) : base(message)
        {

        }
        
        /// <summary>
        /// requiredVersion is appended after the fixed 3.0.0. prefix, so it fills only the last
        /// part of the target version.
        /// </summary>
        public VersionMismatchException(string requiredVersion, string version, string license) : base("System " + license + " not compatible. Please update from " + version + " to 3.0.0." + requiredVersion + " or newer.")
        {

        }
    }
}
