/*
 * Builds a dashboard widget view of a device, either from the widget stored in the data store or
 * as a new widget for a device ref. Both paths use the primary device when one is set, otherwise
 * the widget's own device, for the status label, the control grid adapter and the widget image.
 * Once setup succeeds, a status-bar adapter of associated devices is built and the view model
 * subscribes to image updates from the store, which Dispose removes. ChangePrimaryDeviceAsync
 * repeats the primary device selection after the primary ref changes.
 */
using System;
using System.Threading.Tasks;
using ObbeRio.Model;
using ObbeRio.Model.Devices;
using ObbeRio.Model.EventArguments;
using ObbeRio.Model.Widgets;
using ObbeRio.Util;
using ObbeRio.ViewModel.Controls;
using ObbeRio.ViewModel.Devices;

namespace ObbeRio.ViewModel.Dashboards
{
    public class DeviceWidgetViewModel : DeviceViewModel, IDisposable
    {
        /// <summary>
        /// Raised after WidgetStatusImage is replaced by an image update for the shown device, or
        /// after a fetch returns non-empty bytes.
        /// </summary>
        public event EventHandler WidgetStatusImageLoad;

        public bool IsStatusBarVisible { get; protected set; }
        public bool IsNameVisible { get; private set; } = true;
        public bool IsLocationVisible { get; private set; } = true;
        public bool IsStatusTextVisible { get; private set; } = true;
        public bool IsStatusImageVisible { get; private set; } = true;
        public bool IsControlGridVisible { get; protected set; } = true;
        public string StatusLabel { get; private set; } = "???";
        public byte[] WidgetStatusImage { get; private set; } = new byte[0];
        public int ControlPairCount { get; private set; }
        public string LocationLabel { get; private set; }
        public string DeviceNameLabel { get; private set; }
        public string Location1Value { get; private set; }
        public string Location2Value { get; private set; }
        public string WidgetId => Widget.Id;
        /// <summary>
        /// Names captured from the base device view model at construction, kept apart from the
        /// widget's own name and location.
        /// </summary>
        public string SourceName { get; set; }  
        public string SourceLocation { get; set; }
        protected HsDevice PrimaryDevice { get; set; }
        /// <summary>
        /// Holds an empty string rather than null when no primary device is set, and is passed
        /// as-is to the associated-device adapter.
        /// </summary>
        protected string PrimaryDeviceRef { get; set; } = "";
        public DeviceWidget Widget { get; set; }

        /// <summary>
        /// Loads the stored copy by the widget's id instead of using the passed object; if the
        /// stored entry is not a DeviceWidget, the constructor stops early with defaults, no
        /// adapters and no image subscription.
        /// </summary>
        public DeviceWidgetViewModel(DeviceWidget widget) : base(widget.DeviceRef, false)
        {
            HsLog.Log(this, "Existing widget");

            // Copy the local stored widget            
            if ((Widget = DataStore.WidgetMap[widget.Id] as DeviceWidget) == null)
            {
                return;
            }

            IsNameVisible = Widget.ShowName;
            IsLocationVisible = Widget.ShowLocation1 || Widget.ShowLocation2;
            IsStatusTextVisible = Widget.ShowStatusText;
            IsStatusImageVisible = Widget.ShowStatusImage;
            // The status bar and control grid show only when the widget is taller than one row and
            // the matching option is on.
            IsStatusBarVisible = Widget.ShowRelatedDevices && Widget.RowSpan > 1;
            IsControlGridVisible = Widget.ShowControls && Widget.RowSpan > 1;

            DeviceNameLabel = Widget.Name;
            LocationLabel = Widget.GetLocationLabel();
            Location1Value = Widget.Location1;
            Location2Value = Widget.Location2;

            // When a primary device is set, it supplies the status, controls and image instead of
            // the widget's own device.
            if (Widget.IsPrimaryDeviceSet)
            {
                PrimaryDevice = DataStore.DeviceMap[Widget.PrimaryDeviceRef];
                PrimaryDeviceRef = PrimaryDevice.Ref;
                StatusLabel = PrimaryDevice.Status;

                // A device without controls hides the grid even when the widget option is on.
                if (PrimaryDevice.IsControlDevice)
                {
                    ControlsAdapterViewModel = new ControlDataAdapterViewModel(PrimaryDevice.Ref);
                    ControlPairCount = PrimaryDevice.ControlPairs.Count;
                }
                else
                {
                    IsControlGridVisible = false;
                }
            }
            else
            {
                StatusLabel = Device.Status;

                if (Device.IsControlDevice)
                {
                    ControlsAdapterViewModel = new ControlDataAdapterViewModel(Device.Ref);
                    ControlPairCount = Device.ControlPairs.Count;
                }
                else
                {
                    IsControlGridVisible = false;
                }
            }

            // Always built on the widget's own device, with the primary ref or an empty string
            // passed alongside.
            StatusDevicesAdapterViewModel =
                new AssociatedDeviceDataAdapterViewModel(Device.Ref, PrimaryDeviceRef,
                    AssociatedDeviceDataAdapterViewModel.EAssociatedDeviceViewType.StatusBar,
                    isBatteryVisible: true,
                    isCentralSceneVisible: true);

            // Store names and locations in case the server object changes
            SourceName = base.DeviceNameLabel;
            SourceLocation = base.LocationLabel;

            // The subscription keeps this view model referenced by the store until Dispose removes
            // the handler.
            DataStore.ImageUpdated += OnImageUpdated;
        }

