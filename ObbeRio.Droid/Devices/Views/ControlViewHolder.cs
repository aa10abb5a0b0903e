/*
 * Base holder for one device control in a RecyclerView. Subclasses find the label view, and
 * SetViewModel stores the control view model and shows its label text.
 */
using Android.Graphics;
using Android.Views;
using Android.Widget;
using ObbeRio.ViewModel.Controls;
using ObbeRio.Util;

namespace ObbeRio.Droid.Devices.Views
{
    public abstract class ControlViewHolder : global::Android.Support.V7.Widget.RecyclerView.ViewHolder
    {
        protected TextView LabelText { get; set; }
        protected ControlViewModel ViewModel;

        protected View View;

        protected ControlViewHolder(View itemView) : base(itemView)
        {
            View = itemView;
        }

        /// <summary>
        /// The view model is stored even when the subclass set no label view; only the text update
        /// is skipped.
        /// </summary>
        public void SetViewModel(ControlViewModel viewModel)
        {
            ViewModel = viewModel;

            if (LabelText == null)
                return;
            LabelText.Text = ViewModel.LabelText;
        }
    }
}
