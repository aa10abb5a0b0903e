/*
 * Binds an associated device row for a sortable list: the inherited name, status text and status
 * image fields, plus a reorder handle image kept in ImageOrder. Unlike the default row, this
 * constructor attaches no tap or long-press handlers.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using ObbeRio.Model;
using ObbeRio.ViewModel.Devices;

namespace ObbeRio.Droid.Devices.Views
{
    internal class AssociatedSortableDeviceViewHolder : AssociatedDeviceViewHolder
    {
        private ImageView ImageOrder;

        public AssociatedSortableDeviceViewHolder(View itemView) : base(itemView)
        {
            NameText = itemView.FindViewById<TextView>(Resource.Id.device_name);
            StatusText = itemView.FindViewById<TextView>(Resource.Id.device_status_text);
            StatusImage = itemView.FindViewById<ImageView>(Resource.Id.device_status_image);
            ImageOrder = itemView.FindViewById<ImageView>(Resource.Id.device_card_reorder);
        }
    }
}
