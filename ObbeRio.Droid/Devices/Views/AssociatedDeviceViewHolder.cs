/*
 * Base RecyclerView holder for an associated device row. SetViewModel stores the device view
 * model, subscribes to its status-image event and fills the labels, and Recycle removes that
 * subscription. The status image arrives asynchronously: the view model raises StatusImageLoad,
 * and SetImage decodes the bytes down to roughly icon size before posting the drawable to the item
 * view. Subclasses look up the text and image views and the clickable Layout. They route taps
 * through OnClick and OnMenuClick, which turn them into DeviceListClickEventArgs for the Click
 * listener.
 */
using System;
using Android.Graphics.Drawables;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using ObbeRio.Model;
using ObbeRio.Model.EventArguments;
using ObbeRio.Util;
using ObbeRio.ViewModel.Devices;

namespace ObbeRio.Droid.Devices.Views
{
    public abstract class AssociatedDeviceViewHolder : RecyclerView.ViewHolder
    {
        /// <summary>
        /// Set only by SetViewModel; OnClick, the popup menu and the image handlers all read it.
        /// </summary>
        protected DeviceViewModel ViewModel;

        /// <summary>
        /// Subclasses assign these views, and any of them may be null, which UpdateUi checks before
        /// use.
        /// </summary>
        protected TextView NameText;
        protected TextView StatusText;
        protected ImageView StatusImage;
        protected ImageView ControlImage;

        /// <summary>
        /// The item root, used as the popup anchor, the Post target for UI-thread updates and the
        /// source of the Context.
        /// </summary>
        protected View View;
        protected View Layout;

        public event EventHandler<DeviceListClickEventArgs> Click;

        protected AssociatedDeviceViewHolder(View itemView) : base(itemView)
        {
            View = itemView;
        }

        /// <summary>
        /// A null view model is ignored, leaving the previous binding and subscription in place.
        /// </summary>
        public void SetViewModel(DeviceViewModel viewModel)
        {
            if (viewModel == null)
                return;

            ViewModel = viewModel;

            // Each call adds a handler. Recycle must therefore run before the holder is rebound to
            // another view model, or the old one keeps updating this row.
            ViewModel.StatusImageLoad += OnStatusImageLoad;

            try
            {
                // Any exception from filling the row is logged and not rethrown to the caller.
                UpdateUi();
            }
            catch (Exception ex)
            {
                this.Log("Error while updating UI");
                HsLog.Log(ex);
            }
        }

        public void Recycle()
        {
            if (ViewModel == null)
                return;

            ViewModel.StatusImageLoad -= OnStatusImageLoad;
        }

        private void UpdateUi()
        {
            // The call is not awaited; its result reaches the row later through StatusImageLoad
            // and OnStatusImageLoad.
            ViewModel.GetStatusImageAsync();

            if (NameText == null || StatusText == null)
                return;

            NameText.Text = ViewModel.DeviceNameLabel;
            StatusText.Text = ViewModel.StatusLabel;

            // The control icon is set only for toggle-switch devices, and only when a control
            // image view exists.
            if (ControlImage == null)
                return;

            if (!ViewModel.IsToggleSwitch())
                return;

            try
            {
                ControlImage.SetImageResource(ViewModel.IsToggledOn()
                    ? Resource.Drawable.ic_lightbulb_outline_black_24dp
                    : Resource.Drawable.ic_power_off_black_24dp);
            }
            catch (InvalidOperationException ex)
            {
                this.Log(ex.Message);
            }
        }

        protected void OnClick(EDeviceListClickActionType action)
        {
            Click?.Invoke(this,
                new DeviceListClickEventArgs
                {
                    DeviceRef = ViewModel.DeviceRef,
                    Action = action
                });
        }

