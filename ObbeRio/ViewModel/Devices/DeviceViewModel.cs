/*
 * Builds the display state for one device screen from the data store. The constructor loads the
 * device and its associated devices, picks the primary device whose status and controls are shown,
 * and sets labels, visibility flags and adapter view models for the status bar and control grids.
 * Images arrive separately, pulled by the Get...ImageAsync methods or pushed through the store's
 * ImageUpdated event, and each kind raises its own load event so the view can redraw. Control
 * commands target PrimaryDeviceRef. The constructor subscribes to ImageUpdated, so Dispose is
 * needed to detach the handler.
 */
using ObbeRio.Model.Devices;
using ObbeRio.Model.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using ObbeRio.Model;
using ObbeRio.Model.EventArguments;
using ObbeRio.ViewModel.Controls;
using ObbeRio.Util;
using System.Threading.Tasks;

namespace ObbeRio.ViewModel.Devices
{ 
    public class DeviceViewModel : IDisposable
    {
        #region Public Fields

        /// <summary>
        /// The "???" placeholders remain when the constructor stops early or the parameterless
        /// constructor is used.
        /// </summary>
        public string DeviceNameLabel { get; protected set; } = "???";

        public string LocationLabel { get; protected set; } = "???";

        public string StatusLabel { get; protected set; } = "???";

        public byte[] StatusImage { get; protected set; } = new byte[0];

        public bool IsBatteryDeviceVisible { get; protected set; }
        public bool IsCentralSceneDeviceVisible { get; protected set; }

        public bool IsStatusBarVisible { get; protected set; }
        public bool IsStatusDeviceListVisible { get; protected set; }
        public bool IsControlGridVisible { get; protected set; }
        public bool IsControlDeviceGridVisible { get; protected set; }

        public string Location1Label { get; protected set; } = "Location 1";
        public string Location2Label { get; protected set; } = "Location 2";
        public string Location1Value { get; protected set; } = "???";
        public string Location2Value { get; protected set; } = "???";

        public string MenuGoToLocation1Text => "Go to " + Location1Value;
        public string MenuGoToLocation2Text => "Go to " + Location2Value;

        public bool IsGoToLoc1MenuItemVisible { get; protected set; }
        public bool IsGoToLoc2MenuItemVisible { get; protected set; }
        public bool IsControlsMenuItemVisible { get; protected set; }

        public string LastChangedValue { get; protected set; } = "???";

        /// <summary>
        /// Set only in the constructor and only when the primary is a control device; otherwise it
        /// stays 0.
        /// </summary>
        public int ControlPairCount { get; }

        public string BatteryPercentage { get; protected set; } = "???%";
        public byte[] BatteryImage { get; protected set; } = new byte[0];
        public string BatteryDeviceName { get; protected set; } = "Battery";
        public string BatteryTooltipText { get; protected set; } = "???";

        public string CentralSceneName { get; protected set; } = "Central Scene";
        public string CentralSceneStatusText { get; protected set; } = "???";
        public byte[] CentralSceneImage { get; protected set; } = new byte[0];

        public HsDevice Device { get; protected set; } = new HsDevice();

        public HsDevice PrimaryDevice { get; protected set; } = new HsDevice();

        /// <summary>
        /// DeviceRef is the device the screen was opened for; PrimaryDeviceRef is the one whose
        /// status, image and controls are used, and the two differ when a root device has a primary
        /// set.
        /// </summary>
        public string DeviceRef { get; } = "";

        public string PrimaryDeviceRef { get; } = "";

        #endregion
        
        #region Private Vars

        protected bool IsInitialized { get; set; }

        protected string BatteryDeviceRef { get; set; } = "";
        protected string CentralSceneDeviceRef { get; set; } = "";
        
        /// <summary>
        /// Holds every device returned by GetDeviceAndAssociatedByRef except the first, which is
        /// Device itself.
        /// </summary>
        protected List<HsDevice> AssociatedDevices { get; set; } = new List<HsDevice>();

