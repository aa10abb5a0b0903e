/*
 * Builds the list of device view models shown next to a primary device. The constructor asks the
 * shared data store for the devices associated with a root ref. It filters them by view type and
 * the visibility flags, drops the primary ref, wraps each remaining ref in a DeviceViewModel and
 * derives RowCount from the count. The refresh handler matches a data-store notification to an
 * entry by ref, then replaces or removes it and raises DeviceUpdate or DeviceRemove with that
 * entry's index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObbeRio.Model.Data;
using ObbeRio.Model.EventArguments;
using ObbeRio.Util;

namespace ObbeRio.ViewModel.Devices
{
    public class AssociatedDeviceDataAdapterViewModel : IDisposable
    {
        public List<DeviceViewModel> Devices { get; private set; } = new List<DeviceViewModel>();

        public bool IsBatteryVisible { get; set; }

        public bool IsCentralSceneVisible { get; set; }
        
        public bool IsFanModeDeviceVisible { get; set; }

        public EAssociatedDeviceViewType ViewType { get; } = EAssociatedDeviceViewType.DefaultList;

        /// <summary>
        /// Only the constructor reads this, so setting it later does not change RowCount.
        /// </summary>
        public int ColumnCount { get; set; } = 2;

        public int RowCount { get; private set; }

        public event EventHandler<string> Error;

        public event EventHandler<int> DeviceUpdate;

        public event EventHandler<int> DeviceRemove;

        public AssociatedDeviceDataAdapterViewModel(string rootDeviceRef, string primaryDeviceRef,
            EAssociatedDeviceViewType viewType, bool isBatteryVisible = false, bool isCentralSceneVisible = false, bool isFanModeDeviceVisible = false)
        {
            ViewType = viewType;
            IsBatteryVisible = isBatteryVisible;
            IsCentralSceneVisible = isCentralSceneVisible;
            IsFanModeDeviceVisible = isFanModeDeviceVisible;
            List<string> deviceRefs;
            switch (viewType)
            {
                case EAssociatedDeviceViewType.StatusBar:
                    // StatusBar drops the battery, Central Scene and fan mode devices unless their
                    // flags are set, then keeps status devices that have a status image.
                    List<Model.Devices.HsDevice> deviceList = DataStore.GetAssociatedDevicesByRef(rootDeviceRef);
                    if (!IsBatteryVisible)
                    {
                        // Remove battery device
                        int batteryDeviceIndex = deviceList.FindIndex(d => d.IsBatteryDevice);
                        // FindIndex gives -1 when no such device exists, and only the first match
                        // is removed.
                        if (batteryDeviceIndex >= 0)
                        {
                            deviceList.RemoveAt(batteryDeviceIndex);
                        }
                    }

                    if (!IsCentralSceneVisible)
                    {
                        // Remove Central Scene device
                        int centralSceneDeviceIndex = deviceList.FindIndex(d => d.IsCentralSceneDevice);
                        if (centralSceneDeviceIndex >= 0)
                        {
                            deviceList.RemoveAt(centralSceneDeviceIndex);
                        }
                    }

                    if (!IsFanModeDeviceVisible)
                    {
                        // Remove fan mode device
                        int fanModeDeviceIndex = deviceList.FindIndex(d => d.IsFanModeStatusDevice);
                        if (fanModeDeviceIndex >= 0)
                        {
                            deviceList.RemoveAt(fanModeDeviceIndex);
                        }
                    }

                    deviceRefs = deviceList.Where(d => d.IsStatusDevice && d.HasStatusImage)
                        .Select(device => device.Ref)
                        .ToList();
                    break;
                case EAssociatedDeviceViewType.ControlGrid:
                    // ControlGrid ignores the visibility flags and keeps control devices that have
                    // a status image.
                    List<Model.Devices.HsDevice> deviceListGrid = DataStore.GetAssociatedDevicesByRef(rootDeviceRef);
                    deviceRefs = deviceListGrid.Where(d => d.IsControlDevice && d.HasStatusImage)
                        .Select(device => device.Ref)
                        .ToList();
                    break;
                case EAssociatedDeviceViewType.Draggable:
                    // Draggable and the default case keep every associated device.
                    List<Model.Devices.HsDevice> deviceListDraggable = DataStore.GetAssociatedDevicesByRef(rootDeviceRef);
                    deviceRefs = deviceListDraggable.Select(device => device.Ref).ToList();
                    break;
                default:
                    List<Model.Devices.HsDevice> deviceListDefault = DataStore.GetAssociatedDevicesByRef(rootDeviceRef);
                    deviceRefs = deviceListDefault.Select(device => device.Ref).ToList();
                    break;
            }
            
            // Removes only the first occurrence, and if the primary ref is not in the list nothing
            // changes.
            deviceRefs.Remove(primaryDeviceRef);

            foreach (string deviceRef in deviceRefs)
            {
                // A ref whose view model fails to build is logged and skipped, so Devices can be
                // shorter than deviceRefs.
                try
                {
                    Devices.Add(new DeviceViewModel(deviceRef, true));
                }
                catch (Exception e)
                {
                    HsLog.Log(e);
                }
            }

            // Integer division: with 2 columns, five devices give (5 + 1) / 2 = 3 rows and four
            // give 5 / 2 = 2.
            RowCount = (Devices.Count + 1) / ColumnCount;
        }

        private void OnDeviceDataRefreshed(object sender, HsmDeviceEventArgs args)
        {
            // A faulted refresh only raises Error and leaves the list unchanged.
            if (args.IsFaulted)
            {
                Error?.Invoke(this, "Error while downloading devices. Retrying...");
                return;
            }

            if (string.IsNullOrWhiteSpace(args.DeviceRef))
            {
                return;
            }

            int index = Devices.FindIndex(d => d.DeviceRef == args.DeviceRef);
            // Notifications for refs not in this list are ignored.
            if (index < 0) return;

            // A ref gone from DeviceMap means its entry is dropped, and DeviceRemove carries the
            // index the entry had.
            if (!DataStore.DeviceMap.ContainsKey(args.DeviceRef))
            {
                Devices.RemoveAt(index);
                DeviceRemove?.Invoke(this, index);
                return;
            }
            
            // The entry is replaced by a fresh view model at the same index.
            Devices[index] = new DeviceViewModel(args.DeviceRef, false);
            DeviceUpdate?.Invoke(this, index);
        }

        private static BravoBexDataStore DataStore => BravoBexDataStore.Instance;
        
        public void Dispose()
        {
        }

        public enum EAssociatedDeviceViewType
        {
            ControlGrid,
            StatusBar,
            DefaultList,
            Draggable
        }
    }
}