        /// <summary>
        /// Builds a new popup on every long tap. The controls item appears only when the view model
        /// allows it, and each chosen item is mapped to a click action.
        /// </summary>
        protected void OnMenuClick(object sender, EventArgs e)
        {
            var popup = new Android.Support.V7.Widget.PopupMenu(View.Context, View);
            popup.MenuInflater.Inflate(Resource.Menu.device_actions_dropdown, popup.Menu);

            //show controls button
            if (ViewModel.IsControlsMenuItemVisible)
                popup.Menu.FindItem(Resource.Id.action_controls).SetVisible(true);

            popup.MenuItemClick += (o, args) =>
            {
                switch (args.Item.ItemId)
                {
                    case Resource.Id.action_controls:
                        OnClick(EDeviceListClickActionType.ShowControls);
                        break;

                    case Resource.Id.action_notifications:
                        OnClick(EDeviceListClickActionType.Notifications);
                        break;

                    case Resource.Id.action_triggers:
                        OnClick(EDeviceListClickActionType.Triggers);
                        break;

                    // The settings item raises the Information action.
                    case Resource.Id.action_settings:
                        OnClick(EDeviceListClickActionType.Information);
                        break;
                }
            };

            popup.Show();
        }

        #region Image Handling
        private void OnStatusImageLoad(object sender, EventArgs args)
        {
            this.Log("Setting status image for " + ViewModel.PrimaryDeviceRef);
            SetImage(ViewModel.StatusImage, StatusImage);
        }

        /// <summary>
        /// A null or empty byte array shows the placeholder image. Otherwise the bytes are decoded
        /// twice: first for bounds only, then at a reduced sample size.
        /// </summary>
        private void SetImage(byte[] imageBytes, ImageView view)
        {
            if (imageBytes == null || imageBytes.Length == 0)
            {
                this.Log("Image is blank or empty");
                View.Post(() => view?.SetImageResource(Resource.Drawable.hs_placeholder));

                return;
            }

            this.Log("Decoding byte array");

            // With InJustDecodeBounds set, the first decode fills OutWidth and OutHeight without
            // producing a bitmap.
            var options = new Android.Graphics.BitmapFactory.Options { InJustDecodeBounds = true };

            // decode array to size (first off-thread to see dimensions)
            Android.Graphics.BitmapFactory.DecodeByteArrayAsync(imageBytes, 0, imageBytes.Length, options)
                .ContinueWith(t =>
                {
                    //the bitmap from decode byte did not fail
                    if (!t.IsFaulted)
                    {
                        // Doubles the scale while both half dimensions, divided by it, stay at
                        // least 64. Example: a 300x200 image gives halves of 150 and 100. Scale 1
                        // passes, but scale 2 gives 75 and 50, so the loop stops at 2 and the
                        // bitmap decodes at 150x100. Images of 64 or less on both sides keep scale
                        // 1.
                        int imageScale = 1;
                        if (options.OutHeight > 64 || options.OutWidth > 64)
                        {
                            int halfHeight = options.OutHeight / 2;
                            int halfWidth = options.OutWidth / 2;
                            while (halfHeight / imageScale >= 64 && halfWidth / imageScale >= 64)
                            {
                                imageScale *= 2;
                            }
                        }

                        options.InSampleSize = imageScale;
                        options.InJustDecodeBounds = false;

                        try
                        {
                            // The full decode runs inside the continuation; only the drawable
                            // assignment is posted to the UI thread.
                            var image = new BitmapDrawable(View.Context.Resources,
                                Android.Graphics.BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length,
                                    options));
                            this.Log("Setting image for " + ViewModel.PrimaryDeviceRef + " | " +
                                     ViewModel.PrimaryDevice.StatusImage);

                            View.Post(() =>
                            {
                                try
                                {
                                    // Mutate gives this drawable its own state, so later changes
                                    // to it do not affect other drawables that share that state.
                                    view.SetImageDrawable(image.Mutate());
                                }
                                catch (Exception ex)
                                {
                                    HsLog.Log(ex, "Error while setting associated device image drawable");
                                }
                            });
                        }
                        catch (Exception ex)
                        {
                            HsLog.Log(ex, "Error while decoding byte array");
                        }
                    }
                });
        }
        #endregion
    }
}
