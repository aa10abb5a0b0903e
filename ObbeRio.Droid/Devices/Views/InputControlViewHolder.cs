/*
 * Shows a text or number input control as a labelled row; tapping it opens a dialog whose entry is
 * sent to the view model when Submit is pressed.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using ObbeRio.Model;
using ObbeRio.ViewModel.Controls;
using ObbeRio.ViewModel.Devices;
using AlertDialog = Android.Support.V7.App.AlertDialog;

namespace ObbeRio.Droid.Devices.Views
{
    public class InputControlViewHolder : ControlViewHolder
    {
        public InputControlViewHolder(View rootView) : base(rootView)
        {
            LabelText = rootView.FindViewById<TextView>(Resource.Id.control_input_text);
            View.Click += OnClick;
        }
        
        private void OnClick(object sender, EventArgs args)
        {
            var dialogBuilder = new AlertDialog.Builder(View.Context);

            dialogBuilder.SetTitle(ViewModel.LabelText);

            // Inflated with no parent because the dialog receives it through SetView.
            var inputView = LayoutInflater.FromContext(View.Context).Inflate(Resource.Layout.input_device_control_dialog, null);

            var inputText = inputView.FindViewById<EditText>(Resource.Id.input_control_input_text);

            // Number controls accept only the digits 0 to 9 through DigitsKeyListener, so a sign
            // or decimal point cannot be typed.
            if (ViewModel.ControlType == EControlType.TextBoxNumber)
            {
                inputText.InputType = InputTypes.ClassNumber;
                inputText.KeyListener = DigitsKeyListener.GetInstance("0123456789");
            }
            else
            {
                inputText.InputType = InputTypes.ClassText;
            }

            dialogBuilder.SetView(inputView);

            dialogBuilder.SetPositiveButton("Submit", (s, e) =>
            {
                // Number input is sent only if it parses as a double, so an empty box sends
                // nothing; any other control type passes the raw text, empty or not, to
                // ControlDeviceByIndex.
                if (ViewModel.ControlType == EControlType.TextBoxNumber)
                {
                    if (double.TryParse(inputText.Text, out var value))
                    {
                        ViewModel.ControlDeviceByValue(value);
                    }
                }
                else
                {
                    ViewModel.ControlDeviceByIndex(inputText.Text);
                }
            });

            dialogBuilder.Create().Show();
        }
    }
}
