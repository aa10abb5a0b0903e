/*
 * Drives the top-level list of event groups from a view model that this adapter creates itself.
 * Accordion clicks ask that view model to make one group the expanded group. UpdateList loads data
 * on demand, and LoadComplete, ItemChange and CreateNewWidget hand results up to the hosting
 * screen. The host makes the notify and navigation calls.
 */
using System;

using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;

using ObbeRio.Util;
using ObbeRio.Model.Events;
using ObbeRio.ViewModel.Events;

namespace ObbeRio.Droid.EventList
{
	public class EventGroupAdapter : RecyclerView.Adapter
	{

		private EventGroupDataAdapterViewModel ViewModel = new EventGroupDataAdapterViewModel();

		public override int ItemCount => ViewModel?.EventGroups.Count ?? 0;

		public event EventHandler<HsEvent> CreateNewWidget;

		public event EventHandler LoadComplete;

		public event EventHandler<int> ItemChange;

		public event EventHandler<string> Error;

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			View row = LayoutInflater.FromContext(parent.Context).Inflate(Resource.Layout.EventGroupRow, parent, false);
			EventGroupViewHolder holder = new EventGroupViewHolder(row);
			holder.CreateNewWidget += OnCreateNewWidget;
			holder.ExpandOrCollapseGroup += OnExpandOrCollapseGroup;
			return holder;
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			EventGroupViewHolder viewHolder = holder as EventGroupViewHolder;
			try{
				viewHolder?.SetEventGroup(ViewModel.EventGroups[position]);
			}catch(Exception e){
				HsLog.Log(this, $"Error while trying to bind view holder at position { position }");
				HsLog.Log(e);
			}
		}

		private void OnExpandOrCollapseGroup(object sender, int position)
		{
			// SetExpandedGroupPosition returns the previously expanded position. When that
			// differs, both rows are reported so the old row redraws collapsed and the new one
			// expanded; moving from 2 to 5 reports 2, then 5.
			int oldPos = ViewModel.SetExpandedGroupPosition(position);
			if (oldPos != position){
				ItemChange?.Invoke(this, oldPos);
			}
			ItemChange?.Invoke(this, position);
		}

		private void OnCreateNewWidget(object sender, HsEvent @event)
		{
			CreateNewWidget?.Invoke(sender, @event);
		}

		public void UpdateList()
		{
			ViewModel.EventDataRefreshed += OnEventDataRefreshed;
			ViewModel.LoadAsync();
		}

		private void OnEventDataRefreshed(object sender, EventArgs e)
		{
			// The handler removes itself on the first refresh, so each UpdateList call yields one
			// LoadComplete.
			ViewModel.EventDataRefreshed -= OnEventDataRefreshed;
			LoadComplete?.Invoke(this, EventArgs.Empty);
		}

	}
}
