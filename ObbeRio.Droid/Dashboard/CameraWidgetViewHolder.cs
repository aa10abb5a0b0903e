/*
 * Binds a camera widget's view model to a dashboard card. It shows the name, then either decodes
 * the snapshot bytes into a downsampled bitmap with rounded corners or shows a black fill with the
 * error icon. The constructor finds the child views and sets a rounded placeholder, so the card
 * has an image before any binding. SetViewModel runs on each bind: it posts the text and image
 * changes to the views' queues but calls Show and Hide on the progress bar and error icon
 * directly, and finally calls ShowCameraSlowSnapshot on the view model.
 */
using System;

using Android.Graphics;
using Android.Support.V4.Graphics.Drawable;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using ObbeRio.Droid.Util;
using ObbeRio.Util;
using ObbeRio.ViewModel.Dashboards;

namespace ObbeRio.Droid.Dashboard
{
    public class CameraWidgetViewHolder : WidgetViewHolder
    {
        private ImageView ImageSnapshot;
        private TextView TextName;
        private ImageView ImageError;
        private ProgressBar ProgressBar;
        private View Layout;
        private CameraWidgetViewModel ViewModel;

        public CameraWidgetViewHolder(CardView view) : base(view)
        {
            ImageSnapshot = view.FindViewById<ImageView>(Resource.Id.CameraWidgetSnapshot);
            TextName = view.FindViewById<TextView>(Resource.Id.CameraWidgetName);
            ImageError = view.FindViewById<ImageView>(Resource.Id.CameraWidgetError);
            ProgressBar = view.FindViewById<ProgressBar>(Resource.Id.CameraWidgetSpinner);
            Layout = view.FindViewById(Resource.Id.Layout);

            // Set blank snapshot
            var blankImage = BitmapFactory.DecodeResource(view.Context.Resources, Resource.Drawable.ImageNotFound);
            // The placeholder is decoded from a drawable resource and wrapped as a rounded
            // drawable, so it appears until a snapshot is bound.
            var roundedBlankImage = RoundedBitmapDrawableFactory.Create(view.Context.Resources, blankImage);

            ImageSnapshot.SetImageDrawable(roundedBlankImage);
        }

        public void SetViewModel(CameraWidgetViewModel viewModel)
        {
            ViewModel = viewModel;
            WidgetId = ViewModel.WidgetId;
            // The name is posted to the layout's queue, so the change is applied after the work
            // already queued on the UI thread.
            Layout.Post(() =>
            {
                TextName.Visibility = ViewModel.IsNameVisible ? ViewStates.Visible : ViewStates.Gone;
                TextName.Text = ViewModel.NameText;
            });
            if (ViewModel.IsSnapshotVisible)
            {
                // A fresh placeholder with a corner radius of 12 is built here, but only the catch
                // block below uses it.
                var blankImage = BitmapFactory.DecodeResource(View.Context.Resources, Resource.Drawable.ImageNotFound);
                var roundedBlankImage = RoundedBitmapDrawableFactory.Create(View.Context.Resources, blankImage);
                roundedBlankImage.CornerRadius = 12;
                ProgressBar.Hide();
                // An empty snapshot shows a black fill and the error icon, then returns early, so
                // the IsErrorVisible check and ShowCameraSlowSnapshot are skipped in this case.
                if (ViewModel.Snapshot.Length < 1)
                {
                    ImageSnapshot.Post(() => { ImageSnapshot.SetImageResource(Android.Resource.Color.Black); });
                    ImageError.Show();
                    return;
                }
                else
                {
                    try
                    {
                        var imageOptions = new BitmapFactory.Options();
                        // The first pass decodes only the bounds, which fills OutHeight and
                        // OutWidth without allocating pixels.
                        imageOptions.InJustDecodeBounds = true;
                        BitmapFactory.DecodeByteArray(ViewModel.Snapshot, 0, ViewModel.Snapshot.Length, imageOptions);
                        var inSampleSize = 1;
                        if (imageOptions.OutHeight > 128 || imageOptions.OutWidth > 128)
                        {
                            var halfHeight = imageOptions.OutHeight / 2;
                            var halfWidth = imageOptions.OutWidth / 2;

                            // The sample size doubles while both half-dimensions divided by it
                            // stay at least 128. For 1920x1080 the halves are 960x540: size 1
                            // becomes 2, then 4 (240 and 135 are still at least 128), then 8, and
                            // it stops because 960/8 = 120. The bitmap is decoded at about
                            // 240x135. An image no larger than 128 on either side keeps a size of
                            // 1.
                            while ((halfHeight / inSampleSize) >= 128 && (halfWidth / inSampleSize) >= 128)
                            {
                                inSampleSize = inSampleSize * 2;
                            }
                        }

                        imageOptions.InSampleSize = inSampleSize;
                        // The second pass decodes the actual pixels using the chosen sample size.
                        imageOptions.InJustDecodeBounds = false;

                        var snapshotDrawable = new Android.Graphics.Drawables.BitmapDrawable(Layout.Context.Resources, BitmapFactory.DecodeByteArray(ViewModel.Snapshot, 0, ViewModel.Snapshot.Length, imageOptions));
                        var roundedImage = RoundedBitmapDrawableFactory.Create(View.Context.Resources, snapshotDrawable.Bitmap);
                        roundedImage.CornerRadius = 12;
                        ImageSnapshot.Post(() => { ImageSnapshot.SetImageDrawable(roundedImage); });
                    }
                    catch (Exception e)
                    {
                        // Any exception during decoding is logged with its stack trace, shows the
                        // error icon and falls back to the rounded placeholder.
                        HsLog.Log(this,e.StackTrace);
                        ImageError.Show();
                        ImageSnapshot.Post(() => { ImageSnapshot.SetImageDrawable(roundedBlankImage); });
                    }

                }
            }
            else
            {
                // When the snapshot is not visible, only the black fill is set, and the progress
                // bar is left as it is.
                ImageSnapshot.Post(() => { ImageSnapshot.SetImageResource(Android.Resource.Color.Black); });
            }

            // This runs after the decode branch, so the IsErrorVisible flag decides the final icon
            // state, including after the catch block has shown it.
            if (ViewModel.IsErrorVisible)
            {
                ImageError.Show();
            }
            else
            {
                ImageError.Hide();
            }
            // This is reached only when the snapshot is hidden or has at least one byte.
            ViewModel.ShowCameraSlowSnapshot();
        }
    }
}
