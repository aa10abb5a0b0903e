/*
 * Shows a list-type control; tapping it opens a single-choice dialog of the control's items and
 * sends the chosen position to the view model.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using ObbeRio.Model;
using ObbeRio.ViewModel.Controls;
using ObbeRio.ViewModel.Devices;
using AlertDialog = Android.Support.V7.App.AlertDialog;

namespace ObbeRio.Droid.Devices.Views
{
    public class ListControlViewHolder : ControlViewHolder
    {
        public ListControlViewHolder(View rootView) : base(rootView)
        {
            LabelText = rootView.FindViewById<TextView>(Resource.Id.control_list_text);
            View.Click += OnClick;
        }

        private void OnClick(object sender, EventArgs args)
        {
            // Taps are ignored when the bound model is not a ListControlViewModel.
            if (!(ViewModel is ListControlViewModel listControlViewModel))
            {
                return;
            }
            
            var dialogBuilder = new AlertDialog.Builder(View.Context);

            dialogBuilder.SetTitle($"Control {ViewModel.DeviceName}");

            dialogBuilder.SetAdapter(new ArrayAdapter(View.Context, Android.Resource.Layout.SelectDialogSingleChoice,
                listControlViewModel.ControlItems), (s, e) =>
            {
                // e.Which is the index of the tapped row, which follows the order of ControlItems.
                listControlViewModel.ControlDeviceByPosition(e.Which);
            });
            dialogBuilder.Show();
        }
    }
}
