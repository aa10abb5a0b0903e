/*
 * Dashboard widget for one HsDevice, with display toggles and an optional primary device whose
 * control pairs set the width of the control grid. The sizing constructors pick the widget type
 * from the device, thermostat or plain device, and switch the location, status, control and
 * related-device options on. ControlColumnCount reads the shared device map from BravoBexDataStore
 * to find the primary device.
 */
using ObbeRio.Model.Data;
using ObbeRio.Model.Devices;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace ObbeRio.Model.Widgets
{
    [JsonObject]
    public class DeviceWidget : Widget
    {
        public HsDevice Device { get; set; }
        public List<HsDevice> RelatedDevices { get; set; }
        public string PrimaryDeviceRef { get; set; }

        public string Location1 { get; set; }
        public string Location2 { get; set; }

        public bool ShowLocation1 { get; set; }
        public bool ShowLocation2 { get; set; }
        public bool ShowStatusText { get; set; }
        public bool ShowControls { get; set; }
        public bool ShowRelatedDevices { get; set; }

        public bool ShowModeControls { get; set; }
        public bool ShowFanModeControls { get; set; }
        public bool UseAsToggle { get; set; }

        [JsonIgnore]
        public string DeviceRef { get { return Device?.Ref; } }

        /// <summary>
        /// The ref -1 counts as unset, as do null and empty.
        /// </summary>
        [JsonIgnore]
        public bool IsPrimaryDeviceSet { get { return (( !string.IsNullOrEmpty(PrimaryDeviceRef)) && (PrimaryDeviceRef != "-1") ); } }

        /// <summary>
        /// Columns of the control grid: the last column the control pairs of the primary device (else the device) reach
        /// </summary>
        [JsonIgnore]
        public int ControlColumnCount
        {
            get
            {
                var deviceMap = BravoBexDataStore.Instance.DeviceMap;
                // A primary ref that is missing from the device map falls back to the widget's own
                // device.
                HsDevice controlDevice = IsPrimaryDeviceSet && deviceMap.ContainsKey(PrimaryDeviceRef) ? deviceMap[PrimaryDeviceRef] : Device;
                // Each pair reaches column ControlLocColumn + ControlLocColumnSpan - 1, e.g.
                // column 2 spanning 2 reaches 3; the result is the largest of these, at least 1,
                // and it is 1 when there are no pairs or no device.
                return controlDevice?.ControlPairs.Select(c => c.ControlLocColumn + c.ControlLocColumnSpan - 1).DefaultIfEmpty(1).Max(c => c < 1 ? 1 : c) ?? 1;
            }
        }

        public DeviceWidget(int columnSpan, int rowSpan, HsDevice device) : base(columnSpan, rowSpan)
        {
            Type = EWidgetType.Device;
            Device = device;

            // Thermostat is checked first, so a device that is both a thermostat and a toggle
            // switch gets the thermostat type with UseAsToggle false.
            if (Device.IsThermostat)
            {
                Type = EWidgetType.Thermostat;

                ShowModeControls = true;
                ShowFanModeControls = true;
                UseAsToggle = false;
            }
            else if (Device.IsToggleSwitch)
            {
                UseAsToggle = true;
            }

            Name = device.Name;

            Location1 = device.Location;
            Location2 = device.Location2;

            ShowLocation1 = true;
            ShowLocation2 = true;
            ShowStatusText = true;
            ShowControls = true;
            ShowRelatedDevices = true;
        }

        public DeviceWidget(int column, int row, int rowSpan, int columnSpan, HsDevice device) : base(column, row, rowSpan, columnSpan)
        {
            Type = EWidgetType.Device;
            Device = device;

            if (Device.IsThermostat)
            {
                Type = EWidgetType.Thermostat;

                ShowModeControls = true;
                ShowFanModeControls = true;
                UseAsToggle = false;
            }
            else if (Device.IsToggleSwitch)
            {
                UseAsToggle = true;
            }

            Name = Device.Name;
            Location1 = Device.Location;
            Location2 = Device.Location2;

            ShowLocation1 = true;
            ShowLocation2 = true;
            ShowStatusText = true;
            ShowControls = true;
            ShowRelatedDevices = true;
        }

        /// <summary>
        /// Type and Name come from the base copy, which also issues a new Id; RelatedDevices is not
        /// copied and stays null.
        /// </summary>
        public DeviceWidget(DeviceWidget widget) : base(widget)
        {
            Device = widget.Device;
            PrimaryDeviceRef = widget.PrimaryDeviceRef;

            Location1 = widget.Location1;
            Location2 = widget.Location2;

            ShowLocation1 = widget.ShowLocation1;
            ShowLocation2 = widget.ShowLocation2;
            ShowStatusText = widget.ShowStatusText;
            ShowControls = widget.ShowControls;
            ShowRelatedDevices = widget.ShowRelatedDevices;
            ShowModeControls = widget.ShowModeControls;
            ShowFanModeControls = widget.ShowFanModeControls;
            UseAsToggle = widget.UseAsToggle;
        }

        [JsonConstructor]
        public DeviceWidget() { }

        /// <summary>
        /// Joins the shown locations with a bar, e.g. Kitchen | Upstairs when both are shown, just
        /// the one location when only one is shown, and empty when neither is.
        /// </summary>
        public string GetLocationLabel()
        {
            string label = "";

            if (ShowLocation1)
                label += Location1;

            if (ShowLocation1 && ShowLocation2) 
                label += " | ";

            if (ShowLocation2)
                label += Location2;

            return label;
        }
    }
}
