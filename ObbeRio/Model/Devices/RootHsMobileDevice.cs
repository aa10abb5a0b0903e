/*
 * Wraps a parent HsDevice and sorts its child devices into four slots: an optional battery device,
 * an optional central-scene device, children that have control pairs, and status-only children,
 * with both maps keyed by device Ref. UpdateChildDevice files or replaces a child by checking
 * those slots in that order. GetChildDeviceByRef reads them back in the same order and throws when
 * the Ref is in none of them.
 */
using ObbeRio.Model.Devices;
using System.Collections.Generic;

namespace ObbeRio.Model
{
    public class RootHsMobileDevice : HsDevice
    {
        public HsDevice BatteryDevice { get; set; }
        public bool HasBatteryDevice { get { return ( BatteryDevice != null ); } }
        public HsDevice CentralSceneDevice { get; set; }
        public bool HasCentralSceneDevice { get { return ( CentralSceneDevice != null ); } }

        /// <summary>
        /// Keyed by Ref, so a later update with the same Ref replaces the entry.
        /// </summary>
        public Dictionary<string, HsDevice> ControlChildren { get; set; } = new Dictionary<string, HsDevice>();
        public Dictionary<string, HsDevice> StatusChildren { get; set; } = new Dictionary<string, HsDevice>();

        public bool IsChildrenVisible { get; set; } = true;

        public RootHsMobileDevice(HsDevice device) : base(device)
        {

        }

        public RootHsMobileDevice(BravoBexDevice device) : base(device)
        {

        }

        /// <summary>
        /// The battery and central-scene slots match only on Ref, so they must already be set for
        /// an update to reach them; any other device goes to ControlChildren if it has control
        /// pairs, else to StatusChildren, and the other map is left untouched.
        /// </summary>
        public HsDevice UpdateChildDevice(HsDevice device)
        {
            if (device.Ref == BatteryDevice?.Ref)
            {
                BatteryDevice = device;
            }

            else if (device.Ref == CentralSceneDevice?.Ref)
            {
                CentralSceneDevice = device;
            }

            else if (device.ControlPairs.Count > 0)
            {
                ControlChildren[device.Ref] = device;
            }

            else
                StatusChildren[device.Ref] = device;

            return device;
        }

        public HsDevice GetChildDeviceByRef(string devRef)
        {
            if (devRef == BatteryDevice?.Ref)
                return BatteryDevice;

            if (devRef == CentralSceneDevice?.Ref)
                return CentralSceneDevice;

            foreach (string devRefStr in ControlChildren.Keys)
            {
                if (devRef == devRefStr)
                    return ControlChildren[devRef];
            }

            foreach (string devRefStr in StatusChildren.Keys)
            {
                if (devRef == devRefStr)
                    return StatusChildren[devRef];
            }

            throw new KeyNotFoundException("Device not found as a child of " + Ref);
        }
    }
}
