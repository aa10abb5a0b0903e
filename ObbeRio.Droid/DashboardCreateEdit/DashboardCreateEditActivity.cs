/*
 * Creates or edits a dashboard's name and row count. The dashboard id passed through NewInstance
 * is handed to the view model. Its IsEditing flag decides whether the form is prefilled and the
 * delete action enabled. Save validates both inputs before saving and closing, and Delete asks for
 * confirmation first.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Widget;
using Android.Views;
using Android.Content.PM;
using Android.Support.Design.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;

using ObbeRio.Droid.Main;
using ObbeRio.Util;
using ObbeRio.ViewModel.Dashboards;
using static Android.Support.V7.Widget.Toolbar;
using Toolbar = Android.Support.V7.Widget.Toolbar;
using AlertDialog = Android.Support.V7.App.AlertDialog;

namespace ObbeRio.Droid.DashboardCreateEdit
{
    /// <summary>
    /// Up navigation targets MainActivity, the soft keyboard starts hidden, and the screen is
    /// locked to portrait.
    /// </summary>
    [Activity(ParentActivity = typeof(MainActivity), WindowSoftInputMode = Android.Views.SoftInput.StateHidden, ScreenOrientation = ScreenOrientation.Portrait)]
    public class DashboardCreateEditActivity : AppCompatActivity
    {
        /// <summary>
        /// Extra key shared by NewInstance and OnCreate to carry the dashboard id.
        /// </summary>
        private const string KEY_DASHBOARD_ID = "KEY_DASHBOARD_ID";

        private DashboardCreateEditViewModel ViewModel;

        private Toolbar Toolbar;
        private TextInputLayout LayoutName;
        private TextInputLayout LayoutNumRows;

        private EditText InputName;
        private EditText InputNumRows;

        public static Intent NewInstance(Context context, string dashboardId)
        {
            Intent intent = new Intent(context, typeof(DashboardCreateEditActivity));
            // The id is stored as given, null included. The view model's IsEditing decides what
            // the screen does with it.
            intent.PutExtra(KEY_DASHBOARD_ID, dashboardId);
            return intent;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Set view first, for UI elements.
            SetContentView(Resource.Layout.DashboardCreateEditActivity);

            Toolbar = FindViewById<Toolbar>(Resource.Id.Toolbar);
            Toolbar.SetNavigationIcon(Resource.Drawable.baseline_chevron_left_24);
            // Setting the toolbar as the support action bar makes the items from
            // OnCreateOptionsMenu and the up button appear on it.
            SetSupportActionBar(Toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            LayoutName = FindViewById<TextInputLayout>(Resource.Id.LayoutEditDashboardName);
            LayoutNumRows = FindViewById<TextInputLayout>(Resource.Id.LayoutEditDashboardRows);
            InputName = FindViewById<EditText>(Resource.Id.InputEditDashboardName);
            InputNumRows = FindViewById<EditText>(Resource.Id.InputEditDashboardRows);

            string dashboardId = Intent.GetStringExtra(KEY_DASHBOARD_ID);

            ViewModel = new DashboardCreateEditViewModel(dashboardId);
            // When creating, the title and inputs keep their layout defaults.
            if (ViewModel.IsEditing)
            {
                Toolbar.Title = "Edit Dashboard";
                InputName.Text = ViewModel.Dashboard.Name;
                InputNumRows.Text = ViewModel.Dashboard.NumRows.ToString();
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // Always create menu based on current state
            MenuInflater.Inflate(Resource.Menu.DashboardCreateEditMenu, menu);

            // Enable delete button when editing an existing dashboard
            if (ViewModel.IsEditing)
            {
                // Enabled only here. When creating, the delete item keeps whatever state the menu
                // resource gives it.
                menu.FindItem(Resource.Id.ActionDashboardCreateEditDelete).SetEnabled(true);
            }
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.ActionDashboardCreateEditSave:
                    // Old error messages are cleared first, so only the current validation failure
                    // is shown.
                    LayoutName.Error = null;
                    LayoutNumRows.Error = null;
                    string name = InputName.Text;
                    string rows = InputNumRows.Text;
                    if (string.IsNullOrWhiteSpace(name))
                    {
                        LayoutName.Error = "Please enter a valid dashboard name";
                        return true;
                    }
                    if (string.IsNullOrWhiteSpace(rows))
                    {
                        LayoutNumRows.Error = "Please specify a valid number of rows";
                        return true;
                    }
                    int numRows;
                    // For example, "4" fails the minimum, "abc" fails parsing, and "12" passes and
                    // saves 12 rows. The name is passed on as typed, without trimming.
                    if (!int.TryParse(rows, out numRows) || numRows < 5)
                    {
                        LayoutNumRows.Error = "The number of rows must be greater than 4";
                        return true;
                    }
                    ViewModel.SaveDashboard(name, numRows);
                    // Finish follows the save directly, so the activity closes once SaveDashboard
                    // returns.
                    Finish();
                    return true;
                case Resource.Id.ActionDashboardCreateEditDelete:
                    AlertDialog.Builder deleteDashboardDialog = new AlertDialog.Builder(this);
                    deleteDashboardDialog.SetTitle("Delete this dashboard?");
                    deleteDashboardDialog.SetMessage("This will delete any widgets on this dashboard, and you will be unable to undo this.  Are you sure?");
                    // Deleting and closing happen only from the Yes button, and NO leaves the
                    // screen unchanged.
                    deleteDashboardDialog.SetPositiveButton("Yes", (send,args) => {
                        ViewModel.DeleteDashboard();
                        Finish();
                    });
                    deleteDashboardDialog.SetNegativeButton("NO", (send, args) => {
                        // Do nothing
                    });
                    deleteDashboardDialog.Create().Show();
                    return true;
            }
            // Other items, including the toolbar's up button, fall through to the base
            // implementation.
            return base.OnOptionsItemSelected(item);
        }
    }
}
