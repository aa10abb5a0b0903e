/*
 * Wraps one EventGroup for display, exposing its name and an expanded flag. Each call builds new
 * event view models or a new event adapter from the group's events. Equality and the hash code use
 * only NameText, so instances for groups with the same name compare equal.
 */
using System.Collections.Generic;
using System.Linq;
using ObbeRio.Model.Events;

namespace ObbeRio.ViewModel.Events
{
    public class EventGroupViewModel
    {
        public string NameText { get; }

        public bool IsExpanded { get; set; }

        private EventGroup EventGroup;

        public EventGroupViewModel(EventGroup eventGroup)
        {
            EventGroup = eventGroup;
            NameText = EventGroup.Name;
            IsExpanded = false;
        }

        /// <summary>
        /// Gets an EventDataAdapterViewModel from the EventGroup's HsEvents
        /// </summary>
        public EventDataAdapterViewModel GetEventsAdapterViewModel()
        {
            return new EventDataAdapterViewModel(EventGroup.Events);
        }

        public List<EventViewModel> GetEvents()
        {
            // Each call creates new EventViewModel instances, so Error subscriptions on earlier
            // results do not carry over.
            return EventGroup.Events.Select(e => new EventViewModel(e)).ToList();
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // An exact type match is needed, so a subclass instance never equals a base instance.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            EventGroupViewModel other = (EventGroupViewModel)obj;
            return NameText == other.NameText;
        }

        public override int GetHashCode()
        {
            return NameText.GetHashCode();
        }
    }
}
