using System;
using Android.Support.V4.View;
using Android.Views;

namespace ObbeRio.Common.Droid
{
    /// <summary>
    /// Hands the expanding and collapsing of a menu action view (e.g. a search action) to a callback.
    /// </summary>
    public class MenuActionExpandListener : Java.Lang.Object, MenuItemCompat.IOnActionExpandListener
    {
        private readonly Action<MenuActionEventArgs> Callback;

        public MenuActionExpandListener(Action<MenuActionEventArgs> callback)
        {
            Callback = callback;
        }

        /// <summary>
        /// Returning true lets the expansion go ahead after the callback is told.
        /// </summary>
        public bool OnMenuItemActionExpand(IMenuItem item)
        {
            Callback?.Invoke(new MenuActionEventArgs {Item = item, IsExpanding = true});
            return true;
        }

        /// <summary>
        /// Returning true lets the collapse go ahead. A null callback is skipped.
        /// </summary>
        public bool OnMenuItemActionCollapse(IMenuItem item)
        {
            Callback?.Invoke(new MenuActionEventArgs {Item = item, IsExpanding = false});
            return true;
        }
    }
}
