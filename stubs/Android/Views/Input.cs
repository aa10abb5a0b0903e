// Stands in for Android.Views input types: MotionEvent, DragEvent, GestureDetector, ViewConfiguration, the window
// manager's Display, and the related enums.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
	public enum MotionEventActions
	{
		Down = 0,
		Up = 1,
		Move = 2,
		Cancel = 3
	}

	[Flags]
	public enum MetaState
	{
		None = 0
	}

	public sealed class MotionEvent : Java.Lang.Object
	{
		private MotionEvent(long downTime, long eventTime, MotionEventActions action, float x, float y)
		{
			DownTime = downTime;
			EventTime = eventTime;
			Action = action;
			RawX = x;
			RawY = y;
		}

		/// <summary>
		/// The metaState argument is dropped in this stub, whereas Android's MotionEvent.Obtain
		/// keeps it on the event.
		/// </summary>
		public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, MetaState metaState)
		{
			return new MotionEvent(downTime, eventTime, action, x, y);
		}

		public long DownTime { get; }

		public long EventTime { get; }

		public MotionEventActions Action { get; }

		public float RawX { get; }

		public float RawY { get; }
	}

	public enum DragAction
	{
		Started = 1,
		Location = 2,
		Drop = 3,
		Ended = 4,
		Entered = 5,
		Exited = 6
	}

	public class DragEvent : Java.Lang.Object
	{
		public DragEvent(DragAction action, float x, float y, ClipData clipData, Java.Lang.Object localState, bool result)
		{
			Action = action;
			X = x;
			Y = y;
			ClipData = clipData;
			LocalState = localState;
			Result = result;
		}

		public DragAction Action { get; }

		public float X { get; }

		public float Y { get; }

		public ClipData ClipData { get; }

		public ClipDescription ClipDescription => ClipData?.Description;

		public Java.Lang.Object LocalState { get; }

		public bool Result { get; }
	}

	public enum FeedbackConstants
	{
		LongPress = 0,
		VirtualKey = 1
	}

	[Flags]
	public enum SoftInput
	{
		StateHidden = 2,
		StateAlwaysHidden = 3,
		AdjustPan = 32
	}

	// Reads a stream of touches as Android's detector does: down, scroll (moves), single tap or long press on up.
	public class GestureDetector : Java.Lang.Object
	{
		public const int LongPressTimeout = 500;

		private readonly IOnGestureListener listener;
		private MotionEvent downEvent;
		private MotionEvent lastEvent;
		private bool scrolled;
		private bool inLongPress;
		private System.Threading.Timer longPressTimer;

		public GestureDetector(Context context, IOnGestureListener listener)
		{
			this.listener = listener;
		}

		public virtual bool OnTouchEvent(MotionEvent e)
		{
			switch (e.Action)
			{
				case MotionEventActions.Down:
					downEvent = e;
					lastEvent = e;
					scrolled = false;
					inLongPress = false;
					// As on a phone, a finger held still for the long-press timeout is a long press, delivered on the UI thread.
					longPressTimer?.Dispose();
					longPressTimer = new System.Threading.Timer(state => Android.App.AndroidHost.Post(() =>
					{
						if (downEvent == e && !scrolled)
						{
							inLongPress = true;
							listener.OnLongPress(e);
						}
					}), null, LongPressTimeout, System.Threading.Timeout.Infinite);
					bool handled = listener.OnDown(e);
					// OnShowPress fires at once here, whereas Android's GestureDetector posts it
					// only after the tap timeout passes with the finger still down.
					listener.OnShowPress(e);
					return handled;
				case MotionEventActions.Move:
					if (downEvent == null)
					{
						return false;
					}
					float distanceX = lastEvent.RawX - e.RawX;
					float distanceY = lastEvent.RawY - e.RawY;
					lastEvent = e;
					if (!scrolled && Math.Abs(e.RawX - downEvent.RawX) < ViewConfiguration.TouchSlop && Math.Abs(e.RawY - downEvent.RawY) < ViewConfiguration.TouchSlop)
					{
						return false;
					}
					scrolled = true;
					return listener.OnScroll(downEvent, e, distanceX, distanceY);
				case MotionEventActions.Up:
					if (downEvent == null)
					{
						return false;
					}
					MotionEvent down = downEvent;
					downEvent = null;
					// A lift after a scroll never reaches OnFling in this stub, whereas Android
					// calls OnFling when the lift-off velocity exceeds the minimum fling velocity.
					if (scrolled || inLongPress)
					{
						return false;
					}
					if (e.EventTime - down.EventTime >= LongPressTimeout)
					{
						listener.OnLongPress(down);
						return true;
					}
					return listener.OnSingleTapUp(e);
				default:
					downEvent = null;
					return false;
			}
		}

		public interface IOnGestureListener : IJavaObject
		{
			bool OnDown(MotionEvent e);

			bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);

			void OnLongPress(MotionEvent e);

			bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);

			void OnShowPress(MotionEvent e);

			bool OnSingleTapUp(MotionEvent e);
		}
	}

	public class ViewConfiguration : Java.Lang.Object
	{
		internal const int TouchSlop = 24;

		public static ViewConfiguration Get(Context context)
		{
			return new ViewConfiguration();
		}

		/// <summary>
		/// This stub gives a fixed 24 pixels, whereas Android scales ScaledTouchSlop by the display
		/// density.
		/// </summary>
		public virtual int ScaledTouchSlop => TouchSlop;
	}

	public interface IWindowManager : IJavaObject
	{
		Display DefaultDisplay { get; }
	}

	public class Display : Java.Lang.Object
	{
		public virtual void GetMetrics(DisplayMetrics outMetrics)
		{
			outMetrics.WidthPixels = DisplayMetrics.Screen.WidthPixels;
			outMetrics.HeightPixels = DisplayMetrics.Screen.HeightPixels;
			outMetrics.Density = DisplayMetrics.Screen.Density;
		}
	}

	internal sealed class WindowManager : Java.Lang.Object, IWindowManager
	{
		public Display DefaultDisplay { get; } = new Display();
	}
}

namespace Android.Views.Animations
{
	public class LayoutAnimationController : Java.Lang.Object
	{
		public LayoutAnimationController(int resourceId)
		{
			ResourceId = resourceId;
		}

		public int ResourceId { get; }
	}

	public class AnimationUtils : Java.Lang.Object
	{
		public static LayoutAnimationController LoadLayoutAnimation(Context context, int id)
		{
			// This stub keeps only the resource id and does not read the layout animation, whereas
			// Android's AnimationUtils parses the XML into a working controller.
			return new LayoutAnimationController(id);
		}
	}
}

// Namespaces the app imports without using anything from them: each holds a marker so that the import compiles.
namespace Android.Views.InputMethods
{
	internal static class ImportedNamespace
	{
	}
}

namespace Android.Animation
{
	internal static class ImportedNamespace
	{
	}
}

namespace Android.Renderscripts
{
	internal static class ImportedNamespace
	{
	}
}

namespace Android.Media
{
	internal static class ImportedNamespace
	{
	}
}
