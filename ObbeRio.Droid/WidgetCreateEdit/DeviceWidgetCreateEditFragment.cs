/*
 * Shows a form for editing a device widget: which parts appear (name, status image and text, two
 * locations, control grid, related devices), their texts, and how its controls behave.
 * OnCreateView fills the form from the view model. OnViewCreated subscribes to the view model's
 * primary-device and status-image events and starts a chain that loads the status image, then sets
 * up the related-devices list, the primary-device row and the control section in turn. Choosing a
 * primary device through DeviceSelectDialog leads back into the same chain through
 * PrimaryDeviceChange. GetWidgetData writes the form's state into the view model's widget.
 */
using System;
using System.Threading.Tasks;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using ObbeRio.Droid.Devices;
using ObbeRio.Droid.Devices.Data;
using ObbeRio.Droid.Util;
using ObbeRio.Util;
using ObbeRio.ViewModel.Dashboards;
using ObbeRio.ViewModel.Events;

namespace ObbeRio.Droid.WidgetCreateEdit
{
    public class DeviceWidgetCreateEditFragment : WidgetCreateEditFragment, DeviceSelectDialog.IDeviceSelectDialogListener
    {
        /// <summary>
        /// Tag under which the device selection dialog is added to the fragment manager.
        /// </summary>
        private const string DEVICE_SELECT_DIALOG_TAG = "DEVICESELECTDIALOG";

