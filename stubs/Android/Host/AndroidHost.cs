// Stands in for the Android system around an app: creates the Application and activities from intents, runs the
// activity stack and lifecycle, owns the one UI thread's queue (Post, RunOnUiThread, async continuations), and
// holds what a phone would show over the app: dialogs, popup menus and windows, toasts and snackbars, intents sent
// to other apps (mail, browser, speech recogniser) and their results. Example programs and tests drive the app
// through this class plus ordinary view operations (PerformClick, Text, Checked, menu item selection).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	public static class AndroidHost
	{
		private static readonly object gate = new object();
		private static readonly Queue<Action> readyWork = new Queue<Action>();
		private static readonly AutoResetEvent workArrived = new AutoResetEvent(false);
		private static readonly Stopwatch clock = Stopwatch.StartNew();
		private static readonly UiSynchronizationContext uiContext = new UiSynchronizationContext();
		private static readonly List<Activity> activities = new List<Activity>();
		private static readonly List<Dialog> dialogs = new List<Dialog>();
		private static readonly List<PopupWindow> popupWindows = new List<PopupWindow>();
		private static readonly List<HostMessage> messages = new List<HostMessage>();
		private static readonly List<Intent> outsideIntents = new List<Intent>();
		private static readonly List<ResultRequest> resultRequests = new List<ResultRequest>();
		private static readonly List<Exception> unhandledExceptions = new List<Exception>();
		private static int pumpDepth;
		private static int asyncVoidOperations;

		public static Application Application { get; private set; }

		public static Assembly AppAssembly { get; private set; }

		// When true (default) an exception escaping UI work is rethrown to whoever pumps the queue, as a crash would end the app.
		public static bool ThrowOnUnhandledException { get; set; } = true;

		public static IReadOnlyList<Exception> UnhandledExceptions
		{
			get { lock (gate) { return unhandledExceptions.ToList(); } }
		}

		// ---- start ----

		// Starts the app in the assembly: its Application subclass, then its [Activity(MainLauncher = true)] activity.
		public static Activity Start(Assembly appAssembly)
		{
			Type[] types = appAssembly.GetTypes();
			Type application = types.FirstOrDefault(type => typeof(Application).IsAssignableFrom(type) && !type.IsAbstract);
			Type launcher = types.FirstOrDefault(type => typeof(Activity).IsAssignableFrom(type) && type.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
				?? throw new InvalidOperationException("No [Activity(MainLauncher = true)] in " + appAssembly.GetName().Name);
			return Start(application, launcher);
		}

		public static Activity Start(Type applicationType, Type launcherActivity)
		{
			Reset();
			AppAssembly = launcherActivity.Assembly;
			ResourceCatalog.RegisterAssembly(AppAssembly);
			Run(() =>
			{
				Application = applicationType == null ? new Application() : CreateApplication(applicationType);
				Application.OnCreate();
				Intent launch = new Intent(Application, launcherActivity) { Action = "android.intent.action.MAIN" };
				StartActivity(launch, null, -1, null);
			});
			return CurrentActivity;
		}

		private static Application CreateApplication(Type type)
		{
			const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
			ConstructorInfo javaConstructor = type.GetConstructor(flags, null, new[] { typeof(IntPtr), typeof(JniHandleOwnership) }, null);
			if (javaConstructor != null)
			{
				return (Application)javaConstructor.Invoke(new object[] { IntPtr.Zero, JniHandleOwnership.DoNotTransfer });
			}
			return (Application)Activator.CreateInstance(type, true);
		}

		// Forgets the running app and everything shown (the queue, activities, dialogs, messages).
		public static void Reset()
		{
			lock (gate)
			{
				readyWork.Clear();
				activities.Clear();
				dialogs.Clear();
				popupWindows.Clear();
				messages.Clear();
				outsideIntents.Clear();
				resultRequests.Clear();
				unhandledExceptions.Clear();
				CurrentPopupMenu = null;
				CurrentDrag = null;
				Application = null;
				asyncVoidOperations = 0;
			}
		}

		// ---- the UI thread ----

		public static bool IsUiThread => SynchronizationContext.Current == uiContext;

		// Async void handlers still running (they began on the UI thread).
		public static int PendingAsyncOperations => Volatile.Read(ref asyncVoidOperations);

		public static void Post(Action action)
		{
			lock (gate)
			{
				readyWork.Enqueue(action);
			}
			workArrived.Set();
		}

		public static void RunOnUiThread(Action action)
		{
			if (IsUiThread)
			{
				action();
			}
			else
			{
				Post(action);
			}
		}

		// Runs the action as UI-thread code (awaits inside it come back through the queue); does not pump.
		public static void Dispatch(Action action)
		{
			if (IsUiThread)
			{
				action();
				return;
			}
			SynchronizationContext previous = SynchronizationContext.Current;
			SynchronizationContext.SetSynchronizationContext(uiContext);
			try
			{
				action();
			}
			finally
			{
				SynchronizationContext.SetSynchronizationContext(previous);
			}
		}

		// Runs the action as UI-thread code, then the queued work it caused.
		public static void Run(Action action)
		{
			Dispatch(action);
			RunUiThread();
		}

		// Runs queued work until none is ready; returns how many items ran.
		public static int RunUiThread()
		{
			if (pumpDepth > 0 && IsUiThread)
			{
				return 0;
			}
			int count = 0;
			pumpDepth++;
			try
			{
				while (TryTakeWork(out Action work))
				{
					Execute(work);
					if (++count > 1000000)
					{
						throw new InvalidOperationException("The UI queue does not settle");
					}
				}
			}
			finally
			{
				pumpDepth--;
			}
			return count;
		}

		// Pumps the UI thread until the condition holds (true) or the time is up (false).
		public static bool RunUntil(Func<bool> condition, int timeoutMilliseconds = 10000)
		{
			long end = clock.ElapsedMilliseconds + timeoutMilliseconds;
			while (true)
			{
				RunUiThread();
				bool done = false;
				Dispatch(() => done = condition());
				if (done)
				{
					return true;
				}
				long left = end - clock.ElapsedMilliseconds;
				if (left <= 0)
				{
					return false;
				}
				workArrived.WaitOne((int)Math.Min(left, 20));
			}
		}

		// Pumps until the app is idle: nothing queued, no async void handler running, and quiet for quietMilliseconds.
		public static bool RunUntilIdle(int quietMilliseconds = 100, int timeoutMilliseconds = 20000)
		{
			long end = clock.ElapsedMilliseconds + timeoutMilliseconds;
			long quietSince = clock.ElapsedMilliseconds;
			while (clock.ElapsedMilliseconds < end)
			{
				if (RunUiThread() > 0 || PendingAsyncOperations > 0)
				{
					quietSince = clock.ElapsedMilliseconds;
				}
				else if (clock.ElapsedMilliseconds - quietSince >= quietMilliseconds)
				{
					return true;
				}
				workArrived.WaitOne(10);
			}
			return false;
		}

		private static bool TryTakeWork(out Action work)
		{
			lock (gate)
			{
				if (readyWork.Count > 0)
				{
					work = readyWork.Dequeue();
					return true;
				}
			}
			work = null;
			return false;
		}

		private static void Execute(Action work)
		{
			try
			{
				Dispatch(work);
			}
			catch (Exception e)
			{
				lock (gate)
				{
					unhandledExceptions.Add(e);
				}
				Console.Error.WriteLine("[android] unhandled exception on the UI thread: " + e);
				if (ThrowOnUnhandledException)
				{
					ExceptionDispatchInfo.Capture(e).Throw();
				}
			}
		}

		private sealed class UiSynchronizationContext : SynchronizationContext
		{
			public override void Post(SendOrPostCallback d, object state)
			{
				AndroidHost.Post(() => d(state));
			}

			public override void Send(SendOrPostCallback d, object state)
			{
				if (IsUiThread)
				{
					d(state);
					return;
				}
				using (ManualResetEventSlim done = new ManualResetEventSlim())
				{
					AndroidHost.Post(() =>
					{
						try
						{
							d(state);
						}
						finally
						{
							done.Set();
						}
					});
					done.Wait();
				}
			}

			public override SynchronizationContext CreateCopy()
			{
				return this;
			}

			public override void OperationStarted()
			{
				Interlocked.Increment(ref asyncVoidOperations);
			}

			public override void OperationCompleted()
			{
				Interlocked.Decrement(ref asyncVoidOperations);
			}
		}

		// ---- activities ----

		public static IReadOnlyList<Activity> Activities
		{
			get { lock (gate) { return activities.ToList(); } }
		}

		// The activity on top of the stack (the one the user sees).
		public static Activity CurrentActivity
		{
			get { lock (gate) { return activities.LastOrDefault(activity => !activity.IsDestroyed); } }
		}

		// Starts the activity the intent names (after the current UI work, as Android does). An intent without a class
		// goes to another app: it is recorded, and with requestCode >= 0 waits for DeliverResult.
		public static void StartActivity(Intent intent, Activity caller, int requestCode, Action<int, Result, Intent> resultCallback)
		{
			Post(() => Launch(intent, caller, requestCode, resultCallback));
		}

		internal static void FinishActivity(Activity activity)
		{
			Post(() => Remove(activity));
		}

		private static void Launch(Intent intent, Activity caller, int requestCode, Action<int, Result, Intent> resultCallback)
		{
			if (intent.Component == null)
			{
				lock (gate)
				{
					outsideIntents.Add(intent);
					if (requestCode >= 0)
					{
						resultRequests.Add(new ResultRequest(intent, requestCode, caller, resultCallback));
					}
				}
				return;
			}
			Type type = intent.Component;
			ActivityAttribute attribute = type.GetCustomAttribute<ActivityAttribute>();
			bool singleTop = intent.Flags.HasFlag(ActivityFlags.SingleTop) || attribute?.LaunchMode == Android.Content.PM.LaunchMode.SingleTop;
			Activity top = CurrentActivity;
			if (intent.Flags.HasFlag(ActivityFlags.ClearTop))
			{
				Activity existing = Activities.LastOrDefault(activity => activity.GetType() == type && !activity.IsFinishing && !activity.IsDestroyed);
				if (existing != null)
				{
					foreach (Activity above in Activities.SkipWhile(activity => activity != existing).Skip(1).Reverse())
					{
						Destroy(above);
					}
					if (singleTop)
					{
						BringBack(existing, intent);
						return;
					}
					Destroy(existing);
					top = CurrentActivity;
				}
			}
			if (singleTop && top != null && top.GetType() == type && !top.IsFinishing)
			{
				BringBack(top, intent);
				return;
			}
			Activity created = (Activity)Activator.CreateInstance(type, true);
			created.Intent = intent;
			if (top != null && top.Lifecycle == ActivityLifecycle.Resumed)
			{
				top.PerformLifecycle(ActivityLifecycle.Paused);
			}
			lock (gate)
			{
				activities.Add(created);
			}
			created.PerformLifecycle(ActivityLifecycle.Created);
			if (!created.IsFinishing)
			{
				created.PerformLifecycle(ActivityLifecycle.Started);
			}
			if (!created.IsFinishing)
			{
				created.PerformLifecycle(ActivityLifecycle.Resumed);
				created.CreateOptionsMenu();
			}
			if (top != null && !top.IsDestroyed && !created.IsFinishing)
			{
				if (top.IsFinishing)
				{
					Destroy(top);
				}
				else if (top.Lifecycle == ActivityLifecycle.Paused)
				{
					top.PerformLifecycle(ActivityLifecycle.Stopped);
				}
			}
		}

		// An existing activity comes back to the front with a new intent (single top / clear top).
		private static void BringBack(Activity activity, Intent intent)
		{
			if (activity.Lifecycle == ActivityLifecycle.Resumed)
			{
				activity.PerformLifecycle(ActivityLifecycle.Paused);
			}
			activity.PerformNewIntent(intent);
			Resume(activity);
		}

		private static void Resume(Activity activity)
		{
			if (activity.Lifecycle == ActivityLifecycle.Stopped)
			{
				activity.PerformLifecycle(ActivityLifecycle.Started);
			}
			if (activity.Lifecycle != ActivityLifecycle.Resumed)
			{
				activity.PerformLifecycle(ActivityLifecycle.Resumed);
			}
			if (activity.OptionsMenu == null)
			{
				activity.CreateOptionsMenu();
			}
		}

		// A finished activity leaves the stack, and the activity below comes back.
		private static void Remove(Activity activity)
		{
			if (!Activities.Contains(activity))
			{
				return;
			}
			bool wasTop = activity == CurrentActivity;
			if (activity.Lifecycle == ActivityLifecycle.Resumed)
			{
				activity.PerformLifecycle(ActivityLifecycle.Paused);
			}
			lock (gate)
			{
				activities.Remove(activity);
			}
			Activity below = CurrentActivity;
			if (wasTop && below != null && below.Lifecycle == ActivityLifecycle.Stopped)
			{
				below.PerformLifecycle(ActivityLifecycle.Started);
			}
			if (wasTop && below != null)
			{
				Resume(below);
			}
			Destroy(activity);
		}

		private static void Destroy(Activity activity)
		{
			if (activity.IsDestroyed)
			{
				return;
			}
			activity.IsFinishing = true;
			if (activity.Lifecycle == ActivityLifecycle.Resumed)
			{
				activity.PerformLifecycle(ActivityLifecycle.Paused);
			}
			if (activity.Lifecycle == ActivityLifecycle.Started || activity.Lifecycle == ActivityLifecycle.Paused)
			{
				activity.PerformLifecycle(ActivityLifecycle.Stopped);
			}
			lock (gate)
			{
				activities.Remove(activity);
			}
			foreach (Dialog dialog in Dialogs.Where(dialog => dialog.Context == activity))
			{
				dialog.Dismiss();
			}
			List<HostMessage> shown;
			lock (gate)
			{
				shown = messages.Where(message => message.Kind != "toast" && message.Activity == activity).ToList();
			}
			foreach (HostMessage message in shown)
			{
				message.IsShown = false;
			}
			activity.PerformLifecycle(ActivityLifecycle.Destroyed);
		}

		// ---- results from other apps ----

		// The last intent sent to another app (mail, browser, speech recogniser).
		public static Intent LastOutsideIntent
		{
			get { lock (gate) { return outsideIntents.LastOrDefault(); } }
		}

		// The latest request still waiting for another app's result.
		public static ResultRequest PendingResultRequest
		{
			get { lock (gate) { return resultRequests.LastOrDefault(); } }
		}

		// The other app answers the latest pending request (e.g. the speech recogniser's phrases).
		public static bool DeliverResult(Result resultCode, Intent data)
		{
			ResultRequest request;
			lock (gate)
			{
				request = resultRequests.LastOrDefault();
				if (request == null)
				{
					return false;
				}
				resultRequests.Remove(request);
			}
			Run(() => request.Callback?.Invoke(request.RequestCode, resultCode, data));
			return true;
		}

		public static bool DeliverSpeechResult(params string[] phrases)
		{
			Intent data = new Intent();
			data.PutStringArrayListExtra(Android.Speech.RecognizerIntent.ExtraResults, phrases);
			return DeliverResult(phrases.Length > 0 ? Result.Ok : Result.Canceled, data);
		}

		public sealed class ResultRequest
		{
			internal ResultRequest(Intent intent, int requestCode, Activity caller, Action<int, Result, Intent> callback)
			{
				Intent = intent;
				RequestCode = requestCode;
				Caller = caller;
				Callback = callback;
			}

			public Intent Intent { get; }

			public int RequestCode { get; }

			public Activity Caller { get; }

			internal Action<int, Result, Intent> Callback { get; }
		}

		// ---- dialogs, popups, messages ----

		public static IReadOnlyList<Dialog> Dialogs
		{
			get { lock (gate) { return dialogs.ToList(); } }
		}

		public static Dialog CurrentDialog
		{
			get { lock (gate) { return dialogs.LastOrDefault(); } }
		}

		internal static void ShowDialog(Dialog dialog)
		{
			lock (gate)
			{
				dialogs.Remove(dialog);
				dialogs.Add(dialog);
			}
		}

		internal static void DismissDialog(Dialog dialog)
		{
			lock (gate)
			{
				dialogs.Remove(dialog);
			}
		}

		public static bool PressDialogButton(DialogButtonType which)
		{
			Dialog dialog = CurrentDialog;
			if (dialog == null)
			{
				return false;
			}
			bool handled = false;
			Run(() => handled = dialog.PerformButtonClick(which));
			return handled;
		}

		public static bool PickDialogItem(int position)
		{
			Dialog dialog = CurrentDialog;
			if (dialog == null)
			{
				return false;
			}
			bool handled = false;
			Run(() => handled = dialog.PerformItemClick(position));
			return handled;
		}

		public static PopupMenuRecord CurrentPopupMenu { get; private set; }

		// A popup menu (support PopupMenu.Show) becomes the current popup; picking an item calls onItemClick, then it closes.
		public static void ShowPopupMenu(object owner, View anchor, IMenu menu, Func<IMenuItem, bool> onItemClick, Action onDismiss)
		{
			CurrentPopupMenu?.Close(false);
			CurrentPopupMenu = new PopupMenuRecord(owner, anchor, menu, onItemClick, onDismiss);
		}

		public static void DismissPopupMenu(object owner)
		{
			if (CurrentPopupMenu != null && CurrentPopupMenu.Owner == owner)
			{
				CurrentPopupMenu.Close(true);
			}
		}

		public sealed class PopupMenuRecord
		{
			private readonly Func<IMenuItem, bool> onItemClick;
			private readonly Action onDismiss;

			internal PopupMenuRecord(object owner, View anchor, IMenu menu, Func<IMenuItem, bool> onItemClick, Action onDismiss)
			{
				Owner = owner;
				Anchor = anchor;
				Menu = menu;
				this.onItemClick = onItemClick;
				this.onDismiss = onDismiss;
			}

			public object Owner { get; }

			public View Anchor { get; }

			public IMenu Menu { get; }

			internal bool Select(IMenuItem item)
			{
				bool handled = onItemClick?.Invoke(item) ?? false;
				Close(true);
				return handled;
			}

			internal void Close(bool notify)
			{
				if (CurrentPopupMenu == this)
				{
					CurrentPopupMenu = null;
					if (notify)
					{
						onDismiss?.Invoke();
					}
				}
			}
		}

		public static IReadOnlyList<PopupWindow> PopupWindows
		{
			get { lock (gate) { return popupWindows.ToList(); } }
		}

		internal static void ShowPopupWindow(PopupWindow window)
		{
			lock (gate)
			{
				popupWindows.Add(window);
			}
		}

		internal static void DismissPopupWindow(PopupWindow window)
		{
			lock (gate)
			{
				popupWindows.Remove(window);
			}
		}

		// The last toast or snackbar shown.
		public static HostMessage LastMessage
		{
			get { lock (gate) { return messages.LastOrDefault(); } }
		}

		// A toast or snackbar appears ("toast" / "snackbar"); a snackbar may carry an action button.
		public static HostMessage ShowMessage(string kind, string text, string actionText, Action action)
		{
			HostMessage message = new HostMessage(kind, text, actionText, action) { Activity = CurrentActivity };
			lock (gate)
			{
				foreach (HostMessage shown in messages.Where(shown => shown.Kind == kind))
				{
					shown.IsShown = false;
				}
				messages.Add(message);
			}
			return message;
		}

		public static void DismissMessage(HostMessage message)
		{
			message.IsShown = false;
		}

		// Presses the action button of the last snackbar still shown.
		public static bool PressMessageAction()
		{
			HostMessage message;
			lock (gate)
			{
				message = messages.LastOrDefault(shown => shown.IsShown && shown.Action != null);
			}
			if (message == null)
			{
				return false;
			}
			Run(() =>
			{
				message.IsShown = false;
				message.Action();
			});
			return true;
		}

		// ---- drag and drop ----

		public static DragRecord CurrentDrag { get; private set; }

		internal static void StartDrag(View source, ClipData data, View.DragShadowBuilder shadowBuilder, Java.Lang.Object localState)
		{
			CurrentDrag = new DragRecord(source, data, localState, shadowBuilder);
			// As on a phone, the shadow builder gives the shadow's size and touch point when the drag starts.
			shadowBuilder?.OnProvideShadowMetrics(CurrentDrag.ShadowSize, new Android.Graphics.Point());
			foreach (View view in ListeningViews())
			{
				view.DispatchDragEvent(new DragEvent(DragAction.Started, 0, 0, null, localState, false));
			}
		}

		// The dragged shadow is dropped at (x, y) of the target: entered, location and drop go to the frontmost listening view
		// under that point (the target itself when none), then ended to every listener.
		public static bool DropOn(View target, float x = 0, float y = 0)
		{
			DragRecord drag = CurrentDrag;
			if (drag == null)
			{
				return false;
			}
			target = DropTargetAt(target, ref x, ref y) ?? target;
			bool result = false;
			Run(() =>
			{
				target.DispatchDragEvent(new DragEvent(DragAction.Entered, x, y, null, drag.LocalState, false));
				target.DispatchDragEvent(new DragEvent(DragAction.Location, x, y, null, drag.LocalState, false));
				result = target.DispatchDragEvent(new DragEvent(DragAction.Drop, x, y, drag.ClipData, drag.LocalState, false));
				EndDrag(drag, result);
			});
			return result;
		}

		// The frontmost visible view with a drag listener that contains the point, and the point in its own coordinates.
		private static View DropTargetAt(View view, ref float x, ref float y)
		{
			for (int index = (view as ViewGroup)?.ChildCount - 1 ?? -1; index >= 0; index--)
			{
				View child = ((ViewGroup)view).GetChildAt(index);
				float childX = x - child.Left;
				float childY = y - child.Top;
				if (child.Visibility == ViewStates.Visible && childX >= 0 && childY >= 0 && childX < child.Width && childY < child.Height)
				{
					View found = DropTargetAt(child, ref childX, ref childY);
					if (found != null)
					{
						x = childX;
						y = childY;
						return found;
					}
				}
			}
			return view.HasDragListener ? view : null;
		}

		private static void EndDrag(DragRecord drag, bool result)
		{
			CurrentDrag = null;
			foreach (View view in ListeningViews())
			{
				view.DispatchDragEvent(new DragEvent(DragAction.Ended, 0, 0, null, drag.LocalState, result));
			}
		}

		private static IEnumerable<View> ListeningViews()
		{
			return AllViews(CurrentActivity?.ContentView).Where(view => view.HasDragListener).ToList();
		}

		public sealed class DragRecord
		{
			internal DragRecord(View source, ClipData clipData, Java.Lang.Object localState, View.DragShadowBuilder shadowBuilder)
			{
				Source = source;
				ClipData = clipData;
				LocalState = localState;
				ShadowBuilder = shadowBuilder;
			}

			public View Source { get; }

			public ClipData ClipData { get; }

			public Java.Lang.Object LocalState { get; }

			public View.DragShadowBuilder ShadowBuilder { get; }

			public Android.Graphics.Point ShadowSize { get; } = new Android.Graphics.Point();
		}

		// ---- what the user does ----

		// A finger touches the view: parents may intercept (OnInterceptTouchEvent) as on a phone, an unhandled touch goes up to the parents.
		public static bool Touch(View target, MotionEventActions action, float x = 0, float y = 0)
		{
			long now = clock.ElapsedMilliseconds;
			MotionEvent e = MotionEvent.Obtain(now, now, action, x, y, MetaState.None);
			bool handled = false;
			Run(() =>
			{
				List<View> chain = new List<View>();
				for (View view = target; view != null; view = view.Parent)
				{
					chain.Insert(0, view);
				}
				View receiver = chain.Take(chain.Count - 1).OfType<ViewGroup>().FirstOrDefault(group => group.OnInterceptTouchEvent(e)) ?? target;
				for (View view = receiver; view != null && !handled; view = view.Parent)
				{
					handled = view.DispatchTouchEvent(e);
				}
			});
			return handled;
		}

		// Back: closes a popup, else cancels the dialog, else goes to the activity.
		public static void PressBack()
		{
			Run(() =>
			{
				if (CurrentPopupMenu != null)
				{
					CurrentPopupMenu.Close(true);
					return;
				}
				PopupWindow window = PopupWindows.LastOrDefault();
				if (window != null)
				{
					window.Dismiss();
					return;
				}
				Dialog dialog = CurrentDialog;
				if (dialog != null)
				{
					dialog.Cancel();
					return;
				}
				CurrentActivity?.OnBackPressed();
			});
		}

		// Picks a menu item by id: in the popup menu, else the activity's options menu (Android.Resource.Id.Home is
		// the action bar's up button), else a menu shown by a view (toolbar, navigation view).
		public static bool SelectMenuItem(int itemId)
		{
			bool handled = false;
			bool found = false;
			Run(() =>
			{
				PopupMenuRecord popup = CurrentPopupMenu;
				IMenuItem item = popup?.Menu.FindItem(itemId);
				if (item != null)
				{
					found = true;
					handled = popup.Select(item);
					return;
				}
				Activity activity = CurrentActivity;
				if (activity == null)
				{
					return;
				}
				item = activity.OptionsMenu?.FindItem(itemId);
				if (item == null && itemId == Android.Resource.Id.Home)
				{
					item = new MenuBuilder().Add(0, itemId, 0, "home");
				}
				if (item != null)
				{
					found = true;
					handled = activity.PerformOptionsItemSelected(item);
					return;
				}
				foreach (IMenuHolder holder in AllViews(WindowRoot()).OfType<IMenuHolder>())
				{
					item = holder.HeldMenu?.FindItem(itemId);
					if (item != null)
					{
						found = true;
						handled = holder.PerformMenuItemClick(item);
						return;
					}
				}
			});
			return found;
		}

		public static bool SelectMenuItem(string idName)
		{
			return SelectMenuItem(idName == "home" ? Android.Resource.Id.Home : ResourceCatalog.GetId("Id", idName));
		}

		// The root of what has focus: the current dialog's content, else the activity's.
		private static View WindowRoot()
		{
			return CurrentDialog?.ContentView ?? CurrentActivity?.ContentView;
		}

		// Finds a view by id in the current dialog, then in the current activity.
		public static View FindView(int id)
		{
			return CurrentDialog?.FindViewById(id) ?? PopupWindows.Select(window => window.ContentView.FindViewById(id)).LastOrDefault(view => view != null) ?? CurrentActivity?.FindViewById(id);
		}

		public static View FindView(string idName)
		{
			return FindView(ResourceCatalog.GetId("Id", idName));
		}

		public static T FindView<T>(string idName) where T : View
		{
			int id = ResourceCatalog.GetId("Id", idName);
			return View.CastFound<T>(FindView(id), id);
		}

		public static IEnumerable<View> AllViews(View root)
		{
			if (root == null)
			{
				yield break;
			}
			yield return root;
			if (root is ViewGroup group)
			{
				for (int index = 0; index < group.ChildCount; index++)
				{
					foreach (View view in AllViews(group.GetChildAt(index)))
					{
						yield return view;
					}
				}
			}
		}

		// ---- the screen as text ----

		public static string DescribeScreen()
		{
			StringBuilder text = new StringBuilder();
			Activity activity = CurrentActivity;
			text.AppendLine("== " + (activity == null ? "(no activity)" : activity.GetType().Name + (string.IsNullOrEmpty(activity.Title) ? string.Empty : " \"" + activity.Title + "\"")));
			if (activity != null)
			{
				DescribeTree(text, activity.ContentView, 1);
				if (activity.OptionsMenu != null && activity.OptionsMenu.HasVisibleItems)
				{
					text.AppendLine("  options menu: " + activity.OptionsMenu);
				}
			}
			foreach (PopupWindow window in PopupWindows)
			{
				text.AppendLine("-- popup window");
				DescribeTree(text, window.ContentView, 1);
			}
			foreach (Dialog dialog in Dialogs)
			{
				text.AppendLine("-- dialog " + (dialog.Owner?.GetType().Name ?? dialog.GetType().Name) + (dialog.Title == null ? string.Empty : " \"" + dialog.Title + "\""));
				if (!string.IsNullOrEmpty(dialog.Message))
				{
					text.AppendLine("  message: " + dialog.Message);
				}
				for (int index = 0; index < dialog.Items.Count; index++)
				{
					text.AppendLine("  item " + index + ": " + dialog.Items[index]);
				}
				DescribeTree(text, dialog.ContentView, 1);
				foreach (KeyValuePair<DialogButtonType, string> button in dialog.Buttons)
				{
					text.AppendLine("  button " + button.Key.ToString().ToLowerInvariant() + ": " + button.Value);
				}
			}
			if (CurrentPopupMenu != null)
			{
				text.AppendLine("-- popup menu: " + CurrentPopupMenu.Menu);
			}
			if (CurrentDrag != null)
			{
				text.AppendLine("-- dragging \"" + CurrentDrag.ClipData?.Description?.Label + "\", shadow " + CurrentDrag.ShadowSize.X + "x" + CurrentDrag.ShadowSize.Y);
			}
			HostMessage message = LastMessage;
			if (message != null && message.IsShown)
			{
				text.AppendLine("-- " + message);
			}
			if (PendingResultRequest != null)
			{
				text.AppendLine("-- waiting for a result of " + PendingResultRequest.Intent);
			}
			return text.ToString();
		}

		private static void DescribeTree(StringBuilder text, View view, int depth)
		{
			if (view == null)
			{
				return;
			}
			text.Append(' ', depth * 2).AppendLine(view.Describe());
			if (view is ViewGroup group && view.Visibility != ViewStates.Gone)
			{
				for (int index = 0; index < group.ChildCount; index++)
				{
					DescribeTree(text, group.GetChildAt(index), depth + 1);
				}
			}
		}
	}

	// A toast or snackbar as the host shows it.
	public sealed class HostMessage
	{
		internal HostMessage(string kind, string text, string actionText, Action action)
		{
			Kind = kind;
			Text = text;
			ActionText = actionText;
			Action = action;
		}

		public string Kind { get; }

		public string Text { get; }

		public string ActionText { get; internal set; }

		public Action Action { get; internal set; }

		public bool IsShown { get; internal set; } = true;

		// The activity on screen when it appeared (a snackbar goes away with it; a toast outlives it).
		public Activity Activity { get; internal set; }

		public override string ToString()
		{
			return Kind + ": " + Text + (ActionText == null ? string.Empty : " [" + ActionText + "]");
		}
	}
}

namespace Android.Views
{
	// A view that shows a menu of its own (support Toolbar, NavigationView, BottomNavigationView), so the host can pick its items.
	public interface IMenuHolder
	{
		IMenu HeldMenu { get; }

		bool PerformMenuItemClick(IMenuItem item);
	}
}
