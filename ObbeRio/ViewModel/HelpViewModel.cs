/*
 * Exposes the app version and the active system's version and license for display, reading each
 * from the data store singleton on every access.
 */
using ObbeRio.Model.Data;
using ObbeRio.Model.Systems;

namespace ObbeRio.ViewModel
{
    public class HelpViewModel
    {
        public string MobileVersion => DataStore.Version;
        public string SystemVersion => ActiveSystem.SystemVersion;
        public string SystemLicense => ActiveSystem.License;

        public HsmSystem ActiveSystem => DataStore.ActiveSystem;
        private BravoBexDataStore DataStore => BravoBexDataStore.Instance;
    }
}