        public static DeviceWidgetCreateEditFragment NewInstance(CreateEditDeviceWidgetViewModel viewModel)
        {
            return new DeviceWidgetCreateEditFragment
            {
                ViewModel = viewModel
            };
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Recreated by the system without its view model: no form, the activity puts a new one in its place
            if (ViewModel == null)
            {
                return null;
            }
            View view = inflater.Inflate(Resource.Layout.WidgetCreateEdit_Device, container, false);

            ImageSourceStatus = view.FindViewById<ImageView>(Resource.Id.SourceStatus_Image);
            TextSourceLocation = view.FindViewById<TextView>(Resource.Id.SourceLocation);
            TextSourceName = view.FindViewById<TextView>(Resource.Id.SourceName);
            TextSourceStatus = view.FindViewById<TextView>(Resource.Id.SourceStatus);

            CheckName = view.FindViewById<CheckBox>(Resource.Id.Name_Check);
            InputName = view.FindViewById<EditText>(Resource.Id.Name_Input);

            CheckImageStatus = view.FindViewById<CheckBox>(Resource.Id.StatusImage_Check);
            ImageStatus = view.FindViewById<ImageView>(Resource.Id.StatusImage_Image);

            CheckTextStatus = view.FindViewById<CheckBox>(Resource.Id.StatusText_Check);
            InputStatus = view.FindViewById<EditText>(Resource.Id.StatusText_Input);

            CheckLocation1 = view.FindViewById<CheckBox>(Resource.Id.Location1_Check);
            LayoutLocation1 = view.FindViewById<Android.Support.Design.Widget.TextInputLayout>(Resource.Id.Location1_Layout);
            InputLocation1 = view.FindViewById<EditText>(Resource.Id.Location1_Input);

            CheckLocation2 = view.FindViewById<CheckBox>(Resource.Id.Location2_Check);
            LayoutLocation2 = view.FindViewById<Android.Support.Design.Widget.TextInputLayout>(Resource.Id.Location2_Layout);
            InputLocation2 = view.FindViewById<EditText>(Resource.Id.Location2_Input);

            CheckControls = view.FindViewById<CheckBox>(Resource.Id.Control_Check);

            CheckRelatedDevices = view.FindViewById<CheckBox>(Resource.Id.AssociatedDevices_Check);

            TextPrimaryNone = view.FindViewById<TextView>(Resource.Id.DevicePrimary_None);
            TextPrimaryName = view.FindViewById<TextView>(Resource.Id.DevicePrimary_Name);
            TextPrimaryStatus = view.FindViewById<TextView>(Resource.Id.DevicePrimary_Status);
            ImagePrimaryStatus = view.FindViewById<ImageView>(Resource.Id.DevicePrimary_StatusImage);
            LayoutPrimary = view.FindViewById(Resource.Id.DevicePrimary_Layout);
            ImagePrimarySelect = view.FindViewById<ImageView>(Resource.Id.DevicePrimary_Select);

            Controls = view.FindViewById<RecyclerView>(Resource.Id.Control);
            RelatedDevices = view.FindViewById<RecyclerView>(Resource.Id.AssociatedDevices);

            ControlDivider = view.FindViewById(Resource.Id.ControlDivider);
            ControlLabel = view.FindViewById(Resource.Id.ControlLabel);
            PrimaryDivider = view.FindViewById(Resource.Id.PrimaryDivider);
            PrimaryLabel = view.FindViewById(Resource.Id.PrimaryLabel);
            AssociatedDivider = view.FindViewById(Resource.Id.AssociatedDivider);
            AssociatedLabel = view.FindViewById(Resource.Id.AssociatedLabel);

            CheckConfirmControl = view.FindViewById<CheckBox>(Resource.Id.Control_Confirm);
            CheckToggle = view.FindViewById<CheckBox>(Resource.Id.Control_Toggle);

            // The grid starts hidden and disabled; SetControlInfoAsync gives it its layout manager
            // and adapter once the control count is known.
            Controls.Enabled = false;
            Controls.Visibility = ViewStates.Gone;
            SimpleGridItemDecoration controlDecoration = new SimpleGridItemDecoration(Resources.GetDimensionPixelSize(Resource.Dimension.control_grid_spacing));
            Controls.AddItemDecoration(controlDecoration);
            LinearLayoutManager relatedDevicesLayoutManager = new LinearLayoutManager(Context);
            RelatedDevices.SetLayoutManager(relatedDevicesLayoutManager);
            LayoutPrimary.Click += OnPrimaryClick;
            CheckToggle.Click += OnToggleClick;

            // Configure the fragment
            CheckName.Checked = ViewModel.IsNameVisible;
            CheckImageStatus.Checked = ViewModel.IsStatusImageVisible;
            CheckTextStatus.Checked = ViewModel.IsStatusTextVisible;
            CheckLocation1.Checked = ViewModel.IsLocation1Visible;
            CheckLocation2.Checked = ViewModel.IsLocation2Visible;
            CheckRelatedDevices.Checked = ViewModel.IsStatusBarVisible;
            CheckControls.Checked = ViewModel.IsControlGridVisible;
            // Toggle and confirm options apply only when the device has control pairs.
            // Confirm-before-control stays on only for a widget used as a toggle; otherwise it is
            // cleared and disabled, the same rule OnToggleClick keeps when the user changes the
            // toggle.
            if (ViewModel.ControlPairCount > 0)
            {
                CheckToggle.Checked = ViewModel.Widget.UseAsToggle;
                if (ViewModel.Widget.UseAsToggle)
                {
                    CheckConfirmControl.Checked = ViewModel.Widget.ConfirmBeforeControl;
                }
                else
                {
                    CheckConfirmControl.Checked = false;
                    CheckConfirmControl.Enabled = false;
                }
            }
            else
            {
                CheckConfirmControl.Checked = false;
                CheckConfirmControl.Enabled = false;
                CheckToggle.Enabled = false;
                CheckToggle.Checked = false;
            }
            // Each location label is set as the hint of both the EditText and its surrounding
            // TextInputLayout.
            InputLocation1.Hint = ViewModel.Location1Label;
            InputLocation2.Hint = ViewModel.Location2Label;
            LayoutLocation1.Hint = ViewModel.Location1Label;
            LayoutLocation2.Hint = ViewModel.Location2Label;
            InputLocation1.Text = ViewModel.Location1Value;
            InputLocation2.Text = ViewModel.Location2Value;
            TextSourceLocation.Text = ViewModel.SourceLocation;
            TextSourceName.Text = ViewModel.SourceName;
            TextSourceStatus.Text = ViewModel.StatusLabel;
            InputName.Text = ViewModel.DeviceNameLabel;
            // Starts with the same status label shown as the source status; SetDeviceInfoAsync and
            // SetPrimaryDeviceInfoAsync write it again later.
            InputStatus.Text = ViewModel.StatusLabel;

            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // Subscribed here and removed in OnDestroyView, so the handlers run only while this
            // view exists.
            ViewModel.PrimaryDeviceChange += OnPrimaryDeviceChange;
            ViewModel.WidgetStatusImageLoad += OnWidgetStatusImageLoad;
            ViewModel.StatusImageLoad += OnStatusImageLoad;
            // Started without waiting: OnViewCreated returns while the steps run one after
            // another.
            StartAsync();
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            // A fragment recreated without a view model returned no view and never subscribed, so
            // there is nothing to remove.
            if (ViewModel == null)
            {
                return;
            }
            ViewModel.PrimaryDeviceChange -= OnPrimaryDeviceChange;
            ViewModel.WidgetStatusImageLoad -= OnWidgetStatusImageLoad;
            ViewModel.StatusImageLoad -= OnStatusImageLoad;
        }

        /// <summary>
        /// Each step awaits the one before, so the related-devices list, primary row and controls
        /// are set up only after the status image request has finished.
        /// </summary>
        private async Task StartAsync()
        {
            await ViewModel.GetStatusImageAsync();
            await ConfigureAssociatedDeviceListAsync();
            await SetPrimaryDeviceInfoAsync();
            await SetControlInfoAsync();
        }

