/*
 * Wraps each event from the given list in an EventViewModel, in input order, filling Events once
 * at construction.
 */
using System.Collections.Generic;

using Xamarin.Forms;

using ObbeRio.Model.Events;

namespace ObbeRio.ViewModel.Events {
	public class EventDataAdapterViewModel
	{
		public List<EventViewModel> Events { get; private set; } = new List<EventViewModel>();

		public EventDataAdapterViewModel(List<HsEvent> events)
		{
			foreach (HsEvent ev in events)
			    Events.Add(new EventViewModel(ev));
		}
	}
}
