/*
 * Downloads all events on a background task and groups them by their Group value into
 * EventGroupViewModels sorted by name. EventDataRefreshed is raised when the list is ready, when
 * the download is empty, or after an error. SetExpandedGroupPosition keeps at most one group
 * expanded and tracks its position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObbeRio.Model.Data;
using ObbeRio.Model.Events;
using ObbeRio.Util;

namespace ObbeRio.ViewModel.Events
{
    public class EventGroupDataAdapterViewModel
    {
        public List<EventGroupViewModel> EventGroups { get; private set; } = new List<EventGroupViewModel>();
        /// <summary>
        /// -1 means no group is expanded.
        /// </summary>
        private int ExpandedGroupPosition = -1;

        public EventGroupDataAdapterViewModel() { }

        public event EventHandler EventDataRefreshed;

        public void LoadAsync()
        {
            // EventDataRefreshed is raised from this background work, not from the thread that
            // called LoadAsync.
            new Task(async () =>
            {
                List<EventGroupViewModel> eventGroupList = new List<EventGroupViewModel>();
                List<HsEvent> eventApiList = await DataStore.DownloadAllEventsAsync();

                // An empty download keeps the current EventGroups.
                if (eventApiList.Count == 0)
                {
                    EventDataRefreshed?.Invoke(this, EventArgs.Empty);
                    return;
                }

                try
                {
                    foreach (HsEvent hsEvent in eventApiList)
                    {
                        // A group is built on the first event that names it, e.g. groups B, A, B
                        // give two groups, later sorted to A, B.
                        if (!eventGroupList.Exists(eg => eg.NameText == hsEvent.Group))
                        {
                            List<HsEvent> events = eventApiList
                                .Where(e => e.Group == hsEvent.Group)
                                .ToList();
                            EventGroup eg = new EventGroup(hsEvent.Group, events);
                            eventGroupList.Add(new EventGroupViewModel(eg));
                        }
                    }

                    EventGroups = eventGroupList.OrderBy(eg => eg.NameText).ToList();
                    // Positions refer to the new list, so no group starts expanded.
                    ExpandedGroupPosition = -1;
                }
                catch (Exception ex)
                {
                    HsLog.Log(this, ex.StackTrace);
                    EventGroups = new List<EventGroupViewModel>();
                }

                EventDataRefreshed?.Invoke(this, EventArgs.Empty);
            }, TaskCreationOptions.LongRunning).Start();
        }

        /// <summary>
        /// Sets the expanded group position
        /// </summary>
        /// <returns>Previous expanded position, or -1 if none were expanded</returns>
        public int SetExpandedGroupPosition(int position)
        {
            int prevPosition = ExpandedGroupPosition;
            // Calling with the expanded position again collapses that group and leaves none
            // expanded.
            if (ExpandedGroupPosition == position)
            {
                EventGroups[ExpandedGroupPosition].IsExpanded = false;
                ExpandedGroupPosition = -1;
                return prevPosition;
            }

            // E.g. with group 2 expanded, a call with 5 collapses 2, expands 5 and returns 2.
            if (ExpandedGroupPosition != -1)
            {
                EventGroups[ExpandedGroupPosition].IsExpanded = false;
            }
            ExpandedGroupPosition = position;
            EventGroups[position].IsExpanded = true;
            return prevPosition;
        }

        private static BravoBexDataStore DataStore => BravoBexDataStore.Instance;
    }
}
