// Stands in for Android.App.Dialog: a window over the activity; Show (on the UI thread) makes it the host's current dialog.
// AlertDialog (support library) fills in title, message, items and buttons through the virtual members.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;

namespace Android.App
{
	public class Dialog : Java.Lang.Object, IDialogInterface
	{
		public Dialog(Context context)
		{
			Context = context;
		}

		public Context Context { get; }

		public bool IsShowing { get; private set; }

		public virtual string Title { get; set; }

		public virtual string Message { get; set; }

		public View ContentView { get; private set; }

		// Whoever created the dialog (e.g. its DialogFragment), for the host's screen dump.
		public object Owner { get; set; }

		public event EventHandler DismissEvent;

		public event EventHandler CancelEvent;

		// Button texts by DialogButtonType (Positive -1, Negative -2, Neutral -3).
		public virtual IDictionary<DialogButtonType, string> Buttons { get; } = new Dictionary<DialogButtonType, string>();

		// Texts of a list dialog's items.
		public virtual IList<string> Items { get; } = new List<string>();

		public virtual void SetTitle(string title)
		{
			Title = title;
		}

		public virtual void SetContentView(View view)
		{
			ContentView = view;
		}

		public virtual void SetContentView(int layoutResID)
		{
			SetContentView(LayoutInflater.From(Context).Inflate(layoutResID, null));
		}

		public virtual View FindViewById(int id)
		{
			return ContentView?.FindViewById(id);
		}

		public T FindViewById<T>(int id) where T : View
		{
			return View.CastFound<T>(FindViewById(id), id);
		}

		public virtual void Show()
		{
			// as on a phone, a window is shown from the UI thread only
			if (!AndroidHost.IsUiThread)
			{
				throw new InvalidOperationException("Only the UI thread may show a dialog");
			}
			if (IsShowing)
			{
				return;
			}
			IsShowing = true;
			OnStart();
			AndroidHost.ShowDialog(this);
		}

		public virtual void Dismiss()
		{
			if (!IsShowing)
			{
				return;
			}
			IsShowing = false;
			AndroidHost.DismissDialog(this);
			// as on a phone, the listeners hear of it from the queue
			AndroidHost.Post(() => DismissEvent?.Invoke(this, EventArgs.Empty));
		}

		public virtual void Cancel()
		{
			if (!IsShowing)
			{
				return;
			}
			AndroidHost.Post(() => CancelEvent?.Invoke(this, EventArgs.Empty));
			Dismiss();
		}

		protected virtual void OnStart()
		{
		}

		// A press on a button: AlertDialog runs the button's handler, then the dialog is dismissed.
		public virtual bool PerformButtonClick(DialogButtonType which)
		{
			return false;
		}

		// A tap on an item of a list dialog.
		public virtual bool PerformItemClick(int position)
		{
			return false;
		}
	}
}
