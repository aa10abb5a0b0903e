/*
 * Dashboard widget for an HsEvent. The sizing constructors set the Event type and copy the event's
 * name, so the event must not be null, while the copy constructor takes Type and Name from the
 * source through the base.
 */
using ObbeRio.Model.Events;
using Newtonsoft.Json;

namespace ObbeRio.Model
{
    [JsonObject]
    public class EventWidget : Widget
    {
        public HsEvent Event { get; set; }

        public EventWidget(int columnSpan, int rowSpan, HsEvent @event) : base(columnSpan, rowSpan)
        {
            Type = EWidgetType.Event;
            Event = @event;
            Name = Event.Name;
        }

        public EventWidget(int column, int row, int rowSpan, int columnSpan, HsEvent @event) : base(column, row, rowSpan, columnSpan)
        {
            Type = EWidgetType.Event;
            Event = @event;
            Name = Event.Name;
        }

        public EventWidget(EventWidget widget) : base(widget)
        {
            Event = widget.Event;
        }

        [JsonConstructor]
        public EventWidget() { }
    }
}
