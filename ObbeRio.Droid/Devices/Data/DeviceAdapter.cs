/*
 * A RecyclerView adapter for the device list, which owns a DeviceDataAdapterViewModel. It picks
 * the grid or thermostat layout for each position, creates holders wired to its click handlers,
 * and turns view model events into its own events for the hosting screen. Item updates and
 * removals are forwarded only after the first data refresh, which is tracked by HasDrawnOnce.
 * Click actions go to navigation, filter or widget events, and any other action is posted back to
 * the view model. Dispose removes the view model subscriptions.
 */
using System;

using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;
using ObbeRio.Droid.Devices.Views;
using ObbeRio.Model;
using ObbeRio.Model.EventArguments;
using ObbeRio.Util;
using ObbeRio.ViewModel.Devices;
using Java.Lang;
using Object = Java.Lang.Object;

namespace ObbeRio.Droid.Devices.Data
{
	public class DeviceAdapter : Android.Support.V7.Widget.RecyclerView.Adapter, IDisposable
    {
        /// <summary>
        /// The count is read from the view model on every call, so it always reflects the current
        /// Devices list.
        /// </summary>
        public override int ItemCount => ViewModel.Devices.Count;

        public bool IsInitialized { get; private set; }

        /// <summary>
        /// This becomes true on the first DataRefresh and is never reset in this class, so later
        /// refreshes do not change it.
        /// </summary>
        public bool HasDrawnOnce { get; private set; }

        public event EventHandler<string> ShowDeviceInformation;
        public event EventHandler<string> CreateNewWidget;
        public event EventHandler<string> ShowDeviceControls;
        public event EventHandler<string> Error;
        public event EventHandler<DeviceControlClickEventArgs> ShowColorPicker;
        public event EventHandler DataLoaded;
        public event EventHandler<int> ItemUpdate;
        public event EventHandler<int> ItemRemove;
        public event EventHandler<DeviceListClickEventArgs> FilterChange;

        /// <summary>
        /// The view model is created together with the adapter and belongs to it; the constructor
        /// subscribes to its events and Dispose unsubscribes.
        /// </summary>
        private readonly DeviceDataAdapterViewModel ViewModel = new DeviceDataAdapterViewModel();

        public DeviceAdapter() : base()
        {
            // Stable ids let RecyclerView match items across refreshes by device reference. They
            // are set in the constructor, before any observer is attached, because RecyclerView
            // does not allow changing this once observers are registered.
            HasStableIds = true;

            ViewModel.DataRefresh += OnDataRefresh;
            ViewModel.DeviceUpdate += OnDeviceUpdate;
            ViewModel.DeviceRemove += OnDeviceRemove;
            ViewModel.Error += OnError;
        }

        /// <summary>
        /// Because of the new keyword, this runs when called through DeviceAdapter or IDisposable,
        /// but not through a base-class reference.
        /// </summary>
        public new void Dispose()
        {
            base.Dispose();

            ViewModel.DataRefresh -= OnDataRefresh;
            ViewModel.DeviceUpdate -= OnDeviceUpdate;
            ViewModel.DeviceRemove -= OnDeviceRemove;
            ViewModel.Error -= OnError;
        }

        public override long GetItemId(int position)
        {
            // The view model's -1 for a position with no device is passed through unchanged as the
            // item id.
            var deviceRef = ViewModel.GetDeviceRefByPosition(position);

            if (deviceRef != -1)
            {
                return deviceRef;
            }

            return -1;
        }

        public override int GetItemViewType(int position)
        {
            // The layout resource id doubles as the view type, so OnCreateViewHolder can inflate
            // viewType directly.
            if (!ViewModel.IsPositionThermostatDevice(position))
            {
                return Resource.Layout.HsDeviceGrid;
            }
            return Resource.Layout.HsDeviceGridThermostat;
        }

