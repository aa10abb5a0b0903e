/*
 * Binds the compact status-bar form of an associated device, which shows only a status image;
 * tapping that image opens a tooltip with the device's status and name.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using ObbeRio.Droid.Util;
using ObbeRio.ViewModel.Devices;

namespace ObbeRio.Droid.Devices.Views
{
    internal class AssociatedStatusBarDeviceViewHolder : AssociatedDeviceViewHolder
    {
        private TooltipWindow ToolTip;

        public AssociatedStatusBarDeviceViewHolder(View itemView) : base(itemView)
        {
            StatusImage = itemView.FindViewById<ImageView>(Resource.Id.device_status_image);

            ToolTip = new TooltipWindow(itemView.Context);

            StatusImage.Click += (sender, e) =>
            {
                // The holder reuses one TooltipWindow, dismissed before each show; the labels are
                // read from ViewModel at tap time, so they match whichever model is bound then.
                ToolTip.DismissTooltip();
                ToolTip.ShowTooltip(StatusImage, ViewModel.StatusLabel, ViewModel.DeviceNameLabel);
            };
        }
    }
}
