/*
 * Runs the main screen after sign-in: four page fragments share one content area and are reached
 * from a bottom navigation bar and a side drawer. A tap is logged to analytics and passed to a
 * MainViewModel, and the view model's Opening events swap the fragment and update the drawer's
 * check mark. Page items in the drawer only set the bottom bar's selection, which fires the bottom
 * bar's handler, so both menus use one path. Help, feedback, logout and changing system also go
 * through view model events, which are attached in OnStart and detached in OnStop.
 */
namespace ObbeRio.Droid.Main
{
    using System;
    using System.Threading.Tasks;
    using CameraList;
    using Login;
    using Util;
    using Android.App;
    using Android.Content;
    using Android.Net;
    using Android.OS;
    using Android.Support.Design.Widget;
    using Android.Support.V4.Widget;
    using Android.Support.V7.App;
    using Android.Views;
    using Android.Widget;
    using DeviceList;
    using Dashboard;
    using EventList;
    using Firebase.Analytics;
    using ObbeRio.ViewModel;
    using Help;
    using SystemSelect;
    using ObbeRio.Util;
    using ViewExtensions = Util.ViewExtensions;

    [Activity(Icon = "@mipmap/ic_launcher",
              LaunchMode = Android.Content.PM.LaunchMode.SingleTop,
              WindowSoftInputMode = SoftInput.AdjustPan,
              ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class MainActivity : AppCompatActivity, Views.IMainView
    {
        /// <summary>
        /// Supplies the drawer header texts and raises the navigation events handled below.
        /// </summary>
        private readonly MainViewModel ViewModel = new MainViewModel();

        //Pages
        private DashboardPagerFragment _dashboardPage;
        /// <summary>
        /// Each page is created once in OnCreate and the same instance is swapped in on every
        /// switch.
        /// </summary>
        private DeviceListFragment _deviceListPage;
        private EventListFragment _eventListPage;
        private CameraListFragment _cameraListPage;

        //App bar
        private BottomNavigationView _bottomNavigationMenu;

        //Nav drawer
        private NavigationView _sideNavigationMenu;
        private DrawerLayout _drawerLayout;

        //Analytics
        private FirebaseAnalytics _firebaseAnalytics;

        /// <summary>
        /// Inflates both menus, fills the drawer header, builds the four pages and shows the
        /// dashboard first.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.MainActivity);

            _firebaseAnalytics = FirebaseAnalytics.GetInstance(this);
            
            //Setup bottom app bar and menu
            _bottomNavigationMenu = FindViewById<BottomNavigationView>(Resource.Id.bottom_navigation_container);
            _bottomNavigationMenu.InflateMenu(Resource.Menu.bottom_view_action);
            // Bottom bar taps go to the view model through OnBottomNavItemSelected.
            _bottomNavigationMenu.NavigationItemSelected += OnBottomNavItemSelected;

            //Setup top app bar and drawer
            _drawerLayout = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);
            _sideNavigationMenu = FindViewById<NavigationView>(Resource.Id.navigation_view);
            _sideNavigationMenu.InflateMenu(Resource.Menu.side_nav_menu);
            _sideNavigationMenu.InflateHeaderView(Resource.Layout.NavHeaderMain);
            _sideNavigationMenu.NavigationItemSelected += OnSideNavItemSelected;
            
            //Set nav drawer header values
            var navHeader = _sideNavigationMenu.GetHeaderView(0);
            navHeader.FindViewById<TextView>(Resource.Id.nav_head_system).Text = ViewModel.NavHeadSystemName;
            navHeader.FindViewById<TextView>(Resource.Id.nav_head_user).Text = ViewModel.NavHeadUsername;
            navHeader.FindViewById<TextView>(Resource.Id.nav_head_conn_type).Text = ViewModel.NavHeadConnectionType;
            
            // Start up dashboard page
            _dashboardPage = DashboardPagerFragment.NewInstance(OpenDrawer);
            _deviceListPage = DeviceListFragment.NewInstance(OpenDrawer);
            _eventListPage = EventListFragment.NewInstance(OpenDrawer);
            _cameraListPage = CameraListFragment.NewInstance(OpenDrawer);

            // Replace: a page the system restored, without its drawer action, gives way to the new one
            SupportFragmentManager.BeginTransaction().
                                   Replace(Resource.Id.main_page_content, _dashboardPage).
                                   Commit();
            
        }

        /// <summary>
        /// Nothing is opened here; the dashboard is already in place from OnCreate.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            ViewModel.OpeningDashboardPage += OnOpenDashboardPage;
            ViewModel.OpeningDeviceListPage += OnOpenDeviceListPage;
            ViewModel.OpeningEventListPage += OnOpenEventListPage;
            ViewModel.OpeningCameraListPage += OnOpenCameraListPage;
            ViewModel.OpeningHelpPage += OnOpenHelpPage;
            ViewModel.SendingFeedback += OnSendFeedback;
            ViewModel.LoggingOut += OnLogout;
            ViewModel.ChangingSystem += OnChangeSystem;
        }
        
