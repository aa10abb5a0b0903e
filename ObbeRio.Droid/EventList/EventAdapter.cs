/*
 * Shows the events of one expanded group as rows in a nested list. Each row is inflated from the
 * event row layout and bound to the event view model at its position. A row's request to create a
 * widget is passed up unchanged through this adapter's CreateNewWidget event.
 */
using System;

using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;

using ObbeRio.ViewModel.Events;
using ObbeRio.Model.Events;

namespace ObbeRio.Droid.EventList
{
	public class EventAdapter : RecyclerView.Adapter
	{

		private EventDataAdapterViewModel ViewModel;

		public event EventHandler<HsEvent> CreateNewWidget;

		/// <summary>
		/// Gives zero when no view model was passed in, so the list stays empty.
		/// </summary>
		public override int ItemCount => ViewModel?.Events.Count ?? 0;


		public EventAdapter(EventDataAdapterViewModel viewModel){
			this.ViewModel = viewModel;
		}

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			View row = LayoutInflater.FromContext(parent.Context).Inflate(Resource.Layout.EventRow, parent, false);
			EventViewHolder holder = new EventViewHolder(row);
			holder.CreateNewWidget += OnCreateNewWidget;
			return holder;
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			EventViewHolder viewHolder = holder as EventViewHolder;
			viewHolder?.SetViewModel(ViewModel.Events[position]);
		}

		private void OnCreateNewWidget(object sender, HsEvent @event)
		{
			CreateNewWidget?.Invoke(sender, @event);
		}

	}
}
