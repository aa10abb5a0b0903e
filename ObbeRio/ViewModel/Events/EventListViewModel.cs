using System;
using System.Threading.Tasks;
using ObbeRio.Model.Data;
using ObbeRio.Util;

namespace ObbeRio.ViewModel.Events
{
    public class EventListViewModel
    {
        public EventListViewModel() { }

        /// <summary>
        /// Only systems with major version 3 or above accept voice commands.
        /// </summary>
        public bool CanUseVoiceCommand()
        {
            return DataStore.ActiveSystem.MajorVersion > 2;
        }

        /// <summary>
        /// Async call to send a voice command
        /// </summary>
        /// <returns>Voice command name, or empty string if something went wrong</returns>
        public async Task<string> SendVoiceCommand(string phrase)
        {
            try
            {
                return await DataStore.SendVoiceCommand(phrase);
            }
            catch (Exception e)
            {
                HsLog.Log(this, e.StackTrace);
                return "";
            }
        }

        private static BravoBexDataStore DataStore => BravoBexDataStore.Instance;
    }
}
