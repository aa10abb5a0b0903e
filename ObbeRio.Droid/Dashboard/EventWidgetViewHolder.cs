/*
 * A card holder for event widgets, whose constructor only passes the card view on to
 * WidgetViewHolder.
 */
using Android.Graphics;
using Android.Support.V4.Graphics.Drawable;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using ObbeRio.ViewModel.Dashboards;
using Color = Android.Graphics.Color;

namespace ObbeRio.Droid.Dashboard
{
    public class EventWidgetViewHolder : WidgetViewHolder
    {
        private Model.EventWidget EventWidget;
        
        public EventWidgetViewHolder(CardView view) : base(view) { }
    }
}
