/*
 * Maps a device's decimal range onto an integer slider by scaling with a power of ten, and scales
 * a slider position back before controlling the device.
 */
using System;
using ObbeRio.Model;

namespace ObbeRio.ViewModel.Controls
{
    public class SliderControlViewModel : ControlViewModel
    {
        public int Max { get; set; }
        public int Progress { get; set; }
        private double Value { get; set; }
        private double Min { get; set; }
        private double ValueAdjustment { get; set; }

        public SliderControlViewModel(ControlPair control) : base(control)
        {
            Value = DataStore.DeviceMap[Control.Ref].Value;

            // RangeStatusDecimals of 1 gives 10, so a 0.0 to 5.5 range becomes 0 to 55 and a value
            // of 2.3 sets Progress to 23.
            ValueAdjustment = Math.Pow(10, Control.Range.RangeStatusDecimals);


            Min = control.Range.RangeStart * ValueAdjustment;
            Max = (int)Math.Round(Control.Range.RangeEnd * ValueAdjustment);
            Progress = Value < Control.Range.RangeStart ? (int)Math.Round(Control.Range.RangeStart * ValueAdjustment) : (int)Math.Round(Value * ValueAdjustment);
        }

        /// <summary>
        /// Adjust the value to match what we expect.
        /// </summary>
        public void SetSliderValue(int value)
        {
            double dblValue = value;

            if (value < Min)
            {
                dblValue = Min;
            }

            // After a position below the scaled minimum is raised to it, scales back, so 23 / 10
            // sends 2.3.
            dblValue /= ValueAdjustment;

            DataStore.ControlDeviceByValue(Ref, dblValue);
        }
    }
}
