using System;
using Android.App;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using ObbeRio.Droid.Devices.Data;
using ObbeRio.ViewModel.Devices;

namespace ObbeRio.Droid.Devices
{
    /// <summary>
    ///     Lists the devices associated with a root device; the one tapped becomes its primary device
    /// </summary>
    public class DeviceSelectDialog : AppCompatDialogFragment
    {
        private const string KEY_DEVICE_REF = "KEY_DEVICE_REF";

        public interface IDeviceSelectDialogListener
        {
            void OnSelectDevice(string deviceRef);
        }

        public IDeviceSelectDialogListener Listener { get; set; }

        private DeviceSelectDialogViewModel ViewModel;
        private AssociatedDeviceAdapter Adapter;

        /// <summary>
        /// The device ref goes into the Arguments bundle so it survives fragment recreation.
        /// Listener is a plain property and is not restored, so it can be null when a device is
        /// picked; hence the null-conditional call.
        /// </summary>
        public static DeviceSelectDialog NewInstance(string deviceRef, IDeviceSelectDialogListener listener)
        {
            var bundle = new Bundle();
            bundle.PutString(KEY_DEVICE_REF, deviceRef);
            return new DeviceSelectDialog
            {
                Listener = listener,
                Arguments = bundle
            };
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var dialog = new Android.Support.V7.App.AlertDialog.Builder(Activity);

            ViewModel = new DeviceSelectDialogViewModel(Arguments.GetString(KEY_DEVICE_REF));
            Adapter = new AssociatedDeviceAdapter(ViewModel.GetAssociatedDevicesViewModel());

            var view = Activity.LayoutInflater.Inflate(Resource.Layout.device_select_dialog, null);
            var recycler = view.FindViewById<RecyclerView>(Resource.Id.device_select_list);
            recycler.SetLayoutManager(new LinearLayoutManager(Activity));
            recycler.SetAdapter(Adapter);

            dialog.SetTitle("Select the primary device");
            dialog.SetView(view);
            // An empty handler is enough, because AlertDialog dismisses itself after any button
            // click.
            dialog.SetNegativeButton("CANCEL", (sender, args) => { });

            return dialog.Create();
        }

        /// <summary>
        /// Adapter is built in OnCreateDialog, which runs before OnResume. Taps are handled only
        /// while the dialog is resumed; OnPause detaches the handler.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            Adapter.DeviceClick += OnDeviceClick;
        }

        public override void OnPause()
        {
            base.OnPause();
            Adapter.DeviceClick -= OnDeviceClick;
        }

        /// <summary>
        /// The selection is saved before the listener is told, and the dialog closes last.
        /// </summary>
        private void OnDeviceClick(object sender, string deviceRef)
        {
            ViewModel.SelectPrimaryDevice(deviceRef);
            Listener?.OnSelectDevice(deviceRef);
            Dismiss();
        }
    }
}
