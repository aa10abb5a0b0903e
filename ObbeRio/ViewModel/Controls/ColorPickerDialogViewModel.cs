/*
 * Keeps the device ref and control value for a color dialog and forwards the chosen color text to
 * the data store.
 */
using ObbeRio.Model.Data;

namespace ObbeRio.ViewModel.Controls
{
    public class ColorPickerDialogViewModel
    {
        private static BravoBexDataStore DataStore => BravoBexDataStore.Instance;

        private string DeviceRef { get; set; }
        private double ControlValue { get; set; }

        public ColorPickerDialogViewModel(string deviceRef, double controlValue)
        {
            DeviceRef = deviceRef;
            ControlValue = controlValue;
        }

        public void SelectColor(string colorText)
        {
            // Sends the chosen color text together with the control value captured at
            // construction.
            DataStore.ControlDeviceByIndexAsync(DeviceRef, colorText, ControlValue);
        }
    }
}
