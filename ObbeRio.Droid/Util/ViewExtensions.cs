using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace ObbeRio.Droid.Util
{
    /// <summary>
    /// Shorthands for changing a view's state. Each change is posted to the view's UI thread,
    /// so they can be called from background tasks too.
    /// </summary>
    public static class ViewExtensions
    {
        /// <summary>
        /// A null view is skipped and nothing is posted. The change runs later on the UI thread, so
        /// reading Visibility or Enabled right after the call can still return the old value.
        /// </summary>
        public static void Show(this View view)
        {
            view?.Post(() => view.Visibility = ViewStates.Visible);
        }

        public static void Hide(this View view)
        {
            view?.Post(() => view.Visibility = ViewStates.Invisible);
        }

        public static void Gone(this View view)
        {
            view?.Post(() => view.Visibility = ViewStates.Gone);
        }

        public static void Enable(this View view)
        {
            view?.Post(() => view.Enabled = true);
        }

        public static void Disable(this View view)
        {
            view?.Post(() => view.Enabled = false);
        }

        public static void Check(this CompoundButton button)
        {
            button?.Post(() => button.Checked = true);
        }

        public static void Uncheck(this CompoundButton button)
        {
            button?.Post(() => button.Checked = false);
        }

        /// <summary>
        /// The adapter is attached only when the posted action runs, not before this method
        /// returns.
        /// </summary>
        public static void PostSetAdapter(this RecyclerView recyclerView, RecyclerView.Adapter adapter)
        {
            recyclerView?.Post(() => recyclerView.SetAdapter(adapter));
        }
    }
}