        private void OnToggleClick(object sender, EventArgs e)
        {
            // Keeps confirm-before-control possible only for a toggle widget: turning the toggle
            // off also clears and disables the confirm check box.
            if (CheckToggle.Checked)
                CheckConfirmControl.Enable();
            else
            {
                CheckConfirmControl.Uncheck();
                CheckConfirmControl.Disable();
            }
        }

        private void OnStatusImageLoad(object sender, EventArgs e)
        {
            ImageUtil.SetImage(ImageSourceStatus, ViewModel.StatusImage);
        }

        private void OnWidgetStatusImageLoad(object sender, EventArgs e)
        {
            HsLog.Log(this, "Widget status image loaded");
            // The widget status image goes into the primary row only while a primary device is
            // set, and always into the status image preview.
            if (ViewModel.IsPrimaryDeviceSet)
            {
                HsLog.Log(this, "Setting primary status image");
                ImageUtil.SetImage(ImagePrimaryStatus, ViewModel.WidgetStatusImage);
            }
            HsLog.Log(this, "Setting widget status image");
            ImageUtil.SetImage(ImageStatus, ViewModel.WidgetStatusImage);
        }

        private void OnPrimaryDeviceChange(object sender, EventArgs e)
        {
            RefreshWidget();
        }

        private void OnPrimaryClick(object sender, EventArgs args)
        {
            // Only a root device has a selectable primary device; for other devices the click does
            // nothing. The dialog reports the choice through OnSelectDevice, since this fragment
            // is passed as its listener.
            if (!ViewModel.Device.IsRootDevice)
                return;
            DeviceSelectDialog dialog = DeviceSelectDialog.NewInstance(ViewModel.Device.Ref, this);
            dialog.Show(FragmentManager, DEVICE_SELECT_DIALOG_TAG);
        }

        /// <summary>
        /// Copies every text field and check box into ViewModel.Widget and returns that widget;
        /// needs the view from OnCreateView.
        /// </summary>
        public override Model.Widget GetWidgetData()
        {
            ViewModel.Widget.Name = InputName.Text;
            ViewModel.Widget.Location1 = InputLocation1.Text;
            ViewModel.Widget.Location2 = InputLocation2.Text;
            ViewModel.Widget.ShowName = CheckName.Checked;
            ViewModel.Widget.ShowStatusImage = CheckImageStatus.Checked;
            ViewModel.Widget.ShowStatusText = CheckTextStatus.Checked;
            ViewModel.Widget.ShowLocation1 = CheckLocation1.Checked;
            ViewModel.Widget.ShowLocation2 = CheckLocation2.Checked;
            ViewModel.Widget.ShowControls = CheckControls.Checked;
            ViewModel.Widget.ShowRelatedDevices = CheckRelatedDevices.Checked;
            ViewModel.Widget.UseAsToggle = CheckToggle.Checked;
            ViewModel.Widget.ConfirmBeforeControl = CheckConfirmControl.Checked;

            return ViewModel.Widget;
        }

        public void OnSelectDevice(string deviceRef)
        {
            // The task is not awaited; the form updates later through OnPrimaryDeviceChange.
            ViewModel.ChangePrimaryDeviceAsync(deviceRef);
        }

        /// <summary>
        /// Same chain as StartAsync, but it begins with SetDeviceInfoAsync so the status text and
        /// widget status image are refreshed as well.
        /// </summary>
        async Task RefreshWidget()
        {
            await SetDeviceInfoAsync();
            await ConfigureAssociatedDeviceListAsync();
            await SetPrimaryDeviceInfoAsync();
            await SetControlInfoAsync();
        }

        private async Task SetDeviceInfoAsync()
        {
            // Posted so the text is set on the UI thread; the widget status image arrives later
            // through OnWidgetStatusImageLoad.
            View.Post(() => { InputStatus.Text = ViewModel.StatusLabel; });
            ViewModel.GetWidgetStatusImageAsync();
        }

