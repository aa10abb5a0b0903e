/*
 * Device event data that keeps only the device's Ref; a null device gives faulted args with no Ref
 * instead of an exception, and the message and exception constructors give faulted args through
 * the base.
 */
using ObbeRio.Model.Devices;
using System;

namespace ObbeRio.Model.EventArguments
{
    public class HsmDeviceEventArgs : HsmEventArgs
    {
        public string DeviceRef { get; set; }

        public HsmDeviceEventArgs(HsDevice device) : base()
        {
            if (device == null)
            {
                IsFaulted = true;
                InnerException = new Exception("Device is null");
                return;
            }

            DeviceRef = device.Ref;
        }

        public HsmDeviceEventArgs(string message) : base(message)
        {
        }

        public HsmDeviceEventArgs(Exception exception) : base(exception)
        {
        }

        public HsmDeviceEventArgs()
        {
        }
    }
}
