// Stands in for Android's menus: IMenu/IMenuItem, the menu implementation (as the framework's MenuBuilder), and
// MenuInflater reading Resources/menu/<name>.xml.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Runtime;

namespace Android.Views
{
	public interface IMenu : IJavaObject
	{
		IMenuItem Add(string title);

		IMenuItem Add(int groupId, int itemId, int order, string title);

		IMenuItem FindItem(int id);

		IMenuItem GetItem(int index);

		int Size();

		void Clear();

		bool HasVisibleItems { get; }
	}

	public interface IMenuItem : IJavaObject
	{
		int ItemId { get; }

		string Title { get; }

		bool IsVisible { get; }

		bool IsEnabled { get; }

		bool IsChecked { get; }

		bool IsCheckable { get; }

		View ActionView { get; }

		bool IsActionViewExpanded { get; }

		bool HasSubMenu { get; }

		IMenu SubMenu { get; }

		IMenuItem SetVisible(bool visible);

		IMenuItem SetTitle(string title);

		IMenuItem SetChecked(bool @checked);

		IMenuItem SetCheckable(bool checkable);

		IMenuItem SetEnabled(bool enabled);

		bool ExpandActionView();

		bool CollapseActionView();
	}

	// An action view that hears its item expand and collapse (the support SearchView).
	public interface ICollapsibleActionView : IJavaObject
	{
		void OnActionViewExpanded();

		void OnActionViewCollapsed();
	}

	public class MenuBuilder : Java.Lang.Object, IMenu
	{
		private readonly List<MenuItemImpl> items = new List<MenuItemImpl>();

		public IReadOnlyList<MenuItemImpl> Items => items;

		public IMenuItem Add(string title)
		{
			return Add(0, 0, 0, title);
		}

		public IMenuItem Add(int groupId, int itemId, int order, string title)
		{
			MenuItemImpl item = new MenuItemImpl(this, groupId, itemId, order, title);
			int position = items.FindLastIndex(existing => existing.Order <= order) + 1;
			items.Insert(position, item);
			return item;
		}

		// Finds an item by id, in sub-menus too.
		public IMenuItem FindItem(int id)
		{
			foreach (MenuItemImpl item in items)
			{
				if (item.ItemId == id)
				{
					return item;
				}
				IMenuItem inner = item.SubMenu?.FindItem(id);
				if (inner != null)
				{
					return inner;
				}
			}
			return null;
		}

		public IMenuItem GetItem(int index)
		{
			return items[index];
		}

		public int Size()
		{
			return items.Count;
		}

		public void Clear()
		{
			items.Clear();
		}

		public bool HasVisibleItems => items.Any(item => item.IsVisible);

		// A single-choice group: checking one item unchecks the others of its group.
		internal void OnItemChecked(MenuItemImpl checkedItem)
		{
			if (checkedItem.GroupId == 0 || !checkedItem.IsExclusive)
			{
				return;
			}
			foreach (MenuItemImpl item in items.Where(item => item != checkedItem && item.GroupId == checkedItem.GroupId))
			{
				item.IsChecked = false;
			}
		}

		public override string ToString()
		{
			return string.Join(", ", items.Where(item => item.IsVisible).Select(item => item.ToString()));
		}
	}

	public class MenuItemImpl : Java.Lang.Object, IMenuItem
	{
		internal MenuItemImpl(MenuBuilder menu, int groupId, int itemId, int order, string title)
		{
			Menu = menu;
			GroupId = groupId;
			ItemId = itemId;
			Order = order;
			Title = title;
		}

		public MenuBuilder Menu { get; }

		public int ItemId { get; }

		public int GroupId { get; }

		public int Order { get; }

		public string Title { get; set; }

		public bool IsVisible { get; set; } = true;

		public bool IsEnabled { get; set; } = true;

		public bool IsChecked { get; set; }

		public bool IsCheckable { get; set; }

		internal bool IsExclusive { get; set; }

		public int IconResourceId { get; set; }

		public string ShowAsAction { get; set; }

		public View ActionView { get; set; }

		public bool IsActionViewExpanded { get; private set; }

		public bool HasSubMenu => SubMenu != null;

		public IMenu SubMenu { get; internal set; }

		// Receives expand (true) and collapse (false) of the action view; returning false vetoes it.
		public Func<bool, bool> ActionExpandHandler { get; set; }

		public IMenuItem SetVisible(bool visible)
		{
			IsVisible = visible;
			return this;
		}

		public IMenuItem SetTitle(string title)
		{
			Title = title;
			return this;
		}

		public IMenuItem SetChecked(bool @checked)
		{
			IsChecked = @checked;
			if (@checked)
			{
				Menu.OnItemChecked(this);
			}
			return this;
		}

