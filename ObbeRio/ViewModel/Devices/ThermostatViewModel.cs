/*
 * Builds a thermostat view from the devices associated with a root device. It looks for mode
 * status, temperature, fan-mode status, heat and cool setpoint, mode control and fan-mode control
 * devices; each one is optional and sets visibility flags only when found. Images reach the view
 * either through the Get...ImageAsync calls, which read from the data store, or through the
 * store's ImageUpdated event; each fills one byte array and raises its matching load event.
 * Setpoint buttons move a local value within the control pair's range, update the label at once,
 * and send the value to the device only after 5 seconds pass with no further change to that
 * setpoint.
 */
using ObbeRio.Model.ControlTypes;
using ObbeRio.Model.Data;
using ObbeRio.Model.Devices;
using ObbeRio.Model.EventArguments;
using ObbeRio.Util;
using ObbeRio.ViewModel.Controls;
using ObbeRio.ViewModel.ControlTypes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;

namespace ObbeRio.ViewModel.Devices
{
    public class ThermostatViewModel : DeviceViewModel, System.IDisposable
    {
        public bool IsFanModeDeviceVisible { get; set; }

        public bool IsModeControlGridVisible { get; set; }
        public bool IsFanModeControlGridVisible { get; set; }

        public bool IsHeatSetpointVisible { get; set; }

        public bool IsCoolSetpointVisible { get; set; }

        public HsDevice BatteryDevice { get; set; }
        public HsDevice TemperatureDevice { get; set; }
        public HsDevice ModeStatusDevice { get; set; }
        /// <summary>
        /// Empty arrays stand for "no image yet"; the Get methods raise their load event only when
        /// the array they read is non-empty.
        /// </summary>
        public Byte[] ModeImage { get; set; } = new Byte[0];
        public HsDevice ModeControlDevice { get; set; }
        public const int ControlSpan = 3;
        public HsDevice FanModeControlDevice { get; set; }

        public HsDevice FanModeStatusDevice { get; set; }
        /// <summary>
        /// Default texts are replaced by the fan mode status device's name and status when one is
        /// found.
        /// </summary>
        public string FanModeName { get; set; } = "Fan Mode";
        public string FanModeStatusText { get; set; } = "???";
        public Byte[] FanModeImage { get; set; } = new Byte[0];
        public event EventHandler ModeImageLoad;
        public event EventHandler ModeControlImageLoad;
        public event EventHandler FanModeControlImageLoad;
        public event EventHandler FanModeImageLoad;
        public HsDevice HeatSetpointDevice { get; set; }
        public HsDevice CoolSetpointDevice { get; set; }
        /// <summary>
        /// Local copy of the heat setpoint, set from the device in the constructor and then changed
        /// only by AdjustHeatSetpoint.
        /// </summary>
        private double HeatSetpoint;
        public string HeatSetpointLabel { get; set; } = "??";

        /// <summary>
        /// Local copy of the cool setpoint, set in the constructor and then changed only by
        /// AdjustCoolSetpoint.
        /// </summary>
        private double CoolSetpoint;
        public string CoolSetpointLabel { get; set; } = "??";
        public byte[] ModeControlImage { get; set; } = new byte[0];
        public byte[] FanModeControlImage { get; set; } = new byte[0];
        /// <summary>
        /// Set only when a mode control device or fan mode control device is found; otherwise these
        /// stay null.
        /// </summary>
        public ThermostatControlDataAdapterViewModel ModeControlsAdapterViewModel { get; }
        public ThermostatControlDataAdapterViewModel FanModeControlsAdapterViewModel { get; }

