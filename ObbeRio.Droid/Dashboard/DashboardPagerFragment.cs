/*
 * Hosts the dashboards screen: a toolbar with menu actions, a tab strip with one tab per
 * dashboard, and a frame that shows the selected dashboard's fragment. OnStart subscribes to the
 * view model and the toolbar before calling StartPage, and OnStop undoes each subscription, so
 * handlers only run while the fragment is started. When the view model reports refreshed data, the
 * tabs are rebuilt and one is selected; selecting a tab updates the view model's selection and
 * swaps in a new DashboardFragment. Menu actions refresh, clear or delete dashboards, open the
 * create/edit screen, or send a spoken command through the platform speech recognizer, whose reply
 * comes back through OnActivityResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.Content;
using Android.OS;
using Android.Speech.Tts;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;

using ObbeRio.Droid.DashboardCreateEdit;
using ObbeRio.Model;
using ObbeRio.ViewModel.Dashboards;

using Toolbar = Android.Support.V7.Widget.Toolbar;


namespace ObbeRio.Droid.Dashboard
{
    using Util = ObbeRio.Util;

    public class DashboardPagerFragment : Fragment, TabLayout.IOnTabSelectedListener, TextToSpeech.IOnInitListener
    {
        /// <summary>
        /// Creates the fragment and keeps the callback that the toolbar's navigation button
        /// invokes, in OpenDrawerAction.
        /// </summary>
        public static DashboardPagerFragment NewInstance(Action openDrawerAction)
        {
            return new DashboardPagerFragment()
            {
                OpenDrawerAction = openDrawerAction
            };
        }

        /// <summary>
        /// Inflates the layout and caches its child views in fields; OnViewCreated, OnStart and the
        /// event handlers all rely on these fields being set here first.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_dashboards, container, false);

            Layout = view.FindViewById<CoordinatorLayout>(Resource.Id.root_view);
            ProgressBar = view.FindViewById<ProgressBar>(Resource.Id.progress_bar);
            NewDashboardImage = view.FindViewById<ImageView>(Resource.Id.new_dashboard_image);
            NewDashboardImage.Click += OnNewDashboardClick;
            Toolbar = view.FindViewById<Toolbar>(Resource.Id.toolbar);
            DashboardList = view.FindViewById<TabLayout>(Resource.Id.dashboard_tabs);
            DashboardPager = view.FindViewById<FrameLayout>(Resource.Id.dashboard_pager);

            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // The menu is inflated straight onto the toolbar, so its item clicks arrive through
            // MenuItemClick and are routed to OnOptionsItemSelected by OnOptionsMenuItemClick.
            Toolbar.InflateMenu(Resource.Menu.dashboard_menu);

            Toolbar.SetNavigationIcon(Resource.Drawable.ic_menu);
            Toolbar.Title = "Dashboards";
        }

        public override void OnStart()
        {
            base.OnStart();

            Toolbar.NavigationClick += OnToolbarNavigationClick;
            Toolbar.MenuItemClick += OnOptionsMenuItemClick;

            // Subscribing before StartPage means any DashboardDataRefreshed or Error raised during
            // StartPage already reaches this fragment.
            ViewModel.DashboardDataRefreshed += OnDashboardDataRefreshed;
            ViewModel.Error += OnError;

            DashboardList.AddOnTabSelectedListener(this);

            ViewModel.StartPage();
        }

        public override void OnStop()
        {
            base.OnStop();

            // Every subscription made in OnStart is removed here, so a stop/start cycle never
            // leaves a handler attached twice.
            ViewModel.StopPage();

            Toolbar.NavigationClick -= OnToolbarNavigationClick;
            Toolbar.MenuItemClick -= OnOptionsMenuItemClick;

            ViewModel.DashboardDataRefreshed -= OnDashboardDataRefreshed;
            ViewModel.Error -= OnError;

            DashboardList.RemoveOnTabSelectedListener(this);
        }

        void OnError(object sender, string message)
        {
            // Post runs the change on the UI thread, whichever thread raised the event.
            Layout.Post(() => ProgressBar.Visibility = ViewStates.Gone);

            ShowSnackbar(message, null, null, Snackbar.LengthShort);
        }

        void OnDashboardDataRefreshed(object sender, EventArgs e)
        {
            if (DashboardList == null)
            {
                // We're not visible
                return;
            }
            // Hides the progress bar that the refresh menu action showed.
            Layout.Post(() => ProgressBar.Visibility = ViewStates.Gone);

            Util.HsLog.Log(this, "Dashboard data refreshed");
            int selectedTabPosition = 0;

            Util.HsLog.Log(this, "Refreshing tabs");

            // Posted actions run in the order they were posted, so the old tabs are removed before
            // any new tab is added, and the final select runs after every add.
            Layout.Post(() => DashboardList?.RemoveAllTabs());

            // Tabs follow the order in which the view model's Dashboards collection enumerates its
            // values.
            List<Model.Dashboard> dashboards = ViewModel.Dashboards.Values.ToList();
            for (int x = 0; x < dashboards.Count; x++)
            {
                Model.Dashboard dashboard = dashboards[x];

                // While this holds a dashboard id, OnTabSelected and OnTabReselected return at
                // once without changing the selection.
                CurrentLoadingDashboardTab = dashboard.Id;

                // The tag carries the dashboard id that the tab selection handlers read back.
                // newTab is declared inside the loop, so each posted lambda adds its own tab.
                TabLayout.Tab newTab = DashboardList?.NewTab().SetText(dashboard.Name.ToUpper()).SetTag(dashboard.Id);
                Layout.Post(() =>
                {
                    DashboardList?.AddTab(newTab);
                });

                // Remembers the position of the view model's selected dashboard. With three
                // dashboards where the second is selected, selectedTabPosition ends at 1; if none
                // matches, it stays 0.
                if (ViewModel.SelectedDashboard.Id == dashboard.Id)
                {
                    Util.HsLog.Log(this, "Setting current item to position " + x);
                    selectedTabPosition = x;
                }
            }

            CurrentLoadingDashboardTab = null;
            // The lambda reads selectedTabPosition when it runs, after the loop has set its final
            // value.
            Layout.Post(() => DashboardList?.GetTabAt(selectedTabPosition).Select());
        }

        void OnNewDashboardClick(object sender, EventArgs e)
        {
            Intent intent = new Intent(Context, typeof(DashboardCreateEditActivity));
            StartActivity(intent);
        }

        /// <summary>
        /// Does the same work as OnTabSelected, so tapping the current tab rebuilds its dashboard
        /// fragment.
        /// </summary>
        public void OnTabReselected(TabLayout.Tab tab)
        {
            if (CurrentLoadingDashboardTab != null)
            {
                return;
            }
            // The tag is the dashboard id set when the tab was built in OnDashboardDataRefreshed.
            string dashboardId = (string)tab.Tag;
            Util.HsLog.Log(this, "Tab for dashboard " + dashboardId + " at " + tab.Position + " selected");

            // The view model's selection is updated before the fragment is built, so the
            // dashboard_add menu action and the clear and delete actions act on this dashboard.
            ViewModel.SetSelectedDashboardById(dashboardId);
            try
            {
                // VisibleDashboardFragment keeps the new fragment so the clear action can later
                // remove it from the frame.
                VisibleDashboardFragment = DashboardFragment.NewInstance(dashboardId, ToggleViewPagerSwipe);
                Layout.Post(() =>
                {
                    FragmentManager.BeginTransaction().Replace(Resource.Id.dashboard_pager, VisibleDashboardFragment).Commit();
                });
            }
            catch (KeyNotFoundException exception)
            {
                Util.HsLog.Log(exception);
                Layout.Post(() =>
                {
                    Toast.MakeText(Activity, exception.Message, ToastLength.Long).Show();
                });
            }
        }

        /// <summary>
        /// Reacts to a user or programmatic tab selection, unless a tab rebuild is in progress.
        /// </summary>
        public void OnTabSelected(TabLayout.Tab tab)
        {
            if (CurrentLoadingDashboardTab != null)
            {
                return;
            }
            string dashboardId = (string)tab.Tag;
            Util.HsLog.Log(this, "Tab for dashboard " + dashboardId + " at " + tab.Position + " selected");

            ViewModel.SetSelectedDashboardById(dashboardId);
            try
            {
                VisibleDashboardFragment = DashboardFragment.NewInstance(dashboardId, ToggleViewPagerSwipe);
                Layout.Post(() =>
                {
                    FragmentManager.BeginTransaction().Replace(Resource.Id.dashboard_pager, VisibleDashboardFragment).Commit();
                });
            }
            catch (KeyNotFoundException exception)
            {
                Util.HsLog.Log(exception);
                Layout.Post(() =>
                {
                    Toast.MakeText(Activity, exception.Message, ToastLength.Long).Show();
                });
            }
        }

        public void OnTabUnselected(TabLayout.Tab tab)
        {
        }

        void OnToolbarNavigationClick(object sender, Toolbar.NavigationClickEventArgs e)
        {
            OpenDrawerAction?.Invoke();
        }

        /// <summary>
        /// Reached through OnOptionsMenuItemClick. Each handled item returns true; any other id
        /// falls through to the base implementation.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.dashboard_add:
                    // Opens the create/edit screen with the selected dashboard's id.
                    StartActivity(DashboardCreateEditActivity.NewInstance(Context, ViewModel.SelectedDashboard.Id));
                    return true;

                case Resource.Id.dashboard_refresh:
                    // Shows the progress bar; OnDashboardDataRefreshed or OnError hides it again.
                    Layout.Post(() => ProgressBar.Visibility = ViewStates.Visible);

                    ViewModel.LoadDashboards();
                    return true;

                case Resource.Id.dashboard_clear:
                    AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
                    builder
                        .SetTitle("Clear this dashboard?")
                        .SetMessage("This will delete all of the widgets on this dashboard. This is unrecoverable. Are you sure?")
                        .SetPositiveButton("YES", (sender, args) =>
                        {
                            // The dashboard's fragment is removed from the frame before its
                            // widgets are cleared in the view model.
                            FragmentManager.BeginTransaction().Remove(VisibleDashboardFragment).Commit();
                            ViewModel.ClearWidgetsOnSelectedDashboard();
                        })
                        .SetNegativeButton("NO", (sender, args) => { })
                        .Show();
                    return true;


                case Resource.Id.dashboard_delete:
                    // Deleting is refused when exactly one dashboard exists; the snackbar's action
                    // starts the same new-dashboard screen as the add image.
                    if (ViewModel.Dashboards.Count == 1)
                    {
                        ShowSnackbar("You must have at least one dashboard.  Please create another dashboard before deleting this one.", "NEW DASHBOARD", (v) => OnNewDashboardClick(this, EventArgs.Empty), Snackbar.LengthShort);
                        return true;
                    }
                    AlertDialog.Builder deleteBuilder = new AlertDialog.Builder(Activity);
                    deleteBuilder
                        .SetTitle("Delete this dashboard?")
                        .SetMessage("All of the widgets on this dashboard will also be deleted. This is unrecoverable. Are you sure?")
                        .SetPositiveButton("YES", (send, args) =>
                        {
                            ViewModel.DeleteSelectedDashboard();
                        })
                        .SetNegativeButton("NO", (send, args) => { })
                        .Show();
                    return true;

                case Resource.Id.dashboards_voice_command:
                    // When voice commands aren't allowed, only an explanatory snackbar is shown.
                    if (!ViewModel.CanUseVoiceCommand())
                    {
                        ShowSnackbar("BravoBex HS3 feature only. Contact BravoBex or your dealer for more information.", "", null, Snackbar.LengthLong);
                        return true;
                    }
                    // Asks the platform speech recognizer for text; the result returns to
                    // OnActivityResult with the SPEECH_REQUEST_OK request code.
                    Intent speechIntent = new Intent("android.speech.action.RECOGNIZE_SPEECH");
                    try
                    {
                        StartActivityForResult(speechIntent, SPEECH_REQUEST_OK);
                    }
                    catch (Exception exception)
                    {
                        Util.HsLog.Log(this, exception.StackTrace);
                        ShowSnackbar("Error initializing speech to text engine.", "", null, Snackbar.LengthLong);
                    }
                    return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Only a successful result for the speech request code is handled; cancelled
            // recognitions and other request codes are ignored here.
            if (requestCode == SPEECH_REQUEST_OK && resultCode == (int)Android.App.Result.Ok)
            {
                // Only the first recognized phrase is logged and sent as the command.
                IList<string> voiceResults = data.GetStringArrayListExtra("android.speech.extra.RESULTS");
                Util.HsLog.Log(this, "Voice Command: " + voiceResults[0]);

                // FromCurrentSynchronizationContext makes OnVoiceCommandComplete run on the
                // context that called this method, so it can show dialogs and snackbars.
                ViewModel.SendVoiceCommand(voiceResults[0]).ContinueWith(OnVoiceCommandComplete, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        void OnVoiceCommandComplete(System.Threading.Tasks.Task<string> responsePhrase)
        {
            // IsFaulted is tested first because reading Result on a faulted task throws;
            // short-circuiting skips that read.
            if (responsePhrase.IsFaulted || responsePhrase.Result == "")
            {
                ShowSnackbar("Error sending voice command. Please try again.", "", null, Snackbar.LengthLong);
                return;
            }
            // A reply containing "?" is treated as a question that needs an answer.
            if (responsePhrase.Result.Contains("?"))
            {
                AlertDialog.Builder response = new AlertDialog.Builder(Activity);
                response
                    .SetTitle("BravoBex says...")
                    .SetMessage(responsePhrase.Result)
                    .SetPositiveButton("RESPOND", (send, args) =>
                    {
                        // RESPOND starts a new recognition with the same request code, so the
                        // spoken answer goes through OnActivityResult and is sent as a new
                        // command.
                        Intent responseIntent = new Intent("android.speech.action.RECOGNIZE_SPEECH");
                        try
                        {
                            StartActivityForResult(responseIntent, SPEECH_REQUEST_OK);
                        }
                        catch (Exception exception)
                        {
                            Util.HsLog.Log(this, exception.StackTrace);
                            ShowSnackbar("Error initializing speech to text engine.", "", null, Snackbar.LengthLong);
                        }
                    })
                    .SetNegativeButton("CANCEL", (send, args) => { })
                    .Show();
            }
            else
            {
                // Any other non-empty reply is shown as a long snackbar.
                ShowSnackbar(responsePhrase.Result, "", null, Snackbar.LengthLong);
            }
        }

        public void OnInit(OperationResult status)
        {

        }

        void OnOptionsMenuItemClick(object sender, Toolbar.MenuItemClickEventArgs e)
        {
            OnOptionsItemSelected(e.Item);
        }
        public void ToggleViewPagerSwipe(bool canSwipe)
        {

        }

        /// <summary>
        /// Keeps at most one snackbar in ActiveSnackbar; a snackbar that is still showing is
        /// dismissed before the new one replaces it. Without an explicit length, the snackbar stays
        /// until it is dismissed.
        /// </summary>
        void ShowSnackbar(string message, string actionText, Action<View> action, int length = Snackbar.LengthIndefinite)
        {
            if (ActiveSnackbar != null && ActiveSnackbar.IsShown)
            {
                ActiveSnackbar.Dismiss();
            }

            ActiveSnackbar = Snackbar.Make(Layout, message, length);
            // A null actionText gives a plain message with no action button.
            if (actionText != null)
            {
                ActiveSnackbar.SetAction(actionText, action);
                ActiveSnackbar.SetActionTextColor(ContextCompat.GetColor(Activity, Resource.Color.colorAccent));
            }

            // Showing is posted so it runs on the UI thread.
            Layout.Post(() => ActiveSnackbar.Show());
        }

        Toolbar Toolbar;
        FrameLayout DashboardPager;
        TabLayout DashboardList;
        CoordinatorLayout Layout;
        Snackbar ActiveSnackbar;
        ProgressBar ProgressBar;
        ImageView NewDashboardImage;
        /// <summary>
        /// Set only by NewInstance; a null value makes the navigation click do nothing.
        /// </summary>
        Action OpenDrawerAction;
        DashboardFragment VisibleDashboardFragment;
        /// <summary>
        /// Holds the id of the dashboard whose tab is being built during a refresh, and null at all
        /// other times.
        /// </summary>
        string CurrentLoadingDashboardTab;

        /// <summary>
        /// One view model per fragment instance, created with it and kept for the fragment's
        /// lifetime.
        /// </summary>
        readonly DashboardPagerViewModel ViewModel = new DashboardPagerViewModel();
        /// <summary>
        /// Request code passed to StartActivityForResult for speech recognition and matched in
        /// OnActivityResult.
        /// </summary>
        static int SPEECH_REQUEST_OK = 3141;

        /// <summary>
        /// Page adapter that keeps one DashboardFragment per dashboard, in the order given to the
        /// constructor.
        /// </summary>
        class DashboardPagerAdapter : FragmentStatePagerAdapter
        {
            public DashboardPagerAdapter(IEnumerable<Model.Dashboard> dashboards, Action<bool> toggleSwipeAction, FragmentManager fm) : base(fm)
            {
                Dashboards = dashboards.ToList();
                ToggleSwipeAction = toggleSwipeAction;

                Fragments = new List<Fragment>();
                foreach (Model.Dashboard dashboard in Dashboards)
                {
                    Fragments.Add(DashboardFragment.NewInstance(dashboard.Id, ToggleSwipeAction));
                }
            }

            public override int Count => Dashboards.Count;

            /// <summary>
            /// Returns the cached fragment while its View exists. Otherwise it builds a fresh
            /// DashboardFragment for that dashboard and stores it in the same slot.
            /// </summary>
            public override Fragment GetItem(int position)
            {
                Fragment fragment = Fragments[position];

                if (fragment.View != null)
                {
                    // This fragment is currently visible.
                    return fragment;
                }

                Model.Dashboard dashboard = Dashboards[position];
                fragment = DashboardFragment.NewInstance(dashboard.Id, ToggleSwipeAction);
                Fragments[position] = fragment;
                return fragment;
            }

            public override int GetItemPosition(Java.Lang.Object @object)
            {
                // Returning PositionNone makes the pager treat every page as changed when
                // NotifyDataSetChanged is called, so it asks for all items again.
                return PositionNone;
            }

            public override Java.Lang.ICharSequence GetPageTitleFormatted(int position)
            {
                return new Java.Lang.String(Dashboards[position].Name.ToUpper());
            }

            public string GetDashboardIdByPosition(int position)
            {
                return Dashboards[position].Id;
            }

            /// <summary>
            /// Replaces only the dashboard list; the Fragments list keeps its earlier entries and
            /// length.
            /// </summary>
            public void UpdateDashboardList(IEnumerable<Model.Dashboard> dashboards)
            {
                Dashboards = dashboards.ToList();
                NotifyDataSetChanged();
            }

            public int GetPositionForSelectedDashboardById(string dashboardId)
            {
                // Returns -1 when no dashboard has the given id, as List.FindIndex does.
                return Dashboards.FindIndex((d) => { return (d.Id == dashboardId); });
            }

            List<Model.Dashboard> Dashboards;
            List<Fragment> Fragments;
            readonly Action<bool> ToggleSwipeAction;
        }
    }
}
