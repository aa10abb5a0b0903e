/*
 * Shows a searchable, filterable device list in a RecyclerView. A DeviceListViewModel holds
 * filters, search text and voice commands, and a DeviceAdapter raises events for loaded data,
 * changed or removed rows, errors and requests to open other screens. All handlers are attached in
 * OnResume and detached in OnPause, so callbacks arrive only while the fragment is resumed.
 * Filter, refresh and search actions show the progress bar and pass the work to the view model,
 * and the next adapter callback hides the bar again. Voice input goes to a speech recognizer
 * activity and returns through OnActivityResult.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Animation;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Speech;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V4.View;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Util.Patterns;
using Android.Views;
using Android.Views.InputMethods;
using Android.Views.Animations;
using Android.Widget;
using Fragment = Android.Support.V4.App.Fragment;
using ObbeRio.Common.Droid;
using ObbeRio.Droid.Devices;
using ObbeRio.Droid.Devices.Data;
using ObbeRio.Droid.DeviceControlDialog;
using ObbeRio.Droid.DeviceDetail;
using ObbeRio.Droid.Util;
using ObbeRio.Droid.WidgetCreateEdit;
using ObbeRio.Model;
using ObbeRio.Model.Devices;
using ObbeRio.Model.EventArguments;
using ObbeRio.Util;
using ObbeRio.ViewModel.Devices;
using Debug = System.Diagnostics.Debug;
using Exception = System.Exception;
using ProgressBar = Android.Widget.ProgressBar;
using SearchView = Android.Support.V7.Widget.SearchView;
using Toolbar = Android.Support.V7.Widget.Toolbar;
using AlertDialog = Android.Support.V7.App.AlertDialog;

namespace ObbeRio.Droid.DeviceList
{
	public class DeviceListFragment : Fragment, SearchView.IOnQueryTextListener, SearchView.IOnCloseListener
	{
		/// <summary>
		/// Tag under which the device control dialog is added to the child fragment manager.
		/// </summary>
		private const string DeviceControlDialogFragmentTag = "DEVICECONTROLDIALOG";

		/// <summary>
		/// Request code for the speech recognizer; the toolbar voice action and the RESPOND button
		/// both use it, so both results take the same path in OnActivityResult.
		/// </summary>
		private static int SPEECH_REQUEST_OK = 3141;

		/// <summary>
		/// The action is stored and invoked when the toolbar navigation icon is tapped; if it is
		/// null, the tap does nothing.
		/// </summary>
		public static DeviceListFragment NewInstance(Action openDrawerAction)
		{
			return new DeviceListFragment { OpenDrawerAction = openDrawerAction };
		}

		/// <summary>
		/// Created once per fragment instance and reused when the view is re-created; its events
		/// are subscribed only between OnResume and OnPause.
		/// </summary>
		private DeviceAdapter Adapter = new DeviceAdapter();

		/// <summary>
		/// Last control dialog shown, kept so that a visible one can be dismissed before a new one
		/// opens.
		/// </summary>
		private DeviceControlDialogFragment DeviceControlFragment;

		private readonly DeviceListViewModel ViewModel = new DeviceListViewModel();

		private RecyclerView Recycler;
		private LinearLayoutManager LayoutManager;
		private LayoutAnimationController AnimationController;
		private Toolbar Toolbar;
		private TextView Location1FilterText;
		private TextView Location2FilterText;
		private TextView ClearFilterText;
		private SearchView SearchView;
		private IMenuItem SearchActionItem;
		/// <summary>
		/// Routes expand and collapse of the search action to OnMenuActionExpand; it is created in
		/// OnCreate and attached once the toolbar menu has been inflated.
		/// </summary>
		private MenuActionExpandListener Listener;
		private CoordinatorLayout Layout;
		/// <summary>
		/// Snackbar last shown by ShowSnackbar, kept so a new message replaces a visible one
		/// instead of queuing behind it.
		/// </summary>
		private Snackbar ActiveSnackbar;
		private ProgressBar ProgressBar;

		private System.Action OpenDrawerAction;

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			Listener = new MenuActionExpandListener(OnMenuActionExpand);

			// The layout manager is built once per fragment and handed to each RecyclerView
			// created in OnCreateView.
			LayoutManager = new NpaLinearLayoutManager(Context)
			{
				SmoothScrollbarEnabled = true
			};

			AnimationController = AnimationUtils.LoadLayoutAnimation(Context, Resource.Animation.layout_animation_fall_down);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			HsLog.Log(this, "OnCreateView");

			View view = inflater.Inflate(Resource.Layout.Fragment_DeviceList, container, false);

			Recycler = view.FindViewById<RecyclerView>(Resource.Id.recycler);
			ProgressBar = view.FindViewById<ProgressBar>(Resource.Id.LayoutLoadProgressBar);
			ClearFilterText = view.FindViewById<TextView>(Resource.Id.ClearFilterText);
			Location1FilterText = view.FindViewById<TextView>(Resource.Id.Location1FilterText);
			Location2FilterText = view.FindViewById<TextView>(Resource.Id.Location2FilterText);

			Layout = view.FindViewById<CoordinatorLayout>(Resource.Id.DeviceListCoordinator);

			Toolbar = view.FindViewById<Toolbar>(Resource.Id.DeviceListToolbar);
			Toolbar.SetNavigationIcon(Resource.Drawable.abc_ic_ab_back_material);
			Toolbar.Title = ViewModel.ToolbarTitle;

			HsLog.Log(this, "Initializing Recycler");

			// The layout manager and adapter are set only when missing, so a RecyclerView that
			// already has them keeps them.
			if (Recycler.GetLayoutManager() == null)
			{
				Recycler.SetLayoutManager(LayoutManager);
			}
			if (Recycler.GetAdapter() == null)
			{
				Recycler.SetAdapter(Adapter);
			}

			HsLog.Log(this, "Recycler initialized");

			return view;
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			HsLog.Log(this, "OnViewCreated");

			HsLog.Log(this, "Setting filter text");

			// These are the initial filter labels; later changes arrive through FilterChange and
			// are applied by UpdateLocationFilterText.
			ClearFilterText.Visibility = ViewModel.IsClearFilterButtonVisible ? ViewStates.Visible : ViewStates.Gone;
			Location1FilterText.Text = ViewModel.Location1FilterLabel;
			Location2FilterText.Text = ViewModel.Location2FilterLabel;

			HsLog.Log(this, "Filter text set");
		}

		public override void OnStart()
		{
			base.OnStart();

			HsLog.Log(this, "OnStart");
			HsLog.Log(this, "Show progress bar");

			// Shown on every start and hidden by the first adapter callback: data loaded, item
			// update, item removal or error.
			ProgressBar.Show();
		}

		public override void OnResume()
		{
			base.OnResume();
			HsLog.Log(this, "OnResume");

			// Each subscription here has a matching removal in OnPause; adding one without the
			// other would stack a duplicate handler on every resume, and the callback would fire
			// more than once.
			ViewModel.FilterChange += OnFilterChange;

			Location1FilterText.Click += OnLocation1FilterTextClick;
			Location2FilterText.Click += OnLocation2FilterTextClick;
			ClearFilterText.Click += OnClearFilterTextClick;

			Toolbar.NavigationClick += OnToolbarNavigationClick;
			Toolbar.MenuItemClick += OnOptionsMenuItemClick;

			Adapter.ShowDeviceInformation += OnShowDeviceInformation;
			Adapter.ShowDeviceControls += OnShowDeviceControls;
			Adapter.CreateNewWidget += OnCreateNewWidget;
			Adapter.Error += OnError;
			Adapter.ShowColorPicker += OnShowColorPicker;
			Adapter.DataLoaded += OnDataLoaded;
			Adapter.ItemUpdate += OnItemUpdate;

			Adapter.ItemRemove += OnItemRemove;

			// Filter requests from the adapter go straight to the view model, which raises
			// FilterChange back to this fragment.
			Adapter.FilterChange += ViewModel.OnFilterByDevice;

			// The menu is inflated only once; a toolbar that already has items skips this, so a
			// later resume does not duplicate them.
			if (Toolbar.Menu.Size() < 1)
			{
				// The background task only schedules the work, and the menu setup itself runs on
				// the UI thread through Toolbar.Post.
				Task.Factory.StartNew(() =>
				{
					try
					{
						Toolbar.Post(() =>
						{
							HsLog.Log(this, "Inflating toolbar menu");
							Toolbar.InflateMenu(Resource.Menu.DeviceOptionsMenu);
							HsLog.Log(this, "Toolbar menu inflated");

							SearchActionItem = Toolbar.Menu.FindItem(Resource.Id.ToolbarActionSearch);
							SearchView = SearchActionItem.ActionView as SearchView;

							// These listeners are wired after inflation because the action view
							// exists only then; the null-conditional calls skip wiring when the
							// action view is not a SearchView.
							MenuItemCompat.SetOnActionExpandListener(SearchActionItem, Listener);
							SearchView?.SetOnQueryTextListener(this);
							SearchView?.SetOnCloseListener(this);

							HsLog.Log(this, "Toolbar configured");
						});
					}
					catch (Exception ex)
					{
						HsLog.Log(this, "Error while configuring toolbar");
						HsLog.Log(ex);
					}
				});
			}

			// Asks the adapter to show its list; results come back asynchronously through
			// DataLoaded and the other events subscribed above.
			Adapter.ShowList();
		}

		public override void OnPause()
		{
			base.OnPause();
			HsLog.Log(this, "OnPause");

			// An expanded search view is collapsed when the fragment pauses.
			if (Toolbar.HasExpandedActionView)
			{
				SearchActionItem.CollapseActionView();
			}

			ViewModel.FilterChange -= OnFilterChange;

			Location1FilterText.Click -= OnLocation1FilterTextClick;
			Location2FilterText.Click -= OnLocation2FilterTextClick;
			ClearFilterText.Click -= OnClearFilterTextClick;
			Toolbar.NavigationClick -= OnToolbarNavigationClick;
			Toolbar.MenuItemClick -= OnOptionsMenuItemClick;

			Adapter.ShowDeviceInformation -= OnShowDeviceInformation;
			Adapter.ShowDeviceControls -= OnShowDeviceControls;
			Adapter.CreateNewWidget -= OnCreateNewWidget;
			Adapter.Error -= OnError;
			Adapter.ShowColorPicker -= OnShowColorPicker;
			Adapter.DataLoaded -= OnDataLoaded;
			Adapter.ItemUpdate -= OnItemUpdate;
			Adapter.ItemRemove -= OnItemRemove;

			Adapter.FilterChange -= ViewModel.OnFilterByDevice;

			// Counterpart of ShowList in OnResume.
			Adapter.HideList();
		}

		/// <summary>
		/// Hides the progress bar, then rebinds all rows on the RecyclerView's queue; when
		/// ItemCount is 0 the list becomes Invisible, which keeps its layout space, and otherwise
		/// Visible.
		/// </summary>
		private void OnDataLoaded(object sender, EventArgs e)
		{
			ProgressBar.Hide();
			Recycler.Post(() =>
			{
				try
				{
					Adapter.NotifyDataSetChanged();
					Recycler.Visibility = Adapter.ItemCount == 0 ? ViewStates.Invisible : ViewStates.Visible;
					HsLog.Log(this, "Adapter notified");
				}
				catch (Exception ex)
				{
					HsLog.Log(this, "Error while notifying adapter of data change");
					HsLog.Log(ex);
				}
			});
		}

		/// <summary>
		/// Only the row at position is rebound; visibility is then rechecked the same way as after
		/// a full load.
		/// </summary>
		private void OnItemUpdate(object sender, int position)
		{
			ProgressBar.Hide();
			Recycler.Post(() =>
			{
				try
				{
					Adapter.NotifyItemChanged(position);
					Recycler.Visibility = Adapter.ItemCount == 0 ? ViewStates.Invisible : ViewStates.Visible;
				}
				catch (Exception ex)
				{
					HsLog.Log(this, "Error while notifying adapter of item change");
					HsLog.Log(ex);
				}
			});
		}

		/// <summary>
		/// Removing a row plays its removal animation, and removing position 0 of a one-item list
		/// leaves ItemCount 0, so the list turns Invisible.
		/// </summary>
		private void OnItemRemove(object sender, int position)
		{
			ProgressBar.Hide();
			Recycler.Post(() =>
			{
				Adapter.NotifyItemRemoved(position);
				Recycler.Visibility = Adapter.ItemCount == 0 ? ViewStates.Invisible : ViewStates.Visible;
			});
		}

		private void OnShowDeviceInformation(object sender, string deviceRef)
		{
			StartActivity(DeviceDetailActivity.NewInstance(Activity, deviceRef));
		}

		/// <summary>
		/// Passes the device reference, the control value and the event's Value cast to int to the
		/// dialog, which is shown as a child of this fragment from the layout's queue.
		/// </summary>
		private void OnShowColorPicker(object sender, DeviceControlClickEventArgs args)
		{
			ColorPickerDialog colorDialog = ColorPickerDialog.NewInstance(args.DeviceRef, args.ControlValue, (int)args.Value);
			Layout.Post(() =>
			{
				colorDialog.Show(ChildFragmentManager, "COLORPICKER");
			});
		}

		/// <summary>
		/// Hides the progress bar and shows the adapter's message in a long snackbar over the
		/// coordinator layout.
		/// </summary>
		private void OnError(object sender, string message)
		{
			ProgressBar.Hide();
			View.Post(() =>
			{
				Snackbar.Make(Layout, message, Snackbar.LengthLong).Show();
			});
		}

		private void OnCreateNewWidget(object sender, string deviceRef)
		{
			StartActivity(WidgetCreateEditActivity.NewInstance(Activity, deviceRef));
		}

		/// <summary>
		/// Keeps at most one control dialog on screen: a visible previous dialog is dismissed
		/// before the new one is shown under the same tag.
		/// </summary>
		private void OnShowDeviceControls(object sender, string deviceRef)
		{
			if (DeviceControlFragment != null && DeviceControlFragment.IsVisible)
			{
				DeviceControlFragment.Dismiss();
			}

			DeviceControlFragment = DeviceControlDialogFragment.NewInstance(deviceRef);
			DeviceControlFragment.Show(ChildFragmentManager, DeviceControlDialogFragmentTag);
		}

		private void OnFilterChange(object sender, EventArgs args)
		{
			UpdateLocationFilterText();
		}

		public override void OnActivityResult(int requestCode, int resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);

			// Only successful results for the speech request code are handled; the first
			// recognised phrase is sent, and the continuation is scheduled on the synchronization
			// context current here.
			if (requestCode == SPEECH_REQUEST_OK && resultCode == (int)Result.Ok)
			{
				IList<string> results = data.GetStringArrayListExtra(RecognizerIntent.ExtraResults);

				HsLog.Log(this, "Voice Command: " + results[0]);

				ViewModel.SendVoiceCommand(results[0]).ContinueWith(OnVoiceCommandComplete, TaskScheduler.FromCurrentSynchronizationContext());
			}
		}

		/// <summary>
		/// IsFaulted is checked before Result because reading Result on a faulted task rethrows its
		/// exception; a faulted task and an empty reply both give the same generic error.
		/// </summary>
		private void OnVoiceCommandComplete(Task<string> responsePhrase)
		{
			if (responsePhrase.IsFaulted || responsePhrase.Result == "")
			{
				ShowSnackbar("Error sending voice command. Please try again.", "", null, Snackbar.LengthLong);
				return;
			}

			// A reply containing "?" is treated as a question: RESPOND starts the recognizer again
			// with the same request code, so the answer loops back through OnActivityResult. Any
			// other reply is shown as a snackbar.
			if (responsePhrase.Result.Contains("?"))
			{
				new AlertDialog.Builder(Activity)
					.SetTitle("BravoBex says...")
					.SetMessage(responsePhrase.Result)
					.SetPositiveButton("RESPOND", (send, args) =>
					{
						// first step is to attempt to initialize a speech to text activity
						Intent speechIntent = new Intent(RecognizerIntent.ActionRecognizeSpeech);

						try
						{
							// Initiate activity
							StartActivityForResult(speechIntent, SPEECH_REQUEST_OK);
						}
						catch (Exception e)
						{
							HsLog.Log(this, e.StackTrace);
							ShowSnackbar("Error initializing speech to text engine.", "", null, Snackbar.LengthLong);
						}
					})
					.SetNegativeButton("CANCEL", (send, args) => { })
					.Show();
			}
			else
			{
				ShowSnackbar(responsePhrase.Result, "", null, Snackbar.LengthLong);
			}
		}

		/// <summary>
		/// Reacts only to the search item; collapsing it with a non-empty query clears the view
		/// model's search text, while an empty query means there is nothing to clear.
		/// </summary>
		private void OnMenuActionExpand(MenuActionEventArgs args)
		{
			if (args.Item.ItemId != Resource.Id.ToolbarActionSearch)
			{
				return;
			}

			if (SearchView.Query.IsEmpty())
			{
				return;
			}

			if (!args.IsExpanding)
			{
				ViewModel.ChangeSearchText("");
			}
		}

		/// <summary>
		/// Each keystroke updates the view model's search text; returning true marks the change as
		/// handled.
		/// </summary>
		public bool OnQueryTextChange(string newText)
		{
			ViewModel.ChangeSearchText(newText);
			return true;
		}

		public bool OnQueryTextSubmit(string query)
		{
			ViewModel.ChangeSearchText(query);
			return true;
		}

		/// <summary>
		/// Clears the search text, then returns false so the SearchView still runs its default
		/// close behaviour.
		/// </summary>
		public bool OnClose()
		{
			ViewModel.ChangeSearchText("");
			return false;
		}

		private void OnToolbarNavigationClick(object sender, Toolbar.NavigationClickEventArgs args)
		{
			OpenDrawerAction?.Invoke();
		}

		/// <summary>
		/// The voice action is gated by CanUseVoiceCommand, and an exception from
		/// StartActivityForResult, such as when no activity handles the speech intent, is logged
		/// and shown. Refresh shows the progress bar until the adapter reports back.
		/// </summary>
		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case Resource.Id.ToolbarActionVoice:
					{
						if (!ViewModel.CanUseVoiceCommand())
						{
							ShowSnackbar("BravoBex HS3 feature only. Contact BravoBex or your dealer for more information.", "", null, Snackbar.LengthLong);
							return true;
						}

						Intent speechIntent = new Intent(RecognizerIntent.ActionRecognizeSpeech);
						try
						{
							StartActivityForResult(speechIntent, SPEECH_REQUEST_OK);
						}
						catch (Exception e)
						{
							HsLog.Log(this, e.StackTrace);
							ShowSnackbar("Error initializing speech to text engine.", "", null, Snackbar.LengthLong);
						}

						return true;
					}

				case Resource.Id.ToolbarActionRefreshData:
					{
						ProgressBar.Show();

						ViewModel.RefreshDeviceList();

						return true;
					}
			}

			return base.OnOptionsItemSelected(item);
		}

		/// <summary>
		/// Toolbar menu clicks are routed into OnOptionsItemSelected, so both paths share one
		/// switch.
		/// </summary>
		private void OnOptionsMenuItemClick(object sender, Toolbar.MenuItemClickEventArgs args)
		{
			OnOptionsItemSelected(args.Item);
		}

		/// <summary>
		/// Builds the dialog from the view model's first-level locations; tapping entry e.Which
		/// takes that item from the same list, shows progress and applies the filter. An
		/// InvalidOperationException while the dialog is built becomes a snackbar instead.
		/// </summary>
		private void OnLocation1FilterTextClick(object sender, EventArgs args)
		{
			try
			{
				List<DeviceFilterListItem> locationList = ViewModel.GetLocation1FilterList();

				AlertDialog.Builder builder = new AlertDialog.Builder(Activity)
					.SetTitle("Filter by " + ViewModel.Location1FilterLabel)
					.SetAdapter(new ArrayAdapter(Activity, Android.Resource.Layout.SimpleListItem1, locationList), (s, e) =>
						{
							ProgressBar.Show();
							ViewModel.ChangeLocation1Filter(locationList[e.Which]);
						});
				builder.Show();
			}
			catch (InvalidOperationException exception)
			{
				HsLog.Log(this, exception.Message);

				Layout.Post(() =>
				{
					Snackbar.Make(Layout, exception.Message, Snackbar.LengthLong).Show();
				});
			}
		}

		/// <summary>
		/// Same flow as the first location filter, using the second level's list, label and setter.
		/// </summary>
		private void OnLocation2FilterTextClick(object sender, EventArgs args)
		{
			try
			{
				List<DeviceFilterListItem> locationList = ViewModel.GetLocation2FilterList();

				AlertDialog.Builder builder = new AlertDialog.Builder(Activity)
					.SetTitle("Filter by " + ViewModel.Location2FilterLabel)
					.SetAdapter(new ArrayAdapter(Activity, Android.Resource.Layout.SimpleListItem1, locationList), (s, e) =>
					{
						ProgressBar.Show();
						ViewModel.ChangeLocation2Filter(locationList[e.Which]);
					});
				builder.Show();
			}
			catch (InvalidOperationException exception)
			{
				HsLog.Log(this, exception.Message);

				Layout.Post(() =>
				{
					Snackbar.Make(Layout, exception.Message, Snackbar.LengthLong).Show();
				});
			}
		}

		/// <summary>
		/// The progress bar stays visible until the adapter reports the filtered data.
		/// </summary>
		private void OnClearFilterTextClick(object sender, EventArgs args)
		{
			ProgressBar.Show();
			ViewModel.ClearFilter();
		}

		/// <summary>
		/// The clear-filter visibility change is posted to the view's queue, while both labels are
		/// set directly in this call.
		/// </summary>
		private async Task UpdateLocationFilterText()
		{
			HsLog.Log(this, "Updating filter text");

			ClearFilterText.Post(() =>
			{
				ClearFilterText.Visibility = ViewModel.IsClearFilterButtonVisible ? ViewStates.Visible : ViewStates.Gone;
			});

			Location1FilterText.SetText(ViewModel.Location1FilterLabel);
			Location2FilterText.SetText(ViewModel.Location2FilterLabel);
		}

		/// <summary>
		/// Keeps a single snackbar on screen: a visible one is dismissed before the new one is
		/// built, and the show call runs on the UI thread. Every caller in this class passes
		/// LengthLong, so the indefinite default is never used here.
		/// </summary>
		private void ShowSnackbar(string message, string actionText, Action<View> action, int length = Snackbar.LengthIndefinite)
		{
			if (ActiveSnackbar != null && ActiveSnackbar.IsShown)
			{
				ActiveSnackbar.Dismiss();
			}

			ActiveSnackbar = Snackbar.Make(Layout, message, length);
			ActiveSnackbar.SetAction(actionText, action);
			ActiveSnackbar.SetActionTextColor(ContextCompat.GetColor(Activity, Resource.Color.Pomegranate));

			Activity.RunOnUiThread(() =>
			{
				ActiveSnackbar.Show();
			});
		}

	}
}
