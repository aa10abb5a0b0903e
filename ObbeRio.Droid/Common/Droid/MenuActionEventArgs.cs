using System;
using Android.Views;

namespace ObbeRio.Common.Droid
{
    /// <summary>
    /// Carries the menu item and whether its action view is expanding (true) or collapsing (false).
    /// </summary>
    public class MenuActionEventArgs : EventArgs
    {
        public IMenuItem Item { get; set; }

        public bool IsExpanding { get; set; }
    }
}
