/*
 * Detail view of one device and its associated devices, kept current from the shared data store's
 * DeviceDataRefreshed event. The constructor sets the primary-device and associated-list flags
 * from the device the base class loaded. The handler reloads the device and redoes that work
 * whenever the device or one of its associated devices is refreshed, and RefreshDevice asks the
 * store for such a refresh.
 */
using System;
using ObbeRio.Model.EventArguments;

namespace ObbeRio.ViewModel.Devices
{
    public class DeviceDetailViewModel : DeviceViewModel, IDisposable
    {
        public bool IsPrimaryDeviceVisible { get; set; }
        public bool IsPrimaryDeviceSettable { get; set; }

        public string PrimaryDeviceName => PrimaryDevice.Name;

        public string PrimaryDeviceStatus => PrimaryDevice.Status;


        public bool IsAssociatedDevicesListVisible { get; set; }

        public AssociatedDeviceDataAdapterViewModel AssociatedDevicesAdapterViewModel { get; private set; }

        public DeviceDetailViewModel(string deviceRef) : base(deviceRef, false)
        {
            // When the base could not load the device, only the subscription is made, so a later
            // refresh for this ref can fill in Device.
            if (Device == null)
            {
                DataStore.DeviceDataRefreshed += OnDeviceDataRefreshed;
                return;
            }


            if (!Device.IsRootDevice)
            {
                IsPrimaryDeviceSettable = false;
                IsPrimaryDeviceVisible = false;
            }
            else
            {
                IsAssociatedDevicesListVisible = true;
                IsPrimaryDeviceSettable = true;
                if (Device.IsPrimaryDeviceSet)
                {
                    IsPrimaryDeviceVisible = true;
                }

                // Only a root device gets an associated-device adapter here, keyed by the primary
                // device's ref.
                AssociatedDevicesAdapterViewModel =
                    new AssociatedDeviceDataAdapterViewModel(DeviceRef, PrimaryDevice.Ref, 
                                                             AssociatedDeviceDataAdapterViewModel.EAssociatedDeviceViewType
                                                                                                 .DefaultList);
            }

            DataStore.DeviceDataRefreshed += OnDeviceDataRefreshed;
        }

        /// <summary>
        /// Because the class lists IDisposable itself, disposing through the interface calls this
        /// method, which also drops the store subscription.
        /// </summary>
        public new void Dispose()
        {
            base.Dispose();
            DataStore.DeviceDataRefreshed -= OnDeviceDataRefreshed;
        }

        private void OnDeviceDataRefreshed(object sender, HsmDeviceEventArgs args)
        { 
            if (args.IsFaulted)
                return;

            if(args.DeviceRef != DeviceRef && !AssociatedDevices.Exists(d => d.Ref == args.DeviceRef))
                return;

            // The first entry is the device itself and the rest are its associated devices; an
            // empty result leaves every field as it was.
            var all = DataStore.GetDeviceAndAssociatedByRef(DeviceRef);
            if (all.Count == 0)
                return;

            Device = all[0];
            all.RemoveAt(0);
            AssociatedDevices = all;
            // For a root device with a primary set, the primary is looked up among the associated
            // devices; otherwise the device is its own primary.
            PrimaryDevice = Device.IsRootDevice && Device.IsPrimaryDeviceSet
                                ? AssociatedDevices.Find(d => d.Ref == Device.PrimaryDeviceRef)
                                : Device;


            if (!Device.IsRootDevice)
            {
                IsPrimaryDeviceSettable = false;
                IsPrimaryDeviceVisible = false;
            }
            else
            {
                IsAssociatedDevicesListVisible = true;
                IsPrimaryDeviceSettable = true;
                if (Device.IsPrimaryDeviceSet)
                {
                    IsPrimaryDeviceVisible = true;
                }
            }

            // Unlike in the constructor, the adapter is rebuilt here for every device, root or
            // not, before listeners are told through OnDeviceUpdated.
            AssociatedDevicesAdapterViewModel =
                new AssociatedDeviceDataAdapterViewModel(DeviceRef, PrimaryDevice.Ref,
                                                         AssociatedDeviceDataAdapterViewModel.EAssociatedDeviceViewType
                                                                                             .DefaultList);
            OnDeviceUpdated();
        }

        public void RefreshDevice()
        {
            DataStore.RefreshDeviceByRefAsync(DeviceRef);
        }
    }
}