        /// <summary>
        /// Detaches every handler added in OnStart, so a later OnStart does not attach them twice.
        /// </summary>
        protected override void OnStop()
        {
            base.OnStop();
            ViewModel.OpeningDashboardPage -= OnOpenDashboardPage;
            ViewModel.OpeningDeviceListPage -= OnOpenDeviceListPage;
            ViewModel.OpeningEventListPage -= OnOpenEventListPage;
            ViewModel.OpeningCameraListPage -= OnOpenCameraListPage;
            ViewModel.OpeningHelpPage -= OnOpenHelpPage;
            ViewModel.SendingFeedback -= OnSendFeedback;
            ViewModel.LoggingOut -= OnLogout;
            ViewModel.ChangingSystem -= OnChangeSystem;
        }

        
        /// <summary>
        /// Each known item logs its page and asks the view model to open it; any other id is
        /// ignored.
        /// </summary>
        private void OnBottomNavItemSelected(object sender, BottomNavigationView.NavigationItemSelectedEventArgs args)
        {
            switch (args.Item.ItemId)
            {
                case Resource.Id.bottom_view_dashboard:
                    _firebaseAnalytics.LogEvent("dashboard_page_selected", null);
                    ViewModel.OpenDashboardPage();
                    break;
                case Resource.Id.bottom_view_device_list:
                    _firebaseAnalytics.LogEvent("device_list_page_selected", null);
                    ViewModel.OpenDeviceListPage();
                    break;
                case Resource.Id.bottom_view_event_list:
                    _firebaseAnalytics.LogEvent("event_list_page_selected", null);
                    ViewModel.OpenEventListPage();
                    break;
                case Resource.Id.bottom_view_camera_list:
                    _firebaseAnalytics.LogEvent("camera_list_page_selected", null);
                    ViewModel.OpenCameraListPage();
                    break;
            }
        }
        
