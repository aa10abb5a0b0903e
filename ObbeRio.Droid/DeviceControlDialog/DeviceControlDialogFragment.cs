using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using ObbeRio.Droid.Devices;
using ObbeRio.Droid.Devices.Data;
using ObbeRio.Droid.Util;
using ObbeRio.Model.EventArguments;
using ObbeRio.Util;
using ObbeRio.ViewModel.Devices;

namespace ObbeRio.Droid.DeviceControlDialog
{
    /// <summary>
    ///     Quick controls of one device: its name, status, status image and control grid
    /// </summary>
    public class DeviceControlDialogFragment : AppCompatDialogFragment
    {
        /// <summary>
        /// Bundle key for the device ref. It is kept in Arguments so it survives the fragment being
        /// recreated.
        /// </summary>
        private const string KEY_DEVICE_REF = "KEY_DEVICE_REF";
        private const string COLOR_PICKER_DIALOG_TAG = "COLORPICKER";

        private DeviceControlDialogViewModel ViewModel;

        private View Layout;
        private TextView TextName;
        private TextView TextStatus;
        private ImageView ImageStatus;
        private RecyclerView ControlGrid;

        /// <summary>
        /// Use this instead of the constructor, so the device ref is stored in Arguments where
        /// OnCreateDialog reads it.
        /// </summary>
        public static DeviceControlDialogFragment NewInstance(string deviceRef)
        {
            var bundle = new Bundle();
            bundle.PutString(KEY_DEVICE_REF, deviceRef);
            return new DeviceControlDialogFragment
            {
                Arguments = bundle
            };
        }

        /// <summary>
        /// The views and the view model are created here because the content is a custom view
        /// inside an AlertDialog. UpdateUi fills the views before they are handed to the builder.
        /// </summary>
        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var dialog = new Android.Support.V7.App.AlertDialog.Builder(Activity);

            Layout = Activity.LayoutInflater.Inflate(Resource.Layout.device_control_dialog, null);
            TextName = Layout.FindViewById<TextView>(Resource.Id.device_control_dialog_name);
            TextStatus = Layout.FindViewById<TextView>(Resource.Id.device_control_dialog_status);
            ImageStatus = Layout.FindViewById<ImageView>(Resource.Id.device_control_dialog_image);
            ControlGrid = Layout.FindViewById<RecyclerView>(Resource.Id.device_control_dialog_grid);

            // A new view model is created for each dialog and disposed in OnDismiss.
            ViewModel = new DeviceControlDialogViewModel(Arguments.GetString(KEY_DEVICE_REF));
            UpdateUi();

            dialog.SetView(Layout);
            // The empty handler is enough, because AlertDialog closes itself when its positive
            // button is pressed.
            dialog.SetPositiveButton("CLOSE", (sender, args) => { });

            return dialog.Create();
        }

        /// <summary>
        /// Handlers are attached only while resumed and mirrored in OnPause. The status image is
        /// requested again on each resume and arrives through StatusImageLoad.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            ViewModel.DeviceUpdated += OnDeviceUpdated;
            ViewModel.StatusImageLoad += OnStatusImageLoad;
            ViewModel.GetStatusImageAsync();
        }

        public override void OnPause()
        {
            base.OnPause();
            ViewModel.DeviceUpdated -= OnDeviceUpdated;
            ViewModel.StatusImageLoad -= OnStatusImageLoad;
        }

        /// <summary>
        /// ViewModel can still be null if the dialog is dismissed before OnCreateDialog ran.
        /// </summary>
        public override void OnDismiss(IDialogInterface dialog)
        {
            ViewModel?.Dispose();
            base.OnDismiss(dialog);
        }

        /// <summary>
        /// Called once from OnCreateDialog and again on every device update. When the grid is
        /// visible, each call builds a fresh layout manager and adapter.
        /// </summary>
        private void UpdateUi()
        {
            TextName.Text = ViewModel.DeviceNameLabel;
            TextStatus.Text = ViewModel.StatusLabel;

            if (!ViewModel.IsControlGridVisible)
            {
                ControlGrid.Visibility = ViewStates.Gone;
                return;
            }

            // The item span size comes from resources, and the view model turns it into the grid's
            // total span count.
            int controlGridItemSpanSize = Resources.GetInteger(Resource.Integer.device_control_grid_item_span_size);
            var layoutManager = new GridLayoutManager(Activity,
                ViewModel.GetControlGridSpan(controlGridItemSpanSize), GridLayoutManager.Vertical, false);
            var adapter = new DeviceControlAdapter(ViewModel.ControlsAdapterViewModel);
            layoutManager.SetSpanSizeLookup(new ControlSpanSizeLookup(adapter));
            adapter.ShowColorPicker += OnShowColorPicker;

            ControlGrid.Visibility = ViewStates.Visible;
            ControlGrid.SetLayoutManager(layoutManager);
            ControlGrid.SetAdapter(adapter);
        }

        /// <summary>
        /// UpdateUi touches views, so it is posted to the layout's thread. Its exceptions are
        /// caught there so that a failed refresh only logs. The status image is refreshed after
        /// every update.
        /// </summary>
        private void OnDeviceUpdated(object sender, EventArgs args)
        {
            Layout.Post(() =>
            {
                try
                {
                    UpdateUi();
                }
                catch (Exception e)
                {
                    HsLog.Log(this, "Error while updating device controls");
                    HsLog.Log(e);
                }
            });
            ViewModel.GetStatusImageAsync();
        }

        private void OnStatusImageLoad(object sender, EventArgs args)
        {
            ImageUtil.SetImage(ImageStatus, ViewModel.StatusImage);
        }

        private void OnShowColorPicker(object sender, DeviceControlClickEventArgs args)
        {
            var colorDialog = ColorPickerDialog.NewInstance(args.DeviceRef, args.ControlValue, (int)args.Value);
            // Shown through ChildFragmentManager so the colour picker is nested under this dialog.
            Layout.Post(() =>
            {
                colorDialog.Show(ChildFragmentManager, COLOR_PICKER_DIALOG_TAG);
            });
        }
    }
}
