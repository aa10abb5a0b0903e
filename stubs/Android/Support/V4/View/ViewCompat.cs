// Stands in for the support library's Android.Support.V4.View: PagerAdapter (pages of a pager), GravityCompat,
// MenuItemCompat (action view expand/collapse listener) and GestureDetectorCompat (the platform gesture detector).
using Android.Content;
using Android.Runtime;
using Android.Views;

namespace Android.Support.V4.View
{
	public abstract class PagerAdapter : Java.Lang.Object
	{
		public const int PositionUnchanged = -1;
		public const int PositionNone = -2;

		public abstract int Count { get; }

		public virtual int GetItemPosition(Java.Lang.Object @object)
		{
			return PositionUnchanged;
		}

		public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position)
		{
			return null;
		}

		// Tells the pager showing these pages to ask again (no pager view is used by the app, so none listens).
		public virtual void NotifyDataSetChanged()
		{
		}
	}

	public sealed class GravityCompat : Java.Lang.Object
	{
		public const int Start = 8388611;
	}

	public sealed class MenuItemCompat : Java.Lang.Object
	{
		// The listener hears the item's action view expand and collapse; returning false stops it.
		public static IMenuItem SetOnActionExpandListener(IMenuItem item, IOnActionExpandListener listener)
		{
			if (item is MenuItemImpl impl)
			{
				impl.ActionExpandHandler = listener == null ? null : (System.Func<bool, bool>)(expand => expand ? listener.OnMenuItemActionExpand(item) : listener.OnMenuItemActionCollapse(item));
			}
			return item;
		}

		public interface IOnActionExpandListener : IJavaObject
		{
			bool OnMenuItemActionExpand(IMenuItem item);

			bool OnMenuItemActionCollapse(IMenuItem item);
		}
	}

	public class GestureDetectorCompat : Java.Lang.Object
	{
		private readonly GestureDetector detector;

		public GestureDetectorCompat(Context context, GestureDetector.IOnGestureListener listener)
		{
			detector = new GestureDetector(context, listener);
		}

		public virtual bool OnTouchEvent(MotionEvent e)
		{
			return detector.OnTouchEvent(e);
		}
	}
}
