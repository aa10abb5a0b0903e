/*
 * Shows one camera's live snapshot. When the camera supports pan and tilt, it also shows four
 * direction buttons that move the camera while held. The camera id arrives as an intent extra;
 * OnCreate binds the views, and StartAsync builds the view model, sets the title and wires up the
 * controls. The SnapshotUpdate handler is attached in OnResume and detached in OnPause, so
 * snapshots refresh only between those calls. Each update decodes the snapshot bytes at a reduced
 * sample size inside a task continuation, then posts the drawable back to the image view.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using ObbeRio.Droid.Util;
using ObbeRio.Droid.WidgetCreateEdit;
using ObbeRio.Util;
using ObbeRio.ViewModel.Cameras;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace ObbeRio.Droid.CameraDetails
{
	[Activity(ScreenOrientation = ScreenOrientation.Portrait)]
	public class CameraDetailsActivity: AppCompatActivity, View.IOnTouchListener
	{
		/// <summary>
		/// Intent extra key shared by NewInstance and OnCreate to pass the camera id.
		/// </summary>
		private const string KEY_CAMERA_ID = "KEY_CAMERA_ID";
		private const int SNAPSHOT_SAMPLE_SIZE = 256;
		private ImageView ImageSnapshot;
		private ImageView ImageError;
		private ImageButton ButtonLeft;
		private ImageButton ButtonUp;
		private ImageButton ButtonRight;
		private ImageButton ButtonDown;
		private ProgressBar ProgressBar;
		private View ControlLayout;
		private CameraDetailsViewModel ViewModel;

		/// <summary>
		/// Builds the launch intent carrying the camera id under KEY_CAMERA_ID, which OnCreate
		/// reads back.
		/// </summary>
		public static Intent NewInstance(Context context, string cameraId)
		{
			var intent = new Intent(context, typeof(CameraDetailsActivity));
			intent.PutExtra(KEY_CAMERA_ID, cameraId);
			return intent;
		}

		protected override void OnCreate(Android.OS.Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.ActivityCameraDetails);
			var cameraId = Intent.GetStringExtra(KEY_CAMERA_ID);

			ImageSnapshot = FindViewById<ImageView>(Resource.Id.imageSnapshot);
			ImageError = FindViewById<ImageView>(Resource.Id.imageError);
			ButtonLeft = FindViewById<ImageButton>(Resource.Id.buttonLeft);
			ButtonUp = FindViewById<ImageButton>(Resource.Id.buttonUp);
			ButtonRight = FindViewById<ImageButton>(Resource.Id.buttonRight);
			ButtonDown = FindViewById<ImageButton>(Resource.Id.buttonDown);
			ControlLayout = FindViewById(Resource.Id.layoutCameraControl);
			ProgressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);

			var toolbar = FindViewById<Toolbar>(Resource.Id.toolBarCameraDetails);
			SetSupportActionBar(toolbar);

			// The toolbar navigation arrow simply closes this activity.
			toolbar.NavigationClick += (s, args) =>
			{
				Finish();
			};
			SupportActionBar.SetDisplayHomeAsUpEnabled(true);

			// Black placeholder until the first snapshot update replaces it.
			ImageSnapshot.SetImageResource(Android.Resource.Color.Black);

			StartAsync(cameraId);
		}

		private async System.Threading.Tasks.Task StartAsync(string cameraId)
		{
			ViewModel = new CameraDetailsViewModel(cameraId);
			SupportActionBar.Title = ViewModel.NameText;

			// Direction buttons are shown and wired only for cameras with pan and tilt; otherwise
			// no touch listener is set and OnTouch is never called.
			if(ViewModel.IsPanTiltEnabled)
			{
				ControlLayout.Show();
				ButtonLeft.SetOnTouchListener(this);
				ButtonUp.SetOnTouchListener(this);
				ButtonRight.SetOnTouchListener(this);
				ButtonDown.SetOnTouchListener(this);
			}
		}

		protected override void OnResume()
		{
			base.OnResume();
			// The handler is attached here and removed in OnPause, so snapshot updates reach this
			// activity only while it is in the foreground.
			if (ViewModel == null)
				return;

			ViewModel.SnapshotUpdate += OnSnapshotUpdate;
			ViewModel.ShowCameraLiveSnapshot();
		}

		protected override void OnPause()
		{
			base.OnPause();
			if (ViewModel == null)
				return;
			
			ViewModel.StopSnapshotRefresh();
			ViewModel.SnapshotUpdate -= OnSnapshotUpdate;
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			MenuInflater.Inflate(Resource.Menu.menu_camera, menu);
			return true;
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			int id = item.ItemId;
			if (id == Resource.Id.menu_action_camera_add_to_dashboard)
			{
				// Passes the current camera to the widget editor so it can be added to the
				// dashboard.
				StartActivity(WidgetCreateEditActivity.NewInstance(this, ViewModel.Camera));
				return true;
			}

			return base.OnOptionsItemSelected(item);
		}

		/// <summary>
		/// Maps the touched button to a direction, starts movement on press and stops it on release
		/// or cancel, so the camera moves only while a button is held.
		/// </summary>
		public bool OnTouch(View v, MotionEvent motionEvent)
		{
			CameraDetailsViewModel.ECameraControlDirection direction = default(CameraDetailsViewModel.ECameraControlDirection);
			if (v.Id == ButtonLeft.Id)
				direction = CameraDetailsViewModel.ECameraControlDirection.Left;
			else if (v.Id == ButtonUp.Id)
				direction = CameraDetailsViewModel.ECameraControlDirection.Up;
			else if (v.Id == ButtonRight.Id)
				direction = CameraDetailsViewModel.ECameraControlDirection.Right;
			else if (v.Id == ButtonDown.Id)
				direction = CameraDetailsViewModel.ECameraControlDirection.Down;

			switch (motionEvent.Action)
			{
				case MotionEventActions.Down:
					ViewModel.StartCameraControl(direction);
					v.Pressed = true;
					break;
				case MotionEventActions.Up:
					ViewModel.StopCameraControl(direction);
					v.Pressed = false;
					break;
				// A cancelled gesture stops movement just like a release, so the camera is not
				// left moving.
				case MotionEventActions.Cancel:
					ViewModel.StopCameraControl(direction);
					v.Pressed = false;
					break;
			}
			// Consuming every event, including Down, is what lets this listener receive the later
			// Up and Cancel events.
			return true;
		}

		private void OnSnapshotUpdate(object sender, EventArgs e)
		{
			if (ViewModel.IsSnapshotVisible)
			{
				ProgressBar.Hide();
				// An empty snapshot shows the black placeholder plus the error icon, and returns
				// before the error-visibility update at the end.
				if (ViewModel.Snapshot.Length < 1)
				{
					ImageSnapshot.Post(() =>
					{
						ImageSnapshot.SetImageResource(Android.Resource.Color.Black);
					});
					ImageError.Show();
					return;
				}
					
				try
				{
					var options = new BitmapFactory.Options();
					// This first pass only reads the image dimensions into options, without
					// decoding pixels.
					options.InJustDecodeBounds = true;
					BitmapFactory.DecodeByteArrayAsync(ViewModel.Snapshot, 0, ViewModel.Snapshot.Length, options).ContinueWith((t) =>
					{
						int inSampleSize = 1;
						// Doubles the sample size while both half-dimensions divided by it stay at
						// least 128. For 1000x800 the halves are 500 and 400: sizes 1 and 2 pass,
						// then 400/4=100 stops the loop at 4, decoding to 250x200.
						if (options.OutHeight > 128 || options.OutWidth > 128)
						{
							int halfHeight = options.OutHeight / 2;
							int halfWidth = options.OutWidth / 2;
							while ((halfHeight / inSampleSize) >= 128 && (halfWidth / inSampleSize) >= 128)
								inSampleSize *= 2;
						}
						options.InSampleSize = inSampleSize;
						options.InJustDecodeBounds = false;
						var image = new BitmapDrawable(Resources, BitmapFactory.DecodeByteArray(ViewModel.Snapshot, 0, ViewModel.Snapshot.Length, options));

						// The bitmap is applied through Post so the view is changed on its UI
						// thread.
						ImageSnapshot.Post(() =>
						{
							ImageSnapshot.SetImageDrawable(image);
						});
					});
				}
				catch(Exception exception)
				{
					// On a failure the warning drawable replaces the snapshot and the error icon
					// is shown.
					HsLog.Log(this, exception.StackTrace);
					ImageError.Show();
					ImageSnapshot.Post(() =>
					{
						ImageSnapshot.SetImageResource(Resource.Drawable.ic_warning_black_24dp);
					});
				}
			}
			else
			{
				ImageSnapshot.Post(() =>
				{
					ImageSnapshot.SetImageResource(Android.Resource.Color.Black);
				});
			}

			// For non-empty or hidden snapshots, the error icon's final visibility follows the
			// view model's flag, overriding any Show above.
			if (ViewModel.IsErrorVisible)
				ImageError.Show();
			else
				ImageError.Hide();
		}
	}
}
