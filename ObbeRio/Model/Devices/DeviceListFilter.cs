using ObbeRio.Util;

namespace ObbeRio.Model.Devices
{
    /// <summary>
    /// The user's choice of which devices the device list shows
    /// </summary>
    public class DeviceListFilter
    {
        public string Location1Filter { get; set; }
        public string Location2Filter { get; set; }
        public string TextFilter { get; set; }

        /// <summary>
        /// True only when none of the three filters is set.
        /// </summary>
        public bool IsEmptyFilter { get { return Location1Filter.IsEmpty() && Location2Filter.IsEmpty() && TextFilter.IsEmpty(); } }
    }
}
