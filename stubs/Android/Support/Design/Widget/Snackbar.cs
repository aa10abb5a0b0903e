// Stands in for the design library's Snackbar: a short message at the bottom of the screen, shown as the host's
// current message; its action button (SetAction with text and a handler) can be pressed by the host
// (AndroidHost.PressMessageAction). It stays until dismissed or replaced by the next snackbar.
using System;
using Android.App;
using Android.Views;
using Android.Widget;

namespace Android.Support.Design.Widget
{
	public sealed class Snackbar : Java.Lang.Object
	{
		public const int LengthIndefinite = -2;
		public const int LengthShort = -1;
		public const int LengthLong = 0;

		private readonly View view;
		private HostMessage message;
		private string actionText;
		private Action<View> clickHandler;

		private Snackbar(View view, string text, int duration)
		{
			this.view = view;
			Text = text;
			Duration = duration;
		}

		public string Text { get; }

		public int Duration { get; }

		public int ActionTextColor { get; private set; }

		public bool IsShown => message != null && message.IsShown;

		public static Snackbar Make(View view, string text, int duration)
		{
			if (view == null)
			{
				throw new ArgumentException("No suitable parent found from the given view. Please provide a valid view.");
			}
			return new Snackbar(view, text, duration);
		}

		// An action shows only with a text and a handler.
		public Snackbar SetAction(string text, Action<View> clickHandler)
		{
			actionText = text;
			this.clickHandler = clickHandler;
			return this;
		}

		public Snackbar SetActionTextColor(int color)
		{
			ActionTextColor = color;
			return this;
		}

		public void Show()
		{
			bool hasAction = !string.IsNullOrEmpty(actionText) && clickHandler != null;
			Action<View> handler = clickHandler;
			Button actionView = hasAction ? new Button(view.Context) { Text = actionText } : null;
			message = AndroidHost.ShowMessage("snackbar", Text, hasAction ? actionText : null, hasAction ? () => handler(actionView) : (Action)null);
		}

		public void Dismiss()
		{
			if (message != null)
			{
				AndroidHost.DismissMessage(message);
			}
		}
	}
}
