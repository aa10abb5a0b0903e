// Stands in for the support library's Android.Support.V4.App.Fragment: a part of an activity's screen with its own
// lifecycle. Its FragmentManager attaches it to a container view by id and moves it through OnCreate, OnCreateView,
// OnViewCreated, OnStart, OnResume and back down (OnPause, OnStop, OnDestroyView) with the activity or on removal.
using System;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;

namespace Android.Support.V4.App
{
	using View = Android.Views.View;

	public class Fragment : Java.Lang.Object
	{
		internal const int Initializing = 0;
		internal const int Created = 1;
		internal const int ViewCreated = 2;
		internal const int Started = 3;
		internal const int Resumed = 4;

		private FragmentManager childFragmentManager;

		public Fragment()
		{
		}

		internal int State { get; private set; }

		internal int ContainerId { get; set; }

		internal string FragmentTag { get; set; }

		public bool IsAdded { get; internal set; }

		public FragmentActivity Activity { get; private set; }

		public Context Context => Activity;

		public FragmentManager FragmentManager { get; internal set; }

		public FragmentManager ChildFragmentManager => childFragmentManager ?? (childFragmentManager = new FragmentManager(this));

		public LayoutInflater LayoutInflater => LayoutInflater.From(RequireActivity());

		public Resources Resources => RequireActivity().Resources;

		public View View { get; private set; }

		public Bundle Arguments { get; set; }

		// Added, with a view that is shown (as on a phone: not for a dialog fragment without a view of its own).
		public bool IsVisible => IsAdded && View != null && View.IsShown;

		private FragmentActivity RequireActivity()
		{
			return Activity ?? throw new InvalidOperationException("Fragment " + this + " not attached to an activity.");
		}

		public virtual void StartActivity(Intent intent)
		{
			AndroidHost.StartActivity(intent, RequireActivity(), -1, null);
		}

		// The result comes back to this fragment's OnActivityResult.
		public virtual void StartActivityForResult(Intent intent, int requestCode)
		{
			AndroidHost.StartActivity(intent, RequireActivity(), requestCode, (code, result, data) => OnActivityResult(code, (int)result, data));
		}

		public virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return null;
		}

		public virtual void OnViewCreated(View view, Bundle savedInstanceState)
		{
		}

		public virtual void OnStart()
		{
		}

		public virtual void OnResume()
		{
		}

		public virtual void OnPause()
		{
		}

		public virtual void OnStop()
		{
		}

		public virtual void OnDestroyView()
		{
		}

		public virtual bool OnOptionsItemSelected(IMenuItem item)
		{
			return false;
		}

		public virtual void OnActivityResult(int requestCode, int resultCode, Intent data)
		{
		}

		// Called before OnCreateView (a DialogFragment builds its dialog there) and after OnViewCreated.
		internal virtual void BeforeCreateView()
		{
		}

		internal virtual void AfterViewCreated()
		{
		}

		// Brings the fragment up or down to the state, one step at a time; child fragments follow (down: before it).
		internal void MoveToState(int target)
		{
			while (State < target)
			{
				switch (State)
				{
					case Initializing:
						Activity = FragmentManager.Activity;
						OnCreate(null);
						break;
					case Created:
						CreateView();
						break;
					case ViewCreated:
						OnStart();
						break;
					case Started:
						OnResume();
						break;
				}
				State++;
				childFragmentManager?.DispatchState(State);
			}
			while (State > target)
			{
				childFragmentManager?.DispatchState(State - 1);
				switch (State)
				{
					case Resumed:
						OnPause();
						break;
					case Started:
						OnStop();
						break;
					case ViewCreated:
						DestroyView();
						break;
					case Created:
						Activity = null;
						break;
				}
				State--;
			}
		}

		private void CreateView()
		{
			ViewGroup container = null;
			if (ContainerId != 0)
			{
				container = FragmentManager.FindContainer(ContainerId)
					?? throw new ArgumentException("No view found for id " + (ResourceCatalog.IdName(ContainerId) ?? ContainerId.ToString()) + " for fragment " + this);
			}
			BeforeCreateView();
			View = OnCreateView(LayoutInflater, container, null);
			if (View != null)
			{
				container?.AddView(View);
				OnViewCreated(View, null);
			}
			AfterViewCreated();
		}

		private void DestroyView()
		{
			OnDestroyView();
			View?.Parent?.RemoveView(View);
			View = null;
		}

		public override string ToString()
		{
			return GetType().Name;
		}
	}
}