        private async Task SetControlInfoAsync()
        {
            // With control pairs, the grid gets a GridLayoutManager with the widget's
            // ControlColumnCount columns and an adapter over the controls view model, both set on
            // the UI thread through Post. The toggle and confirm boxes then follow UseAsToggle as
            // in OnCreateView. Without control pairs the whole control section is hidden and every
            // control option is cleared and disabled, so GetWidgetData saves them as off.
            if (ViewModel.ControlPairCount > 0)
            {
                var layoutManager = new GridLayoutManager(Context, ViewModel.Widget.ControlColumnCount);
                var controlAdapter = new DeviceControlAdapter(ViewModel.ControlsAdapterViewModel);
                Controls.Post(() =>
                {
                    Controls.SetLayoutManager(layoutManager);
                    Controls.SetAdapter(controlAdapter);
                });
                Controls.Gone();
                ControlDivider.Show();
                ControlLabel.Show();
                CheckToggle.Enable();
                if (ViewModel.Widget.UseAsToggle)
                {
                    CheckToggle.Check();
                    CheckConfirmControl.Enable();
                }
                else
                {
                    CheckToggle.Uncheck();
                    CheckConfirmControl.Uncheck();
                    CheckConfirmControl.Disable();
                }
            }
            else
            {
                Controls.Gone();
                ControlDivider.Gone();
                ControlLabel.Gone();
                CheckControls.Uncheck();
                CheckConfirmControl.Uncheck();
                CheckConfirmControl.Disable();
                CheckToggle.Uncheck();
                CheckToggle.Disable();
            }
        }

        private async Task SetPrimaryDeviceInfoAsync()
        {
            // When a primary device cannot be set, the whole primary section and its divider and
            // label are hidden.
            if (!ViewModel.IsPrimaryDeviceSettable)
            {
                TextPrimaryName.Hide();
                TextPrimaryStatus.Hide();
                ImagePrimaryStatus.Hide();
                TextPrimaryNone.Show();
                ImagePrimarySelect.Gone();
                LayoutPrimary.Gone();
                PrimaryDivider.Gone();
                PrimaryLabel.Gone();
            }
            else
            {
                ImagePrimarySelect.Show();
                // With a primary device the row shows its name and status, and the status text and
                // widget status image are reloaded; without one it shows the "none" text.
                if (ViewModel.IsPrimaryDeviceSet)
                {
                    TextPrimaryName.Show();
                    TextPrimaryName.SetText(ViewModel.PrimaryName);
                    TextPrimaryStatus.Show();
                    TextPrimaryStatus.SetText(ViewModel.PrimaryStatus);
                    ImagePrimaryStatus.Show();
                    TextPrimaryNone.Hide();
                    InputStatus.SetText(ViewModel.StatusLabel);
                    ViewModel.GetWidgetStatusImageAsync();
                }
                else
                {
                    TextPrimaryName.Hide();
                    TextPrimaryStatus.Hide();
                    ImagePrimaryStatus.Hide();
                    TextPrimaryNone.Show();
                }
            }
        }

        private async Task ConfigureAssociatedDeviceListAsync()
        {
            // SwapAdapter's true argument removes and recycles the views of the previous adapter,
            // which matters when RefreshWidget runs this again.
            if (ViewModel.IsAssociatedDevicesListVisible)
            {
                AssociatedDeviceAdapter statusAdapter = new AssociatedDeviceAdapter(ViewModel.AssociatedDevicesAdapterViewModel);
                RelatedDevices.Post(() => { RelatedDevices.SwapAdapter(statusAdapter, true); });
            }
            else
            {
                // Without a related-devices list its check box is cleared and disabled, so the
                // widget is saved with related devices off.
                CheckRelatedDevices.Uncheck();
                CheckRelatedDevices.Disable();
                AssociatedDivider.Gone();
                AssociatedLabel.Gone();
                RelatedDevices.Gone();
            }
        }

        private ImageView ImageSourceStatus;
        private TextView TextSourceLocation, TextSourceName, TextSourceStatus;
        private EditText InputName;
        private ImageView ImageStatus;
        private EditText InputStatus;
        private Android.Support.Design.Widget.TextInputLayout LayoutLocation1;
        private EditText InputLocation1;
        private Android.Support.Design.Widget.TextInputLayout LayoutLocation2;
        private EditText InputLocation2;
        private CheckBox CheckName, CheckImageStatus, CheckTextStatus, CheckLocation1, CheckLocation2, CheckControls, CheckRelatedDevices;
        private View AssociatedDivider, AssociatedLabel;
        private TextView TextPrimaryNone, TextPrimaryName, TextPrimaryStatus;
        private ImageView ImagePrimaryStatus, ImagePrimarySelect;
        private View LayoutPrimary;
        private View PrimaryLabel, PrimaryDivider;
        private int ControlSpanCount;
        private View ControlDivider, ControlLabel;
        private CheckBox CheckConfirmControl;
        private CheckBox CheckToggle;
        private RecyclerView Controls, RelatedDevices;
        /// <summary>
        /// Set only by NewInstance; null when the system recreates the fragment, which OnCreateView
        /// and OnDestroyView check.
        /// </summary>
        private CreateEditDeviceWidgetViewModel ViewModel;
    }
}
