/*
 * Renders one camera tile and turns taps into events. SetViewModel copies the view model's name,
 * snapshot and error state into the views, downsampling the snapshot bytes before decoding, and
 * then asks the view model to start updating its snapshot. A tap raises OnInfo. A long press shows
 * a popup whose entries raise OnInfo or OnNewWidget, each with the bound camera's id. The handlers
 * read the view model stored by the latest SetViewModel call, so a holder reused for another
 * position reports that position's camera.
 */
using System;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Util;
using Android.Support.Constraints;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Graphics.Drawables;
using Android.Support.Graphics.Drawable;

using ObbeRio.Model.Cameras;
using ObbeRio.Util;
using ObbeRio.ViewModel.Cameras;
using ObbeRio.Droid.Util;
using PopupMenu = Android.Support.V7.Widget.PopupMenu;

namespace ObbeRio.Droid.CameraList
{
    // Binds the camera view model to the UI
    public class CameraViewHolder : RecyclerView.ViewHolder
    {
        /// <summary>
        /// Replaced on every bind with a non-null argument. A null argument to SetViewModel leaves
        /// the previous view model in place.
        /// </summary>
        private CameraViewModel ViewModel = null;

        ImageView ImageSnapshot;
        TextView TextName;
        ImageView ImageError;
        ProgressBar ProgressBar;
        View Layout;

        public event EventHandler<string> OnInfo;
        public event EventHandler<string> OnNewWidget;

        public CameraViewHolder(View itemView) : base(itemView)
        {
            ImageSnapshot = itemView.FindViewById<ImageView>(Resource.Id.ImageCameraListItem);
            TextName = itemView.FindViewById<TextView>(Resource.Id.TextCameraListItemName);
            ImageError = itemView.FindViewById<ImageView>(Resource.Id.ImageCameraListItemError);
            ProgressBar = itemView.FindViewById<ProgressBar>(Resource.Id.ProgressBarCameraListItem);
            Layout = itemView.FindViewById(Resource.Id.LayoutCameraListItem);

            // Wired once in the constructor, since the holder is reused across bindings.
            Layout.Click += OnClick;
            Layout.LongClick += OnLongClick;
        }

        public void SetViewModel(CameraViewModel viewModel)
        {
            // Check for null camera view model
            if (viewModel == null)
            {
                HsLog.Log(this, "Null view model");
                return;
            }

            this.ViewModel = viewModel;

            // Setup the camera name and snapshot
            //// Setup the name, if visible
            TextName.Visibility = (this.ViewModel.IsNameVisible)? ViewStates.Visible : ViewStates.Gone;
            TextName.Text = this.ViewModel.NameText;

            //// Setup the snapshot image with error handling
            if (this.ViewModel.IsSnapshotVisible)
            {
                ProgressBar.Hide();
                
                // An empty byte array shows a black tile with the error icon and returns at once.
                // This skips the error-visibility step and the ShowCameraSlowSnapshot call below.
                if (this.ViewModel.Snapshot.Length < 1)
                {
                    ImageSnapshot.SetImageResource(Android.Resource.Color.Black);
                    ImageError.Show();
                    return;
                }

                try
                {  
                    // First determine the image size without decoding it
                    BitmapFactory.Options options = new BitmapFactory.Options();
                    // With InJustDecodeBounds set, the first decode only fills OutWidth and
                    // OutHeight and allocates no pixels.
                    options.InJustDecodeBounds = true;
                    BitmapFactory.DecodeByteArray(this.ViewModel.Snapshot, 0, this.ViewModel.Snapshot.Length, options);

                    // Sample the image down to about 128x128
                    int scale = 1;
                    // For example, a 1000x800 snapshot gives halves of 500 and 400. The scale goes
                    // 1, 2, 4 and stops when 400/4 = 100 drops below 128, so InSampleSize 4
                    // decodes about 250x200. An image no larger than 128x128 keeps a scale of 1.
                    if (options.OutHeight > 128 || options.OutWidth > 128)
                    {
                        int halfHeight = options.OutHeight / 2;
                        int halfWidth = options.OutWidth / 2;

                        while ((halfHeight / scale) >= 128 && (halfWidth / scale) >= 128)
                        {
                            scale *= 2;
                        }
                    }

                    options.InSampleSize = scale;
                    // Cleared so that the second decode produces the actual bitmap.
                    options.InJustDecodeBounds = false;

                    // Now decode the image at the sampled dimension
                    Android.Graphics.Drawables.BitmapDrawable cameraSnap = 
                        new Android.Graphics.Drawables.BitmapDrawable(Layout.Context.Resources,
                        BitmapFactory.DecodeByteArray(
                            this.ViewModel.Snapshot, 
                            0,
                            this.ViewModel.Snapshot.Length,
                            options));

                    // Set the image
                    ImageSnapshot.SetImageDrawable(cameraSnap);
                }
                catch (Exception e)
                {
                    // If problem loading snapshot, show an error
                    HsLog.Log(this, e.StackTrace);
                    // A failed decode shows the error icon and an error drawable in place of the
                    // snapshot.
                    ImageError.Show();

                    ImageSnapshot.SetImageResource(Resource.Drawable.baseline_error_outline_24);
                }
            } else // If the snapshot isn't supposed to be seen yet, put in a plain background
            {
                // Busy
                ImageSnapshot.SetImageResource(Android.Resource.Color.Black);
            }

            // Show/Hide Error Icon
            if (this.ViewModel.IsErrorVisible)
            {
                ImageError.Show();
            } else
            {
                ImageError.Hide();
            }

            // Start updating the image snapshot
            ViewModel.ShowCameraSlowSnapshot();
        }

        private void OnClick(object sender, EventArgs args)
        {
            // The sender is the holder, and the adapter passes it on unchanged.
            OnInfo?.Invoke(this, ViewModel.CameraId);
        }

        private void OnLongClick(object sender, EventArgs args)
        {
            PopupMenu popup = new PopupMenu(Layout.Context, Layout);
            popup.MenuInflater.Inflate(Resource.Menu.CameraListItemMenu, popup.Menu);
            // A new popup and handler are created on every long press. Menu items other than the
            // two handled here are ignored.
            popup.MenuItemClick += (object o, PopupMenu.MenuItemClickEventArgs e) => {
                switch(e.Item.ItemId)
                {
                    case Resource.Id.ActionCameraListItemInfo:
                        OnInfo?.Invoke(this, ViewModel.CameraId);
                        break;
                    case Resource.Id.ActionCameraListItemAddWidget:
                        OnNewWidget?.Invoke(this, ViewModel.CameraId);
                        break;
                }
            };
            // The popup is posted so it appears after the long-click callback returns.
            Layout.Post(() =>
            {
                popup.Show();
            });
            
        }
    }
}
