/*
 * Binds an event widget view model to a slim card. A fixed logo image and the name text are shown
 * or hidden according to the view model's visibility flags. Each change is posted to the card's
 * queue, so the changes apply on the UI thread in the order they are posted.
 */
using Android.Graphics.Drawables;
using Android.Support.V7.Widget;
using Android.Views;
using ObbeRio.ViewModel.Dashboards;
using Color = Android.Graphics.Color;

namespace ObbeRio.Droid.Dashboard
{
    public class SlimEventWidgetViewHolder : SlimWidgetViewHolder
    {
        private EventWidgetViewModel ViewModel;
        
        public SlimEventWidgetViewHolder(CardView view) : base(view) {}

        public void SetViewModel(EventWidgetViewModel viewModel)
        {
            ViewModel = viewModel;
            WidgetId = ViewModel.WidgetId;

            if (ViewModel.IsImageVisible)
            {
                // The visible case sets the fixed logo and a 1-pixel transparent stroke on the
                // border. The cast expects a GradientDrawable background; the null-conditional
                // only covers a missing background.
                View.Post(() => { 
                    StatusImage.Visibility = ViewStates.Visible;
                    StatusImage.SetImageResource(Resource.Drawable.BravoBexLogo);
                    ((GradientDrawable) Border.Background)?.SetStroke(1, Color.Transparent);
                });
            }
            else
            {
                View.Post(() => { StatusImage.Visibility = ViewStates.Gone; });
            }

            if (ViewModel.IsNameVisible)
            {
                View.Post(() =>
                {
                    // The text is set inside the posted action, so it reads NameText when the
                    // action runs, not when SetViewModel is called.
                    StatusText.Text = ViewModel.NameText;
                    StatusText.Visibility = ViewStates.Visible;
                });
            }
            else
            {
                View.Post(() => { StatusText.Visibility = ViewStates.Gone; });
            }
        }
    }
}
