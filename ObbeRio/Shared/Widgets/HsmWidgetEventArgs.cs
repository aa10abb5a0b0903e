using System;
using ObbeRio.Model.EventArguments;

namespace ObbeRio.Shared.Widgets
{
    /// <summary>
    /// Widget data was refreshed, or failed to
    /// </summary>
    public class HsmWidgetEventArgs : HsmEventArgs
    {
        public HsmWidgetEventArgs()
        {
        }

        /// <summary>
        /// Carries the exception of a failed refresh; the parameterless form reports success.
        /// </summary>
        public HsmWidgetEventArgs(Exception exception) : base(exception)
        {
        }
    }
}
