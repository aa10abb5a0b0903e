// Stands in for the design library's TabLayout: a row of tabs (text and tag); the first tab added is selected, and
// selecting a tab (Tab.Select, or tapping its view) tells the listeners which tab was unselected, selected or reselected.
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace Android.Support.Design.Widget
{
	public class TabLayout : FrameLayout
	{
		private readonly List<Tab> tabs = new List<Tab>();
		private readonly List<IOnTabSelectedListener> listeners = new List<IOnTabSelectedListener>();
		private Tab selectedTab;

		public TabLayout(Context context) : base(context)
		{
		}

		public TabLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public virtual Tab NewTab()
		{
			return new Tab(this);
		}

		public virtual void AddTab(Tab tab)
		{
			// The tab's Parent is not checked here, while the design library throws for a tab that
			// belongs to another TabLayout.
			tab.Position = tabs.Count;
			tabs.Add(tab);
			// Each tab shows as a view with its text; tapping it selects the tab.
			TextView tabView = new TextView(Context) { Text = tab.Text };
			tabView.Click += (sender, args) => tab.Select();
			// The view gets the tab's text only once, while in the design library a later SetText
			// also changes what the tab's view shows.
			AddView(tabView);
			if (tabs.Count == 1)
			{
				tab.Select();
			}
		}

		public virtual Tab GetTabAt(int index)
		{
			return index >= 0 && index < tabs.Count ? tabs[index] : null;
		}

		public virtual void RemoveAllTabs()
		{
			foreach (Tab tab in tabs)
			{
				tab.Parent = null;
				tab.Position = -1;
			}
			tabs.Clear();
			RemoveAllViews();
			selectedTab = null;
		}

		public virtual void AddOnTabSelectedListener(IOnTabSelectedListener listener)
		{
			if (!listeners.Contains(listener))
			{
				listeners.Add(listener);
			}
		}

		public virtual void RemoveOnTabSelectedListener(IOnTabSelectedListener listener)
		{
			listeners.Remove(listener);
		}

		private void SelectTab(Tab tab)
		{
			AndroidHost.Dispatch(() =>
			{
				Tab previous = selectedTab;
				if (previous == tab)
				{
					listeners.ToList().ForEach(listener => listener.OnTabReselected(tab));
					return;
				}
				if (previous != null)
				{
					listeners.ToList().ForEach(listener => listener.OnTabUnselected(previous));
				}
				selectedTab = tab;
				listeners.ToList().ForEach(listener => listener.OnTabSelected(tab));
			});
		}

		protected override string DescribeState()
		{
			return "tabs: " + string.Join(", ", tabs.Select(tab => (tab == selectedTab ? "*" : string.Empty) + "\"" + tab.Text + "\""));
		}

		public interface IOnTabSelectedListener : IJavaObject
		{
			void OnTabReselected(Tab tab);

			void OnTabSelected(Tab tab);

			void OnTabUnselected(Tab tab);
		}

		public sealed class Tab : Java.Lang.Object
		{
			internal Tab(TabLayout parent)
			{
				Parent = parent;
			}

			internal TabLayout Parent { get; set; }

			public Java.Lang.Object Tag { get; private set; }

			public string Text { get; private set; }

			public int Position { get; internal set; } = -1;

			public Tab SetTag(Java.Lang.Object tag)
			{
				Tag = tag;
				return this;
			}

			public Tab SetText(string text)
			{
				Text = text;
				return this;
			}

			public void Select()
			{
				if (Parent == null)
				{
					throw new System.ArgumentException("Tab not attached to a TabLayout");
				}
				Parent.SelectTab(this);
			}
		}
	}
}