		public IMenuItem SetCheckable(bool checkable)
		{
			IsCheckable = checkable;
			return this;
		}

		public IMenuItem SetEnabled(bool enabled)
		{
			IsEnabled = enabled;
			return this;
		}

		public bool ExpandActionView()
		{
			// This stub expands any item that has an action view, and ShowAsAction here is only
			// the unparsed XML string, whereas Android also requires the collapseActionView flag
			// in showAsAction.
			if (ActionView == null || IsActionViewExpanded)
			{
				return false;
			}
			if (ActionExpandHandler != null && !ActionExpandHandler(true))
			{
				return false;
			}
			IsActionViewExpanded = true;
			(ActionView as ICollapsibleActionView)?.OnActionViewExpanded();
			return true;
		}

		public bool CollapseActionView()
		{
			if (!IsActionViewExpanded)
			{
				return false;
			}
			if (ActionExpandHandler != null && !ActionExpandHandler(false))
			{
				return false;
			}
			IsActionViewExpanded = false;
			(ActionView as ICollapsibleActionView)?.OnActionViewCollapsed();
			return true;
		}

		public override string ToString()
		{
			string name = ResourceCatalog.IdName(ItemId);
			string text = (name != null ? "#" + name + " " : string.Empty) + "\"" + Title + "\"";
			if (!IsEnabled)
			{
				text += " [disabled]";
			}
			if (IsChecked)
			{
				text += " [checked]";
			}
			if (SubMenu != null)
			{
				text += " { " + SubMenu + " }";
			}
			return text;
		}
	}

	public class MenuInflater : Java.Lang.Object
	{
		private const string AndroidNamespace = "http://schemas.android.com/apk/res/android";
		private const string AppNamespace = "http://schemas.android.com/apk/res-auto";

		private readonly Context context;

		public MenuInflater(Context context)
		{
			this.context = context;
		}

		public virtual void Inflate(int menuRes, IMenu menu)
		{
			XElement root = XDocument.Load(ResourceCatalog.MenuPath(menuRes)).Root;
			AddItems(root, menu, 0, false);
		}

		private void AddItems(XElement parent, IMenu menu, int groupId, bool exclusive)
		{
			foreach (XElement element in parent.Elements())
			{
				if (element.Name.LocalName == "group")
				{
					int id = ResourceCatalog.ResolveReference(Attribute(element, "id"));
					string checkableBehavior = Attribute(element, "checkableBehavior");
					AddItems(element, menu, id, checkableBehavior == "single");
					ApplyGroupState(element, menu, id, checkableBehavior);
					continue;
				}
				if (element.Name.LocalName != "item")
				{
					continue;
				}
				int itemId = ResourceCatalog.ResolveReference(Attribute(element, "id"));
				int.TryParse(Attribute(element, "orderInCategory"), out int order);
				MenuItemImpl item = (MenuItemImpl)menu.Add(groupId, itemId, order, ResourceCatalog.ResolveText(Attribute(element, "title")));
				item.IsExclusive = exclusive;
				item.IsVisible = Attribute(element, "visible") != "false";
				item.IsEnabled = Attribute(element, "enabled") != "false";
				item.IsCheckable = Attribute(element, "checkable") == "true";
				item.IsChecked = Attribute(element, "checked") == "true";
				item.IconResourceId = ResourceCatalog.ResolveReference(Attribute(element, "icon"));
				item.ShowAsAction = Attribute(element, "showAsAction");
				// This stub honours only actionViewClass, whereas Android's MenuInflater also
				// builds action views from actionLayout and actionProviderClass.
				string actionViewClass = Attribute(element, "actionViewClass");
				if (actionViewClass != null)
				{
					item.ActionView = LayoutInflater.CreateViewOfClass(actionViewClass, context);
				}
				XElement subMenu = element.Element("menu");
				if (subMenu != null)
				{
					MenuBuilder inner = new MenuBuilder();
					AddItems(subMenu, inner, 0, false);
					item.SubMenu = inner;
				}
			}
		}

		private static void ApplyGroupState(XElement group, IMenu menu, int groupId, string checkableBehavior)
		{
			if (checkableBehavior == null || checkableBehavior == "none")
			{
				return;
			}
			foreach (XElement element in group.Elements("item"))
			{
				IMenuItem item = menu.FindItem(ResourceCatalog.ResolveReference(Attribute(element, "id")));
				item?.SetCheckable(true);
			}
		}

		private static string Attribute(XElement element, string name)
		{
			return (string)element.Attribute(XName.Get(name, AndroidNamespace)) ?? (string)element.Attribute(XName.Get(name, AppNamespace));
		}
	}
}
