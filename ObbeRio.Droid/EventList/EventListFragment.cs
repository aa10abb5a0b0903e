/*
 * Hosts the event group screen: it builds the toolbar and list, subscribes to adapter events while
 * resumed, and reloads the groups on resume or refresh. The voice option launches the speech
 * recognizer and sends the first recognized phrase to the view model. A reply with a question mark
 * opens a dialog that can listen again; any other reply shows in a snackbar. Widget requests from
 * nested rows open the widget editor.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Support.V4.Content;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Speech;
using Android.Support.Design.Widget;
using Android.Content;
using Android.Views.Animations;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Toolbar = Android.Support.V7.Widget.Toolbar;


namespace ObbeRio.Droid.EventList
{
	using Util;
	using ObbeRio.Util;
	using ObbeRio.Droid.WidgetCreateEdit;
	using ObbeRio.Model;
	using ObbeRio.Model.Events;
	using ObbeRio.ViewModel.Events;

	public class EventListFragment : Fragment
	{

		private EventListViewModel ViewModel = new EventListViewModel();
		/// <summary>
		/// Request code that ties the recognizer's result back to OnActivityResult; results with
		/// any other code are ignored.
		/// </summary>
		private static int SPEECH_REQUEST_OK = 3141;

		private Toolbar Toolbar;
		private RecyclerView Recycler;
		private LinearLayoutManager LayoutManager;
		private EventGroupAdapter Adapter = new EventGroupAdapter();

		private Action OpenDrawerAction;
		private View Layout;
		private Snackbar ActiveSnackbar;
		private ProgressBar ProgressBar;

		/// <summary>
		/// Use this factory so the drawer callback is set; without it the action is null and the
		/// navigation click does nothing.
		/// </summary>
		public static EventListFragment NewInstance(Action openDrawerAction)
		{
			EventListFragment fragment = new EventListFragment();
			fragment.OpenDrawerAction = openDrawerAction;
			return fragment;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View fragmentLayout = inflater.Inflate(Resource.Layout.fragment_event_list, container, false);

			ProgressBar = fragmentLayout.FindViewById<ProgressBar>(Resource.Id.progress_bar);
			Layout = fragmentLayout.FindViewById(Resource.Id.cl_layout);
			Toolbar = fragmentLayout.FindViewById<Toolbar>(Resource.Id.toolbar_download_list);
			Toolbar.InflateMenu(Resource.Menu.EventListMenu);
			Toolbar.SetNavigationIcon(Resource.Drawable.hamburger);
			Toolbar.Title = "Events";

			Recycler = fragmentLayout.FindViewById<RecyclerView>(Resource.Id.event_list_recyclerView);
			LayoutManager = new NpaLinearLayoutManager(fragmentLayout.Context);
			Recycler.SetLayoutManager(LayoutManager);
			LayoutAnimationController animation = AnimationUtils.LoadLayoutAnimation(Context, Resource.Animation.layout_animation);
			Recycler.LayoutAnimation = animation;
			Recycler.NestedScrollingEnabled = true;
			// Add a divider between rows.
			DividerItemDecoration itemDecoration = new DividerItemDecoration(fragmentLayout.Context, LayoutManager.Orientation);
			Recycler.AddItemDecoration(itemDecoration);

			Recycler.Visibility = ViewStates.Visible;

			if (Recycler.GetAdapter() == null){
				Recycler.SetAdapter(Adapter);
			}

			return fragmentLayout;

		}

		public override void OnResume()
		{
			base.OnResume();
			// Subscriptions are added here and removed in OnPause, so handlers do not pile up
			// across resume cycles.
			Toolbar.NavigationClick += OnToolbarNavigationClick;
			Toolbar.MenuItemClick += OnOptionsMenuItemClick;

			Adapter.CreateNewWidget += OnCreateNewWidget;
			Adapter.LoadComplete += OnLoadComplete;
			Adapter.ItemChange += OnItemChange;

			// OnLoadComplete hides the progress bar again when the data arrives.
			ProgressBar.Show();
			Adapter.UpdateList();
		}

		public override void OnPause()
		{
			base.OnPause();
			Toolbar.NavigationClick -= OnToolbarNavigationClick;
			Toolbar.MenuItemClick -= OnOptionsMenuItemClick;

			Adapter.CreateNewWidget -= OnCreateNewWidget;
			Adapter.LoadComplete -= OnLoadComplete;
			Adapter.ItemChange -= OnItemChange;
		}

		private void OnToolbarNavigationClick(object sender, Toolbar.NavigationClickEventArgs e)
		{
			OpenDrawerAction?.Invoke();
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch(item.ItemId)
			{
				case Resource.Id.option_speak_command:
					// The view model gates the voice option; when it refuses, a snackbar explains
					// and the item still counts as handled.
					if (!ViewModel.CanUseVoiceCommand()) {
						ShowSnackbar("BravoBex HS3 feature only. Contact BravoBex or your dealer for more information.", "", null, Snackbar.LengthLong);
						return true;
					}
					Intent speechIntent = new Intent(RecognizerIntent.ActionRecognizeSpeech);
					try {
						// Starting the recognizer can throw, for instance when no app handles the
						// speech intent; that is logged and reported.
						StartActivityForResult(speechIntent, SPEECH_REQUEST_OK);
					}catch(Exception ex){
						HsLog.Log(this, ex.StackTrace);
						ShowSnackbar("Error initializing speech to text engine.", "", null, Snackbar.LengthLong);
					}
					return true;
				case Resource.Id.option_refresh:
					Layout.Post(() => { ProgressBar.Visibility = ViewStates.Visible; });
					Adapter.UpdateList();
					return true;
				default:
					return base.OnOptionsItemSelected(item);
			}
		}

		private void OnOptionsMenuItemClick(object sender, Toolbar.MenuItemClickEventArgs e)
		{
			// Toolbar menu clicks go through OnOptionsItemSelected so both menus share one switch.
			OnOptionsItemSelected(e.Item);
		}

		private void OnCreateNewWidget(object sender, HsEvent @event)
		{
			StartActivity(WidgetCreateEditActivity.NewInstance(this.Activity, @event));
		}

		private void OnLoadComplete(object sender, EventArgs e)
		{
			ProgressBar.Hide();
			// The notify and visibility switch run on the recycler's queue; an empty result hides
			// the list.
			Recycler.Post(() => {
				Adapter.NotifyDataSetChanged();
				if (Adapter.ItemCount < 1) {
					Recycler.Hide();
				}else {
					Recycler.Show();
				}
			});
		}

		private void OnItemChange(object sender, int position)
		{
			Recycler.Post(() => {
				Adapter.NotifyItemChanged(position);
			});
		}

		public override void OnActivityResult(int requestCode, int resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);

			if (requestCode == SPEECH_REQUEST_OK && resultCode == (int)Android.App.Result.Ok) {
				IList<string> matches = data.GetStringArrayListExtra(RecognizerIntent.ExtraResults);
				HsLog.Log(this, $"Voice Command: {matches[0]}");

				// ContinueWith runs the callback whether the send succeeded or faulted, so that
				// method checks for faults itself.
				ViewModel.SendVoiceCommand(matches[0])
						 .ContinueWith(OnVoiceCommandComplete);
			}

		}

		private void OnVoiceCommandComplete(Task<string> responsePhrase)
		{
			// IsFaulted is checked first so Result is never read on a faulted task; a fault and an
			// empty reply show the same error.
			if (responsePhrase.IsFaulted || responsePhrase.Result == "") {
				ShowSnackbar("Error sending voice command. Please try again.", "", null, Snackbar.LengthLong);
				return;
			}
			// RESPOND restarts recognition with the same request code, so the answer returns
			// through OnActivityResult again.
			if (responsePhrase.Result.Contains("?")) {
				AlertDialog.Builder builder = new AlertDialog.Builder(this.Activity);
				Layout.Post(()=>{
					builder.SetTitle("BravoBex says...")
					       .SetMessage(responsePhrase.Result)
						   .SetPositiveButton("RESPOND", (send, args) => {
								Intent speechIntent = new Intent(RecognizerIntent.ActionRecognizeSpeech);
								try {
									StartActivityForResult(speechIntent, SPEECH_REQUEST_OK);
								}catch(Exception ex){
									HsLog.Log(this, ex.StackTrace);
									ShowSnackbar("Error initializing speech to text engine.", "", null, Snackbar.LengthLong);
								}
							})
						   .SetNegativeButton("CANCEL", (send, args) => { })
						   .Show();
				});
			} else {
				ShowSnackbar(responsePhrase.Result, "", null, Snackbar.LengthLong);
			}
		}

		private void ShowSnackbar(string message, string actionText = "", Action<View> actionClick = null, int length = Snackbar.LengthIndefinite)
		{
			// Only one snackbar is kept: a visible one is dismissed before the next is made.
			if (ActiveSnackbar != null && ActiveSnackbar.IsShown) {	ActiveSnackbar.Dismiss(); }
			ActiveSnackbar = Snackbar.Make(Layout, message, length);
			ActiveSnackbar.SetAction(actionText, actionClick);
			ActiveSnackbar.SetActionTextColor(ContextCompat.GetColor(this.Activity, Resource.Color.orange_accent));
			Layout.Post(() => { ActiveSnackbar.Show(); });
		}

	}
}
