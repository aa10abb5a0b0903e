/*
 * Holds the ref of one device for a dialog that lists its associated devices and lets one be
 * chosen as primary, writing that choice back through the data store under the dialog's device
 * ref.
 */
using ObbeRio.Model.Devices;
using ObbeRio.Model.Data;

namespace ObbeRio.ViewModel.Devices
{
    public class DeviceSelectDialogViewModel
    {
        private readonly string DeviceRef;

        private static BravoBexDataStore DataStore => BravoBexDataStore.Instance;

        public DeviceSelectDialogViewModel(string deviceRef)
        {
            DeviceRef = deviceRef;
        }

        public AssociatedDeviceDataAdapterViewModel GetAssociatedDevicesViewModel()
        {
            return new AssociatedDeviceDataAdapterViewModel(DeviceRef, DeviceRef, AssociatedDeviceDataAdapterViewModel.EAssociatedDeviceViewType.DefaultList);
        }

        public void SelectPrimaryDevice(string newPrimaryDeviceRef)
        {
            DataStore.UpdateDevicePrimaryByRef(DeviceRef, newPrimaryDeviceRef);
        }
    }
}
