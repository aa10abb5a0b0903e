/*
 * Device-list click arguments that also carry the Android view involved.
 */
using Android.Views;

namespace ObbeRio.Droid.Devices
{
    public class DeviceListDragDropClickEventArgs : ObbeRio.Model.EventArguments.DeviceListClickEventArgs
    {
        public View DataView { get; set; }
    }
}
