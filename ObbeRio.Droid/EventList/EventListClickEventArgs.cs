/*
 * Carries what a click in the event list asked for: the action, group name, event id and row
 * position.
 */
using System;

namespace ObbeRio.Droid.EventList
{

	public class EventListClickEventArgs : EventArgs
	{

		public EEventListAction Action { get; set; }

		public string EventGroup { get; set; }

		public int EventId { get; set; }

		public int Position { get; set; }

		public enum EEventListAction
		{
			Accordion = 0,
			PlayEvent = 1,
			NewWidget = 2
		}

	}
}
