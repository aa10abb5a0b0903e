// Stands in for the design library's BottomNavigationView and NavigationView: each holds a menu (InflateMenu or
// app:menu), the navigation view also its header views (InflateHeaderView or app:headerLayout); when the host picks
// an item (AndroidHost.SelectMenuItem) or the app sets SelectedItemId, NavigationItemSelected is raised and the item checked.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Support.Design.Widget
{
	public class BottomNavigationView : FrameLayout, IMenuHolder
	{
		private readonly MenuBuilder menu = new MenuBuilder();

		public BottomNavigationView(Context context) : base(context)
		{
		}

		public BottomNavigationView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public virtual IMenu Menu => menu;

		IMenu IMenuHolder.HeldMenu => menu;

		public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

		// The checked item; setting it selects that item as a tap would.
		public virtual int SelectedItemId
		{
			get => menu.Items.FirstOrDefault(item => item.IsChecked)?.ItemId ?? 0;
			set
			{
				IMenuItem item = menu.FindItem(value);
				if (item != null)
				{
					PerformMenuItemClick(item);
				}
			}
		}

		// The items are checkable, one at a time; the first is selected.
		public virtual void InflateMenu(int resId)
		{
			// Menus of any size are accepted here, while the design library throws when a bottom
			// navigation menu has more than five items.
			new MenuInflater(Context).Inflate(resId, menu);
			foreach (MenuItemImpl item in menu.Items)
			{
				item.SetCheckable(true);
			}
			if (menu.Size() > 0 && SelectedItemId == 0)
			{
				menu.GetItem(0).SetChecked(true);
			}
		}

		public bool PerformMenuItemClick(IMenuItem item)
		{
			AndroidHost.Dispatch(() =>
			{
				NavigationItemSelectedEventArgs args = new NavigationItemSelectedEventArgs(true, item);
				NavigationItemSelected?.Invoke(this, args);
				if (args.Handled)
				{
					foreach (MenuItemImpl other in menu.Items)
					{
						other.IsChecked = other.ItemId == item.ItemId;
					}
				}
			});
			return true;
		}

		protected internal override void OnInflate(IDictionary<string, string> attributes)
		{
			base.OnInflate(attributes);
			if (attributes.TryGetValue("app:menu", out string menuResource))
			{
				InflateMenu(ResourceCatalog.ResolveReference(menuResource));
			}
		}

		protected override string DescribeState()
		{
			return "menu: " + menu;
		}

		public class NavigationItemSelectedEventArgs : EventArgs
		{
			public NavigationItemSelectedEventArgs(bool handled, IMenuItem item)
			{
				Handled = handled;
				Item = item;
			}

			public bool Handled { get; set; }

			public IMenuItem Item { get; }
		}
	}

	public class NavigationView : FrameLayout, IMenuHolder
	{
		private readonly MenuBuilder menu = new MenuBuilder();
		private readonly List<View> headers = new List<View>();

		public NavigationView(Context context) : base(context)
		{
		}

		public NavigationView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public virtual IMenu Menu => menu;

		IMenu IMenuHolder.HeldMenu => menu;

		public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

		public virtual void InflateMenu(int resId)
		{
			new MenuInflater(Context).Inflate(resId, menu);
		}

		// The header is a child view, so its views are found and shown like the others.
		public virtual View InflateHeaderView(int res)
		{
			View header = LayoutInflater.From(Context).Inflate(res, this, false);
			headers.Add(header);
			AddView(header, headers.Count - 1);
			return header;
		}

		public virtual View GetHeaderView(int index)
		{
			return index >= 0 && index < headers.Count ? headers[index] : null;
		}

		public virtual void SetCheckedItem(int id)
		{
			IMenuItem item = menu.FindItem(id);
			if (item != null)
			{
				Check(item);
			}
		}

		public bool PerformMenuItemClick(IMenuItem item)
		{
			bool handled = false;
			AndroidHost.Dispatch(() =>
			{
				NavigationItemSelectedEventArgs args = new NavigationItemSelectedEventArgs(true, item);
				NavigationItemSelected?.Invoke(this, args);
				handled = NavigationItemSelected != null && args.Handled;
				if (handled && item.IsCheckable)
				{
					Check(item);
				}
			});
			return handled;
		}

		private void Check(IMenuItem item)
		{
			foreach (IMenuItem other in AllItems(menu).Where(other => other != item && other.IsChecked))
			{
				other.SetChecked(false);
			}
			item.SetChecked(true);
		}

		private static IEnumerable<IMenuItem> AllItems(IMenu menu)
		{
			for (int index = 0; index < menu.Size(); index++)
			{
				IMenuItem item = menu.GetItem(index);
				yield return item;
				if (item.HasSubMenu)
				{
					foreach (IMenuItem inner in AllItems(item.SubMenu))
					{
						yield return inner;
					}
				}
			}
		}

		protected internal override void OnInflate(IDictionary<string, string> attributes)
		{
			base.OnInflate(attributes);
			if (attributes.TryGetValue("app:headerLayout", out string header))
			{
				InflateHeaderView(ResourceCatalog.ResolveReference(header));
			}
			if (attributes.TryGetValue("app:menu", out string menuResource))
			{
				InflateMenu(ResourceCatalog.ResolveReference(menuResource));
			}
		}

		protected override string DescribeState()
		{
			return "menu: " + menu;
		}

		public class NavigationItemSelectedEventArgs : EventArgs
		{
			public NavigationItemSelectedEventArgs(bool handled, IMenuItem item)
			{
				Handled = handled;
				MenuItem = item;
			}

			public bool Handled { get; set; }

			public IMenuItem MenuItem { get; }
		}
	}
}
