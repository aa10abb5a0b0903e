// Stands in for Android.App.Activity: one screen, created from an intent by the host (AndroidHost) and taken
// through its lifecycle; keeps its content view tree and options menu.
using System;
using System.Reflection;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
	public enum ActivityLifecycle
	{
		Initialized,
		Created,
		Started,
		Resumed,
		Paused,
		Stopped,
		Destroyed
	}

	public class Activity : ContextThemeWrapper
	{
		private static readonly IWindowManager windowManager = new WindowManager();
		private MenuBuilder optionsMenu;

		public Activity()
		{
		}

		public virtual Intent Intent { get; set; }

		public Application Application => AndroidHost.Application;

		// Stand-in extras the host reads: the lifecycle state, the root of the content view, whether Finish was called.
		public ActivityLifecycle Lifecycle { get; private set; }

		public View ContentView { get; private set; }

		public bool IsFinishing { get; internal set; }

		public bool IsDestroyed => Lifecycle == ActivityLifecycle.Destroyed;

		public virtual string Title { get; set; }

		internal ActivityAttribute Declaration => GetType().GetCustomAttribute<ActivityAttribute>();

		public virtual MenuInflater MenuInflater => new MenuInflater(this);

		public virtual LayoutInflater LayoutInflater => LayoutInflater.From(this);

		public virtual IWindowManager WindowManager => windowManager;

		// The options menu, built after the first resume (OnCreateOptionsMenu).
		public IMenu OptionsMenu => optionsMenu;

		public virtual void SetContentView(int layoutResID)
		{
			SetContentView(LayoutInflater.Inflate(layoutResID, null));
		}

		public virtual void SetContentView(View view)
		{
			ContentView = view;
		}

		public virtual View FindViewById(int id)
		{
			return ContentView?.FindViewById(id);
		}

		public T FindViewById<T>(int id) where T : View
		{
			return View.CastFound<T>(FindViewById(id), id);
		}

		public virtual void RunOnUiThread(Action action)
		{
			AndroidHost.RunOnUiThread(action);
		}

		public override void StartActivity(Intent intent)
		{
			AndroidHost.StartActivity(intent, this, -1, null);
		}

		public virtual void StartActivityForResult(Intent intent, int requestCode)
		{
			AndroidHost.StartActivity(intent, this, requestCode, (code, result, data) => OnActivityResult(code, result, data));
		}

		public virtual void Finish()
		{
			if (!IsFinishing)
			{
				IsFinishing = true;
				AndroidHost.FinishActivity(this);
			}
		}

		internal void CreateOptionsMenu()
		{
			if (IsDestroyed)
			{
				return;
			}
			MenuBuilder menu = new MenuBuilder();
			OnCreateOptionsMenu(menu);
			optionsMenu = menu;
		}

		// The host selects an options item: the activity first, then (support library) its fragments.
		public virtual bool PerformOptionsItemSelected(IMenuItem item)
		{
			bool handled = false;
			AndroidHost.Dispatch(() => handled = OnOptionsItemSelected(item));
			return handled;
		}

		internal void PerformLifecycle(ActivityLifecycle state, Bundle savedInstanceState = null)
		{
			Lifecycle = state;
			switch (state)
			{
				case ActivityLifecycle.Created:
					OnCreate(savedInstanceState);
					break;
				case ActivityLifecycle.Started:
					OnStart();
					break;
				case ActivityLifecycle.Resumed:
					OnResume();
					break;
				case ActivityLifecycle.Paused:
					OnPause();
					break;
				case ActivityLifecycle.Stopped:
					OnStop();
					break;
			}
			OnLifecycleChanged(state);
		}

		internal void PerformNewIntent(Intent intent)
		{
			OnNewIntent(intent);
		}

		// Hook for the support library: runs after each lifecycle callback of the activity (fragments follow it).
		protected internal virtual void OnLifecycleChanged(ActivityLifecycle state)
		{
		}

		protected virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		protected virtual void OnStart()
		{
		}

		protected virtual void OnResume()
		{
		}

		protected virtual void OnPause()
		{
		}

		protected virtual void OnStop()
		{
		}

		protected virtual void OnNewIntent(Intent intent)
		{
		}

		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
		}

		public virtual void OnBackPressed()
		{
			Finish();
		}

		public virtual bool OnCreateOptionsMenu(IMenu menu)
		{
			return true;
		}

		// Up (the action bar's home item) goes to the [Activity(ParentActivity)] when the app does not handle it.
		public virtual bool OnOptionsItemSelected(IMenuItem item)
		{
			if (item.ItemId == Android.Resource.Id.Home && Declaration?.ParentActivity != null)
			{
				Intent up = new Intent(this, Declaration.ParentActivity);
				up.AddFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
				StartActivity(up);
				Finish();
				return true;
			}
			return false;
		}

		public override string ToString()
		{
			return GetType().Name;
		}
	}
}
