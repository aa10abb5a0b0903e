/*
 * Extends DeviceViewModel for a dialog that follows live updates of one device. The constructor
 * subscribes to the data store's refresh event, and Dispose unsubscribes. When a non-faulted
 * refresh names this device, the handler reloads it from DeviceMap, resets the status label,
 * status image and controls adapter, then calls OnDeviceUpdated.
 */
using System;
using ObbeRio.Model.EventArguments;
using ObbeRio.ViewModel.Controls;

namespace ObbeRio.ViewModel.Devices
{
    public class DeviceControlDialogViewModel : DeviceViewModel, IDisposable
    {
        public DeviceControlDialogViewModel(string deviceRef) : base(deviceRef, true)
        {
            DataStore.DeviceDataRefreshed += OnDeviceDataRefreshed;
            IsInitialized = true;
        }

        /// <summary>
        /// Because new hides the base Dispose, the unsubscribe runs only when Dispose is called
        /// through this type.
        /// </summary>
        public new void Dispose()
        {
            base.Dispose();
            DataStore.DeviceDataRefreshed -= OnDeviceDataRefreshed;
        }

        private void OnDeviceDataRefreshed(object sender, HsmDeviceEventArgs args)
        {
            if (!IsInitialized)
            {
                return;
            }
            if (args.IsFaulted)
            {
                return;
            }
            if (args.DeviceRef != Device.Ref)
            {
                return;
            }

            Device = DataStore.DeviceMap[Device.Ref];
            PrimaryDevice = Device;
            StatusLabel = PrimaryDevice.Status;
            StatusImage = PrimaryDevice.HasStatusImage ? DataStore.GetDeviceImageByRef(PrimaryDevice.Ref) : new byte[0];
            ControlsAdapterViewModel = new ControlDataAdapterViewModel(PrimaryDevice.Ref);
            
            OnDeviceUpdated();
        }
    }
}