        /// <summary>
        /// Creates a fresh widget for the device; no stored visibility options are read, so they
        /// keep their defaults, and the primary device comes from the base device view model.
        /// </summary>
        public DeviceWidgetViewModel(string deviceRef) : base(deviceRef, false)
        {
            HsLog.Log(this, "New widget");

            // If there is no existing widget, create a new one
            if (!DataStore.DeviceMap.ContainsKey(deviceRef))
            {
                // A missing device leaves Widget null and skips all remaining setup.
                HsLog.Log(this, "Error. No device in map");
                return;
            }

            var device = DataStore.DeviceMap[deviceRef];


            Widget = new DeviceWidget(2, 1, device);

            DeviceNameLabel = Widget.Name;
            LocationLabel = Widget.GetLocationLabel();
            // Location values come from the base device view model here, while the stored-widget
            // path reads them from the widget.
            Location1Value = base.Location1Value;
            Location2Value = base.Location2Value;

            if (Device.IsPrimaryDeviceSet)
            {
                PrimaryDevice = base.PrimaryDevice;
                PrimaryDeviceRef = PrimaryDevice.Ref;
                // Records the primary device ref on the new widget.
                Widget.PrimaryDeviceRef = PrimaryDeviceRef;
                StatusLabel = PrimaryDevice.Status;

                if (PrimaryDevice.IsControlDevice)
                {
                    ControlsAdapterViewModel = new ControlDataAdapterViewModel(PrimaryDevice.Ref);
                    ControlPairCount = PrimaryDevice.ControlPairs.Count;
                }
                else
                {
                    IsControlGridVisible = false;
                }
            }
            else
            {
                StatusLabel = Device.Status;

                if (Device.IsControlDevice)
                {
                    ControlsAdapterViewModel = new ControlDataAdapterViewModel(Device.Ref);
                    ControlPairCount = Device.ControlPairs.Count;
                }
                else
                {
                    IsControlGridVisible = false;
                }
            }

            StatusDevicesAdapterViewModel =
                new AssociatedDeviceDataAdapterViewModel(Device.Ref, PrimaryDeviceRef,
                    AssociatedDeviceDataAdapterViewModel.EAssociatedDeviceViewType.StatusBar,
                    isBatteryVisible: true,
                    isCentralSceneVisible: true);

            // Store names and locations in case the server object changes
            SourceName = base.DeviceNameLabel;
            SourceLocation = base.LocationLabel;

            DataStore.ImageUpdated += OnImageUpdated;
        }

        /// <summary>
        /// Calls the base Dispose, then removes the image-update handler; removing a handler that
        /// was never added does nothing.
        /// </summary>
        public void Dispose()
        {
            base.Dispose();
            DataStore.ImageUpdated -= OnImageUpdated;
        }

