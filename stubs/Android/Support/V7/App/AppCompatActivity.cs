// Stands in for the support library's AppCompatActivity and ActionBar: a FragmentActivity whose action bar is a
// Toolbar from its layout (SetSupportActionBar): the title and the up button show there, and the up button (unless the app
// set the toolbar's NavigationClick) selects the activity's home item.
using System.Linq;
using Android.App;
using Android.Views;
using Android.Support.V4.App;

namespace Android.Support.V7.App
{
	using Toolbar = Android.Support.V7.Widget.Toolbar;

	public class AppCompatActivity : FragmentActivity
	{
		private ActionBar supportActionBar;

		public AppCompatActivity()
		{
		}

		public virtual ActionBar SupportActionBar => supportActionBar;

		public virtual void SetSupportActionBar(Toolbar toolbar)
		{
			if (supportActionBar != null)
			{
				supportActionBar.Toolbar.ActionBarActivity = null;
			}
			supportActionBar = toolbar == null ? null : new ActionBar(toolbar);
			if (toolbar != null)
			{
				toolbar.ActionBarActivity = this;
				toolbar.Title = toolbar.Title ?? Title ?? ResourceCatalog.ResolveText(Declaration?.Label);
			}
		}

		// Home without an up button on the action bar is the navigation button of a toolbar on the screen.
		public override bool PerformOptionsItemSelected(IMenuItem item)
		{
			// The up button is the action bar toolbar's navigation button: a NavigationClick the app set replaces the home item.
			if (item.ItemId == Android.Resource.Id.Home && supportActionBar?.HomeAsUp == true && supportActionBar.Toolbar.HasNavigationClickHandlers)
			{
				return supportActionBar.Toolbar.PerformNavigationClick();
			}
			if (item.ItemId == Android.Resource.Id.Home && supportActionBar?.HomeAsUp != true)
			{
				Toolbar toolbar = AndroidHost.AllViews(ContentView).OfType<Toolbar>()
					.FirstOrDefault(view => view.IsShown && view.ActionBarActivity == null && view.NavigationIconResource != 0 && view.HasNavigationClickHandlers);
				if (toolbar != null)
				{
					return toolbar.PerformNavigationClick();
				}
			}
			return base.PerformOptionsItemSelected(item);
		}
	}

	public class ActionBar : Java.Lang.Object
	{
		internal ActionBar(Toolbar toolbar)
		{
			Toolbar = toolbar;
		}

		internal Toolbar Toolbar { get; }

		internal bool HomeAsUp => Toolbar.HasUpButton;

		public virtual string Title
		{
			get => Toolbar.Title;
			set => Toolbar.Title = value;
		}

		public virtual void SetDisplayHomeAsUpEnabled(bool showHomeAsUp)
		{
			Toolbar.HasUpButton = showHomeAsUp;
		}
	}
}