        #endregion

        public event EventHandler DeviceUpdated;
        public event EventHandler StatusImageLoad; 
        public event EventHandler BatteryImageLoad; 
        public event EventHandler CentralSceneImageLoad; 

        public ControlDataAdapterViewModel ControlsAdapterViewModel { get; protected set; }
        
        public AssociatedDeviceDataAdapterViewModel StatusDevicesAdapterViewModel { get; protected set; }
        public AssociatedDeviceDataAdapterViewModel ControlDevicesAdapterViewModel { get; protected set; }

        protected static BravoBexDataStore DataStore => BravoBexDataStore.Instance;

        public DeviceViewModel(string deviceRef, bool ignorePrimary = false)
        {
            try
            {
                DeviceRef = deviceRef;

                // The store returns the requested device at index 0 followed by its associated
                // devices; removing index 0 leaves only the associates.
                var deviceAndAssociated = DataStore.GetDeviceAndAssociatedByRef(deviceRef);

                Device = deviceAndAssociated[0];
                deviceAndAssociated.RemoveAt(0);

                AssociatedDevices = deviceAndAssociated;

                if (ignorePrimary)
                {
                    // With ignorePrimary, the device acts as its own primary even when it is a
                    // root device with a primary set.
                    PrimaryDevice = Device;
                    PrimaryDeviceRef = DeviceRef;
                }
                else
                {
                    // Only a root device with a primary set redirects to an associate; every other
                    // device is its own primary.
                    PrimaryDevice = Device.IsRootDevice && Device.IsPrimaryDeviceSet ? AssociatedDevices.Find(d => d.Ref == Device.PrimaryDeviceRef) : Device;
                    PrimaryDeviceRef = Device.IsRootDevice && Device.IsPrimaryDeviceSet ? AssociatedDevices.Find(d => d.Ref == Device.PrimaryDeviceRef).Ref : DeviceRef;
                }

                ///// Visible Status Info /////
                DeviceNameLabel = Device.Name;
                LocationLabel = Device.GetLocationLabel(DataStore.ActiveSystem.IsLocation1First);
                // use primary device's status for display
                StatusLabel = PrimaryDevice.Status;
                // A LastChange year before 1800 is treated as unset, e.g. DateTime.MinValue (year
                // 1) shows "N/A".
                LastChangedValue = PrimaryDevice.LastChange.Year < 1800 ? "N/A" : PrimaryDevice.LastChange.ToLocalTime().ToString();

                ///// Menu Device Status Info /////
                if (DataStore.ActiveSystem.IsLocation1First)
                {
                    // Labels and values swap when location 2 is shown first, so the Location1
                    // members always mean the first-shown location, matching the list filter. A
                    // go-to menu item becomes visible only when its value is non-blank; otherwise
                    // the value stays "???".
                    Location1Label = DataStore.ActiveSystem.Location1Label;
                    Location2Label = DataStore.ActiveSystem.Location2Label;
                    if (!string.IsNullOrWhiteSpace(Device.Location))
                    {
                        IsGoToLoc1MenuItemVisible = true;
                        Location1Value = Device.Location;
                    }
                    if (!string.IsNullOrWhiteSpace(Device.Location2))
                    {
                        IsGoToLoc2MenuItemVisible = true;
                        Location2Value = Device.Location2;
                    }
                }
                else
                {
                    Location1Label = DataStore.ActiveSystem.Location2Label;
                    Location2Label = DataStore.ActiveSystem.Location1Label;
                    if (!string.IsNullOrWhiteSpace(Device.Location2))
                    {
                        IsGoToLoc1MenuItemVisible = true;
                        Location1Value = Device.Location2;
                    }
                    if (!string.IsNullOrWhiteSpace(Device.Location))
                    {
                        IsGoToLoc2MenuItemVisible = true;
                        Location2Value = Device.Location;
                    }
                }

                ///// Control Grid /////
                if (PrimaryDevice.IsControlDevice)
                {
                    // The grid shows the primary's control pairs, so a root device with a primary
                    // shows the primary's controls.
                    IsControlGridVisible = true;
                    ControlsAdapterViewModel = new ControlDataAdapterViewModel(PrimaryDeviceRef);
                    ControlPairCount = PrimaryDevice.ControlPairs.Count;
                }

                ///// Async Image Loading /////
                DataStore.ImageUpdated += OnImageUpdated;

                // Only do further status processing on non-child root devices because association is in effect
                if (!Device.IsRootDevice || Device.IsChildDevice)
                {
                    // Non-root and child devices stop here, with no controls menu item, battery,
                    // central scene, status list or control device grid.
                    return;
                }

                if (Device.IsControlDevice)
                {
                    IsControlsMenuItemVisible = true;
                }

                ///// Battery Device /////
                try
                {
                    // First throws InvalidOperationException when nothing matches, which the catch
                    // below turns into a hidden battery area; the first battery device with an
                    // image wins.
                    HsDevice batteryDevice = AssociatedDevices.First(d => d.IsBatteryDevice && d.HasStatusImage);
                    BatteryDeviceRef = batteryDevice.Ref;

                    var batteryValue = batteryDevice.Value;
                    // A value of 255 shows "!!!!" and 254 shows "???%"; any other value shows the
                    // device's status text.
                    if (255d.Equals(batteryValue))
                    {
                        BatteryPercentage = "!!!!";
                    }
                    else if (254d.Equals(batteryValue))
                    {
                        BatteryPercentage = "???%";
                    }
                    else
                    {
                        BatteryPercentage = batteryDevice.Status;
                    }
                    BatteryDeviceName = batteryDevice.Name;
                    BatteryTooltipText = batteryDevice.Status;
                    IsBatteryDeviceVisible = true;
                    IsStatusBarVisible = true;
                }
                catch (InvalidOperationException)
                {
                    // With a null ref, the Ref comparisons in the status count below exclude no
                    // device as a battery.
                    BatteryDeviceRef = null;
                    IsBatteryDeviceVisible = false;
                }

                ///// Central Scene Device /////
                try
                {
                    HsDevice centralSceneDevice = AssociatedDevices.First(d => d.IsCentralSceneDevice && d.HasStatusImage);
                    CentralSceneDeviceRef = centralSceneDevice.Ref;
                    CentralSceneName = centralSceneDevice.Name;
                    CentralSceneStatusText = centralSceneDevice.Status;
                    IsCentralSceneDeviceVisible = true;
                    IsStatusBarVisible = true;
                }
                catch (InvalidOperationException)
                {
                    CentralSceneDeviceRef = null;
                    IsCentralSceneDeviceVisible = false;
                }


                ///// Associated Device Status Bar List /////
                int statusDeviceCount = AssociatedDevices.Count(d => d.IsStatusDevice && d.HasStatusImage && d.Ref != BatteryDeviceRef && d.Ref != CentralSceneDeviceRef);
                if (statusDeviceCount >= 1)
                {
                    IsStatusDeviceListVisible = true;
                    IsStatusBarVisible = true;
                    StatusDevicesAdapterViewModel = new AssociatedDeviceDataAdapterViewModel(DeviceRef, PrimaryDeviceRef, AssociatedDeviceDataAdapterViewModel.EAssociatedDeviceViewType.StatusBar);
                }

                ///// Associated Control Device Grid /////
                if (GetControlDeviceCount() >= 1)
                {
                    IsControlDeviceGridVisible = true;
                    ControlDevicesAdapterViewModel = new AssociatedDeviceDataAdapterViewModel(DeviceRef, PrimaryDeviceRef, AssociatedDeviceDataAdapterViewModel.EAssociatedDeviceViewType.ControlGrid);
                }
            }
            catch (KeyNotFoundException e)
            {
                // Only a missing key is caught here, and any other exception reaches the caller.
                // The visibility flags are forced off, but labels set before the failure keep
                // their values.
                HsLog.Log(this, e.Message);
                StatusLabel = "Error Loading";
                IsBatteryDeviceVisible = false;
                IsCentralSceneDeviceVisible = false;
                IsStatusBarVisible = false;
                IsControlDeviceGridVisible = false;
                IsControlGridVisible = false;
            }
        }