        /// <summary>
        /// Accepts only images for the device the widget shows: the primary device when set,
        /// otherwise the widget's device.
        /// </summary>
        private void OnImageUpdated(object sender, HsmImageEventArgs args)
        {
            if (PrimaryDevice != null && PrimaryDevice.Ref == args.DeviceRef)
            {
                WidgetStatusImage = args.ImageBytes;
                OnWidgetStatusImageLoad();
            }
            else if (PrimaryDevice == null && Device != null && Device.Ref == args.DeviceRef)
            {
                WidgetStatusImage = args.ImageBytes;
                OnWidgetStatusImageLoad();
            }
        }

        /// <summary>
        /// Returns the first visible one of name, status text and location label, or null when all
        /// three are hidden.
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

        /// <summary>
        /// Loads the image of the primary device, or of the widget's device when none is set; a
        /// device without a status image gets an empty array and raises no load event.
        /// </summary>
        public async Task GetWidgetStatusImageAsync()
        {
            if (PrimaryDevice == null)
            {
                HsLog.Log(this, "Getting widget status image for device " + Device.Ref + " | " + Device.StatusImage);
                WidgetStatusImage = Device.HasStatusImage ? DataStore.GetDeviceImageByRef(Device.Ref) : new byte[0];
                if (WidgetStatusImage.Length != 0)
                    OnWidgetStatusImageLoad();
            }
            else
            {
                HsLog.Log(this, "Getting widget status image for device " + PrimaryDevice.Ref + " | " + PrimaryDevice.StatusImage);
                WidgetStatusImage = PrimaryDevice.HasStatusImage ? DataStore.GetDeviceImageByRef(PrimaryDevice.Ref) : new byte[0];
                if (WidgetStatusImage.Length != 0)
                    OnWidgetStatusImageLoad();
            }
        }

        public int GetControlGridSpan(int defaultSpan)
        {
            // Falls back to the widget's device when no primary device is set.
            return GetControlGridSpan(PrimaryDevice ?? Device, defaultSpan);
        }

        /// <summary>
        /// Sets the new primary ref on the widget, then rebuilds the status label, control adapter,
        /// grid visibility and status-bar adapter for the device that now applies.
        /// </summary>
        protected async Task ChangePrimaryDeviceAsync(string deviceRef)
        {
            Widget.PrimaryDeviceRef = deviceRef;

            if (Widget.IsPrimaryDeviceSet)
            {
                PrimaryDevice = DataStore.DeviceMap[Widget.PrimaryDeviceRef];
                PrimaryDeviceRef = PrimaryDevice.Ref;
                StatusLabel = PrimaryDevice.Status;

                if (PrimaryDevice.IsControlDevice)
                {
                    ControlsAdapterViewModel = new ControlDataAdapterViewModel(PrimaryDevice.Ref);
                    ControlPairCount = PrimaryDevice.ControlPairs.Count;
                    // Here grid visibility follows ShowControls alone, with no row-span check as
                    // in the stored-widget constructor.
                    IsControlGridVisible = Widget.ShowControls;
                }
                else
                {
                    IsControlGridVisible = false;
                }
            }
            else
            {
                // Clearing to null and an empty ref makes image updates and GetControlGridSpan
                // fall back to the widget's device.
                PrimaryDevice = null;
                PrimaryDeviceRef = "";
                StatusLabel = Device.Status;

                if (Device.IsControlDevice)
                {
                    ControlsAdapterViewModel = new ControlDataAdapterViewModel(Device.Ref);
                    ControlPairCount = Device.ControlPairs.Count;
                    IsControlGridVisible = Widget.ShowControls;
                }
                else
                {
                    IsControlGridVisible = false;
                }
            }

            StatusDevicesAdapterViewModel =
                new AssociatedDeviceDataAdapterViewModel(Device.Ref, PrimaryDeviceRef,
                    AssociatedDeviceDataAdapterViewModel.EAssociatedDeviceViewType.StatusBar,
                    isBatteryVisible: true,
                    isCentralSceneVisible: true);
        }

        protected void OnWidgetStatusImageLoad()
        {
            WidgetStatusImageLoad?.Invoke(this, EventArgs.Empty);
        }
    }
}
