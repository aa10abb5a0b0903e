/*
 * A screen for creating or editing one dashboard widget. The launching intent comes from one of
 * the NewInstance overloads. On the first start, StartAsync reads the intent to choose edit or
 * create mode, builds a CreateEditWidgetViewModel plus a type-specific fragment with its own view
 * model, and places that fragment in the frame. The save menu item pulls the widget back from the
 * fragment, creates or saves it through the view model, and closes the screen. The dashboard label
 * opens a picker, and load errors show a snackbar whose action closes the screen.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Support.Design.Widget;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using ObbeRio.Droid.Util;
using ObbeRio.Model;
using ObbeRio.Model.Cameras;
using ObbeRio.Model.Events;
using ObbeRio.Model.Widgets;
using ObbeRio.Util;
using ObbeRio.ViewModel.Dashboards;
using System;
using System.Threading.Tasks;


namespace ObbeRio.Droid.WidgetCreateEdit
{
    /// <summary>
    /// Keeps the soft keyboard hidden when the screen opens and locks it to portrait.
    /// </summary>
    [Activity(WindowSoftInputMode = SoftInput.StateAlwaysHidden, ScreenOrientation = ScreenOrientation.Portrait)]
    public class WidgetCreateEditActivity : AppCompatActivity
    {
        /// <summary>
        /// Intent extra keys. Each NewInstance overload sets only its own keys, and StartAsync
        /// checks them in this order: widget id, device ref, event id, camera id.
        /// </summary>
        const string KEY_DEVICE_REF = "KEY_DEVICE_REF";
        const string KEY_EVENT_ID = "KEY_EVENT_ID";
        const string KEY_EVENT_NAME = "KEY_EVENT_NAME";
        const string KEY_CAMERA_ID = "KEY_CAMERA_ID";
        const string KEY_WIDGET_ID = "KEY_WIDGET_ID";

        Android.Support.V7.Widget.Toolbar Toolbar;

        FrameLayout Frame;
        TextView TextDashboard;

        Snackbar ActiveSnackbar;
        CoordinatorLayout Layout;

        /// <summary>
        /// Holds the create or edit mode, the widget and the chosen dashboard; set by StartAsync.
        /// </summary>
        CreateEditWidgetViewModel ViewModel;
        /// <summary>
        /// Null until StartAsync picks a type. OnStart uses this to decide whether to load, and the
        /// save action uses it to decide whether anything can be saved.
        /// </summary>
        WidgetCreateEditFragment Fragment;

        public static Intent NewInstance(Context context, string deviceRef)
        {
            var intent = new Intent(context, typeof(WidgetCreateEditActivity));
            intent.PutExtra(KEY_DEVICE_REF, deviceRef);

            return intent;
        }

        /// <summary>
        /// The event id is stored as an int, and StartAsync reads -1 as meaning no event was
        /// passed.
        /// </summary>
        public static Intent NewInstance(Context context, HsEvent @event)
        {
            var intent = new Intent(context, typeof(WidgetCreateEditActivity));
            intent.PutExtra(KEY_EVENT_ID, @event.Id);
            intent.PutExtra(KEY_EVENT_NAME, @event.Name);

            return intent;
        }

        public static Intent NewInstance(Context context, HsCamera camera)
        {
            var intent = new Intent(context, typeof(WidgetCreateEditActivity));
            intent.PutExtra(KEY_CAMERA_ID, camera.Id);

            return intent;
        }

        /// <summary>
        /// Only the widget id is passed; StartAsync loads the widget itself through
        /// CreateEditWidgetViewModel.
        /// </summary>
        public static Intent NewInstance(Context context, Widget widget)
        {
            var intent = new Intent(context, typeof(WidgetCreateEditActivity));
            intent.PutExtra(KEY_WIDGET_ID, widget.Id);

            return intent;
        }

        /// <summary>
        /// Sets up the layout, toolbar and dashboard label only; the form is chosen later in
        /// OnStart, so StartAsync can use the views found here.
        /// </summary>
        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.widget_edit);

            Toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            Toolbar.SetNavigationIcon(Resource.Drawable.vec__ic_back);
            SetSupportActionBar(Toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            // The back arrow closes the screen without saving.
            Toolbar.NavigationClick += (sender, args) => Finish();

            Layout = FindViewById<CoordinatorLayout>(Resource.Id.layout);

            TextDashboard = FindViewById<TextView>(Resource.Id.textDashboard);
            TextDashboard.Click += OnDashboardClick;
        }

        protected override void OnStart()
        {
            base.OnStart();

            // Coming back to the screen keeps the form and its edits
            if (Fragment == null)
            {
                StartAsync();
            }
        }

        /// <summary>
        /// Contains no await, so it runs synchronously on the UI thread when called from OnStart.
        /// </summary>
        async Task StartAsync()
        {
            var widgetId = Intent.GetStringExtra(KEY_WIDGET_ID);

            if (widgetId.IsNotEmpty()) // Editing widget
            {
                SupportActionBar.Title = "Edit Dashboard Widget";

                ViewModel = new CreateEditWidgetViewModel(widgetId);

                // The widget with this id could not be loaded. Returning here leaves the frame
                // empty, and the snackbar's CLOSE action finishes the activity.
                if (ViewModel.Widget == null)
                {
                    Layout.Post(() => ShowSnackbar("There was a problem loading the widget. Please try again.", "CLOSE", OnSnackbarClose));
                    
                    return;
                }

                // Each known type gets a matching view model and fragment. For any other type
                // Fragment stays null and the check below reports a type problem.
                if (ViewModel.Type == Model.EWidgetType.Device)
                {
                    var vm = new CreateEditDeviceWidgetViewModel(ViewModel.Widget as DeviceWidget);
                    Fragment = DeviceWidgetCreateEditFragment.NewInstance(vm);
                }
                else if (ViewModel.Type == EWidgetType.Thermostat)
                {
                    var vm = new CreateEditThermostatWidgetViewModel(ViewModel.Widget as DeviceWidget);
                    Fragment = ThermostatWidgetCreateEditFragment.NewInstance(vm);
                }
                else if (ViewModel.Type == EWidgetType.Camera)
                {
                    var vm = new CreateEditCameraWidgetViewModel(ViewModel.Widget as CameraWidget);
                    Fragment = CameraWidgetCreateEditFragment.NewInstance(vm);
                }
                else if (ViewModel.Type == EWidgetType.Event)
                {
                    var vm = new EventWidgetViewModel(ViewModel.Widget as EventWidget);
                    Fragment = EventWidgetCreateEditFragment.NewInstance(vm);
                }

                // The null-conditional leaves the text null when the widget has no dashboard.
                TextDashboard.SetText(ViewModel.Dashboard?.Name);
            }
            else // New widget
            {
                var deviceRef = Intent.GetStringExtra(KEY_DEVICE_REF);
                var eventId = Intent.GetIntExtra(KEY_EVENT_ID, -1);
                var eventName = Intent.GetStringExtra(KEY_EVENT_NAME);
                var cameraId = Intent.GetStringExtra(KEY_CAMERA_ID);

                SupportActionBar.Title = "New Dashboard Widget";

                if (deviceRef.IsNotEmpty()) // Creating device widget
                {
                    // The widget type comes from the device ref. A Device type gets the plain
                    // device form, and every other type gets the thermostat form.
                    var type = CreateEditWidgetViewModel.DetermineTypeByDeviceRef(deviceRef);

                    ViewModel = new CreateEditWidgetViewModel(type);

                    if (type == Model.EWidgetType.Device)
                    {
                        var vm = new CreateEditDeviceWidgetViewModel(deviceRef);
                        Fragment = DeviceWidgetCreateEditFragment.NewInstance(vm);
                    }
                    else
                    {
                        var vm = new CreateEditThermostatWidgetViewModel(deviceRef);
                        Fragment = ThermostatWidgetCreateEditFragment.NewInstance(vm);
                    }
                }
                else if (eventId != -1) // Creating event widget
                {
                    ViewModel = new CreateEditWidgetViewModel(Model.EWidgetType.Event);

                    // The event is rebuilt from the name and id carried in the intent rather than
                    // looked up.
                    var hsEvent = new HsEvent(eventName, eventId);
                    var vm = new EventWidgetViewModel(hsEvent);
                    Fragment = EventWidgetCreateEditFragment.NewInstance(vm);
                }
                else if (cameraId.IsNotEmpty())
                {
                    ViewModel = new CreateEditWidgetViewModel(Model.EWidgetType.Camera);

                    var vm = new CreateEditCameraWidgetViewModel(cameraId);
                    Fragment = CameraWidgetCreateEditFragment.NewInstance(vm);
                }
            }

            TextDashboard.SetText(ViewModel.DashboardName);

            // Reached when no type branch matched. CLOSE in the snackbar finishes the activity.
            if (Fragment == null)
            {
                ShowSnackbar("There was a problem loading the widget type. Please try again.", "CLOSE", OnSnackbarClose);

                return;
            }

            // Replace swaps out whatever is in frame_content. Commit only schedules the
            // transaction, so the fragment's view is created afterwards.
            SupportFragmentManager.BeginTransaction().Replace(Resource.Id.frame_content, Fragment).Commit();
        }

        /// <summary>
        /// Returning true makes the inflated menu, including the save action, appear in the
        /// toolbar.
        /// </summary>
        public override bool OnCreateOptionsMenu(Android.Views.IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.widget_edit, menu);

            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.action_save)
            {
                // With no form loaded, the tap is consumed and the screen stays open.
                if (Fragment == null)
                {
                    return true;
                }

                // The fragment writes its form onto a widget, which then replaces the view model's
                // widget before it is stored.
                ViewModel.Widget = Fragment.GetWidgetData();

                // Mode decides whether the widget is created or updated. The activity finishes
                // either way, even for a mode that matches neither branch.
                if (ViewModel.Mode == Model.EWidgetMode.Create)
                {
                    ViewModel.CreateWidget();
                }
                else if (ViewModel.Mode == Model.EWidgetMode.Edit)
                {
                    ViewModel.SaveWidget();
                }

                Finish();

                return true;
            }
            else
            {
                // Other items, such as home, go to the base class.
                return base.OnOptionsItemSelected(item);
            }
        }

        /// <summary>
        /// Shows a list dialog of the names from GetDashboards. The tapped row's index goes to
        /// SelectDashboard, which returns the name shown in the label. A failure while building the
        /// dialog or while selecting is logged and shown in a snackbar whose RETRY reopens this
        /// picker.
        /// </summary>
        void OnDashboardClick(object sender, EventArgs args)
        {
            try
            {
                var builder = new Android.Support.V7.App.AlertDialog.Builder(this);
                builder.SetTitle("Select dashboard");

                builder.SetAdapter(new ArrayAdapter(this, Android.Resource.Layout.SelectDialogItem, ViewModel.GetDashboards()), (s, e) =>
                {
                    try
                    {
                        var name = ViewModel.SelectDashboard(e.Which);

                        // Posting queues the label update on the view's message loop instead of
                        // setting it inside the dialog callback.
                        TextDashboard.Post(() => TextDashboard.Text = name);
                    }
                    catch (Exception ex)
                    {
                        HsLog.Log(this, "Error while selecting and updating dashboard text");
                        HsLog.Log(ex);

                        ShowSnackbar("Error selecting dashboard.  Please try again.", "RETRY", (View v) =>
                        {
                            OnDashboardClick(this, EventArgs.Empty);
                        }, Snackbar.LengthLong);
                    }
                });

                builder.Show();
            }
            catch (Exception ex)
            {
                HsLog.Log(this, "Error while building and showing dashboard selection popup");
                HsLog.Log(ex);

                ShowSnackbar("Error showing dashboard selection popup.  Please try again.", "RETRY", (View v) =>
                {
                    OnDashboardClick(this, EventArgs.Empty);
                }, Snackbar.LengthLong);
            }
        }

        /// <summary>
        /// Action for the CLOSE snackbars shown when loading fails; it ends the activity.
        /// </summary>
        void OnSnackbarClose(View view)
        {
            Finish();
        }

        /// <summary>
        /// Shows at most one snackbar at a time by dismissing a visible one first. By default it
        /// stays until its action is tapped. Show is posted to Layout's message loop, so the call
        /// can be made before the layout is ready.
        /// </summary>
        void ShowSnackbar(string message, string actionText, Action<View> action, int length = Snackbar.LengthIndefinite)
        {
            if (ActiveSnackbar != null && ActiveSnackbar.IsShown)
            {
                ActiveSnackbar.Dismiss();
            }

            ActiveSnackbar = Snackbar.Make(Layout, message, length);
            ActiveSnackbar.SetAction(actionText, action);
            ActiveSnackbar.SetActionTextColor(ContextCompat.GetColor(this, Resource.Color.white));
            Layout.Post(() => ActiveSnackbar.Show());
        }
    }
}