        public DeviceViewModel()
        {
            // This instance keeps every placeholder value and never subscribes to ImageUpdated.
            HsLog.Log(this, "Constructing empty device");
        }

        public void Dispose()
        {
            HsLog.Log(this, "Disposing device " + DeviceRef);
            // Detaching the handler stops the store from calling into this instance; removing a
            // handler that was never added has no effect in C#.
            DataStore.ImageUpdated -= OnImageUpdated;
        }

        private void OnImageUpdated(object sender, HsmImageEventArgs args)
        {
            // The refs are checked in order primary, battery, central scene, so a ref matching
            // more than one updates only the first.
            if (PrimaryDeviceRef == args.DeviceRef)
            {
                StatusImage = args.ImageBytes;
                OnStatusImageLoad();
            }
            else if (BatteryDeviceRef == args.DeviceRef)
            {
                BatteryImage = args.ImageBytes;
                OnBatteryImageLoad();
            }
            else if (CentralSceneDeviceRef == args.DeviceRef)
            {
                CentralSceneImage = args.ImageBytes;
                OnCentralSceneImageLoad();
            }
        }

        protected void OnDeviceUpdated()
        {
            // IsInitialized is set to true only here.
            IsInitialized = true;
            DeviceUpdated?.Invoke(this, EventArgs.Empty);
        }

