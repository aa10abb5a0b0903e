/*
 * Turns a CardView into a dashboard widget that reports taps, long presses and drags as events
 * carrying WidgetId, and loads image bytes into image views downsampled to roughly 64 pixels. The
 * constructor makes the holder the view's touch listener and creates the gesture detector in a
 * callback posted to the view. OnTouch records where the touch started and forwards events to that
 * detector, whose OnLongPress and OnSingleTapUp callbacks raise OnLongClick and OnClick. A long
 * press followed by movement past the touch slop raises OnDrag.
 */
using System;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Support.V7.Graphics;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using ObbeRio.Model;

namespace ObbeRio.Droid.Dashboard
{
	public class WidgetViewHolder : Java.Lang.Object, View.IOnTouchListener, GestureDetector.IOnGestureListener
	{
		protected GestureDetectorCompat GestureDetector;
		/// <summary>
		/// Copied into every WidgetEventArgs this class raises.
		/// </summary>
		protected string WidgetId;

		/// <summary>
		/// Set by OnLongPress; cleared on Down, on the first drag and on a single tap.
		/// </summary>
		private bool IsLongPressed;
		/// <summary>
		/// Raw screen x then y of the Down event, used to measure movement in Move.
		/// </summary>
		private float[] InitialTouchPos;

		public event EventHandler<WidgetEventArgs> OnClick;
		public event EventHandler<WidgetEventArgs> OnLongClick;
		public event EventHandler<WidgetEventArgs> OnDrag;

		public CardView View { get; }

		public WidgetViewHolder(CardView view)
		{
			View = view;

			View.Post(() =>
			{
				GestureDetector = new GestureDetectorCompat(View.Context, this);
			});

			View.SetOnTouchListener(this);
		}

		protected async Task SetImage(byte[] imageBytes, ImageView view)
		{
			if (imageBytes == null || imageBytes.Length == 0)
			{
				view?.Post(() =>
					view.SetImageResource(Resource.Drawable.notification_error_ic));
				return;
			}

			var options = new BitmapFactory.Options();
			options.InJustDecodeBounds = true;
			// Bounds-only decode fills OutWidth and OutHeight without allocating pixels.
			BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length, options);

			var scale = 1;
			var imgHeight = options.OutHeight;
			var imgWidth = options.OutWidth;

			// Example: 500x300 gives halves 250 and 150; scale goes 1, 2, 4 and stops because
			// 250/4 = 62 is below 64, so the image decodes at 125x75.
			if (options.OutHeight > 64 || options.OutWidth > 64)
			{
				var halfHeight = (int)Math.Floor((double)imgHeight / 2);
				var halfWidth = (int)Math.Floor((double)imgWidth / 2);

				while ((halfHeight / scale) >= 64
						&& (halfWidth / scale) >= 64)
				{
					scale *= 2;
				}
			}

			options.InSampleSize = scale;
			options.InJustDecodeBounds = false;

			var image = new BitmapDrawable(
				View.Context.Resources,
				BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length, options));

