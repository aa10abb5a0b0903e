using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using ObbeRio.Droid.Devices;
using ObbeRio.Droid.Devices.Data;
using ObbeRio.Droid.Devices.Views;
using ObbeRio.Droid.Util;
using ObbeRio.Model.EventArguments;
using ObbeRio.Util;
using ObbeRio.ViewModel.Devices;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace ObbeRio.Droid.DeviceDetail
{
    /// <summary>
    ///     The device information page: the device, its primary device and its associated devices.
    ///     The primary device is chosen by tapping it (device select dialog) or by dragging an
    ///     associated device onto it.
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class DeviceDetailActivity : AppCompatActivity, DeviceSelectDialog.IDeviceSelectDialogListener
    {
        private const string KEY_DEVICE_REF = "KEY_DEVICE_REF";
        private const string DEVICE_SELECT_DIALOG_TAG = "DEVICESELECTDIALOG";

        private DeviceDetailViewModel ViewModel;
        private SortableAssociatedDeviceAdapter Adapter;
        private string DeviceRef;

        private ImageView ImageStatus;
        private TextView TextName;
        private TextView TextLocation;
        private TextView TextStatus;
        private TextView TextLastChange;
        private View PrimaryLayout;
        private TextView TextPrimaryName;
        private TextView TextPrimaryStatus;
        private View AssociatedLabel;
        private RecyclerView AssociatedList;
        private Button ButtonRefresh;

        /// <summary>
        /// Builds the intent that starts this page. The device ref travels as an extra and is read
        /// in OnCreate.
        /// </summary>
        public static Intent NewInstance(Context context, string deviceRef)
        {
            var intent = new Intent(context, typeof(DeviceDetailActivity));
            intent.PutExtra(KEY_DEVICE_REF, deviceRef);
            return intent;
        }

        /// <summary>
        /// Views are looked up once here. The view model is not created until OnStart, because
        /// OnStop disposes it.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_device_detail);
            DeviceRef = Intent.GetStringExtra(KEY_DEVICE_REF);

            ImageStatus = FindViewById<ImageView>(Resource.Id.device_detail_status_image);
            TextName = FindViewById<TextView>(Resource.Id.device_detail_name);
            TextLocation = FindViewById<TextView>(Resource.Id.device_detail_location);
            TextStatus = FindViewById<TextView>(Resource.Id.device_detail_status);
            TextLastChange = FindViewById<TextView>(Resource.Id.device_detail_last_change);
            PrimaryLayout = FindViewById(Resource.Id.device_detail_primary_layout);
            TextPrimaryName = FindViewById<TextView>(Resource.Id.device_detail_primary_name);
            TextPrimaryStatus = FindViewById<TextView>(Resource.Id.device_detail_primary_status);
            AssociatedLabel = FindViewById(Resource.Id.device_detail_associated_label);
            AssociatedList = FindViewById<RecyclerView>(Resource.Id.device_detail_associated_list);
            ButtonRefresh = FindViewById<Button>(Resource.Id.device_detail_refresh);

            var toolbar = FindViewById<Toolbar>(Resource.Id.device_detail_toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            toolbar.NavigationClick += (sender, args) =>
            {
                Finish();
            };

            AssociatedList.SetLayoutManager(new LinearLayoutManager(this));
            // Turns off the list's own nested scrolling, so it scrolls along with the rest of the
            // page.
            AssociatedList.NestedScrollingEnabled = false;

            // Dropping an associated device on the primary device makes it the primary device
            PrimaryLayout.SetOnDragListener(new PrimaryDeviceDragEventListener(SetPrimaryDevice));
        }

        /// <summary>
        /// A new view model is created on every start and disposed in OnStop. Every subscription
        /// made here must be removed there.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();

            ViewModel = new DeviceDetailViewModel(DeviceRef);
            ViewModel.DeviceUpdated += OnDeviceUpdated;
            ViewModel.StatusImageLoad += OnStatusImageLoad;
            PrimaryLayout.Click += OnPrimaryClick;
            ButtonRefresh.Click += OnRefreshClick;

            UpdateUi();
        }

        /// <summary>
        /// Handlers are removed before Dispose, so a disposed view model has nothing left to call
        /// into.
        /// </summary>
        protected override void OnStop()
        {
            base.OnStop();

            PrimaryLayout.Click -= OnPrimaryClick;
            ButtonRefresh.Click -= OnRefreshClick;
            if (Adapter != null)
            {
                Adapter.DeviceDrag -= OnDeviceDrag;
            }
            ViewModel.DeviceUpdated -= OnDeviceUpdated;
            ViewModel.StatusImageLoad -= OnStatusImageLoad;
            ViewModel.Dispose();
        }

        /// <summary>
        /// Runs on the UI thread only, either directly from OnStart or through RunOnUiThread.
        /// </summary>
        private void UpdateUi()
        {
            SupportActionBar.Title = ViewModel.DeviceNameLabel;
            TextName.Text = ViewModel.DeviceNameLabel;
            TextLocation.Text = ViewModel.LocationLabel;
            TextLastChange.Text = ViewModel.LastChangedValue;
            // The image arrives later through StatusImageLoad.
            ViewModel.GetStatusImageAsync();

            // A NullReferenceException from the primary-device properties is treated as the
            // primary device missing from the data store. In that case the device's own status
            // label is shown instead.
            try
            {
                TextStatus.Text = ViewModel.PrimaryDeviceStatus;
                if (ViewModel.IsPrimaryDeviceVisible)
                {
                    TextPrimaryName.Text = ViewModel.PrimaryDeviceName;
                    TextPrimaryStatus.Text = ViewModel.PrimaryDeviceStatus;
                }
                else
                {
                    TextPrimaryName.Text = "None";
                    TextPrimaryStatus.Text = "";
                }
            }
            catch (NullReferenceException e)
            {
                HsLog.Log(e, "Primary device of " + DeviceRef + " is not in the data store");
                TextStatus.Text = ViewModel.StatusLabel;
            }

            if (ViewModel.IsPrimaryDeviceSettable)
            {
                PrimaryLayout.Show();
            }
            else
            {
                PrimaryLayout.Gone();
            }

            // The adapter is replaced on every update. The old one's DeviceDrag is detached first,
            // so only the current adapter raises drags here.
            if (ViewModel.IsAssociatedDevicesListVisible && ViewModel.AssociatedDevicesAdapterViewModel != null)
            {
                if (Adapter != null)
                {
                    Adapter.DeviceDrag -= OnDeviceDrag;
                }
                Adapter = new SortableAssociatedDeviceAdapter(ViewModel.AssociatedDevicesAdapterViewModel);
                Adapter.DeviceDrag += OnDeviceDrag;
                AssociatedList.SetAdapter(Adapter);
                AssociatedLabel.Show();
                AssociatedList.Show();
            }
            else
            {
                AssociatedLabel.Gone();
                AssociatedList.Gone();
            }
        }

        private void OnDeviceUpdated(object sender, EventArgs args)
        {
            RunOnUiThread(UpdateUi);
        }

        private void OnStatusImageLoad(object sender, EventArgs args)
        {
            ImageUtil.SetImage(ImageStatus, ViewModel.StatusImage);
        }

        private void OnRefreshClick(object sender, EventArgs args)
        {
            ViewModel.RefreshDevice();
        }

        private void OnPrimaryClick(object sender, EventArgs args)
        {
            DeviceSelectDialog.NewInstance(DeviceRef, this).Show(SupportFragmentManager, DEVICE_SELECT_DIALOG_TAG);
        }

        /// <summary>
        /// Callback from DeviceSelectDialog. It only logs, because the screen is refreshed by
        /// DeviceUpdated.
        /// </summary>
        public void OnSelectDevice(string deviceRef)
        {
            // The dialog has set the primary device; the view model reports the change through DeviceUpdated
            HsLog.Log(this, "Primary device of " + DeviceRef + " is now " + deviceRef);
        }

        /// <summary>
        /// The drag carries the device ref as a plain-text clip for the drop target on
        /// PrimaryLayout. The row itself is used as the drag shadow.
        /// </summary>
        private void OnDeviceDrag(object sender, DeviceListDragDropClickEventArgs args)
        {
            var data = ClipData.NewPlainText("deviceRef", args.DeviceRef);
            args.DataView.StartDragAndDrop(data, new View.DragShadowBuilder(args.DataView), null, 0);
        }

        /// <summary>
        /// Failures are only logged and nothing is shown to the user. A throwaway
        /// DeviceSelectDialogViewModel performs the change.
        /// </summary>
        private void SetPrimaryDevice(string deviceRef)
        {
            try
            {
                new DeviceSelectDialogViewModel(DeviceRef).SelectPrimaryDevice(deviceRef);
            }
            catch (Exception e)
            {
                HsLog.Log(e, "Could not make " + deviceRef + " the primary device of " + DeviceRef);
            }
        }

        /// <summary>
        ///     The associated devices as sortable rows, whose reorder handle starts dragging the device
        /// </summary>
        private class SortableAssociatedDeviceAdapter : AssociatedDeviceAdapter
        {
            private readonly AssociatedDeviceDataAdapterViewModel ViewModel;

            public event EventHandler<DeviceListDragDropClickEventArgs> DeviceDrag;

            public SortableAssociatedDeviceAdapter(AssociatedDeviceDataAdapterViewModel viewModel) : base(viewModel)
            {
                ViewModel = viewModel;
            }

            /// <summary>
            /// A long-press on the reorder handle starts the drag. AdapterPosition is read when the
            /// press happens, not at bind time, so it matches the row's current place in
            /// ViewModel.Devices.
            /// </summary>
            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                var view = LayoutInflater.From(parent.Context)
                    .Inflate(Resource.Layout.device_list_associated_sortable_device, parent, false);
                var device = new AssociatedSortableDeviceViewHolder(view);
                view.FindViewById(Resource.Id.device_card_reorder).LongClick += (sender, args) =>
                {
                    DeviceDrag?.Invoke(this, new DeviceListDragDropClickEventArgs
                    {
                        DeviceRef = ViewModel.Devices[device.AdapterPosition].DeviceRef,
                        Action = EDeviceListClickActionType.DragDrop,
                        DataView = view
                    });
                };
                return device;
            }

            /// <summary>
            /// A holder that is not an AssociatedDeviceViewHolder is left unbound.
            /// </summary>
            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                (holder as AssociatedDeviceViewHolder)?.SetViewModel(ViewModel.Devices[position]);
            }
        }
    }
}
