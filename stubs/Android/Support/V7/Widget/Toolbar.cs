// Stands in for the support library's Toolbar (title, navigation button, its own menu with NavigationClick and
// MenuItemClick; an expanded action view is shown in it and its collapse button takes the navigation button's place),
// SearchView (query text field and its listeners), CardView and PopupMenu (shown as the host's current popup).
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Support.V7.Widget
{
	using AppCompatActivity = Android.Support.V7.App.AppCompatActivity;

	public class Toolbar : ViewGroup, IMenuHolder
	{
		private MenuBuilder menu;

		public Toolbar(Context context) : base(context)
		{
		}

		public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public virtual string Title { get; set; }

		// The navigation button's icon (0: no button).
		public int NavigationIconResource { get; private set; }

		// Set while the toolbar is an activity's support action bar.
		internal AppCompatActivity ActionBarActivity { get; set; }

		// The support action bar's up button is shown (SetDisplayHomeAsUpEnabled).
		internal bool HasUpButton { get; set; }

		public virtual IMenu Menu => menu ?? (menu = new MenuBuilder());

		public virtual bool HasExpandedActionView => menu != null && menu.Items.Any(item => item.IsActionViewExpanded);

		internal bool HasNavigationClickHandlers => NavigationClick != null;

		public event EventHandler<NavigationClickEventArgs> NavigationClick;

		public event EventHandler<MenuItemClickEventArgs> MenuItemClick;

		IMenu IMenuHolder.HeldMenu => menu;

		public virtual void SetNavigationIcon(int resId)
		{
			NavigationIconResource = resId;
		}

		public virtual void InflateMenu(int resId)
		{
			new MenuInflater(Context).Inflate(resId, Menu);
		}

		// A tap on the navigation button: the collapse button while an action view is expanded, else NavigationClick,
		// else (support action bar) the activity's home item.
		public virtual bool PerformNavigationClick()
		{
			bool handled = false;
			AndroidHost.Dispatch(() =>
			{
				if (HasExpandedActionView)
				{
					CollapseActionView();
					handled = true;
				}
				else if (NavigationClick != null)
				{
					NavigationClick(this, new NavigationClickEventArgs());
					handled = true;
				}
				else if (ActionBarActivity != null)
				{
					handled = ActionBarActivity.PerformOptionsItemSelected(new MenuBuilder().Add(0, Android.Resource.Id.Home, 0, "home"));
				}
			});
			return handled;
		}

		// A tap on one of its menu items: MenuItemClick, then a collapsible action view (search) expands.
		public bool PerformMenuItemClick(IMenuItem item)
		{
			bool handled = false;
			AndroidHost.Dispatch(() =>
			{
				if (MenuItemClick != null)
				{
					MenuItemClickEventArgs args = new MenuItemClickEventArgs(true, item);
					MenuItemClick(this, args);
					handled = args.Handled;
				}
				if (item.ActionView != null && ((item as MenuItemImpl)?.ShowAsAction ?? string.Empty).Contains("collapseActionView"))
				{
					handled |= item.ExpandActionView();
					if (item.IsActionViewExpanded && item.ActionView.Parent == null)
					{
						AddView(item.ActionView);
					}
				}
			});
			return handled;
		}

		public virtual void CollapseActionView()
		{
			if (menu == null)
			{
				return;
			}
			foreach (MenuItemImpl item in menu.Items.Where(item => item.IsActionViewExpanded).ToList())
			{
				item.CollapseActionView();
			}
		}

		protected internal override void OnInflate(System.Collections.Generic.IDictionary<string, string> attributes)
		{
			base.OnInflate(attributes);
			if (attributes.TryGetValue("app:title", out string title) || attributes.TryGetValue("android:title", out title))
			{
				Title = ResourceCatalog.ResolveText(title);
			}
			if (attributes.TryGetValue("app:navigationIcon", out string icon))
			{
				NavigationIconResource = ResourceCatalog.ResolveReference(icon);
			}
		}

		protected override string DescribeState()
		{
			string text = "\"" + Title + "\"";
			if (HasUpButton)
			{
				text += " [up]";
			}
			else if (HasExpandedActionView)
			{
				text += " [collapse]";
			}
			else if (NavigationIconResource != 0)
			{
				text += " [navigation]";
			}
			if (menu != null && menu.HasVisibleItems)
			{
				text += " menu: " + menu;
			}
			return text;
		}

		public class NavigationClickEventArgs : EventArgs
		{
		}

		public class MenuItemClickEventArgs : EventArgs
		{
			public MenuItemClickEventArgs(bool handled, IMenuItem item)
			{
				Handled = handled;
				Item = item;
			}

			public bool Handled { get; set; }

			public IMenuItem Item { get; }
		}
	}

	public class SearchView : LinearLayout, ICollapsibleActionView
	{
		private IOnQueryTextListener queryTextListener;
		private readonly SearchAutoComplete queryText;

		public SearchView(Context context) : base(context)
		{
			AddView(queryText = new SearchAutoComplete(context, this));
		}

		public SearchView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			AddView(queryText = new SearchAutoComplete(context, this));
		}

		public virtual string Query { get; private set; } = string.Empty;

		public virtual void SetOnQueryTextListener(IOnQueryTextListener listener)
		{
			queryTextListener = listener;
		}

		public virtual void SetOnCloseListener(IOnCloseListener listener)
		{
		}

		// The user types the query (submit false) or types it and presses search (submit true).
		public virtual void SetQuery(string query, bool submit)
		{
			AndroidHost.Dispatch(() =>
			{
				string text = query ?? string.Empty;
				if (text != Query)
				{
					Query = text;
					if (queryText.Text != text)
					{
						queryText.Text = text;
					}
					queryTextListener?.OnQueryTextChange(text);
				}
				if (submit && text.Length > 0)
				{
					queryTextListener?.OnQueryTextSubmit(text);
				}
			});
		}

		protected override string DescribeState()
		{
			return "query: \"" + Query + "\"";
		}

		public void OnActionViewExpanded()
		{
		}

		// Collapsing clears the query and takes the view out of the toolbar.
		public void OnActionViewCollapsed()
		{
			SetQuery(string.Empty, false);
			Parent?.RemoveView(this);
		}

		// The query field (search_src_text): typing in it changes the query.
		private class SearchAutoComplete : EditText
		{
			private readonly SearchView owner;

			public SearchAutoComplete(Context context, SearchView owner) : base(context)
			{
				this.owner = owner;
				Id = ResourceCatalog.GetId("Id", "search_src_text");
			}

			protected override void OnTextChanged(Java.Lang.ICharSequence text, int start, int lengthBefore, int lengthAfter)
			{
				owner?.SetQuery(text.ToString(), false);
			}
		}

		public interface IOnQueryTextListener : IJavaObject
		{
			bool OnQueryTextChange(string newText);

			bool OnQueryTextSubmit(string query);
		}

		public interface IOnCloseListener : IJavaObject
		{
			bool OnClose();
		}
	}

	public class CardView : FrameLayout
	{
		public CardView(Context context) : base(context)
		{
		}

		public CardView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
	}

	public class PopupMenu : Java.Lang.Object
	{
		private readonly Context context;
		private readonly View anchor;
		private readonly MenuBuilder menu = new MenuBuilder();

		public PopupMenu(Context context, View anchor)
		{
			this.context = context;
			this.anchor = anchor;
		}

		// The support action bar's up button is shown (SetDisplayHomeAsUpEnabled).
		internal bool HasUpButton { get; set; }

		public virtual IMenu Menu => menu;

		public virtual MenuInflater MenuInflater => new MenuInflater(context);

		public event EventHandler<MenuItemClickEventArgs> MenuItemClick;

		public event EventHandler<DismissEventArgs> DismissEvent;

		// Becomes the host's current popup; picking an item raises MenuItemClick, closing it DismissEvent.
		public virtual void Show()
		{
			AndroidHost.ShowPopupMenu(this, anchor, menu, item =>
			{
				MenuItemClickEventArgs args = new MenuItemClickEventArgs(true, item);
				MenuItemClick?.Invoke(this, args);
				return args.Handled;
			}, () => DismissEvent?.Invoke(this, new DismissEventArgs()));
		}

		public virtual void Dismiss()
		{
			AndroidHost.DismissPopupMenu(this);
		}

		public class MenuItemClickEventArgs : EventArgs
		{
			public MenuItemClickEventArgs(bool handled, IMenuItem item)
			{
				Handled = handled;
				Item = item;
			}

			public bool Handled { get; set; }

			public IMenuItem Item { get; }
		}

		public class DismissEventArgs : EventArgs
		{
		}
	}
}
