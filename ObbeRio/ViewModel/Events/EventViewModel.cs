/*
 * Wraps one HsEvent, exposing its name and id, and runs it through the data store by id.
 */
using System;
using System.Threading.Tasks;
using ObbeRio.Model.Data;
using ObbeRio.Model.Events;

namespace ObbeRio.ViewModel.Events
{
    public class EventViewModel
    {
        public event EventHandler<string> Error;

        public string NameText => Event.Name;

        public int EventId => Event.Id;

        public HsEvent Event { get; }

        public EventViewModel(HsEvent eventApi)
        {
            Event = eventApi;
        }

        public async Task RunEvent()
        {
            try
            {
                await DataStore.RunEventByIdAsync(EventId);
            }
            catch (Exception e)
            {
                // Failures are reported through Error with the exception message instead of
                // propagating, so awaiting RunEvent does not throw for a failed run.
                Error?.Invoke(this, e.Message);
            }
        }

        private static BravoBexDataStore DataStore => BravoBexDataStore.Instance;
    }
}
