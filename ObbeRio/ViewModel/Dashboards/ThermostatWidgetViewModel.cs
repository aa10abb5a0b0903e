/*
 * Builds a dashboard widget view of a thermostat, either from the widget stored in the data store
 * or as a new widget for a device ref. Most sections show only when the widget option is on and
 * the base thermostat view model also has that section. For a stored widget, a section also needs
 * the widget to be taller than one row. GetSingleLineText returns the first visible one of name,
 * status and location.
 */
using ObbeRio.Model;
using ObbeRio.Model.Devices;
using ObbeRio.Model.Widgets;
using ObbeRio.Util;
using ObbeRio.ViewModel.Devices;

namespace ObbeRio.ViewModel.Dashboards
{
    public class ThermostatWidgetViewModel : ThermostatViewModel
    {        
        public bool IsNameVisible { get; set; }
        public bool IsLocationVisible { get; set; }
        public bool IsStatusTextVisible { get; set; }
        public bool IsStatusImageVisible { get; set; }
        public bool IsTempControlVisible { get; set; }
        public bool IsStatusBarVisible { get; set; }
        public bool IsModeControlGridVisible { get; set; }
        public bool IsFanModeControlGridVisible { get; set; }

        public string LocationLabel { get; private set; }
        public string DeviceNameLabel { get; private set; }
        public string Location1Value { get; private set; }
        public string Location2Value { get; private set; }
        public string WidgetId => Widget.Id;
        public string SourceName { get; set; }
        public string SourceLocation { get; set; }
        public DeviceWidget Widget { get; set; }

        /// <summary>
        /// Reads the stored copy by id; if that entry is not a DeviceWidget, every flag stays false
        /// and every label stays null.
        /// </summary>
        public ThermostatWidgetViewModel(DeviceWidget widget) : base(widget.DeviceRef)
        {
            // Copy the local stored widget
            if ((Widget = DataStore.WidgetMap[widget.Id] as DeviceWidget) == null)
            {
                return;
            }

            IsNameVisible = Widget.ShowName;
            IsLocationVisible = Widget.ShowLocation1 || Widget.ShowLocation2;
            IsStatusTextVisible = Widget.ShowStatusText;
            IsStatusImageVisible = Widget.ShowStatusImage;
            // Here a section shows only if its option is on, the widget spans more than one row
            // and the base view model has the section; temperature controls skip the base check.
            IsStatusBarVisible = Widget.ShowRelatedDevices && Widget.RowSpan > 1 && base.IsStatusBarVisible;
            IsTempControlVisible = Widget.ShowControls && Widget.RowSpan > 1;
            IsModeControlGridVisible = Widget.ShowModeControls && Widget.RowSpan > 1 && base.IsModeControlGridVisible;
            IsFanModeControlGridVisible = Widget.ShowFanModeControls && Widget.RowSpan > 1 && base.IsFanModeControlGridVisible;

            DeviceNameLabel = Widget.Name;
            LocationLabel = Widget.GetLocationLabel();
            Location1Value = Widget.Location1;
            Location2Value = Widget.Location2;

            // Store names and locations in case the server object changes
            SourceName = base.DeviceNameLabel;
            SourceLocation = base.LocationLabel;
        }

        /// <summary>
        /// Creates a new widget for the device; visibility combines the widget options with the
        /// base flags, with no row-span check.
        /// </summary>
        public ThermostatWidgetViewModel(string deviceRef) : base(deviceRef)
        {
            HsLog.Log(this, "New widget");

            // If there is no existing widget, create a new one
            if (!DataStore.DeviceMap.ContainsKey(deviceRef))
            {
                // A missing device leaves Widget null and every visibility flag false.
                HsLog.Log(this, "Error. No device in map");
                return;
            }

            var device = DataStore.DeviceMap[deviceRef];

            Widget = new DeviceWidget(3, 3, device);

            IsNameVisible = Widget.ShowName;
            IsLocationVisible = Widget.ShowLocation1 || Widget.ShowLocation2;
            IsStatusTextVisible = Widget.ShowStatusText;
            IsStatusImageVisible = Widget.ShowStatusImage;
            IsStatusBarVisible = Widget.ShowRelatedDevices && base.IsStatusBarVisible;
            IsTempControlVisible = Widget.ShowControls;
            IsModeControlGridVisible = Widget.ShowModeControls && base.IsModeControlGridVisible;
            IsFanModeControlGridVisible = Widget.ShowFanModeControls && base.IsFanModeControlGridVisible;

            DeviceNameLabel = Widget.Name;
            LocationLabel = Widget.GetLocationLabel();
            // Location values come from the base thermostat view model rather than from the new
            // widget.
            Location1Value = base.Location1Value;
            Location2Value = base.Location2Value;

            // Store names and locations in case the server object changes
            SourceName = base.DeviceNameLabel;
            SourceLocation = base.LocationLabel;
        }

        /// <summary>
        /// StatusLabel comes from the base thermostat view model.
        /// </summary>
        public string GetSingleLineText()
        {
            if (IsNameVisible)
            {
                return DeviceNameLabel;
            }

            if (IsStatusTextVisible)
            {
                return StatusLabel;
            }

            return IsLocationVisible ? LocationLabel : null;
        }
    }
}
