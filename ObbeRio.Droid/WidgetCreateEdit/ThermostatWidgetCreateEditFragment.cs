/*
 * A form fragment for thermostat widgets. OnCreateView binds the views, sets each checkbox from
 * the view model and gives the related-devices list a layout manager. OnStart subscribes to the
 * mode image event and then fills hints, texts and the device list; OnStop removes the
 * subscription. GetWidgetData copies the edited name, locations and visibility choices onto the
 * view model's widget for the activity to save.
 */
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using ObbeRio.Droid.Devices.Data;
using ObbeRio.Droid.Util;
using ObbeRio.Model;
using ObbeRio.Model.Devices;
using ObbeRio.ViewModel.Dashboards;
using ObbeRio.ViewModel.Devices;
using System;
using System.Threading.Tasks;


namespace ObbeRio.Droid.WidgetCreateEdit
{
    public class ThermostatWidgetCreateEditFragment : WidgetCreateEditFragment
    {
        /// <summary>
        /// Set only by NewInstance; null when the system recreates the fragment, which every
        /// lifecycle method checks first.
        /// </summary>
        CreateEditThermostatWidgetViewModel ViewModel;

        ImageView ImageSourceStatus;
        TextView TextSourceLocation;
        TextView TextSourceName;
        TextView TextSourceStatus;

        EditText InputName;

        ImageView ImageStatus;
        EditText InputStatus;

        /// <summary>
        /// The TextInputLayout wrapping InputLocation1; its hint is set as well as the EditText's.
        /// </summary>
        Android.Support.Design.Widget.TextInputLayout LayoutLocation1;
        EditText InputLocation1;
        Android.Support.Design.Widget.TextInputLayout LayoutLocation2;
        EditText InputLocation2;

        CheckBox CheckName;
        CheckBox CheckImageStatus;
        CheckBox CheckTextStatus;
        CheckBox CheckLocation1;
        CheckBox CheckLocation2;
        CheckBox CheckTempControls;
        CheckBox CheckModeControls;
        CheckBox CheckFanModeControls;
        CheckBox CheckRelatedDevices;

        int ControlSpanCount;

        Android.Support.V7.Widget.RecyclerView RelatedDevices;

        TooltipWindow ToolTip { get; set; }

        /// <summary>
        /// Use this instead of the constructor; a fragment made any other way has no view model and
        /// shows no form.
        /// </summary>
        public static ThermostatWidgetCreateEditFragment NewInstance(CreateEditThermostatWidgetViewModel viewModel)
        {
            ThermostatWidgetCreateEditFragment fragment = new ThermostatWidgetCreateEditFragment();
            fragment.ViewModel = viewModel;

            return fragment;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Recreated by the system without its view model: no form, the activity puts a new one in its place
            if (ViewModel == null)
            {
                return null;
            }
            View view = inflater.Inflate(Resource.Layout.widget_edit_device_thermostat, container, false);

            ImageSourceStatus = view.FindViewById<ImageView>(Resource.Id.image_source_status);
            TextSourceLocation = view.FindViewById<TextView>(Resource.Id.text_source_location);
            TextSourceName = view.FindViewById<TextView>(Resource.Id.text_source_name);
            TextSourceStatus = view.FindViewById<TextView>(Resource.Id.text_source_status);

            CheckName = view.FindViewById<CheckBox>(Resource.Id.checkName);
            InputName = view.FindViewById<EditText>(Resource.Id.inputName);

            CheckImageStatus = view.FindViewById<CheckBox>(Resource.Id.checkImageStatus);
            ImageStatus = view.FindViewById<ImageView>(Resource.Id.imageStatus);

            CheckTextStatus = view.FindViewById<CheckBox>(Resource.Id.checkTextStatus);
            InputStatus = view.FindViewById<EditText>(Resource.Id.inputStatus);

            CheckLocation1 = view.FindViewById<CheckBox>(Resource.Id.checkLocation1);
            LayoutLocation1 = view.FindViewById<Android.Support.Design.Widget.TextInputLayout>(Resource.Id.layoutLocation1);
            InputLocation1 = view.FindViewById<EditText>(Resource.Id.inputLocation1);

            CheckLocation2 = view.FindViewById<CheckBox>(Resource.Id.checkLocation2);
            LayoutLocation2 = view.FindViewById<Android.Support.Design.Widget.TextInputLayout>(Resource.Id.layoutLocation2);
            InputLocation2 = view.FindViewById<EditText>(Resource.Id.inputLocation2);

            CheckRelatedDevices = view.FindViewById<CheckBox>(Resource.Id.checkRelatedDevices);
            RelatedDevices = view.FindViewById<Android.Support.V7.Widget.RecyclerView>(Resource.Id.listRelatedDevices);

            CheckTempControls = view.FindViewById<CheckBox>(Resource.Id.checkTempControls);
            CheckModeControls = view.FindViewById<CheckBox>(Resource.Id.checkModeControls);
            CheckFanModeControls = view.FindViewById<CheckBox>(Resource.Id.checkFanModeControls);

            // Only the checkbox states are set here; texts, hints and the list adapter are filled
            // in OnStart.
            CheckName.Checked = ViewModel.IsNameVisible;
            CheckImageStatus.Checked = ViewModel.IsStatusImageVisible;
            CheckTextStatus.Checked = ViewModel.IsStatusTextVisible;
            CheckLocation1.Checked = ViewModel.IsLocation1Visible;
            CheckLocation2.Checked = ViewModel.IsLocation2Visible;
            // The related-devices checkbox starts from IsStatusBarVisible, and GetWidgetData
            // writes its state to ShowRelatedDevices.
            CheckRelatedDevices.Checked = ViewModel.IsStatusBarVisible;
            CheckTempControls.Checked = ViewModel.IsTempControlVisible;
            CheckModeControls.Checked = ViewModel.IsModeControlGridVisible;
            CheckFanModeControls.Checked = ViewModel.IsFanModeControlGridVisible;

            // Uses the fragment's Context, which is set while the fragment is attached during
            // OnCreateView; the default orientation lays the list out vertically.
            var layoutManager = new Android.Support.V7.Widget.LinearLayoutManager(Context);
            RelatedDevices.SetLayoutManager(layoutManager);
            // Tells RecyclerView that adapter changes never change the list's own size, so it can
            // skip asking its parent for a new layout.
            RelatedDevices.HasFixedSize = true;

            return view;
        }