        /// <summary>
        /// The drawer closes first. Page items are routed through the bottom bar's selection, so
        /// its highlight, analytics and page switch stay together. The other items log and call the
        /// view model directly.
        /// </summary>
        private void OnSideNavItemSelected(object sender, NavigationView.NavigationItemSelectedEventArgs e)
        {
            _drawerLayout.CloseDrawers();
            var itemId = e.MenuItem.ItemId;
            switch (itemId)
            {
                case Resource.Id.nav_dashboard:
                    _bottomNavigationMenu.SelectedItemId = Resource.Id.bottom_view_dashboard;
                    break;
                case Resource.Id.nav_device_list:
                    _bottomNavigationMenu.SelectedItemId = Resource.Id.bottom_view_device_list;
                    break;
                case Resource.Id.nav_event_list:
                    _bottomNavigationMenu.SelectedItemId = Resource.Id.bottom_view_event_list;
                    break;
                case Resource.Id.nav_camera_list:
                    _bottomNavigationMenu.SelectedItemId = Resource.Id.bottom_view_camera_list;
                    break;
                case Resource.Id.get_help:
                    _firebaseAnalytics.LogEvent("get_help", null);
                    HsLog.Log(this, "Starting help activity");
                    ViewModel.OpenHelpPage();
                    break;
                case Resource.Id.send_feedback:
                    _firebaseAnalytics.LogEvent("send_feedback", null);
                    HsLog.Log(this, "Preparing to send feedback");
                    ViewModel.SendFeedback();
                    break;
                case Resource.Id.log_out:
                    _firebaseAnalytics.LogEvent("log_out", null);
                    ViewModel.LogOut();
                    break;
                case Resource.Id.change_system:
                    _firebaseAnalytics.LogEvent("change_system", null);
                    ViewModel.ChangeSystem();
                    break;
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            var id = item.ItemId;

            // The Home button opens the side drawer from the start edge.
            if (id == Android.Resource.Id.Home)
            {
                _drawerLayout.OpenDrawer(Android.Support.V4.View.GravityCompat.Start);
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }
        
        /// <summary>
        /// Replace swaps the visible page. The drawer marks are changed in a post: all items are
        /// unchecked first so that only the dashboard item stays checked.
        /// </summary>
        public void OnOpenDashboardPage(object sender, EventArgs args)
        {
            HsLog.Log(this, "Opening dashboard page");
            _firebaseAnalytics.SetCurrentScreen(this, "Dashboard", "DashboardPagerFragment");

            SupportFragmentManager.BeginTransaction().
                                   Replace(Resource.Id.main_page_content, _dashboardPage).
                                   Commit();
            _drawerLayout.Post(() =>
            {
                ClearSideNavMenuChecks();
                _sideNavigationMenu.SetCheckedItem(Resource.Id.nav_dashboard);
            });
        }
        
        /// <summary>
        /// Same steps as the dashboard handler, for the device list page.
        /// </summary>
        public void OnOpenDeviceListPage(object sender, EventArgs args)
        {
            HsLog.Log(this, "Opening device list page");
            _firebaseAnalytics.SetCurrentScreen(this, "Device List", "DeviceListFragment");

            SupportFragmentManager.BeginTransaction().
                                   Replace(Resource.Id.main_page_content, _deviceListPage).
                                   Commit();
            _drawerLayout.Post(() => 
            {
                ClearSideNavMenuChecks();
                _sideNavigationMenu.SetCheckedItem(Resource.Id.nav_device_list);
            });
        }
        
        /// <summary>
        /// Same steps as the dashboard handler, for the event list page.
        /// </summary>
        public void OnOpenEventListPage(object sender, EventArgs args)
        {
            HsLog.Log(this, "Opening event list page");
            _firebaseAnalytics.SetCurrentScreen(this, "Event List", "EventListFragment");

            SupportFragmentManager.BeginTransaction().
                                   Replace(Resource.Id.main_page_content, _eventListPage).
                                   Commit();
            _drawerLayout.Post(() =>
            {
                ClearSideNavMenuChecks();
                _sideNavigationMenu.SetCheckedItem(Resource.Id.nav_event_list);
            });
        }
        
        /// <summary>
        /// Same steps as the dashboard handler, for the camera list page.
        /// </summary>
        public void OnOpenCameraListPage(object sender, EventArgs args)
        {
            HsLog.Log(this, "Opening camera list page");
            _firebaseAnalytics.SetCurrentScreen(this, "Camera List", "CameraListFragment");

            SupportFragmentManager.BeginTransaction().
                                   Replace(Resource.Id.main_page_content, _cameraListPage).
                                   Commit();
            _drawerLayout.Post(() =>
            {
                ClearSideNavMenuChecks();
                _sideNavigationMenu.SetCheckedItem(Resource.Id.nav_camera_list);
            });
        }
        
        /// <summary>
        /// This activity is not finished, so back from help returns here.
        /// </summary>
        public void OnOpenHelpPage(object sender, EventArgs args)
        {
            HsLog.Log(this, "Opening help page");
            var activityIntent = new Intent(Application.Context, typeof(HelpActivity));
            activityIntent.AddFlags(ActivityFlags.SingleTop);
            StartActivity(activityIntent);
        }
        
        /// <summary>
        /// The array holds the recipient at index 0, the subject at 1 and the body at 2, so it
        /// needs at least three entries. ActionSendto with a bare mailto: URI is matched only by
        /// email apps. If none is installed, ResolveActivity returns null and nothing is shown.
        /// </summary>
        public void OnSendFeedback(object sender, string[] content)
        {
            HsLog.Log(this, "Sending feedback");
            var emailIntent = new Intent(Intent.ActionSendto);
            emailIntent.SetData(Android.Net.Uri.Parse("mailto:"));
            emailIntent.PutExtra(Intent.ExtraEmail, new string[] { content[0] });
            emailIntent.PutExtra(Intent.ExtraSubject, content[1]);
            emailIntent.PutExtra(Intent.ExtraText, content[2]);
            if (emailIntent.ResolveActivity(PackageManager) != null)
            {
                StartActivity(emailIntent);
            }
        }
        
        /// <summary>
        /// If willLogout is true, a confirmation dialog opens, and accepting it calls LogOut, which
        /// raises LoggingOut and so reaches OnLogout. Otherwise the login screen opens at once.
        /// </summary>
        public void OnChangeSystem(object sender, bool willLogout)
        {
            if (willLogout) //We are already connected by IP, need to log out first
            {
                var dialog = new Android.Support.V7.App.AlertDialog.Builder(this);

                _drawerLayout.Post(() =>
                {
                    dialog.SetTitle("Continue?").
                           SetMessage("You are connected to this system by IP.  This will log you out so you can connect to a different system.").
                           SetPositiveButton("CHANGE SYSTEM", (send, args) =>
                                             {
                                                 HsLog.Log(this, "Changing system");
                                                 ViewModel.LogOut();
                                             }).
                           SetNegativeButton("CANCEL", (send, args) => { }).
                           Show();
                });
            }
            else //We are already connected by license, and need to select a new system
            {
                HsLog.Log(this, "Changing system");
                StartLoginActivity();
            }
        }
        
        public void OnLogout(object sender, EventArgs args)
        {
            HsLog.Log(this, "Logging out");
            StartLoginActivity();
        }

        /// <summary>
        /// SingleTop reuses a login screen already on top. Finish takes this screen off the back
        /// stack.
        /// </summary>
        private void StartLoginActivity()
        {
            HsLog.Log(this, "Starting login activity");
            Intent activityIntent = new Intent(Application.Context, typeof(LoginActivity));
            
            activityIntent.AddFlags(ActivityFlags.SingleTop);
            StartActivity(activityIntent);
            Finish();
        }
        
        private void OpenDrawer()
        {
            _drawerLayout.OpenDrawer(Android.Support.V4.View.GravityCompat.Start);
        }

        private async Task InitializeFragments()
        {
            HsLog.Log(this, "Initializing page fragments");
            _dashboardPage = DashboardPagerFragment.NewInstance(OpenDrawer);
            _deviceListPage = DeviceListFragment.NewInstance(OpenDrawer);
            _eventListPage = EventListFragment.NewInstance(OpenDrawer);
            _cameraListPage = CameraListFragment.NewInstance(OpenDrawer);

            SupportFragmentManager.BeginTransaction().
                                   Add(Resource.Id.main_page_content, _dashboardPage).
                                   Commit();
        }

        /// <summary>
        /// Unchecks every item in the drawer menu, from index 0 up to Size() - 1, so the caller can
        /// then check exactly one.
        /// </summary>
        private void ClearSideNavMenuChecks()
        {
            for (var i = 0; i < _sideNavigationMenu.Menu.Size(); ++i)
            {
                _sideNavigationMenu.Menu.GetItem(i).SetChecked(false);
            }
        }
    }
}
