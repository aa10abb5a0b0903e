// Stands in for the support library's FragmentManager, FragmentTransaction and FragmentActivity: an activity (or a
// fragment, for its child fragments) keeps the fragments added to it and brings them to its own lifecycle state;
// a transaction's Add/Replace/Remove run after Commit, on the UI thread, as on a phone.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Views;

namespace Android.Support.V4.App
{
	using View = Android.Views.View;

	public class FragmentManager : Java.Lang.Object
	{
		private readonly List<Fragment> added = new List<Fragment>();
		private readonly FragmentActivity activity;
		private readonly Fragment parent;
		private int activityState;

		internal FragmentManager(FragmentActivity activity)
		{
			this.activity = activity;
		}

		internal FragmentManager(Fragment parent)
		{
			this.parent = parent;
		}

		internal FragmentActivity Activity => activity ?? parent.Activity;

		// The state its fragments are brought to: the activity's, or the parent fragment's.
		internal int State => parent?.State ?? activityState;

		// The fragments added, in order (the host looks here for the page or dialog shown).
		public IList<Fragment> Fragments => added.ToList();

		public virtual FragmentTransaction BeginTransaction()
		{
			return new FragmentTransaction(this);
		}

		internal ViewGroup FindContainer(int id)
		{
			View root = parent != null ? parent.View : activity.ContentView;
			return root?.FindViewById(id) as ViewGroup;
		}

		internal void DispatchState(int state)
		{
			if (parent == null)
			{
				activityState = state;
			}
			foreach (Fragment fragment in added.ToList())
			{
				fragment.MoveToState(state);
			}
		}

		internal void AddFragment(Fragment fragment, int containerId, string tag)
		{
			if (added.Contains(fragment))
			{
				throw new InvalidOperationException("Fragment already added: " + fragment);
			}
			fragment.ContainerId = containerId;
			fragment.FragmentTag = tag;
			fragment.FragmentManager = this;
			fragment.IsAdded = true;
			added.Add(fragment);
			fragment.MoveToState(State);
		}

		internal void RemoveFragment(Fragment fragment)
		{
			if (!added.Remove(fragment))
			{
				return;
			}
			fragment.IsAdded = false;
			fragment.MoveToState(Fragment.Initializing);
			fragment.FragmentManager = null;
		}

		// Replace: every other fragment in the container leaves; the fragment stays if it is already there.
		internal void ReplaceFragment(Fragment fragment, int containerId)
		{
			foreach (Fragment old in added.Where(old => old.ContainerId == containerId && old != fragment).ToList())
			{
				RemoveFragment(old);
			}
			if (!added.Contains(fragment))
			{
				AddFragment(fragment, containerId, null);
			}
		}
	}

	public class FragmentTransaction : Java.Lang.Object
	{
		private readonly FragmentManager manager;
		private readonly List<Action> operations = new List<Action>();
		private bool committed;

		internal FragmentTransaction(FragmentManager manager)
		{
			this.manager = manager;
		}

		public virtual FragmentTransaction Add(int containerViewId, Fragment fragment)
		{
			operations.Add(() => manager.AddFragment(fragment, containerViewId, null));
			return this;
		}

		// A fragment without a container (a DialogFragment shows its own window).
		internal FragmentTransaction Add(Fragment fragment, string tag)
		{
			operations.Add(() => manager.AddFragment(fragment, 0, tag));
			return this;
		}

		public virtual FragmentTransaction Replace(int containerViewId, Fragment fragment)
		{
			operations.Add(() => manager.ReplaceFragment(fragment, containerViewId));
			return this;
		}

		public virtual FragmentTransaction Remove(Fragment fragment)
		{
			operations.Add(() => manager.RemoveFragment(fragment));
			return this;
		}

		// Runs the operations after the current UI work; nothing happens once the activity is gone.
		public virtual int Commit()
		{
			if (committed)
			{
				throw new InvalidOperationException("commit already called");
			}
			committed = true;
			AndroidHost.Post(() =>
			{
				if (manager.Activity == null || manager.Activity.IsDestroyed)
				{
					return;
				}
				foreach (Action operation in operations)
				{
					operation();
				}
			});
			return -1;
		}
	}

	public class FragmentActivity : Activity
	{
		private FragmentManager supportFragmentManager;

		public FragmentActivity()
		{
		}

		public virtual FragmentManager SupportFragmentManager => supportFragmentManager ?? (supportFragmentManager = new FragmentManager(this));

		// The fragments follow the activity: views made once it is created, then started, resumed, paused, stopped, destroyed.
		protected internal override void OnLifecycleChanged(ActivityLifecycle state)
		{
			base.OnLifecycleChanged(state);
			switch (state)
			{
				case ActivityLifecycle.Created:
				case ActivityLifecycle.Stopped:
					SupportFragmentManager.DispatchState(Fragment.ViewCreated);
					break;
				case ActivityLifecycle.Started:
				case ActivityLifecycle.Paused:
					SupportFragmentManager.DispatchState(Fragment.Started);
					break;
				case ActivityLifecycle.Resumed:
					SupportFragmentManager.DispatchState(Fragment.Resumed);
					break;
				case ActivityLifecycle.Destroyed:
					SupportFragmentManager.DispatchState(Fragment.Initializing);
					break;
			}
		}
	}
}
