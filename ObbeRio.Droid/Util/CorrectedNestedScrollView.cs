using Android.Content;
using Android.Support.V4.Widget;
using Android.Util;
using Android.Views;

namespace ObbeRio.Droid.Util
{
    /// <summary>
    /// A NestedScrollView whose scrolling can be switched off (while a widget is dragged or resized),
    /// and which tells whether the user is scrolling it.
    /// </summary>
    public class CorrectedNestedScrollView : NestedScrollView
    {
        public bool CanScroll { get; set; } = true;

        public bool IsScrolling { get; set; }

        public CorrectedNestedScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>
        /// With CanScroll off, drags are never taken from the children.
        /// </summary>
        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            return CanScroll && base.OnInterceptTouchEvent(ev);
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            // With CanScroll off, touches that reach this view aren't consumed either.
            if (!CanScroll)
            {
                return false;
            }

            switch (e.Action)
            {
                case MotionEventActions.Move:
                    // Any move counts as scrolling until the finger lifts or the gesture is
                    // cancelled.
                    IsScrolling = true;
                    break;
                case MotionEventActions.Up:
                case MotionEventActions.Cancel:
                    IsScrolling = false;
                    break;
            }

            return base.OnTouchEvent(e);
        }
    }
}
