/*
 * Row for a colour control. A tap raises ShowColorPicker with the device ref, the control value
 * and the device's current value, so a listener can open a colour picker.
 */
using System;
using Android.Views;
using Android.Widget;
using ObbeRio.Droid.Devices.Views;
using ObbeRio.Model.EventArguments;

namespace ObbeRio.Droid.Devices.Views
{
    public class ColorPickerControlViewHolder : ControlViewHolder
    {
        public event EventHandler<DeviceControlClickEventArgs> ShowColorPicker;

        public ColorPickerControlViewHolder(View rootView) : base(rootView)
        {
            LabelText = rootView.FindViewById<TextView>(Resource.Id.control_text);
            View.Click += OnClick;
        }

        private void OnClick(object sender, EventArgs args)
        {
            // The current value comes from the shared data store's device map and falls back to 0
            // when the ref is not present.
            ShowColorPicker?.Invoke(this,
                new DeviceControlClickEventArgs
                {
                    DeviceRef = ViewModel.Ref,
                    ControlAction = EControlDeviceAction.Color,
                    ControlValue = ViewModel.Control.ControlValue,
                    Value = Model.Data.BravoBexDataStore.Instance.DeviceMap.TryGetValue(ViewModel.Ref, out var device) ? device.Value : 0
                });
        }
    }
}