        public void ControlDeviceByValue(double value)
        {
            DataStore.ControlDeviceByValue(PrimaryDeviceRef, value);
        }

        public void ControlDeviceByIndex(string value, double controlValue)
        {
            DataStore.ControlDeviceByIndexAsync(PrimaryDeviceRef, value, controlValue);
        }

        public int GetControlGridSpan(int defaultSpan)
        {
            return GetControlGridSpan(PrimaryDevice, defaultSpan);
        }

        /// <summary>
        /// Non-control devices use the default span, and a single pair uses its own column span. A
        /// set of pairs that all share one of three types uses the widest pair. Any other mix uses
        /// the furthest last column, never below defaultSpan.
        /// </summary>
        protected int GetControlGridSpan(HsDevice device, int defaultSpan)
        {
            if (!device.IsControlDevice)
            {
                return defaultSpan;
            }

            if (device.ControlPairs.Count == 1)
            {
                return device.ControlPairs[0].ControlLocColumnSpan;
            }

            // The widest-pair case starts at 1, so it can come out smaller than defaultSpan.
            int span = 1;

            if (device.ControlPairs.All(c => c.ControlType == EControlType.Values) || device.ControlPairs.All(c => c.ControlType == EControlType.SingleTextFromList) || device.ControlPairs.All(c => c.ControlType == EControlType.RadioOption))
            {
                foreach (ControlPair pair in device.ControlPairs)
                {
                    if (pair.ControlLocColumnSpan > span)
                    {
                        span = pair.ControlLocColumnSpan;
                    }
                }
                return span;
            }

            // default to number of columns defined by BravoBex, usually two
            span = defaultSpan;

            foreach (ControlPair pair in device.ControlPairs)
            {
                // A pair at column 3 with span 2 ends at column 4, so with defaultSpan 2 the
                // result becomes 4.
                int lastColumn = pair.ControlLocColumn + pair.ControlLocColumnSpan - 1;
                if (lastColumn > span)
                {
                    span = lastColumn;
                }
            }

            return span;
        }