        /// <summary>
        /// Returns early without a view model because OnCreateView then built no views for
        /// StartAsync to fill.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();
            if (ViewModel == null)
            {
                return;
            }

            // Subscribed before StartAsync asks for the mode image, so the load event cannot fire
            // before a handler is attached.
            ViewModel.ModeImageLoad += OnModeImageLoad;

            // Not awaited, but StartAsync contains no await, so it runs to its end before OnStart
            // returns.
            StartAsync();
        }

        /// <summary>
        /// Removes the handler added in OnStart, so each start adds it only once and a stopped
        /// fragment gets no image updates.
        /// </summary>
        public override void OnStop()
        {
            base.OnStop();
            if (ViewModel == null)
            {
                return;
            }

            ViewModel.ModeImageLoad -= OnModeImageLoad;
        }

        /// <summary>
        /// Runs on every start, so the fields are set again from the view model each time the
        /// fragment becomes visible. Location labels go to both the EditText and its
        /// TextInputLayout hint.
        /// </summary>
        async Task StartAsync()
        {
            InputLocation1.Hint = ViewModel.Location1Label;
            InputLocation2.Hint = ViewModel.Location2Label;

            LayoutLocation1.Hint = ViewModel.Location1Label;
            LayoutLocation2.Hint = ViewModel.Location2Label;

            InputLocation1.SetText(ViewModel.Location1Value);
            InputLocation2.SetText(ViewModel.Location2Value);

            TextSourceLocation.SetText(ViewModel.SourceLocation);
            TextSourceName.SetText(ViewModel.SourceName);
            InputName.SetText(ViewModel.DeviceNameLabel);

            // The same status label appears read-only in the source summary and in the editable
            // InputStatus field.
            TextSourceStatus.SetText(ViewModel.StatusLabel);
            InputStatus.SetText(ViewModel.StatusLabel);

            // Its task is not awaited; the image arrives later through ModeImageLoad, which calls
            // OnModeImageLoad.
            ViewModel.GetModeImageAsync();

            // The adapter wraps the view model's own associated-devices view model, so the list
            // shows that data rather than a copy.
            AssociatedDeviceAdapter adapter = new AssociatedDeviceAdapter(ViewModel.AssociatedDevicesAdapterViewModel);
            RelatedDevices.PostSetAdapter(adapter);
        }

        /// <summary>
        /// Puts the loaded StatusImage into both the editable preview and the source summary image.
        /// </summary>
        void OnModeImageLoad(object sender, EventArgs e)
        {
            ImageUtil.SetImage(ImageStatus, ViewModel.StatusImage);
            ImageUtil.SetImage(ImageSourceStatus, ViewModel.StatusImage);
        }

        /// <summary>
        /// Needs OnCreateView to have run with a view model. It writes the form onto the view
        /// model's widget in place and returns that same object for the activity to create or save.
        /// </summary>
        public override Widget GetWidgetData()
        {
            ViewModel.Widget.Name = InputName.Text;

            ViewModel.Widget.Location1 = InputLocation1.Text;
            ViewModel.Widget.Location2 = InputLocation2.Text;

            ViewModel.Widget.ShowName = CheckName.Checked;
            ViewModel.Widget.ShowStatusImage = CheckImageStatus.Checked;
            ViewModel.Widget.ShowStatusText = CheckTextStatus.Checked;
            ViewModel.Widget.ShowLocation1 = CheckLocation1.Checked;
            ViewModel.Widget.ShowLocation2 = CheckLocation2.Checked;
            ViewModel.Widget.ShowRelatedDevices = CheckRelatedDevices.Checked;
            // The temperature-controls checkbox maps to the widget's general ShowControls flag.
            ViewModel.Widget.ShowControls= CheckTempControls.Checked;
            ViewModel.Widget.ShowModeControls = CheckModeControls.Checked;
            ViewModel.Widget.ShowFanModeControls= CheckFanModeControls.Checked;

            return ViewModel.Widget;
        }
    }
}
