/*
 * Downloads all events on a background task and exposes them two ways. One is a flat list of
 * EventViewModels sorted by name. The other is EventGroupViewModels grouped by Group value and
 * sorted by group name. EventDataRefreshed is raised once the load finishes, whether it produced
 * data, nothing, or failed during grouping.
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
    public class GroupedEventDataAdapterViewModel
    {
        public List<EventGroupViewModel> EventGroups { get; private set; } = new List<EventGroupViewModel>();
        public List<EventViewModel> Events { get; private set; } = new List<EventViewModel>();

        public event EventHandler EventDataRefreshed;

        public GroupedEventDataAdapterViewModel() { }

        public void LoadAsync()
        {
            new Task(async () =>
            {
                // EventGroups is cleared before the download, so an empty result leaves it empty
                // while Events keeps its previous contents.
                EventGroups = new List<EventGroupViewModel>();
                List<EventGroupViewModel> eventGroupList = new List<EventGroupViewModel>();
                List<HsEvent> eventApiList = await DataStore.DownloadAllEventsAsync();

                if (eventApiList.Count == 0)
                {
                    EventDataRefreshed?.Invoke(this, EventArgs.Empty);
                    return;
                }

                // Events is built before the grouping try block, so a grouping failure still
                // leaves the flat list filled.
                Events = eventApiList.OrderBy(e => e.Name).Select(e => new EventViewModel(e)).ToList();

                try
                {
                    foreach (HsEvent hsEvent in eventApiList)
                    {
                        // A group is created on the first event naming it and holds every event
                        // with that Group value.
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
                }
                catch (Exception ex)
                {
                    HsLog.Log(this, ex.StackTrace);
                    EventGroups = new List<EventGroupViewModel>();
                }

                EventDataRefreshed?.Invoke(this, EventArgs.Empty);
            }, TaskCreationOptions.LongRunning).Start();
        }

        private static BravoBexDataStore DataStore => BravoBexDataStore.Instance;
    }
}
