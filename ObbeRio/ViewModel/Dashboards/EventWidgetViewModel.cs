/*
 * Wraps an event as a dashboard widget, either from an existing widget or by creating a new one,
 * and exposes its name and image visibility from the widget's settings.
 */
using ObbeRio.Model;
using ObbeRio.Model.Events;
using ObbeRio.Util;
using ObbeRio.ViewModel.Events;

namespace ObbeRio.ViewModel.Dashboards
{
    public class EventWidgetViewModel : EventViewModel
    {
        public string NameText => Widget.Name;
        public bool IsNameVisible => Widget.ShowName;
        public bool IsImageVisible => Widget.ShowStatusImage;
        public string WidgetId => Widget.Id;
        public string SourceName { get; set; }
        public EventWidget Widget { get; set; }

        public EventWidgetViewModel(EventWidget widget) : base(widget.Event)
        {
            // Name and visibility properties read the widget each time, while SourceName records
            // the event's name once here.
            Widget = widget;
            SourceName = Widget.Event.Name;
        }

        public EventWidgetViewModel(HsEvent @event) : base(@event)
        {
            HsLog.Log(this, "New widget");

            // If there is no existing widget, create a new one
            Widget = new EventWidget(1, 1, @event);
            SourceName = Widget.Event.Name;
        }
    }
}