        public override Android.Support.V7.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView;
            switch (viewType)
            {
                case Resource.Layout.HsDeviceGridThermostat:
                    itemView = LayoutInflater.From(parent.Context).Inflate(viewType, parent, false);
                    var thermostatDeviceViewHolder = new ThermostatDeviceViewHolder(itemView);
                    // Thermostat holders get only the click handler; the color picker event is
                    // wired only for ordinary device holders.
                    thermostatDeviceViewHolder.Click += OnDeviceClick;

                    return thermostatDeviceViewHolder;
                default:
                    itemView = LayoutInflater.From(parent.Context).Inflate(viewType, parent, false);
                    var deviceViewHolder = new DeviceViewHolder(itemView);
                    deviceViewHolder.Click += OnDeviceClick;
                    deviceViewHolder.ShowColorPicker += OnShowColorPicker;


                    return deviceViewHolder;
            }
        }

        public override void OnBindViewHolder(Android.Support.V7.Widget.RecyclerView.ViewHolder holder, int position)
        {
            try
            {
                // Device holders are bound by index into Devices. Thermostat holders get a
                // separate view model looked up by position. If that lookup returns null, the
                // holder is not rebound and keeps what it showed before.
                if (holder is DeviceViewHolder deviceHolder)
                {
                    deviceHolder.SetDeviceViewModel(ViewModel.Devices[position]);
                    return;
                }

                if (holder is ThermostatDeviceViewHolder thermostatHolder)
                {
                    var thermostatViewModel = ViewModel.GetThermostatViewModelByPosition(position);
                    if (thermostatViewModel == null) return;
                    thermostatHolder.SetViewModel(thermostatViewModel);
                }
            }
            catch (System.Exception e)
            {
                HsLog.Log(this, "Error while binding view holder");
                HsLog.Log(e);
            }
        }

        public override void OnViewRecycled(Object holder)
        {
            // Each holder releases its own bindings through Recycle before the base recycling
            // runs.
            if (holder is DeviceViewHolder deviceHolder)
            {
                deviceHolder.Recycle();
            }
            else if (holder is ThermostatDeviceViewHolder thermostatHolder)
            {
                thermostatHolder.Recycle();
            }
            base.OnViewRecycled(holder);
        }

        public void ShowList()
        {
            ViewModel.ShowList();
        }

        public void HideList()
        {
            ViewModel.HideList();
        }
        
        private void OnDeviceClick(object sender, DeviceListClickEventArgs args)
        {
            switch (args.Action)
            {
                // The information and associated-device actions both hide the list before raising
                // ShowDeviceInformation.
                case EDeviceListClickActionType.Information:
                case EDeviceListClickActionType.AssociatedDevices:
                    HideList();
                    ShowDeviceInformation?.Invoke(this, args.DeviceRef);
                    break;
                case EDeviceListClickActionType.NewWidget:
                    CreateNewWidget?.Invoke(this, args.DeviceRef);
                    break;
                case EDeviceListClickActionType.ShowControls:
                case EDeviceListClickActionType.MusicControls:
                    ShowDeviceControls?.Invoke(this, args.DeviceRef);
                    break;
                case EDeviceListClickActionType.Location1:
                case EDeviceListClickActionType.Location2:
                    // Location filter clicks pass on the original sender and arguments instead of
                    // the adapter.
                    FilterChange?.Invoke(sender, args);
                    break;
                default:
                    // Any action not listed above is handed back to the view model.
                    ViewModel.PostDeviceClick(sender, args);
                    break;
            }
        }
        
        private void OnShowColorPicker(object sender, DeviceControlClickEventArgs args)
        {
            ShowColorPicker?.Invoke(sender, args);
        }

        /// <summary>
        /// Every DataRefresh logs, marks the adapter as drawn and raises DataLoaded.
        /// </summary>
        private void OnDataRefresh(object sender, EventArgs args)
        {
            HsLog.Log(this, "Sending notice about data refresh");
            HasDrawnOnce = true;
            DataLoaded?.Invoke(this, EventArgs.Empty);
        }

        private void OnError(object sender, string message)
        {
            Error?.Invoke(sender, message);
        }

        private void OnDeviceRemove(object sender, int position)
        {
            // Removals reported before the first data refresh are dropped.
            if (!HasDrawnOnce) return;
            ItemRemove?.Invoke(this, position);
        }

        private void OnDeviceUpdate(object sender, int position)
        {
            // The update is logged even when it is dropped because no refresh has happened yet.
            HsLog.Log(this, "Device refresh event for device at position " + position);
            if (!HasDrawnOnce) return;
            ItemUpdate?.Invoke(this, position);
        }
    }
}
