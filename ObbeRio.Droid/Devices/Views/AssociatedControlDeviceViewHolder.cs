/*
 * Binds one associated control device row. A tap tries to toggle the device and swaps the control
 * icon, and a long tap opens the actions popup from the base holder. When the toggle throws
 * InvalidOperationException, the tap is passed on as a ShowControls click instead.
 */
using System;
using Android.Views;
using Android.Widget;
using ObbeRio.Model.EventArguments;
using ObbeRio.Util;
using ObbeRio.ViewModel.Devices;

namespace ObbeRio.Droid.Devices.Views
{
    internal class AssociatedControlDeviceViewHolder : AssociatedDeviceViewHolder
    {

        #region Constructor
        public AssociatedControlDeviceViewHolder(View itemView) : base(itemView)
        {
            NameText = itemView.FindViewById<TextView>(Resource.Id.control_associated_device_name_text_view);
            StatusText = itemView.FindViewById<TextView>(Resource.Id.control_associated_device_status_text_view);
            StatusImage = itemView.FindViewById<ImageView>(Resource.Id.control_associated_device_status_image_view);
            ControlImage = itemView.FindViewById<ImageView>(Resource.Id.control_associated_device_control_image_view);

            Layout = itemView.FindViewById(Resource.Id.associated_device_layout_container);
            Layout.Click += (sender, e) =>
            {
                try
                {
                    // A true result shows the same lightbulb icon that UpdateUi uses for a
                    // toggled-on device. The icon change is posted so it runs on the UI thread.
                    if (ViewModel.TryToggleDevice())
                        Layout.Post(() => { ControlImage.SetImageResource(Resource.Drawable.ic_lightbulb_outline_black_24dp); });
                    else
                        Layout.Post(() => { ControlImage.SetImageResource(Resource.Drawable.ic_power_off_black_24dp); });
                }
                catch (InvalidOperationException ex)
                {
                    this.Log(ex.Message);
                    // Raises the base Click event with ShowControls, so the listener can show the
                    // device's full controls.
                    OnClick(EDeviceListClickActionType.ShowControls);
                }
            };
            Layout.LongClick += OnMenuClick;
        }
        #endregion
    }
}