        public int GetControlDeviceCount()
        {
            // The primary is left out because its controls already fill the control grid.
            return AssociatedDevices.Count(d => d.IsControlDevice && d.Ref != PrimaryDeviceRef);
        }

        public bool IsToggleSwitch()
        {
            return PrimaryDevice.IsToggleSwitch;
        }

        public bool IsToggledOn()
        {
            if (!PrimaryDevice.IsToggleSwitch)
            {
                throw new InvalidOperationException("Device is not a toggle switch");
            }

            // Any status containing "ON" in any case counts as on, e.g. "On" returns true.
            return PrimaryDevice.Status.ToUpper().Contains("ON");
        }

        /// <summary>
        /// The result is the expected new state worked out from the status read before the change
        /// lands, e.g. status "On" returns false.
        /// </summary>
        public bool TryToggleDevice()
        {
            if (!PrimaryDevice.IsToggleSwitch)
            {
                throw new InvalidOperationException("Device is not a toggle switch");
            }

            // This only attempts to togle the control, it doesn't confirm it was successful
            // It should be ok because it always *should* work, and might cause race conditions
            // if status is checked right now because status change hasn't been queued yet
            ControlDeviceByValue(PrimaryDevice.GetOppositeToggleControlValue());

            // The assumption here is that the control value is the actual value returned by the device,
            // in this case the text displayed which is expected to contain "ON" if it's a toggle switch that's ON.
            // Same reasoning as above about checking to see if the control worked
            return !PrimaryDevice.Status.ToUpper().Contains("ON");
        }

        #region Load status image for device
        public async Task GetStatusImageAsync()
        {
            HsLog.Log(this, "Getting status image for device " + PrimaryDevice.Ref + " | " + PrimaryDevice.StatusImage);

            // An image is fetched only when the primary has a status image; an empty result raises
            // no event.
            StatusImage = PrimaryDevice.HasStatusImage ? DataStore.GetDeviceImageByRef(PrimaryDevice.Ref) : new byte[0];

            if (StatusImage.Length > 0)
            {
                OnStatusImageLoad();
            }
        }

        /// <summary>
        /// get image for battery device so the cell image can be updated
        /// </summary>
        public async Task GetBatteryImageAsync()
        {
            // The battery is visible only when the constructor found a battery device, so
            // BatteryDeviceRef is set when fetched.
            if (!IsBatteryDeviceVisible)
            {
                return;
            }

            // Errors are logged and swallowed here, while the central scene fetch below lets
            // exceptions reach the caller.
            try
            {
                BatteryImage = DataStore.GetDeviceImageByRef(BatteryDeviceRef);

                if (BatteryImage.Length > 0)
                {
                    OnBatteryImageLoad();
                }
            }
            catch (Exception e)
            {
                HsLog.Log(this, "Error while getting battery image");
                HsLog.Log(e);
            }
        }

        /// <summary>
        /// get image for central scene device so the cell image can be updated
        /// </summary>
        public async Task GetCentralSceneImageAsync()
        {
            // The central scene is visible only when the constructor found one, so
            // CentralSceneDeviceRef is set when fetched.
            if (!IsCentralSceneDeviceVisible)
            {
                return;
            }
            CentralSceneImage = DataStore.GetDeviceImageByRef(CentralSceneDeviceRef);

            if (CentralSceneImage.Length > 0)
            {
                OnCentralSceneImageLoad();
            }
        }
        #endregion

        protected void OnStatusImageLoad()
        {
            // The handlers are raised on whatever thread runs the fetch or the store's
            // ImageUpdated event.
            StatusImageLoad?.Invoke(this, EventArgs.Empty);
        }

        protected void OnBatteryImageLoad()
        {
            BatteryImageLoad?.Invoke(this, EventArgs.Empty);
        }

        protected void OnCentralSceneImageLoad()
        {
            CentralSceneImageLoad?.Invoke(this, EventArgs.Empty);
        }
    }
}
