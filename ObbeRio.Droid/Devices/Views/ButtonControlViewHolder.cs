/*
 * Binds one button of a multi-state control. The selected button gets the dark-accent border and
 * text colour, and the others get the light ones. Tapping an unselected button sends its value to
 * the device.
 */
using System;
using Android.Graphics;
using Android.Support.V4.Content;
using Android.Views;
using Android.Widget;
using ObbeRio.ViewModel.Controls;

using ButtonControlViewModel=ObbeRio.ViewModel.Controls.ButtonControlViewModel;

namespace ObbeRio.Droid.Devices.Views
{
    public class ButtonControlViewHolder : ControlViewHolder
    {
        public ButtonControlViewHolder(View rootView) : base(rootView)
        {
            LabelText = rootView.FindViewById<TextView>(Resource.Id.control_text);
            View.Click += OnClick;
        }

        /// <summary>
        /// Declared with new, so this styling runs only when the call is made through a
        /// ButtonControlViewHolder reference. A call through ControlViewHolder runs only the base
        /// label binding.
        /// </summary>
        public new void SetViewModel(ControlViewModel viewModel)
        {
            base.SetViewModel(viewModel);
            // View models of any other type keep the base label with no styling change.
            if (!(ViewModel is ButtonControlViewModel buttonViewModel)) return;

            if (buttonViewModel.IsSelected)
            {
                View.SetBackgroundResource(Resource.Drawable.control_multi_state_button_border_webdark);
                LabelText.SetTextColor(new Color(ContextCompat.GetColor(View.Context, Resource.Color.hsdarkaccent)));
            }
            else
            {
                View.SetBackgroundResource(Resource.Drawable.control_multi_state_button_border_webpaperwhite);
                LabelText.SetTextColor(new Color(ContextCompat.GetColor(View.Context, Resource.Color.text_color_light_default)));
            }
        }

        private void OnClick(object sender, EventArgs e)
        {
            if (!(ViewModel is ButtonControlViewModel buttonViewModel)) return;

            // Tapping the button that is already selected sends nothing.
            if (buttonViewModel.IsSelected)
                return;
            ViewModel.ControlDeviceByValue();
        }
    }
}
