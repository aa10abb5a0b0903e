/*
 * Binds one group row, showing the group's name. When the group is expanded, it builds a fresh
 * nested event adapter for it; otherwise it hides the nested list. Clicks on the accordion icon or
 * the row report the holder's position upward through ExpandOrCollapseGroup. Widget requests from
 * the nested adapter are forwarded through CreateNewWidget. View changes are posted to the row
 * layout so they run on its message queue.
 */
using System;

using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Support.Constraints;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;

using ObbeRio.Model.Events;
using ObbeRio.ViewModel.Events;

namespace ObbeRio.Droid.EventList
{
	public class EventGroupViewHolder : RecyclerView.ViewHolder
	{

		public event EventHandler<HsEvent> CreateNewWidget;
		public event EventHandler<int> ExpandOrCollapseGroup;

		private EventGroupViewModel ViewModel;

		private ImageView ImageAccordian;
		private RecyclerView EventsList;
		private TextView TextName;
		private View Layout;

		public EventGroupViewHolder(View itemView) : base (itemView)
		{
			ImageAccordian = itemView.FindViewById<ImageView>(Resource.Id.img_accordian);
			EventsList = itemView.FindViewById<RecyclerView>(Resource.Id.rv_events);
			TextName = itemView.FindViewById<TextView>(Resource.Id.tv_group_name);
			Layout = itemView.FindViewById<ConstraintLayout>(Resource.Id.layoutGroup);
			LinearLayoutManager layoutManager = new LinearLayoutManager(itemView.Context);
			EventsList.SetLayoutManager(layoutManager);
			EventsList.NestedScrollingEnabled = true;
			ImageAccordian.Click += OnExpandOrCollapseClick;
			this.Layout.Click += OnExpandOrCollapseClick;
		}

		public void SetEventGroup(EventGroupViewModel viewModel)
		{
			this.ViewModel = viewModel;

			Layout.Post(() => { TextName.Text = this.ViewModel.NameText; });

			if (ViewModel.IsExpanded){
				// A new adapter is made on every expanded bind, so the nested list follows the
				// group's current events.
				EventAdapter adapter = new EventAdapter(this.ViewModel.GetEventsAdapterViewModel());
				adapter.CreateNewWidget += OnCreateNewWidget;
				Layout.Post(() => {
					EventsList.SetAdapter(adapter);
					EventsList.Visibility = ViewStates.Visible;
					ImageAccordian.SetImageResource(Resource.Drawable.ic_accordian_expanded);
				});
			}else{
				Layout.Post(() => {
					EventsList.Visibility = ViewStates.Gone;
					ImageAccordian.SetImageResource(Resource.Drawable.ic_accordian_collapsed);
				});
			}
		}

		private void OnCreateNewWidget(object sender, HsEvent @event)
		{
			CreateNewWidget?.Invoke(sender, @event);
		}

		private void OnExpandOrCollapseClick(object sender, EventArgs args)
		{
			// The position is read at click time because recycling can move this holder to a
			// different row.
			ExpandOrCollapseGroup?.Invoke(this, this.AdapterPosition);
		}

	}
}
