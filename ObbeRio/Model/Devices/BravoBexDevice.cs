/*
 * Holds one device as the system's JSON reports it, with Newtonsoft mapping each property to its
 * snake_case key. Update copies every property from another instance, and the copy constructor
 * goes through it, so a new copy and an updated device end up alike. String fields start as "",
 * and the associated refs and device type start as empty objects. Update keeps those two non-null
 * even when the source has null.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using ObbeRio.Model.ControlTypes;
using ObbeRio.Model.Devices;

namespace ObbeRio.Model
{
    /// <summary>
    /// A device as the system sends it (getstatus, controldevicebyvalue, controldevicebyindex)
    /// </summary>
    [JsonObject]
    public class BravoBexDevice
    {
        [JsonProperty("ref")]
        public string Ref { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Typically LocationA is "Room" and LocationB is "Floor"
        /// </summary>
        [JsonProperty("location")]
        public string Location { get; set; } = "";
        [JsonProperty("location2")]
        public string Location2 { get; set; } = "";

        [JsonProperty("value")]
        public double Value { get; set; }
        [JsonProperty("status")]
        public string Status { get; set; } = "";
        [JsonProperty("status_image")]
        public string StatusImage { get; set; } = "";
        [JsonProperty("last_change")]
        public DateTime LastChange { get; set; }

        /// <summary>
        /// EMisc flags
        /// </summary>
        [JsonProperty("misc")]
        public long Misc { get; set; }

        /// <summary>
        /// Read and written as the enum member's name by StringEnumConverter. When the JSON has no
        /// relationship it stays NotSet.
        /// </summary>
        [JsonProperty("relationship")]
        [JsonConverter(typeof(StringEnumConverter))]
        public EDeviceRelationship Relationship { get; set; } = EDeviceRelationship.NotSet;

        /// <summary>
        /// A root lists its children, a child lists its root
        /// </summary>
        [JsonProperty("associated_devices")]
        public string[] AssociatedDevices { get; set; } = new string[0];

        [JsonProperty("device_type")]
        public BravoBexDeviceType DeviceType { get; set; } = new BravoBexDeviceType();

        /// <summary>
        /// Newtonsoft creates the device through this empty constructor and then sets the
        /// properties from the JSON keys.
        /// </summary>
        [JsonConstructor]
        public BravoBexDevice() { }

        public BravoBexDevice(BravoBexDevice device)
        {
            // All fields come from Update, so the copy constructor and a later Update always fill
            // the same properties.
            Update(device);
        }

        /// <summary>
        /// Copies what the system reports about the device
        /// </summary>
        public void Update(BravoBexDevice device)
        {
            // Plain assignment: the array and the device type object end up shared with the source
            // device rather than duplicated.
            Ref = device.Ref;
            Name = device.Name;
            Location = device.Location;
            Location2 = device.Location2;
            Value = device.Value;
            Status = device.Status;
            StatusImage = device.StatusImage;
            LastChange = device.LastChange;
            Misc = device.Misc;
            Relationship = device.Relationship;
            // A null array from the source becomes empty, so readers such as
            // HsDevice.ParentDeviceRef can use Length without a null check.
            AssociatedDevices = device.AssociatedDevices ?? new string[0];
            // For the same reason the device type is never left null after Update.
            DeviceType = device.DeviceType ?? new BravoBexDeviceType();
        }
    }
}
