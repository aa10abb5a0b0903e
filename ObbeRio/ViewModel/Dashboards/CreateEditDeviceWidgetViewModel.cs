/*
 * Prepares a device widget for the create/edit screen: visibility flags, a name/location/status
 * summary of the primary device, and an adapter listing the devices associated with it. The widget
 * constructor copies the widget's show options into the flags, while the device-ref constructor
 * shows both locations and leaves the other flags at their base values. Only a root device gets
 * the associated list and a settable primary device. ChangePrimaryDeviceAsync lets the base switch
 * the primary device, then recomputes the summary, replaces the adapter and raises
 * PrimaryDeviceChange so a view can rebind.
 */
using ObbeRio.Model.Widgets;
using ObbeRio.ViewModel.Dashboards;
using ObbeRio.ViewModel.Devices;
using System;
using System.Threading.Tasks;

namespace ObbeRio.ViewModel.Dashboards
{
    public class CreateEditDeviceWidgetViewModel : DeviceWidgetViewModel
    { 
        public bool IsPrimaryDeviceSet => Widget.IsPrimaryDeviceSet;
        public bool IsPrimaryDeviceSettable { get; private set; }
        public bool IsAssociatedDevicesListVisible { get; set; }
        public bool IsLocation1Visible { get; private set; }
        public bool IsLocation2Visible { get; private set; }
        public AssociatedDeviceDataAdapterViewModel AssociatedDevicesAdapterViewModel { get; private set; }
        /// <summary>
        /// "???" is the placeholder text; for a non-root device these initial values are never
        /// replaced.
        /// </summary>
        public string PrimaryName { get; private set; } = "???";
        public string PrimaryLocation { get; private set; } = "???";
        public string PrimaryStatus { get; private set; } = "???";

        public CreateEditDeviceWidgetViewModel(DeviceWidget deviceWidget) : base(deviceWidget)
        {
            IsLocation1Visible = Widget.ShowLocation1;
            IsLocation2Visible = Widget.ShowLocation2;
            IsStatusBarVisible = Widget.ShowRelatedDevices;
            IsControlGridVisible = Widget.ShowControls;
            if (Device.IsRootDevice)
            {
                IsAssociatedDevicesListVisible = true;
                IsPrimaryDeviceSettable = true;
                // Both the set flag and a resolved PrimaryDevice are needed; otherwise
                // placeholders are shown, with a two-part placeholder for the location.
                if (IsPrimaryDeviceSet && PrimaryDevice != null)
                {
                    PrimaryName = PrimaryDevice.Name;
                    // The store's IsLocation1First setting is passed on to build the location
                    // label.
                    PrimaryLocation = PrimaryDevice.GetLocationLabel(DataStore.IsLocation1First);
                    PrimaryStatus = PrimaryDevice.Status;
                }
                else
                {
                    PrimaryName = "???";
                    PrimaryLocation = "??? | ???";
                    PrimaryStatus = "???";
                }
            }
            // Built for every device, root or not, from the device ref and the current primary
            // device ref.
            AssociatedDevicesAdapterViewModel = new AssociatedDeviceDataAdapterViewModel(Device.Ref, PrimaryDeviceRef,AssociatedDeviceDataAdapterViewModel.EAssociatedDeviceViewType.DefaultList);
        }

        public CreateEditDeviceWidgetViewModel(string deviceRef) : base(deviceRef)
        {
            IsLocation1Visible = true;
            IsLocation2Visible = true;
            if (Device.IsRootDevice)
            {
                IsAssociatedDevicesListVisible = true;
                IsPrimaryDeviceSettable = true;
                if (IsPrimaryDeviceSet && PrimaryDevice != null)
                {
                    PrimaryName = PrimaryDevice.Name;
                    PrimaryLocation = PrimaryDevice.GetLocationLabel(DataStore.IsLocation1First);
                    PrimaryStatus = PrimaryDevice.Status;
                }
                else
                {
                    PrimaryName = "???";
                    PrimaryLocation = "??? | ???";
                    PrimaryStatus = "???";
                }
            }
            AssociatedDevicesAdapterViewModel = new AssociatedDeviceDataAdapterViewModel(Device.Ref, PrimaryDeviceRef, AssociatedDeviceDataAdapterViewModel.EAssociatedDeviceViewType.DefaultList);
        }
        public event EventHandler PrimaryDeviceChange;
        /// <summary>
        /// Declared with new, so the summary refresh runs only when the call goes through this
        /// type; a call through a base-typed reference runs the base method alone.
        /// </summary>
        public new async Task ChangePrimaryDeviceAsync(string deviceRef)
        {
            await base.ChangePrimaryDeviceAsync(deviceRef);
            if (IsPrimaryDeviceSet && PrimaryDevice != null)
            {
                PrimaryName = PrimaryDevice.Name;
                PrimaryLocation = PrimaryDevice.GetLocationLabel(DataStore.IsLocation1First);
                PrimaryStatus = PrimaryDevice.Status;
            }
            else
            {
                PrimaryName = "???";
                PrimaryLocation = "??? | ???";
                PrimaryStatus = "???";
            }
            // A new adapter instance replaces the old one, so a view must read
            // AssociatedDevicesAdapterViewModel again after PrimaryDeviceChange.
            AssociatedDevicesAdapterViewModel = new AssociatedDeviceDataAdapterViewModel(Device.Ref, PrimaryDeviceRef, AssociatedDeviceDataAdapterViewModel.EAssociatedDeviceViewType.DefaultList);
            PrimaryDeviceChange?.Invoke(this,EventArgs.Empty);
        }
    }
}
