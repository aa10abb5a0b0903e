/*
 * Base view model for a single device control: it copies type, ref, label and grid location from a
 * control pair, looks up the device name, and forwards control commands to the shared data store.
 */
using ObbeRio.Model;
using ObbeRio.Model.Data;

namespace ObbeRio.ViewModel.Controls
{
    public class ControlViewModel
    {
        protected static BravoBexDataStore DataStore => BravoBexDataStore.Instance;
        public EControlType ControlType { get; protected set; }
        public string Ref { get; protected set; }
        public string LabelText { get; protected set; } = "???";
        public int ControlLocRow { get; protected set; }
        public int ControlLocColumn { get; protected set; }
        public int ControlLocColumnSpan { get; protected set; }
        public string DeviceName { get; protected set; } = "???";
        public ControlPair Control { get; }

        public ControlViewModel(ControlPair control)
        {
            Control = control;
            ControlType = Control.ControlType;
            Ref = Control.Ref;
            // A null or empty ref, or one missing from the device map, leaves the name as ???.
            if (string.IsNullOrEmpty(Ref))
            {
                DeviceName = "???";
            }
            else
            {
                DeviceName = !DataStore.DeviceMap.ContainsKey(Ref)
                    ? "???"
                    : DataStore.DeviceMap[Ref].Name;
            }
            // A negative row or column becomes 0 and a span below 1 becomes 1, so the layout math
            // never sees negative sizes.
            ControlLocRow = Control.ControlLocRow >= 0 ? Control.ControlLocRow : 0;
            ControlLocColumn = Control.ControlLocColumn >= 0 ? Control.ControlLocColumn : 0;
            ControlLocColumnSpan = Control.ControlLocColumnSpan > 0 ? Control.ControlLocColumnSpan : 1;
            LabelText = Control.Label;
        }

        /// <summary>
        /// Used by subclasses that fill every property themselves, as the grouped list control
        /// does; Control stays null in that case.
        /// </summary>
        protected ControlViewModel() { }

        public void ControlDeviceByValue()
        {
            DataStore.ControlDeviceByValue(Ref, Control.ControlValue);
        }

        public void ControlDeviceByValue(double value)
        {
            DataStore.ControlDeviceByValue(Ref, value);
        }

        public void ControlDeviceByIndex(string value)
        {
            DataStore.ControlDeviceByIndexAsync(Ref, value, Control.ControlValue);
        }
    }
}
