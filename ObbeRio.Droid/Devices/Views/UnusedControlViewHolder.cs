/*
 * Row for a control that can't be used: tapping its control_layout only shows a short toast saying
 * the control is disabled.
 */
using Android.Support.Constraints;
using Android.Views;
using Android.Widget;

namespace ObbeRio.Droid.Devices.Views
{
    public class UnusedControlViewHolder : ControlViewHolder, View.IOnClickListener
    {
        public UnusedControlViewHolder(View rootView) : base(rootView)
        {
            var layout = rootView.FindViewById<ConstraintLayout>(Resource.Id.control_layout);
            // Without that layout no listener is set, so taps do nothing.
            if (layout != null)
            {
                layout.SetOnClickListener(this);
            }
        }

        public void OnClick(View v)
        {
            if (v.Id == Resource.Id.control_layout)
            {
                View.Post(() =>
                {
                    Toast.MakeText(View.Context, "This control is disabled.  Please contact support.",
                        ToastLength.Short).Show();
                });
            }
        }
    }
}