        public ThermostatViewModel(string deviceRef) : base(deviceRef, false)
        {
            // When StatusLabel reads "Error Loading" after the base constructor, every device
            // search is skipped and the ImageUpdated handler is never attached.
            if (StatusLabel == "Error Loading")
            {
                return;
            }
            // Set up devices
            try
            {
                // Mode status device
                ModeStatusDevice = AssociatedDevices.First(d => (d.DeviceType.Device_Type == (int)(BravoBexDeviceType.RootDeviceType.GeneralText)) && d.HasStatusImage);
            }
            catch (InvalidOperationException e)
            {
                HsLog.Log(this, "Mode status device is null");
                HsLog.Log(this, e.Message);
                ModeStatusDevice = null;
            }
            // Each lookup uses First inside its own try, so a missing device, which makes First
            // throw InvalidOperationException, disables only that part of the view.
            try
            {
                // The temperature device is a VSPE device with a Fahrenheit or Celsius subtype;
                // its status becomes the main status label, or "??" when none is found.
                TemperatureDevice = AssociatedDevices.First(d => (d.DeviceType.Device_Type == (int) (BravoBexDeviceType.RootDeviceType.VSPE))
                                                                 && ((d.DeviceType.Device_SubType == (int)BravoBexDeviceType.TemperatureDeviceSubType.TemperatureF) 
                                                                                                    || (d.DeviceType.Device_SubType == (int)BravoBexDeviceType.TemperatureDeviceSubType.TemperatureC)));
                StatusLabel = TemperatureDevice.Status;
            }
            catch (InvalidOperationException e)
            {
                HsLog.Log(this, e.Message);
                StatusLabel = "??";
            }
            try
            {
                // Fan mode status device
                FanModeStatusDevice = AssociatedDevices.First(d => d.IsFanModeStatusDevice && d.HasStatusImage);
                FanModeName = FanModeStatusDevice.Name;
                FanModeStatusText = FanModeStatusDevice.Status;
                IsFanModeDeviceVisible = true;
                // Finding a fan mode status device also turns the status bar on.
                IsStatusBarVisible = true;
            }
            catch (InvalidOperationException e)
            {
                HsLog.Log(this, e.Message);
                FanModeStatusDevice = null;
                IsFanModeDeviceVisible = false;
            }
            try
            {
                // Both setpoint searches share this one filtered list of SetPoint devices.
                IList<HsDevice> setpointDevices = AssociatedDevices.Where(d => d.DeviceType.Device_Type == (int)BravoBexDeviceType.RootDeviceType.SetPoint).ToList();

                // Heat setpoint device
                try
                {
                    // The first SetPoint device with the heat subtype wins; if none has it, the
                    // catch below tries control pairs instead.
                    HeatSetpointDevice = setpointDevices.First(d => d.DeviceType.Device_SubType == (int) (BravoBexDeviceType.SetPointDeviceSubType.Heat));
                    HeatSetpoint = HeatSetpointDevice.Value;
                    HeatSetpointLabel = "" + HeatSetpointDevice.Value;
                    IsHeatSetpointVisible = true;
                }
                catch (InvalidOperationException e)
                {
                    HsLog.Log(this, e.Message);
                    HeatSetpointDevice = null;
                    // Check control pairs for set point
                    foreach (var setpoint in setpointDevices)
                    {
                        // Fallback: a SetPoint device without the heat subtype still counts if one
                        // of its control pairs has the heat-setpoint use; the first such device is
                        // taken.
                        if (setpoint.ControlPairs.Find(c => (c.ControlUse == ControlUseGroup.HeatSetpoint().ControlUse)) != null)
                        {
                            HeatSetpointDevice = setpoint;
                            HeatSetpoint = HeatSetpointDevice.Value;
                            HeatSetpointLabel = "" + HeatSetpointDevice.Value;
                            IsHeatSetpointVisible = true;
                            break;
                        }
                    }
                }

                // Cool setpoint device
                try
                {
                    // Same two-step search as for heat, keyed on the cool subtype and then the
                    // cool-setpoint control use.
                    CoolSetpointDevice = setpointDevices.First(d => d.DeviceType.Device_SubType == (int) (BravoBexDeviceType.SetPointDeviceSubType.Cool));
                    CoolSetpoint = CoolSetpointDevice.Value;
                    CoolSetpointLabel = "" + CoolSetpointDevice.Value;
                    IsCoolSetpointVisible = true;
                }
                catch (InvalidOperationException e)
                {
                    HsLog.Log(this, e.Message);
                    CoolSetpointDevice = null;
                    // Check control pairs for set point
                    foreach (var setpoint in setpointDevices)
                    {
                        if (setpoint.ControlPairs.Find(c => (c.ControlUse == ControlUseGroup.CoolSetpoint().ControlUse)) != null)
                        {
                            CoolSetpointDevice = setpoint;
                            CoolSetpoint = CoolSetpointDevice.Value;
                            CoolSetpointLabel = "" + CoolSetpointDevice.Value;
                            IsCoolSetpointVisible = true;
                            break;
                        }
                    }
                }
                
            }
            catch (InvalidOperationException e)
            {
                // Reached by an InvalidOperationException from building the list or from inside
                // the fallback loops; both setpoint devices are then cleared.
                HsLog.Log(this, e.Message);
                HeatSetpointDevice = null;
                CoolSetpointDevice = null;
            }
            try
            {
                // Mode control device
                ModeControlDevice = AssociatedDevices.First(d => ((d.DeviceType.Device_Type == (int)(BravoBexDeviceType.RootDeviceType.GeneralListSelect)) && d.HasStatusImage));
                // Finding a mode control device shows the mode grid and builds its control adapter
                // from that device's ref.
                IsModeControlGridVisible = true;
                ModeControlsAdapterViewModel = new ThermostatControlDataAdapterViewModel(ModeControlDevice.Ref);
            }
            catch (InvalidOperationException e)
            {
                HsLog.Log(this, e.Message);
                ModeControlDevice = null;
                IsModeControlGridVisible = false;
            }
            try
            {
                // Fan mode control device
                FanModeControlDevice = AssociatedDevices.First(d => ((d.DeviceType.Device_Type == 4) && d.HasStatusImage));
                IsFanModeControlGridVisible = true;
                FanModeControlsAdapterViewModel = new ThermostatControlDataAdapterViewModel(FanModeControlDevice.Ref);
            }
            catch (InvalidOperationException e)
            {
                HsLog.Log(this, e.Message);
                // Unlike the mode control search, a missing fan mode control device leaves
                // IsFanModeControlGridVisible as it was.
                FanModeControlDevice = null;

            }
           // The status list appears when at least one status device with an image is left after
           // leaving out the battery, fan mode status and mode status devices; with ?. an absent
           // device yields null and leaves out nothing.
           if (AssociatedDevices.Count(d => d.IsStatusDevice && d.HasStatusImage && d.Ref != BatteryDeviceRef && d.Ref != FanModeStatusDevice?.Ref && d.Ref != ModeStatusDevice?.Ref) >= 1)
            {
                IsStatusDeviceListVisible = true;
                IsStatusBarVisible = true;
                StatusDevicesAdapterViewModel = new AssociatedDeviceDataAdapterViewModel(Device.Ref, ModeStatusDevice?.Ref, AssociatedDeviceDataAdapterViewModel.EAssociatedDeviceViewType.StatusBar,
                    isBatteryVisible: true,
                    isFanModeDeviceVisible: true);
            }
            // Attached last, and only on the path that loaded the device; Dispose detaches it.
            DataStore.ImageUpdated += OnImageUpdated;
        }
        public void Dispose()
        {
            base.Dispose();
            DataStore.ImageUpdated -= OnImageUpdated;
        }
        /// <summary>
        /// Routes an image to the first role whose device ref matches, in the order mode status,
        /// fan mode status, fan mode control, mode control, battery; a device filling two roles
        /// updates only the first.
        /// </summary>
        private void OnImageUpdated(object sender, HsmImageEventArgs args)
        {
            if (ModeStatusDevice != null && ModeStatusDevice.Ref == args.DeviceRef)
            {
                ModeImage = args.ImageBytes;
                OnModeImageLoad();
            }
            else if (FanModeStatusDevice != null && FanModeStatusDevice.Ref == args.DeviceRef)
            {
                FanModeImage = args.ImageBytes;
                OnFanModeImageLoad();
            }
            else if (FanModeControlDevice != null && FanModeControlDevice.Ref == args.DeviceRef)
            {
                FanModeControlImage = args.ImageBytes;
                OnFanModeControlImageLoad();
            }
            else if (ModeControlDevice != null && ModeControlDevice.Ref == args.DeviceRef)
            {
                ModeControlImage = args.ImageBytes;
                OnModeControlImageLoad();
            }
            else if (BatteryDeviceRef == args.DeviceRef)
            {
                BatteryImage = args.ImageBytes;
                OnBatteryImageLoad();
            }
        }
        /// <summary>
        /// Adjusts the heat (low) setpoint of the device. Must be a value of either -1 or 1
        /// </summary>
        /// <param name="direction">A value either -1 or 1 to increase or decrease the low setpoint temp</param>
        public void AdjustHeatSetpoint(int direction)
        {
            // HeatSetpointDevice must be non-null here; a device without a heat-setpoint control
            // pair leaves the setpoint unchanged.
            var heatSetpointPair = HeatSetpointDevice.ControlPairs.Find(c => c.ControlUse == ControlUseGroup.HeatSetpoint().ControlUse);
            if (heatSetpointPair == null)
            {
                return;
            }
            var lowerLimit = heatSetpointPair.Range.RangeStart;
            var upperLimit = heatSetpointPair.Range.RangeEnd;
            // Example: with a range of 60 to 80 and HeatSetpoint 80, direction 1 gives 81 > 80 and
            // nothing happens, while direction -1 gives 79 and goes on.
            if (HeatSetpoint + direction > upperLimit || HeatSetpoint + direction < lowerLimit)
            {
                return;
            }
            HeatSetpoint += (direction);
            HeatSetpointLabel = "" + HeatSetpoint;
            // Label and HeatSetpointChange update at once; only the send to the device is delayed
            // by UpdateSetpoint.
            UpdateSetpoint(HeatSetpointDevice, HeatSetpoint);
            HeatSetpointChange?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Adjusts the cool (high) setpoint of the device. Must be a value of either -1 or 1
        /// </summary>
        /// <param name="direction">A value either -1 or 1 to increase or decrease the high setpoint temp</param>
        public void AdjustCoolSetpoint(int direction)
        {
            // CoolSetpointDevice must be non-null here; without a cool-setpoint control pair
            // nothing changes.
            var coolSetpointPair = CoolSetpointDevice.ControlPairs.Find(c => c.ControlUse == ControlUseGroup.CoolSetpoint().ControlUse);
            if (coolSetpointPair == null)
            {
                return;
            }
            var lowerLimit = coolSetpointPair.Range.RangeStart;
            var upperLimit = coolSetpointPair.Range.RangeEnd;
            // Example: with range 70 to 85 and CoolSetpoint 70, direction -1 gives 69 < 70 and is
            // rejected.
            if (CoolSetpoint + direction > upperLimit || CoolSetpoint + direction < lowerLimit)
            {
                return;
            }
            CoolSetpoint += (direction);
            CoolSetpointLabel = "" + CoolSetpoint;
            UpdateSetpoint(CoolSetpointDevice, CoolSetpoint);
            CoolSetpointChange?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Despite the async signature nothing is awaited, so it runs synchronously; ModeImage is
        /// replaced even by an empty array, but ModeImageLoad fires only for a non-empty one.
        /// </summary>
        public async Task GetModeImageAsync()
        {
            if (ModeStatusDevice == null)
            {
                HsLog.Log(this, "Mode status device is null");
                return;

            }
            ModeImage = DataStore.GetDeviceImageByRef(ModeStatusDevice.Ref);
            if (ModeImage.Length != 0)
            {
                OnModeImageLoad();
            }
        }
        /// <summary>
        /// Same pattern as GetModeImageAsync for the mode control device, returning quietly when
        /// there is none.
        /// </summary>
        public async Task GetModeControlImageAsync()
        {
            if (ModeControlDevice == null)
            { 
                return;
            }
            ModeControlImage = DataStore.GetDeviceImageByRef(ModeControlDevice.Ref);
            if (ModeControlImage.Length != 0)
            {
                OnModeControlImageLoad();
            }
        }
        /// <summary>
        /// Same pattern for the fan mode control device.
        /// </summary>
        public async Task GetFanModeControlImageAsync()
        {
            if (FanModeControlDevice == null)
            { 
                return;
            }
            FanModeControlImage = DataStore.GetDeviceImageByRef(FanModeControlDevice.Ref);
            if (FanModeControlImage.Length != 0)
            {
                OnFanModeControlImageLoad();
            }
        }
        /// <summary>
        /// Same pattern for the fan mode status device.
        /// </summary>
        public async Task GetFanModeImageAsync()
        {
            if (FanModeStatusDevice == null)
            { 
                return;
            }
            FanModeImage = DataStore.GetDeviceImageByRef(FanModeStatusDevice.Ref);
            if (FanModeImage.Length != 0)
            {
                OnFanModeImageLoad();
            }
        }
        // One pending update per setpoint device: a change of the other setpoint does not drop it
        private Dictionary<string, Timer> Timers = new Dictionary<string, Timer>();
        /// <summary>
        /// Each call stops the pending timer for the same device and starts a new one-shot 5000 ms
        /// timer, so rapid presses send only the last value; for example presses at 0 s and 3 s
        /// send one value at about 8 s.
        /// </summary>
        private void UpdateSetpoint(HsDevice device, double newValue)
        {
            if (Timers.ContainsKey(device.Ref))
            {
                Timers[device.Ref].Stop();
            }
            var timer = new Timer(5000);
            // Stored under the device ref so the next call for that device can find and stop it.
            Timers[device.Ref] = timer;
            // AutoReset false makes the timer fire once.
            timer.AutoReset = false;
            timer.Start();

            // The lambda captures newValue from this call, so each timer sends the value it was
            // made with; Elapsed runs on a thread-pool thread, not the UI thread.
            timer.Elapsed += (sender, args) =>
            {
                
                    HsLog.Log(this, "Update executing after 5 seconds for device: " + device.Ref);
                    DataStore.ControlDeviceByValue(device.Ref, newValue);
                
                return;
            };
        }
        /// <summary>
        /// These helpers raise the load events for both the Get methods and OnImageUpdated.
        /// </summary>
        private void OnModeImageLoad()
        {
            ModeImageLoad?.Invoke(this, EventArgs.Empty);
        }
        private void OnModeControlImageLoad()
        {
            ModeControlImageLoad?.Invoke(this, EventArgs.Empty);
        }
        private void OnFanModeControlImageLoad()
        {
            FanModeControlImageLoad?.Invoke(this, EventArgs.Empty);
        }
        private void OnFanModeImageLoad()
        {
            FanModeImageLoad?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Raised after an adjustment is accepted, before the delayed send to the device.
        /// </summary>
        public event EventHandler HeatSetpointChange;
        public event EventHandler CoolSetpointChange;

    }
}
