// Stands in for the support library's AppCompatDialog, AlertDialog (+ Builder) and AppCompatDialogFragment: an alert
// dialog keeps its title, message, custom view, list items and buttons; shown, it is the host's current dialog, and
// a pressed button or picked item runs its handler and dismisses the dialog, as on a phone.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Support.V4.App;

namespace Android.Support.V7.App
{
	using View = Android.Views.View;

	public class AppCompatDialog : Dialog
	{
		public AppCompatDialog(Context context) : base(context)
		{
		}
	}

	public class AlertDialog : AppCompatDialog
	{
		private readonly Dictionary<DialogButtonType, EventHandler<DialogClickEventArgs>> handlers = new Dictionary<DialogButtonType, EventHandler<DialogClickEventArgs>>();
		private IListAdapter adapter;
		private EventHandler<DialogClickEventArgs> itemHandler;

		protected AlertDialog(Context context) : base(context)
		{
		}

		// The texts of the list items (from the adapter, as it shows them now).
		public override IList<string> Items => adapter == null ? base.Items : Enumerable.Range(0, adapter.Count).Select(position => adapter.GetItem(position)?.ToString()).ToList();

		public override bool PerformButtonClick(DialogButtonType which)
		{
			if (!IsShowing || !Buttons.ContainsKey(which))
			{
				return false;
			}
			handlers[which]?.Invoke(this, new DialogClickEventArgs((int)which));
			Dismiss();
			return true;
		}

		public override bool PerformItemClick(int position)
		{
			if (!IsShowing || adapter == null || position < 0 || position >= adapter.Count)
			{
				return false;
			}
			itemHandler?.Invoke(this, new DialogClickEventArgs(position));
			Dismiss();
			return true;
		}

		public class Builder : Java.Lang.Object
		{
			private readonly Context context;
			private readonly List<(DialogButtonType which, string text, EventHandler<DialogClickEventArgs> handler)> buttons = new List<(DialogButtonType, string, EventHandler<DialogClickEventArgs>)>();
			private string title;
			private string message;
			private View view;
			private IListAdapter adapter;
			private EventHandler<DialogClickEventArgs> itemHandler;

			public Builder(Context context)
			{
				this.context = context;
			}

			public virtual Builder SetTitle(string title)
			{
				this.title = title;
				return this;
			}

			public virtual Builder SetMessage(string message)
			{
				this.message = message;
				return this;
			}

			public virtual Builder SetView(View view)
			{
				this.view = view;
				return this;
			}

			public virtual Builder SetAdapter(IListAdapter adapter, EventHandler<DialogClickEventArgs> handler)
			{
				this.adapter = adapter;
				itemHandler = handler;
				return this;
			}

			public virtual Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
			{
				return SetButton(DialogButtonType.Positive, text, handler);
			}

			public virtual Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
			{
				return SetButton(DialogButtonType.Negative, text, handler);
			}

			private Builder SetButton(DialogButtonType which, string text, EventHandler<DialogClickEventArgs> handler)
			{
				buttons.RemoveAll(button => button.which == which);
				buttons.Add((which, text, handler));
				return this;
			}

			public virtual AlertDialog Create()
			{
				AlertDialog dialog = new AlertDialog(context);
				dialog.SetTitle(title);
				dialog.Message = message;
				if (view != null)
				{
					// The custom view becomes the dialog's whole content view here, whereas the
					// library's AlertDialog places it in a panel of its own layout, among the
					// title, message and buttons.
					dialog.SetContentView(view);
				}
				dialog.adapter = adapter;
				dialog.itemHandler = itemHandler;
				foreach (var button in buttons)
				{
					dialog.Buttons[button.which] = button.text;
					dialog.handlers[button.which] = button.handler;
				}
				return dialog;
			}

			public virtual AlertDialog Show()
			{
				AlertDialog dialog = Create();
				dialog.Show();
				return dialog;
			}
		}
	}

	public class AppCompatDialogFragment : DialogFragment
	{
		public AppCompatDialogFragment()
		{
		}

		public override Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			// No theme goes to the dialog here, whereas the library's AppCompatDialogFragment also
			// passes the fragment's theme (GetTheme) to the AppCompatDialog it creates.
			return new AppCompatDialog(Activity);
		}
	}
}
