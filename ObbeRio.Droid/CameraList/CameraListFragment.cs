/*
 * Shows the cameras in a recycler and handles list actions and voice commands. OnCreateView builds
 * the toolbar, the recycler and a new CameraAdapter. OnStart shows the progress bar and asks the
 * adapter to show the list, and OnStop hides it. The resume/pause pair attaches and detaches every
 * toolbar and adapter handler, so events are handled only while the fragment is in the foreground.
 * The voice menu item launches speech recognition, sends the first result through the view model,
 * and answers with a dialog or a snackbar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Util;
using Android.Speech;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Support.V7.Widget.Helper;
using Android.Animation;
using Android.Views.Animations;
using Android.Views.InputMethods;
using Android.Renderscripts;
using Android.Support.V7.App;
using Android.Support.V4.Content;
using Android.Graphics;
using Android.Graphics.Drawables;

using ObbeRio.Model.Cameras;
using ObbeRio.Util;
using ObbeRio.ViewModel.Cameras;
using ObbeRio.Droid.Util;
using ObbeRio.Droid.CameraDetails;
using static Android.Support.V7.Widget.Toolbar;
using ObbeRio.Droid.WidgetCreateEdit;
using Toolbar = Android.Support.V7.Widget.Toolbar;
using AlertDialog = Android.Support.V7.App.AlertDialog;

namespace ObbeRio.Droid.CameraList
{
    public class CameraListFragment : Android.Support.V4.App.Fragment
    {
        CameraListViewModel ViewModel = new CameraListViewModel();

        private Toolbar Toolbar;
        private RecyclerView Recycler;
        private LinearLayoutManager LayoutManager;
        private CameraAdapter Adapter;
        /// <summary>
        /// Supplied by NewInstance. A fragment built any other way leaves it null, and the
        /// navigation icon then does nothing.
        /// </summary>
        private Action OpenDrawerAction;
        private CoordinatorLayout Layout;
        /// <summary>
        /// The snackbar last created by ShowSnackbar, kept so that a new one can dismiss it first.
        /// </summary>
        private Snackbar ActiveSnackbar;
        private ProgressBar ProgressBar;

        /// <summary>
        /// Request code passed to StartActivityForResult and matched in OnActivityResult. Both the
        /// menu item and the dialog's RESPOND button use it, so every recognition result follows
        /// the same path.
        /// </summary>
        private static int SPEECH_REQUEST_OK = 3141;

        public static CameraListFragment NewInstance(Action openDrawerAction)
        {
            CameraListFragment fragment = new CameraListFragment();
            fragment.OpenDrawerAction = openDrawerAction;
            return fragment;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, 
            Bundle savedInstanceState)
        {
            View fragmentLayout = inflater.Inflate(Resource.Layout.CameraListFragment, container, false);

            ProgressBar = fragmentLayout.FindViewById<ProgressBar>(Resource.Id.ProgressBarCameraList);
            Layout = fragmentLayout.FindViewById<CoordinatorLayout>(Resource.Id.LayoutCameraList);
            Toolbar = fragmentLayout.FindViewById<Toolbar>(Resource.Id.ToolbarCameraList);
            Toolbar.InflateMenu(Resource.Menu.CameraListFragmentMenu);
            Toolbar.SetNavigationIcon(Resource.Drawable.baseline_menu_24);
            Toolbar.Title = "Cameras";
            Recycler = fragmentLayout.FindViewById<RecyclerView>(Resource.Id.RecyclerCameraList);
            LayoutManager = new Droid.Util.NpaGridLayoutManager(fragmentLayout.Context, 2);
            Recycler.SetLayoutManager(LayoutManager);

            // Give the list a nice animation
            LayoutAnimationController cameraAnimation =
                AnimationUtils.LoadLayoutAnimation(Context, Resource.Animator.layoutAnimationFadeIn);
            Recycler.LayoutAnimation = cameraAnimation;

            // To avoid scroll conflicts on cameraRecyclerView, set nested scroll enabled
            Recycler.NestedScrollingEnabled = true;

            Adapter = new CameraAdapter();
            Recycler.SetAdapter(Adapter);

            return fragmentLayout;
        }

        public override void OnStart()
        {
            base.OnStart();

            Util.ViewExtensions.Show(ProgressBar);
            // ShowList is posted to the recycler's message queue, so it runs on the UI thread
            // after this lifecycle callback returns instead of inside OnStart.
            Recycler.Post(() =>
            {
                Adapter.ShowList();
            });
            
        }

        public override void OnResume()
        {
            base.OnResume();

            // Handlers are attached here and removed in OnPause with the same method references,
            // so each resume/pause cycle adds and removes one subscription per event.
            Toolbar.NavigationClick += OnToolbarNavigationClick;
            Toolbar.MenuItemClick += OnOptionsMenuItemClick;

            Adapter.OnCameraInfo += OnCameraInfo;
            Adapter.OnCameraNewWidget += OnCameraNewWidget;
            Adapter.DataRefresh += OnDataRefresh;
            Adapter.CameraChange += OnCameraChange;
        }

        public override void OnPause()
        {
            base.OnPause();

            Toolbar.NavigationClick -= OnToolbarNavigationClick;
            Toolbar.MenuItemClick -= OnOptionsMenuItemClick;

            Adapter.OnCameraInfo -= OnCameraInfo;
            Adapter.OnCameraNewWidget -= OnCameraNewWidget;
            Adapter.DataRefresh -= OnDataRefresh;
            Adapter.CameraChange -= OnCameraChange;
        }

        public override void OnStop()
        {
            base.OnStop();
            Adapter.HideList();
        }

        private void OnCameraChange(object sender, int position)
        {
            // The change is posted so NotifyItemChanged runs on the UI thread. The position is the
            // index the view model reported through the adapter.
            Recycler.Post(() =>
            {
                HsLog.Log(this, "Camera update at position " + position);
                Adapter.NotifyItemChanged(position);
            });
        }

        private void OnDataRefresh(object sender, EventArgs e)
        {
            ProgressBar.Hide();

            // Only show recycler when there is data
            if (Adapter.ItemCount < 1)
            {
                Recycler.Hide();
            }
            else
            {
                Recycler.Show();
            }

            // NotifyDataSetChanged is posted so it runs on the UI thread, after the visibility
            // change above.
            Recycler.Post(() =>
            {
                Adapter.NotifyDataSetChanged();
            });
        }

        private void OnCameraNewWidget(object sender, string cameraId)
        {

            // The widget screen gets a new HsCamera built from the id alone, while the details
            // screen below takes the bare id.
            StartActivity(WidgetCreateEditActivity.NewInstance(this.Activity, new HsCamera(cameraId)));
        }

        private void OnCameraInfo(object sender, string cameraId)
        {
            StartActivity(CameraDetailsActivity.NewInstance(this.Activity, cameraId));
        }

        private void OnToolbarNavigationClick(object sender, NavigationClickEventArgs e)
        {
            OpenDrawerAction?.Invoke();
        }

        /// <summary>
        /// Toolbar menu clicks reach this method through OnOptionsMenuItemClick, because the menu
        /// is inflated directly onto the Toolbar. Only the voice item is handled here, and any
        /// other id goes to the base implementation.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch(item.ItemId)
            {
                case Resource.Id.ActionCameraListVoice:
                    // Ensure only HS3 users can use this feature
                    if (!ViewModel.CanUseVoiceCommand())
                    {
                        ShowSnackbar("BravoBex HS3 feature only. Contact BravoBex or your dealer for more information.", "", null, Snackbar.LengthLong);
                        // When the view model refuses the voice feature, true is returned after
                        // the snackbar, so the item counts as handled without launching
                        // recognition.
                        return true;
                    }
                    Intent intent = new Intent(RecognizerIntent.ActionRecognizeSpeech);
                    // StartActivityForResult throws when no activity can handle the recognition
                    // intent. That case is logged and reported in a snackbar.
                    try
                    {
                        StartActivityForResult(intent, SPEECH_REQUEST_OK);
                    } 
                    catch (Exception e)
                    {
                        HsLog.Log(this, e.StackTrace);
                        ShowSnackbar("Error initializing speech to text engine.", "", null, Snackbar.LengthLong);
                    }
                    return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        private void OnOptionsMenuItemClick(object sender, MenuItemClickEventArgs e)
        {
            OnOptionsItemSelected(e.Item);
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (requestCode == SPEECH_REQUEST_OK && resultCode == (int)Result.Ok)
            {
                IList<string> voiceResults = data.GetStringArrayListExtra(RecognizerIntent.ExtraResults);
                // Only the first entry of the recognition results is logged and sent.
                HsLog.Log(this, "Voice Command: " + voiceResults[0]);
                // The continuation is scheduled on the current synchronization context, the UI
                // thread here, so OnVoiceCommandComplete can build dialogs and snackbars directly.
                ViewModel.SendVoiceCommand(voiceResults[0]).ContinueWith(OnVoiceCommandComplete, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        private void OnVoiceCommandComplete(Task<string> responsePhrase)
        {
            // IsFaulted is tested first because reading Result on a faulted task throws, and the
            // short-circuit keeps Result from being read in that case. An empty reply is also
            // treated as a failure.
            if (responsePhrase.IsFaulted || responsePhrase.Result == "")
            {
                ShowSnackbar("Error sending voice command. Please try again.", "", null, Snackbar.LengthLong);
                return;
            }

            // Check for response (which always contains a question mark)
            if (responsePhrase.Result.Contains("?"))
            {
                // A reply containing a question mark is shown in a dialog. RESPOND starts
                // recognition again with the same request code, so the spoken answer comes back
                // through OnActivityResult and the exchange can repeat. CANCEL only closes the
                // dialog.
                AlertDialog.Builder replyDialog = new AlertDialog.Builder(this.Activity);
                replyDialog.SetTitle("BravoBex says...")
                    .SetMessage(responsePhrase.Result)
                    .SetPositiveButton("RESPOND", (send, args) => {
                        // Create another intent
                        Intent intent = new Intent(RecognizerIntent.ActionRecognizeSpeech);
                        try
                        {
                            StartActivityForResult(intent, SPEECH_REQUEST_OK);
                        }
                        catch (Exception e)
                        {
                            HsLog.Log(this, e.StackTrace);
                            ShowSnackbar("Error initializing speech to text engine.", "", null, Snackbar.LengthLong);
                        }
                    })
                    .SetNegativeButton("CANCEL", (send, args) => 
                        {
                            // Do nothing
                        }).Show();
            }
            else // No response
            {
                // A reply without a question mark is shown as is in a long snackbar.
                ShowSnackbar(responsePhrase.Result, "", null, Snackbar.LengthLong);
            }
        }

        // Shows a snackbar with the specified text, action text, and action.  If action text and action
        // are null, there is not action
        private void ShowSnackbar(string message, string actionText, System.Action<View> action, int length = Snackbar.LengthIndefinite)
        {
            // Close active snackbar
            if (ActiveSnackbar != null && ActiveSnackbar.IsShown)
            {
                // Dismissing first keeps at most one snackbar from this fragment on screen.
                ActiveSnackbar.Dismiss();
            }

            ActiveSnackbar = Snackbar.Make(Layout, message, length);
            // Only a null actionText skips the action setup.
            if (actionText != null)
            {
                ActiveSnackbar.SetAction(actionText, action);
                ActiveSnackbar.SetActionTextColor(ContextCompat.GetColor(this.Activity, Resource.Color.colorAccent));
            }
            
            // Show is posted to the layout's queue, so the snackbar appears on the UI thread after
            // the current callback finishes.
            Layout.Post(() =>
            {
                ActiveSnackbar.Show();
            });
        }
    }
}
