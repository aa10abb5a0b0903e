// Stands in for the support library's DialogFragment: a fragment shown in its own dialog window. Show(manager, tag)
// adds it; the dialog comes from OnCreateDialog (holding OnCreateView's view, if any), shows on start as the host's
// current dialog, and its cancel and dismissal reach OnCancel and OnDismiss; dismissing removes the fragment.
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.Support.V4.App
{
	public class DialogFragment : Fragment
	{
		private bool dismissed;
		private bool viewDestroyed;

		public DialogFragment()
		{
		}

		public Dialog Dialog { get; private set; }

		public virtual void Show(FragmentManager manager, string tag)
		{
			dismissed = false;
			viewDestroyed = false;
			manager.BeginTransaction().Add(this, tag).Commit();
		}

		public virtual void Dismiss()
		{
			if (dismissed)
			{
				return;
			}
			dismissed = true;
			Dialog?.Dismiss();
			viewDestroyed = true;
			FragmentManager?.BeginTransaction().Remove(this).Commit();
		}

		public virtual Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			return new Dialog(Activity);
		}

		public virtual void OnCancel(IDialogInterface dialog)
		{
		}

		// The dialog went away (a button, Back, or Dismiss): the fragment goes too.
		public virtual void OnDismiss(IDialogInterface dialog)
		{
			if (!viewDestroyed)
			{
				Dismiss();
			}
		}

		internal override void BeforeCreateView()
		{
			// OnCreateDialog always gets null in this stub, where the library passes the
			// fragment's saved state.
			Dialog dialog = OnCreateDialog(null);
			dialog.Owner = this;
			dialog.CancelEvent += (sender, e) => OnCancel(dialog);
			dialog.DismissEvent += (sender, e) => OnDismiss(dialog);
			Dialog = dialog;
		}

		internal override void AfterViewCreated()
		{
			if (View != null)
			{
				Dialog.SetContentView(View);
			}
		}

		public override void OnStart()
		{
			base.OnStart();
			if (Dialog == null)
			{
				return;
			}
			viewDestroyed = false;
			if (Dialog.IsShowing)
			{
				AndroidHost.ShowDialog(Dialog);
			}
			else
			{
				Dialog.Show();
			}
		}

		// Stopped with its activity: the dialog is hidden until the fragment starts again.
		public override void OnStop()
		{
			base.OnStop();
			if (Dialog != null && Dialog.IsShowing)
			{
				AndroidHost.DismissDialog(Dialog);
			}
		}

		public override void OnDestroyView()
		{
			base.OnDestroyView();
			if (Dialog != null)
			{
				viewDestroyed = true;
				Dialog dialog = Dialog;
				Dialog = null;
				dialog.Dismiss();
			}
		}
	}
}
