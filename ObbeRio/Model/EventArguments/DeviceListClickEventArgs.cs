/*
 * Event data for device taps: the base carries the tapped device's Ref, one subclass adds a
 * control action with its values, and the other adds a list-click action type.
 */
using System;

namespace ObbeRio.Model.EventArguments
{
    public class DeviceClickEventArgs : EventArgs
    {
        public string DeviceRef { get; set; }
    }

    public class DeviceControlClickEventArgs : DeviceClickEventArgs
    {
        public double ControlValue { get; set; }

        public EControlDeviceAction ControlAction { get; set; }

        public double Value { get; set; }
    }

    public class DeviceListClickEventArgs : DeviceClickEventArgs
    {
        public EDeviceListClickActionType Action { get; set; }
    }
}
