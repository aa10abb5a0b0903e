/*
 * Labels a color picker control with the device's current value written as a hex color.
 */
using ObbeRio.Model;

namespace ObbeRio.ViewModel.Controls
{
    public class ColorPickerControlViewModel : ControlViewModel
    {
        public ColorPickerControlViewModel(ControlPair control) : base(control)
        {
            var value = 0;
            if (DataStore.DeviceMap.ContainsKey(Ref))
            {
                value = (int)DataStore.DeviceMap[Ref].Value;
            }
            // Truncates to int and formats six uppercase hex digits, so 255 becomes #0000FF and an
            // unknown device shows #000000.
            LabelText = "#" + value.ToString("X6");
        }
    }
}
