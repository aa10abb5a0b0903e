using Android.Content;
using Android.Views;
using Android.Widget;

namespace ObbeRio.Droid.Util
{
    /// <summary>
    /// A small bubble under a status icon showing a device's name and status text.
    /// </summary>
    public class TooltipWindow
    {
        private readonly Context Context;

        private PopupWindow Tooltip;

        public TooltipWindow(Context context)
        {
            Context = context;
        }

        public void ShowTooltip(View anchor, string text, string title)
        {
            var titleText = new TextView(Context) {Text = title};

            var statusText = new TextView(Context) {Text = text};

            var layout = new LinearLayout(Context) {Orientation = Orientation.Vertical};
            layout.AddView(titleText);
            layout.AddView(statusText);

            Tooltip = new PopupWindow(layout, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent, true);

            // Showing is posted until the anchor's queue runs. If DismissTooltip clears Tooltip
            // first, nothing is shown.
            anchor.Post(() => { Tooltip?.ShowAsDropDown(anchor); });
        }

        public void DismissTooltip()
        {
            if (Tooltip != null && Tooltip.IsShowing)
            {
                Tooltip.Dismiss();
            }

            // Cleared even when not showing, so a show still waiting in the queue is skipped.
            Tooltip = null;
        }
    }
}
