using System.Globalization;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using ObbeRio.ViewModel.Controls;

namespace ObbeRio.Droid.Devices
{
    /// <summary>
    ///     Picks a colour for a colour picker control with red, green and blue sliders
    ///     and sends it to the device
    /// </summary>
    public class ColorPickerDialog : AppCompatDialogFragment, SeekBar.IOnSeekBarChangeListener
    {
        private const string KEY_DEVICE_REF = "KEY_DEVICE_REF";
        private const string KEY_CONTROL_VALUE = "KEY_CONTROL_VALUE";
        private const string KEY_COLOR = "KEY_COLOR";

        private ColorPickerDialogViewModel ViewModel;

        private View Preview;
        private TextView TextColor;
        private SeekBar SeekRed;
        private SeekBar SeekGreen;
        private SeekBar SeekBlue;

        /// <summary>
        /// Packs the three 0–255 slider values as 0xRRGGBB; for example red 255, green 128 and blue
        /// 0 give 0xFF8000.
        /// </summary>
        private int SelectedColor => (SeekRed.Progress << 16) | (SeekGreen.Progress << 8) | SeekBlue.Progress;

        public static ColorPickerDialog NewInstance(string deviceRef, double controlValue, int color)
        {
            var bundle = new Bundle();
            bundle.PutString(KEY_DEVICE_REF, deviceRef);
            // Stored as invariant-culture strings so the parses in OnCreateDialog read them back
            // the same on any device locale.
            bundle.PutString(KEY_CONTROL_VALUE, controlValue.ToString(CultureInfo.InvariantCulture));
            bundle.PutString(KEY_COLOR, color.ToString(CultureInfo.InvariantCulture));
            return new ColorPickerDialog
            {
                Arguments = bundle
            };
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var dialog = new Android.Support.V7.App.AlertDialog.Builder(Activity);

            ViewModel = new ColorPickerDialogViewModel(Arguments.GetString(KEY_DEVICE_REF),
                double.Parse(Arguments.GetString(KEY_CONTROL_VALUE), CultureInfo.InvariantCulture));
            int color = int.Parse(Arguments.GetString(KEY_COLOR), CultureInfo.InvariantCulture);

            var view = Activity.LayoutInflater.Inflate(Resource.Layout.color_picker_dialog, null);
            Preview = view.FindViewById(Resource.Id.color_picker_preview);
            TextColor = view.FindViewById<TextView>(Resource.Id.color_picker_text);
            SeekRed = view.FindViewById<SeekBar>(Resource.Id.color_picker_red);
            SeekGreen = view.FindViewById<SeekBar>(Resource.Id.color_picker_green);
            SeekBlue = view.FindViewById<SeekBar>(Resource.Id.color_picker_blue);

            foreach (var seekBar in new[] { SeekRed, SeekGreen, SeekBlue })
            {
                // A maximum of 255 keeps each channel within one byte, so the shifts in
                // SelectedColor never overlap.
                seekBar.Max = 255;
                seekBar.SetOnSeekBarChangeListener(this);
            }
            // Unpacks the incoming 0xRRGGBB; any bits above bit 23, such as an alpha byte, are
            // dropped by the masks.
            SeekRed.Progress = (color >> 16) & 0xFF;
            SeekGreen.Progress = (color >> 8) & 0xFF;
            SeekBlue.Progress = color & 0xFF;
            // Setting Progress to the value it already has, such as 0 for black, fires no change
            // event, so the first display is drawn here.
            ShowSelectedColor();

            dialog.SetTitle("Pick a color");
            dialog.SetView(view);
            dialog.SetPositiveButton("SET", (sender, args) =>
            {
                // Sent as six uppercase hex digits without a '#', for example "FF8000".
                ViewModel.SelectColor(SelectedColor.ToString("X6"));
            });
            dialog.SetNegativeButton("CANCEL", (sender, args) => { });

            return dialog.Create();
        }

        private void ShowSelectedColor()
        {
            TextColor.Text = "#" + SelectedColor.ToString("X6");
            // SelectedColor has no alpha byte, so 0xFF is forced in or the preview would be fully
            // transparent; unchecked is needed because 0xFF000000 exceeds int.MaxValue.
            Preview.SetBackgroundColor(new Color(unchecked((int)0xFF000000) | SelectedColor));
        }

        public void OnProgressChanged(SeekBar seekBar, int progress, bool fromUser)
        {
            ShowSelectedColor();
        }

        public void OnStartTrackingTouch(SeekBar seekBar)
        {
        }

        public void OnStopTrackingTouch(SeekBar seekBar)
        {
        }
    }
}
