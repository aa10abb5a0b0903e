using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using ObbeRio.Model.ControlTypes;
using ObbeRio.Util;

namespace ObbeRio.Model.Devices
{
    /// <summary>
    /// The app's device: what the system reports plus its control pairs and the primary device chosen for it.
    /// Kept in devices.json and widgets.json.
    /// </summary>
    [JsonObject]
    public class HsDevice : BravoBexDevice
    {
        private List<ControlPair> controlPairs = new List<ControlPair>();

        [JsonProperty("control_pairs")]
        public List<ControlPair> ControlPairs
        {
            get { return controlPairs; }
            // A null set is turned into an empty list, so the Count-based checks below cannot
            // throw.
            set { controlPairs = value ?? new List<ControlPair>(); }
        }

        /// <summary>
        /// The associated device whose status and controls stand for a root device. "-1" means none.
        /// </summary>
        [JsonProperty("primary_device_ref")]
        public string PrimaryDeviceRef { get; set; }

        [JsonIgnore]
        public bool IsPrimaryDeviceSet { get { return ( !string.IsNullOrEmpty(PrimaryDeviceRef) ) && ( PrimaryDeviceRef != "-1" ); } }

        [JsonIgnore]
        public bool IsRootDevice { get { return Relationship == EDeviceRelationship.ParentRoot; } }
        [JsonIgnore]
        public bool IsChildDevice { get { return Relationship == EDeviceRelationship.Child; } }
        /// <summary>
        /// Neither root nor child: no other devices are associated with it
        /// </summary>
        [JsonIgnore]
        public bool IsStandaloneDevice { get { return !IsRootDevice && !IsChildDevice; } }
        [JsonIgnore]
        public bool IsTopLevelDevice { get { return IsRootDevice || IsStandaloneDevice; } }
        [JsonIgnore]
        public string ParentDeviceRef { get { return IsChildDevice && AssociatedDevices.Length > 0 ? AssociatedDevices[0] : ""; } }

        [JsonIgnore]
        public bool IsControlDevice { get { return ControlPairs.Count > 0; } }
        /// <summary>
        /// Always the exact opposite of IsControlDevice.
        /// </summary>
        [JsonIgnore]
        public bool IsStatusDevice { get { return ControlPairs.Count == 0; } }
        [JsonIgnore]
        public bool HasStatusImage { get { return !StatusImage.IsEmpty(); } }

        [JsonIgnore]
        public bool IsBatteryDevice { get { return DeviceType?.Device_Type == (int)BravoBexDeviceType.RootDeviceType.Battery; } }
        [JsonIgnore]
        public bool IsCentralSceneDevice { get { return DeviceType?.Device_Type == (int)BravoBexDeviceType.RootDeviceType.CentralScene; } }
        [JsonIgnore]
        public bool IsFanModeStatusDevice { get { return DeviceType?.Device_Type == (int)BravoBexDeviceType.RootDeviceType.FanModeStatus; } }
        [JsonIgnore]
        public bool IsThermostat { get { return IsRootDevice && DeviceType?.Device_API == (int)EDeviceApi.Thermostat; } }

        /// <summary>
        /// Two buttons, one for each state (on and off)
        /// </summary>
        [JsonIgnore]
        public bool IsToggleSwitch { get { return ControlPairs.Count == 2 && ControlPairs.All(c => c.ControlType == EControlType.Button); } }

        [JsonConstructor]
        public HsDevice() { }

        public HsDevice(BravoBexDevice device) : base(device)
        {
            if (device is HsDevice hsDevice)
            {
                // Only copied when the source is an HsDevice. A plain BravoBexDevice leaves empty
                // pairs and a null PrimaryDeviceRef. The list is shared, not copied.
                ControlPairs = hsDevice.ControlPairs;
                PrimaryDeviceRef = hsDevice.PrimaryDeviceRef;
            }
        }

        public string GetLocationLabel(bool isLocation1First)
        {
            string first = isLocation1First ? Location : Location2;
            string second = isLocation1First ? Location2 : Location;

            // Example: "Kitchen" and "Floor 1" with Location first gives "Kitchen | Floor 1"; with
            // Location2 first it gives "Floor 1 | Kitchen".
            if (second.IsEmpty())
                return first ?? "";

            return first.IsEmpty() ? second : first + " | " + second;
        }

        /// <summary>
        /// The value of the toggle switch's button for the state it is not in
        /// </summary>
        public double GetOppositeToggleControlValue()
        {
            // Example: Value 0 with buttons 0 and 100 gives 100. If every button equals Value, the
            // first one is used. There must be at least one pair.
            return ControlPairs.Find(c => c.ControlValue != Value)?.ControlValue ?? ControlPairs[0].ControlValue;
        }
    }
}
