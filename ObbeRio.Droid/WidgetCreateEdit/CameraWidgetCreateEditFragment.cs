/*
 * Shows a form for editing a camera widget: the source name, a name field with a show-name check
 * box, and a scaled-down preview of the camera's current snapshot. OnCreateView fills the form
 * from the view model. While the fragment is resumed it listens to the view model's SnapshotLoad
 * event and asks for a snapshot. The handler decodes the bytes off the UI thread and posts the
 * finished image back to the view. GetWidgetData copies the edited name and check box state into
 * the view model's widget and returns it.
 */
using System;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using ObbeRio.Droid.Util;
using ObbeRio.Util;
using ObbeRio.ViewModel.Dashboards;
using ObbeRio.ViewModel.Events;

namespace ObbeRio.Droid.WidgetCreateEdit
{
    public class CameraWidgetCreateEditFragment : WidgetCreateEditFragment
    {
        /// <summary>
        /// Sets the view model through the object initializer; a fragment the system creates by
        /// itself has a null ViewModel, which OnCreateView checks.
        /// </summary>
        public static CameraWidgetCreateEditFragment NewInstance(CreateEditCameraWidgetViewModel viewModel)
        {
            return new CameraWidgetCreateEditFragment
            {
                ViewModel = viewModel
            };
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Recreated by the system without its view model: no form, the activity puts a new one in its place
            if (ViewModel == null)
            {
                return null;
            }
            View view = inflater.Inflate(Resource.Layout.WidgetCreateEdit_Camera, container, false);
            TextSourceName = view.FindViewById<TextView>(Resource.Id.SourceName);
            CheckName = view.FindViewById<CheckBox>(Resource.Id.Name_Check);
            InputName = view.FindViewById<EditText>(Resource.Id.Name_Input);
            SnapshotImage = view.FindViewById<ImageView>(Resource.Id.Camera_Snapshot);
            ErrorImage = view.FindViewById<ImageView>(Resource.Id.Camera_ErrorImage);
            ProgressBar = view.FindViewById<ProgressBar>(Resource.Id.Camera_ProgressBar);
            CheckName.Checked = ViewModel.IsNameVisible;
            TextSourceName.Text = ViewModel.SourceName;
            InputName.Text = ViewModel.NameText;

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            // Subscribing before the request lets a snapshot that arrives at once still reach the
            // handler; OnPause removes the handler again.
            ViewModel.SnapshotLoad += OnSnapshotReady;
            ViewModel.GetCameraSnapshot();
        }

        public override void OnPause()
        {
            base.OnPause();
            ViewModel.SnapshotLoad -= OnSnapshotReady;
        }

        private void OnSnapshotReady(object sender, EventArgs args)
        {
            HsLog.Log(this, "Updating image");
            // Hidden once any answer arrives, whether it ends with an image, the error icon or an
            // empty preview.
            ProgressBar.Hide();
            if (ViewModel.IsSnapshotVisible)
            {
                // An empty byte array means no image came back: the preview is cleared, the error
                // icon shown, and the method returns before the IsErrorVisible check at the end.
                if (ViewModel.Snapshot.Length < 1)
                {
                    SnapshotImage.Post(() => { SnapshotImage.SetImageResource(Android.Resource.Color.Transparent); });
                    ErrorImage.Show();
                    return;
                }
                else
                {
                    try
                    {
                        //First decode with inJustDecodeBounds=true to check dimensions
                        BitmapFactory.Options options = new BitmapFactory.Options();
                        options.InJustDecodeBounds = true;
                        // The first pass only fills OutWidth and OutHeight in options; the
                        // continuation then reuses the same options object for the real decode.
                        BitmapFactory.DecodeByteArrayAsync(ViewModel.Snapshot, 0, ViewModel.Snapshot.Length, options).ContinueWith(t =>
                        {
                            // Calculate inSampleSize
                            int inSampleSize = 1;

                            // Example: a 1280x720 snapshot gives halves 640 and 360; the loop
                            // doubles the factor while both halves divided by it stay at least
                            // 128, going 1, 2, 4 and stopping since 360/4 is 90, so the bitmap is
                            // decoded at about 320x180. Images no larger than 128 on either side
                            // keep a factor of 1.
                            if (options.OutHeight > 128 || options.OutWidth > 128)
                            {
                                int halfHeight = options.OutHeight / 2;
                                int halfWidth = options.OutWidth / 2;

                                // Calculate the largest inSampleSize value that is a power of 2 and keeps both
                                // height and width smaller than the required height and width.
                                while ((halfHeight / inSampleSize) >= 128 && (halfWidth / inSampleSize) >= 128)
                                {
                                    inSampleSize = inSampleSize * 2;
                                }
                            }

                            options.InSampleSize = inSampleSize;
                            options.InJustDecodeBounds = false;
                            // Built on the continuation's thread; only the assignment to the
                            // ImageView is posted to the UI thread.
                            BitmapDrawable image = new BitmapDrawable(Resources, BitmapFactory.DecodeByteArray(ViewModel.Snapshot, 0, ViewModel.Snapshot.Length, options));
                            SnapshotImage.Post(() => 
                            {
                                SnapshotImage.SetImageDrawable(image);
                            });
                        });
                    }
                    catch (Exception e)
                    {
                        HsLog.Log(this, e.StackTrace);
                        ErrorImage.Show();
                        SnapshotImage.Post(() => { SnapshotImage.SetImageResource(Resource.Drawable.no_image); });
                    }
                }
            }
            else
            {
                // Snapshot hidden by the view model: the preview is cleared rather than left
                // showing an older image.
                SnapshotImage.Post(() => { SnapshotImage.SetImageResource(Android.Resource.Color.Transparent); });
            }
            // Reached unless the empty-snapshot branch returned, so here the view model alone
            // decides the error icon's state.
            if (ViewModel.IsErrorVisible)
                ErrorImage.Show();
            else
                ErrorImage.Hide();
        }

        /// <summary>
        /// Reads the current widget values, so it needs OnCreateView to have built the view first.
        /// </summary>
        public override Model.Widget GetWidgetData()
        {
            ViewModel.Widget.Name = InputName.Text;
            ViewModel.Widget.ShowName = CheckName.Checked;
            return ViewModel.Widget;
        }

        private TextView TextSourceName;
        private EditText InputName;
        private CheckBox CheckName;
        private ImageView SnapshotImage, ErrorImage;
        private ProgressBar ProgressBar;
        /// <summary>
        /// Set only by NewInstance; null when the system recreates the fragment.
        /// </summary>
        private CreateEditCameraWidgetViewModel ViewModel;
    }
}
