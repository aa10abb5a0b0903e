/*
 * Binds a device widget view model to a slim card. It posts the single-line status text and the
 * image visibility to the view, then asks the view model to load its status image. The image
 * arrives through the StatusImageLoad event and is drawn by the base class's SetImage using the
 * mutated border.
 */
using System;
using System.Threading.Tasks;

using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using ObbeRio.ViewModel.Dashboards;

namespace ObbeRio.Droid.Dashboard
{
	public class SlimDeviceWidgetViewHolder : SlimWidgetViewHolder
	{
		private DeviceWidgetViewModel ViewModel;
		
		public SlimDeviceWidgetViewHolder(CardView view) : base(view)
		{
		}

		public void SetViewModel(DeviceWidgetViewModel viewModel)
		{
			ViewModel = viewModel;
			WidgetId = ViewModel.WidgetId;
			
			// The handler reads the ViewModel field when the event fires, so it draws from the
			// view model this holder was most recently given.
			ViewModel.StatusImageLoad += OnStatusImageLoad;
			
			UpdateUi();
		}

		private async Task UpdateUi()
		{
			View.Post(() =>
			{
				// A null text hides the status line entirely instead of showing it empty.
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

                StatusImage.Visibility = ViewModel.IsStatusImageVisible ? ViewStates.Visible : ViewStates.Gone;
			});
			
			// This call is not awaited; the loaded image comes back through StatusImageLoad and
			// not through this method.
			ViewModel.GetStatusImageAsync();
		}

		private void OnStatusImageLoad(object sender, EventArgs args)
		{
			SetImage(ViewModel.StatusImage, StatusImage, MutatedBorder);
		}
	}
}
