/*
 * Feeds a RecyclerView with rows for the devices in an AssociatedDeviceDataAdapterViewModel and
 * turns row taps into string events. The view model's ViewType picks one of three row layouts and
 * holder types. OnBindViewHolder hands each holder the device at its position. Every holder's
 * Click goes through OnDeviceClick, which maps the tap's action type to one of the public events
 * and passes along the tapped device's reference.
 */
using System;
using ObbeRio.Droid.Devices.Views;
using ObbeRio.Model.EventArguments;
using ObbeRio.ViewModel.Devices;
using Android.Views;

namespace ObbeRio.Droid.Devices.Data
{
    public class AssociatedDeviceAdapter : Android.Support.V7.Widget.RecyclerView.Adapter
    {
        private readonly AssociatedDeviceDataAdapterViewModel ViewModel;

        public event EventHandler<string> DeviceInformation;
        public event EventHandler<string> DeviceNewWidget;
        public event EventHandler<string> DeviceControls;
        public event EventHandler<string> Error;
        public event EventHandler<string> DeviceClick;

        /// <summary>
        /// The row count follows the view model's Devices list; with no view model it is zero.
        /// </summary>
        public override int ItemCount => ViewModel?.Devices.Count ?? 0;

        public AssociatedDeviceAdapter(AssociatedDeviceDataAdapterViewModel viewModel)
        {
            ViewModel = viewModel;
            ViewModel.DeviceRemove += OnDeviceRemove;
        }

        public override Android.Support.V7.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent,
            int viewType)
        {
            // The layout comes from the view model's ViewType, not from the viewType argument, so
            // every row of one adapter gets the same holder type. Any value other than ControlGrid
            // or StatusBar falls to the default layout.
            switch (ViewModel.ViewType)
            {
                case AssociatedDeviceDataAdapterViewModel.EAssociatedDeviceViewType.ControlGrid:
                    var deviceView = LayoutInflater.From(parent.Context)
                        .Inflate(Resource.Layout.device_list_associated_control_device, parent, false);
                    var controlDevice = new AssociatedControlDeviceViewHolder(deviceView);
                    // Each new holder's Click is wired once, here. Holders are reused across
                    // positions and OnBindViewHolder does not subscribe again.
                    controlDevice.Click += OnDeviceClick;
                    return controlDevice;
                case AssociatedDeviceDataAdapterViewModel.EAssociatedDeviceViewType.StatusBar:
                    var statusBarView = LayoutInflater.From(parent.Context)
                        .Inflate(Resource.Layout.device_list_associated_status_device, parent, false);
                    var statusBarDevice = new AssociatedStatusBarDeviceViewHolder(statusBarView);
                    statusBarDevice.Click += OnDeviceClick;
                    return statusBarDevice;
                default:
                    var view = LayoutInflater.From(parent.Context)
                        .Inflate(Resource.Layout.device_list_associated_device, parent, false);
                    var device = new AssociatedDefaultDeviceViewHolder(view);
                    device.Click += OnDeviceClick;
                    return device;
            }
        }

        public override void OnBindViewHolder(Android.Support.V7.Widget.RecyclerView.ViewHolder holder, int position)
        {
            // The holder's type, fixed when it was created, decides which SetViewModel is called.
            // All three branches take the same Devices entry at this position, and a holder of any
            // other type is left unbound.
            if (holder is AssociatedStatusBarDeviceViewHolder statusBarDevice)
            {
                statusBarDevice.SetViewModel(ViewModel.Devices[position]);
            }
            else
            {
                if (holder is AssociatedControlDeviceViewHolder controlDevice)
                {
                    controlDevice.SetViewModel(ViewModel.Devices[position]);
                }
                else
                {
                    if (holder is AssociatedDefaultDeviceViewHolder device)
                    {
                        device.SetViewModel(ViewModel.Devices[position]);
                    }
                }
            }

        }

        #region Private Methods

        private void OnDeviceClick(object sender, DeviceListClickEventArgs args)
        {
            // Information raises both DeviceInformation and DeviceClick. Notifications and
            // Triggers raise only DeviceInformation. Any action not listed, such as
            // AssociatedDevices, Location1 or Location2, raises nothing.
            switch (args.Action)
            {
                case EDeviceListClickActionType.Information:
                    DeviceInformation?.Invoke(this, args.DeviceRef);
                    DeviceClick?.Invoke(this, args.DeviceRef);
                    break;
                case EDeviceListClickActionType.Notifications:
                case EDeviceListClickActionType.Triggers:
                    DeviceInformation?.Invoke(this, args.DeviceRef);
                    break;
                case EDeviceListClickActionType.NewWidget:
                    DeviceNewWidget?.Invoke(this, args.DeviceRef);
                    break;
                case EDeviceListClickActionType.ShowControls:
                    DeviceControls?.Invoke(this, args.DeviceRef);
                    break;
            }
        }

        private void OnDataRefresh(object sender, EventArgs args)
        {
        }

        private void OnError(object sender, string message)
        {
            // Passes the original sender on rather than this adapter, unlike the click events
            // above.
            Error?.Invoke(sender, message);
        }

        private void OnDeviceRemove(object sender, int position)
        {
        }

        private void OnDeviceUpdate(object sender, int position)
        {
        }

        #endregion
    }
}
