/*
 * Thermostat widget view model for the create/edit screen: it copies the widget's show options
 * into the base visibility flags and builds an associated-device list adapter. Both constructors
 * do the same work, and the adapter gets DeviceRef as both the device ref and the primary device
 * ref.
 */
using ObbeRio.Model.Widgets;
using ObbeRio.ViewModel.Devices;

namespace ObbeRio.ViewModel.Dashboards
{
    public class CreateEditThermostatWidgetViewModel : ThermostatWidgetViewModel
    {
        public bool IsLocation1Visible { get; private set; }
        public bool IsLocation2Visible { get; private set; }

        public AssociatedDeviceDataAdapterViewModel AssociatedDevicesAdapterViewModel { get; private set; }
        public CreateEditThermostatWidgetViewModel(DeviceWidget deviceWidget) : base(deviceWidget)
        {
            IsLocation1Visible = Widget.ShowLocation1;
            IsLocation2Visible = Widget.ShowLocation2;
            IsStatusBarVisible = Widget.ShowRelatedDevices;
            IsTempControlVisible = Widget.ShowControls;
            IsModeControlGridVisible = Widget.ShowModeControls;
            IsFanModeControlGridVisible = Widget.ShowFanModeControls;
            AssociatedDevicesAdapterViewModel = new AssociatedDeviceDataAdapterViewModel(DeviceRef, DeviceRef, AssociatedDeviceDataAdapterViewModel.EAssociatedDeviceViewType.DefaultList);
        }
        public CreateEditThermostatWidgetViewModel(string deviceRef) : base(deviceRef)
        {
            // Widget is read right after the base constructor built from a device ref, so that
            // constructor must leave a Widget in place or these lines throw.
            IsLocation1Visible = Widget.ShowLocation1;
            IsLocation2Visible = Widget.ShowLocation2;
            IsStatusBarVisible = Widget.ShowRelatedDevices;
            IsTempControlVisible = Widget.ShowControls;
            IsModeControlGridVisible = Widget.ShowModeControls;
            IsFanModeControlGridVisible = Widget.ShowFanModeControls; 
            AssociatedDevicesAdapterViewModel = new AssociatedDeviceDataAdapterViewModel(DeviceRef, DeviceRef, AssociatedDeviceDataAdapterViewModel.EAssociatedDeviceViewType.DefaultList);

        }
    }
}
