// Stands in for the support library's DrawerLayout (a layout whose drawer opens and closes) and NestedScrollView
// (a scrolling container: it takes a moving finger from its children, as on a phone).
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Support.V4.Widget
{
	public class DrawerLayout : ViewGroup
	{
		private bool drawerOpen;

		public DrawerLayout(Context context) : base(context)
		{
		}

		public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public virtual void OpenDrawer(int gravity)
		{
			drawerOpen = true;
		}

		public virtual void CloseDrawers()
		{
			drawerOpen = false;
		}

		protected override string DescribeState()
		{
			return drawerOpen ? "[drawer open]" : null;
		}
	}

	public class NestedScrollView : FrameLayout
	{
		public NestedScrollView(Context context) : base(context)
		{
		}

		public NestedScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		// A finger moving over the children is a scroll: the scroll view takes the gesture.
		public override bool OnInterceptTouchEvent(MotionEvent ev)
		{
			return ev.Action == MotionEventActions.Move;
		}

		public override bool OnTouchEvent(MotionEvent e)
		{
			return true;
		}
	}
}
