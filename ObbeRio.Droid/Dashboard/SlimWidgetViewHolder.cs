/*
 * Base class for slim widget cards. It finds the border, status text and status image views and
 * prepares a mutated border background, so one card's stroke can change without affecting other
 * views that share the same drawable.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using ObbeRio.ViewModel.Dashboards;

namespace ObbeRio.Droid.Dashboard
{
    public abstract class SlimWidgetViewHolder : WidgetViewHolder
    {
        protected View Border;
        protected GradientDrawable MutatedBorder;
        protected int BorderWidth;
        protected ImageView StatusImage;
        protected TextView StatusText;

        public SlimWidgetViewHolder(CardView view) : base(view)
        {
            Border = view.FindViewById(Resource.Id.WidgetBorder);
            StatusText = view.FindViewById<TextView>(Resource.Id.StatusText);
            StatusImage = view.FindViewById<ImageView>(Resource.Id.StatusImage);
            // Mutate gives this view its own drawable state. The as-cast yields null if the
            // background is not a GradientDrawable, which is why the stroke call below uses the
            // null-conditional.
            MutatedBorder = Border.Background.Mutate() as GradientDrawable;
            // The border width is read in pixels from a dimension resource, and the stroke starts
            // out transparent.
            BorderWidth = View.Context.Resources.GetDimensionPixelSize(Resource.Dimension.HsDashZoneBorderWidth);
            MutatedBorder?.SetStroke(BorderWidth,Color.Transparent);
        }
    }
}
