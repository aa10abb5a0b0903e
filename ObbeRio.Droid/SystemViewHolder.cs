/*
 * Holds the views of one row in the systems list and turns taps into click arguments for a shared
 * callback. Tapping the row sends the row's license text with IsSelectingSystem set. Tapping the
 * default icon sends the same text with IsSelectingSystem left false. The System property is never
 * filled in here.
 */
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using ObbeRio.Model.Systems;
using System;

namespace ObbeRio.Droid
{
    public class SystemViewHolder : RecyclerView.ViewHolder
    {
        public TextView SystemName { get; }
        public TextView LicenseId { get; }
        public ImageView Default { get; }

        public SystemViewHolder(View rootView, Action<SystemListClickEventArgs> clickListener) : base(rootView)
        {
            SystemName = rootView.FindViewById<TextView>(Resource.Id.systemName);
            LicenseId = rootView.FindViewById<TextView>(Resource.Id.licenseIdText);
            Default = rootView.FindViewById<ImageView>(Resource.Id.defaultLicenseImage);

            // The license is read when the tap happens, so a recycled holder reports whatever text
            // was last bound to it.
            rootView.Click += (sender, e) => clickListener(new SystemListClickEventArgs()
            {
                License = LicenseId.Text,
                IsSelectingSystem = true
            });

            Default.Click += (sender, e) => clickListener(new SystemListClickEventArgs()
            {
                License = LicenseId.Text
            });
        }


    }

    public class SystemListClickEventArgs : EventArgs
    {
        public HsmSystem System { get; set; }
        public string License {get;set;}
        public bool IsSelectingSystem { get; set; }
    }
}