			// Posting makes the drawable change run on the view's UI thread.
			view?.Post(() => view.SetImageDrawable(image));
		}

		protected async Task SetImage(byte[] imageBytes, ImageView view, GradientDrawable border)
		{
			if (imageBytes == null || imageBytes.Length == 0)
			{
				// Shows the error icon and hides the border with a zero-width transparent stroke.
				View?.Post(() =>
				{
					view.SetImageResource(Resource.Drawable.notification_error_ic);
					border?.SetStroke(0, Color.Transparent);
				});
				return;
			}

			var options = new BitmapFactory.Options();
			options.InJustDecodeBounds = true;

			// The task is not awaited, so the method returns before the image is set; sizing, full
			// decode and palette work run in the continuation, and only the view updates are
			// posted.
			BitmapFactory.DecodeByteArrayAsync(imageBytes, 0, imageBytes.Length, options)
				.ContinueWith((t) =>
				{
					var scale = 1;
					var imgHeight = options.OutHeight;
					var imgWidth = options.OutWidth;

					if (options.OutHeight > 64 || options.OutWidth > 64)
					{
						var halfHeight = (int)Math.Floor((double)imgHeight / 2);
						var halfWidth = (int)Math.Floor((double)imgWidth / 2);

						while ((halfHeight / scale) >= 64
								&& (halfWidth / scale) >= 64)
						{
							scale *= 2;
						}
					}

					options.InSampleSize = scale;
					options.InJustDecodeBounds = false;

					var image = new BitmapDrawable(
						View.Context.Resources,
						BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length, options));

					var palette = Palette.From(image.Bitmap)
						.Generate();

					// Palette swatches are tried in order: vibrant, dark vibrant, muted, light
					// vibrant. The first that is not transparent wins; if none is found, the
					// 8-pixel stroke stays transparent.
					var borderColor = new Color(palette.GetVibrantColor(Color.Transparent));
					if (borderColor == Color.Transparent)
					{
						borderColor = new Color(palette.GetDarkVibrantColor(Color.Transparent));
					}
					if (borderColor == Color.Transparent)
					{
						borderColor = new Color(palette.GetMutedColor(Color.Transparent));
					}
					if (borderColor == Color.Transparent)
					{
						borderColor = new Color(palette.GetLightVibrantColor(Color.Transparent));
					}

					View?.Post(() =>
					{
						view.SetImageDrawable(image);
						border?.SetStroke(8, borderColor);
					});
				});

		}

		public bool OnTouch(View clickedView, MotionEvent touchEvent)
		{
			switch (touchEvent.Action)
			{
				case MotionEventActions.Down:
					InitialTouchPos = new float[] { touchEvent.RawX, touchEvent.RawY };
					IsLongPressed = false;

					View.Pressed = true;
					// Down marks the card pressed and lets the detector start timing a long press.
					return GestureDetector.OnTouchEvent(touchEvent);

				case MotionEventActions.Move:
					ViewConfiguration vc = ViewConfiguration.Get(clickedView.Context);
					int slop = vc.ScaledTouchSlop;
					var distance = Math.Sqrt(Math.Pow(InitialTouchPos[0] - touchEvent.RawX, 2) + Math.Pow(InitialTouchPos[1] - touchEvent.RawY, 2));
					// Small moves inside the slop still reach the detector, so a tap or long press
					// can be recognized.
					if (Math.Abs(distance) < slop)
					{
						return GestureDetector.OnTouchEvent(touchEvent);
					}

					// Fires only for the first move past the slop after a long press; clearing the
					// flag keeps later moves from raising it again.
					if (IsLongPressed)
					{
						IsLongPressed = false;
						OnDrag?.Invoke(this, new WidgetEventArgs(WidgetId));
						return true;
					}

					// Other moves past the slop fall through to the final detector call.
					break;

				case MotionEventActions.Up:
					View.Pressed = false;
					return GestureDetector.OnTouchEvent(touchEvent);
			}

			return GestureDetector.OnTouchEvent(touchEvent);
		}

		#region GestureDetector.IOnGestureListener
		/// <summary>
		/// Returning true keeps the detector tracking the gesture, so it can report a long press or
		/// a tap.
		/// </summary>
		public bool OnDown(MotionEvent touchEvent) => true;

		public bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) => true;

		public void OnLongPress(MotionEvent e)
		{
			// Ignores a repeat while a long press is already active.
			if (IsLongPressed)
				return;

			IsLongPressed = true;
			View.PerformHapticFeedback(FeedbackConstants.LongPress);
			OnLongClick?.Invoke(this, new WidgetEventArgs(WidgetId));
		}

		public bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY) => true;

		public void OnShowPress(MotionEvent e) { }

		public bool OnSingleTapUp(MotionEvent e)
		{

			// The click haptic plays only when no long press came first; OnClick is raised either
			// way.
			if (!IsLongPressed)
			{
				View.PerformHapticFeedback(FeedbackConstants.VirtualKey);
			}

			IsLongPressed = false;
			OnClick?.Invoke(this, new WidgetEventArgs(WidgetId));
			return true;
		}
		#endregion
	}
}
