/*
 * Two RecyclerView layout managers, one grid and one linear, that behave like their base classes
 * except that both report no support for predictive item animations. Their constructors only pass
 * their arguments on to the base.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using ObbeRio.ViewModel.Devices;

namespace ObbeRio.Droid.Util
{
    public class NpaGridLayoutManager : GridLayoutManager
    {
        public NpaGridLayoutManager(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }

        public NpaGridLayoutManager(Context context, int spanCount) : base(context, spanCount) { }

        public NpaGridLayoutManager(Context context, int spanCount, int orientation, bool reverseLayout) : base(context, spanCount, orientation, reverseLayout) { }

        #region Overrides

        /// <summary>
        /// Returning false tells RecyclerView to skip the pre-layout pass used for predictive
        /// animations. Item changes are then animated without knowing where items outside the
        /// screen will end up.
        /// </summary>
        public override bool SupportsPredictiveItemAnimations() => false;

        #endregion
    }

    public class NpaLinearLayoutManager : LinearLayoutManager
    {
        public NpaLinearLayoutManager(Context context) : base(context) { }

        public NpaLinearLayoutManager(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }

        public NpaLinearLayoutManager(Context context, int orientation, bool reverseLayout) : base(context, orientation, reverseLayout) { }

        #region Overrides

        /// <summary>
        /// Same override as in the grid manager, for lists laid out in a single row or column.
        /// </summary>
        public override bool SupportsPredictiveItemAnimations() => false;

        #endregion
    }
}
