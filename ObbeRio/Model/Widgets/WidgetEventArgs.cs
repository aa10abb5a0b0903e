/*
 * Event data carrying the Id of the widget the event concerns.
 */
using System;

namespace ObbeRio.Model
{
    public class WidgetEventArgs : EventArgs
    {
        public string WidgetId { get; set; }

        public WidgetEventArgs( string widgetId )
        {
            WidgetId = widgetId;
        }
    }
}
