/*
 * Binds a thermostat widget view model to a slim card in the same way as the slim device holder.
 * The status text and image visibility are posted to the view first. Then GetModeImageAsync is
 * called, and its result comes back through the StatusImageLoad event. The handler draws
 * ViewModel.StatusImage with the mutated border.
 */
using System;
using System.Threading.Tasks;
using System.Timers;

using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using ObbeRio.Droid.Util;
using ObbeRio.Model;
using ObbeRio.ViewModel.Dashboards;
using Timer = System.Timers.Timer;

namespace ObbeRio.Droid.Dashboard
{
    public class SlimThermostatWidgetViewHolder : SlimWidgetViewHolder
    {
        private ThermostatWidgetViewModel ViewModel;
        
        public SlimThermostatWidgetViewHolder(CardView view) : base(view)
        {
        }

        public void SetViewModel(ThermostatWidgetViewModel viewModel)
        {
            ViewModel = viewModel;
            WidgetId = ViewModel.WidgetId;
            // Each call to SetViewModel adds the handler to the view model's StatusImageLoad
            // event.
            ViewModel.StatusImageLoad += OnStatusImageLoad;
            
            UpdateUi();
        }

        private async Task UpdateUi()
        {
            View.Post(() =>
            {
                // A null single-line text hides the status text; any other value, including an
                // empty string, shows it.
                var text = ViewModel.GetSingleLineText();
                if (text == null)
                {
                    StatusText.Visibility = ViewStates.Gone;
                }
                else
                {
                    StatusText.Visibility = ViewStates.Visible;
                    StatusText.Text = text;
                }

                // The image view's visibility is set here, but the image itself is drawn only
                // later, when the load event fires.
                StatusImage.Visibility = ViewModel.IsStatusImageVisible ? ViewStates.Visible : ViewStates.Gone;
            });
            
            // This call is not awaited, so UpdateUi finishes before the mode image has loaded.
            ViewModel.GetModeImageAsync();
        }

        private void OnStatusImageLoad(object sender, EventArgs args)
        {
            SetImage(ViewModel.StatusImage, StatusImage, MutatedBorder);
        }
    }
}
