/*
 * Binds one event row in a group's nested list, showing the event name, and opens a popup menu on
 * tap. Running the event asks for confirmation first, then calls the view model. Creating a widget
 * raises CreateNewWidget with the row's event. Errors that the view model reports show as
 * snackbars on the row.
 */
using System;

using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Support.V7.App;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;

using ObbeRio.Model.Events;
using ObbeRio.ViewModel.Events;

using PopupMenu = Android.Support.V7.Widget.PopupMenu;

namespace ObbeRio.Droid.EventList
{
	public class EventViewHolder : RecyclerView.ViewHolder
	{

		public event EventHandler<HsEvent> CreateNewWidget;

		private EventViewModel ViewModel;

		private TextView TextName;
		private View Layout;

		public EventViewHolder(View itemView) : base(itemView)
		{
			TextName = itemView.FindViewById<TextView>(Resource.Id.tv_event_name);
			Layout = itemView.FindViewById(Resource.Id.layout);
			Layout.Click += this.OnClick;
		}

		public void SetViewModel(EventViewModel viewModel)
		{
			this.ViewModel = viewModel;
			this.ViewModel.Error += (s, message) => Layout.Post(() => { Snackbar.Make(Layout, message, Snackbar.LengthLong).Show(); });
			Layout.Post(() => { TextName.Text = this.ViewModel.NameText; });
		}

		private void OnClick(object sender, EventArgs args)
		{
			// A tap before any bind has no event to act on, so it is ignored.
			if (this.ViewModel == null) {	return;	}

			PopupMenu popup = new PopupMenu(Layout.Context, Layout);
			popup.MenuInflater.Inflate(Resource.Menu.EventPopupMenu, popup.Menu);
			popup.MenuItemClick += (o, popupArgs) => {
				switch(popupArgs.Item.ItemId)
				{
					case Resource.Id.option_run_event:
						AlertDialog.Builder builder = new AlertDialog.Builder(Layout.Context);
						Layout.Post(()=>{
							builder.SetTitle("Run this event?")
							       .SetMessage(this.ViewModel.NameText)
								   .SetPositiveButton("RUN", (s, e) => { this.ViewModel.RunEvent(); })
								   .SetNegativeButton("CANCEL", (s, e) => { })
								   .Show();
						});
						break;
					case Resource.Id.option_create_widget:
						CreateNewWidget?.Invoke(this, this.ViewModel.Event);
						break;
					default:
						break;
				}
			};
			// The popup is shown through a post to the row layout, after its click handler is
			// attached.
			Layout.Post(popup.Show);

		}

	}
}
