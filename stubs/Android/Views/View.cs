// Stands in for Android.Views.View and ViewGroup (with the LayoutParams family): a plain view tree that keeps
// id, visibility, enabled, tag and listeners, finds views by id, fires click/long-click/touch/drag events as a
// phone would, queues Post work on the one UI thread, and places children by their layout params (no drawing).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
	public enum ViewStates
	{
		Visible = 0,
		Invisible = 4,
		Gone = 8
	}

	public class View : Java.Lang.Object
	{
		public const int NoId = -1;

		private int? left;
		private int? top;
		private int? right;
		private int? bottom;
		private IOnClickListener clickListener;
		private IOnTouchListener touchListener;
		private IOnDragListener dragListener;

		public View(Context context)
		{
			Context = context;
		}

		public View(Context context, IAttributeSet attrs) : this(context)
		{
		}

		public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context)
		{
		}

		protected View(IntPtr javaReference, JniHandleOwnership transfer)
		{
		}

		public virtual Context Context { get; }

		public virtual int Id { get; set; } = NoId;

		public ViewGroup Parent { get; internal set; }

		public virtual ViewStates Visibility { get; set; } = ViewStates.Visible;

		public virtual bool Enabled { get; set; } = true;

		public virtual bool Clickable { get; set; }

		public virtual bool Pressed { get; set; }

		public virtual Java.Lang.Object Tag { get; set; }

		public virtual ViewGroup.LayoutParams LayoutParameters { get; set; }

		public virtual Drawable Background { get; set; }

		public virtual float Elevation { get; set; }

		public virtual float TranslationZ { get; set; }

		public virtual bool NestedScrollingEnabled { get; set; } = true;

		public virtual bool ScrollbarFadingEnabled { get; set; } = true;

		// Shown when it and all its parents are visible.
		public bool IsShown => Visibility == ViewStates.Visible && (Parent == null || Parent.IsShown);

		public int Left
		{
			// No layout pass runs in this stub: unless set, Left and Top come only from the view's
			// own margins, so siblings in a container are not stacked and each starts at its own
			// margins, whereas Android's parent layout positions each child.
			get => left ?? (LayoutParameters as ViewGroup.MarginLayoutParams)?.LeftMargin ?? 0;
			set => left = value;
		}

		public int Top
		{
			get => top ?? (LayoutParameters as ViewGroup.MarginLayoutParams)?.TopMargin ?? 0;
			set => top = value;
		}

		public int Right
		{
			get => right ?? Left + MeasureSize(true);
			set => right = value;
		}

		public int Bottom
		{
			get => bottom ?? Top + MeasureSize(false);
			set => bottom = value;
		}

		public int Width => Right - Left;

		public int Height => Bottom - Top;

		// A fixed size is kept, match_parent takes the parent's size (the screen for a root view), wrap_content is 0.
		private int MeasureSize(bool horizontal)
		{
			ViewGroup.LayoutParams layout = LayoutParameters;
			int requested = layout == null ? ViewGroup.LayoutParams.MatchParent : (horizontal ? layout.Width : layout.Height);
			if (requested >= 0)
			{
				return requested;
			}
			// In this stub wrap_content measures as 0, whereas Android sizes the view to its
			// content.
			if (requested == ViewGroup.LayoutParams.WrapContent && (Parent != null || layout != null))
			{
				return 0;
			}
			int available = Parent != null ? (horizontal ? Parent.Width : Parent.Height) : (horizontal ? DisplayMetrics.Screen.WidthPixels : DisplayMetrics.Screen.HeightPixels);
			if (layout is ViewGroup.MarginLayoutParams margins)
			{
				available -= horizontal ? margins.LeftMargin + margins.RightMargin : margins.TopMargin + margins.BottomMargin;
			}
			return Math.Max(0, available);
		}

		public event EventHandler Click;

		public event EventHandler<LongClickEventArgs> LongClick;

		public event EventHandler<TouchEventArgs> Touch;

		public event EventHandler<DragEventArgs> Drag;

		public bool HasClickHandlers => Click != null || clickListener != null;

		public virtual void SetOnClickListener(IOnClickListener l)
		{
			clickListener = l;
			Clickable = Clickable || l != null;
		}

		public virtual void SetOnTouchListener(IOnTouchListener l)
		{
			touchListener = l;
		}

		public virtual void SetOnDragListener(IOnDragListener l)
		{
			dragListener = l;
		}

		// A tap: the click listener and Click handlers run (as on a phone, the caller decides whether the view is enabled).
		public virtual bool PerformClick()
		{
			bool handled = false;
			AndroidHost.Dispatch(() =>
			{
				if (clickListener != null)
				{
					clickListener.OnClick(this);
					handled = true;
				}
				if (Click != null)
				{
					Click(this, EventArgs.Empty);
					handled = true;
				}
			});
			return handled;
		}

		public virtual bool PerformLongClick()
		{
			bool handled = false;
			AndroidHost.Dispatch(() =>
			{
				if (LongClick != null)
				{
					LongClickEventArgs args = new LongClickEventArgs(true);
					LongClick(this, args);
					handled = args.Handled;
				}
			});
			return handled;
		}

		// A touch: the touch listener, then Touch handlers, then the view's own OnTouchEvent.
		public virtual bool DispatchTouchEvent(MotionEvent e)
		{
			bool handled = false;
			AndroidHost.Dispatch(() =>
			{
				if (Enabled && touchListener != null)
				{
					handled = touchListener.OnTouch(this, e);
				}
				if (!handled && Touch != null)
				{
					TouchEventArgs args = new TouchEventArgs(true, e);
					Touch(this, args);
					handled = args.Handled;
				}
				if (!handled)
				{
					handled = OnTouchEvent(e);
				}
			});
			return handled;
		}

		public virtual bool OnTouchEvent(MotionEvent e)
		{
			// In this stub a disabled clickable view does not consume the event, and any Up clicks
			// even without an earlier Down on the view, whereas Android needs the view pressed by
			// a Down and also starts a long-press timer on Down.
			if (Enabled && e.Action == MotionEventActions.Up && (Clickable || HasClickHandlers))
			{
				return PerformClick();
			}
			return false;
		}

		public virtual bool DispatchDragEvent(DragEvent e)
		{
			bool handled = false;
			AndroidHost.Dispatch(() =>
			{
				if (dragListener != null)
				{
					handled = dragListener.OnDrag(this, e);
				}
				if (!handled && Drag != null)
				{
					DragEventArgs args = new DragEventArgs(true, e);
					Drag(this, args);
					handled = args.Handled;
				}
			});
			return handled;
		}

		public bool HasDragListener => dragListener != null || Drag != null;

		public bool StartDrag(ClipData data, DragShadowBuilder shadowBuilder, Java.Lang.Object myLocalState, int flags)
		{
			return StartDragAndDrop(data, shadowBuilder, myLocalState, flags);
		}

		public bool StartDragAndDrop(ClipData data, DragShadowBuilder shadowBuilder, Java.Lang.Object myLocalState, int flags)
		{
			AndroidHost.StartDrag(this, data, shadowBuilder, myLocalState);
			// This stub always returns true, whereas Android's StartDragAndDrop returns false when
			// the system cannot start the drag.
			return true;
		}

		public bool Post(Action action)
		{
			AndroidHost.Post(action);
			return true;
		}

		public virtual void Invalidate()
		{
		}

		public virtual bool PerformHapticFeedback(FeedbackConstants feedbackConstant)
		{
			// This stub always returns true, whereas Android returns false when no feedback is
			// performed, for example when haptic feedback is disabled for the view.
			return true;
		}

		public virtual void SetBackgroundColor(Color color)
		{
			Background = new ColorDrawable(color);
		}

		public virtual void SetBackgroundResource(int resid)
		{
			Background = resid == 0 ? null : Drawable.FromResource(resid);
		}

		public virtual void GetLocationOnScreen(int[] outLocation)
		{
			int x = 0;
			int y = 0;
			for (View view = this; view != null; view = view.Parent)
			{
				x += view.Left;
				y += view.Top;
			}
			outLocation[0] = x;
			outLocation[1] = y;
		}

		public virtual View FindViewById(int id)
		{
			// This stub looks up NoId like any other id, so it can return a view that never got an
			// id, whereas Android's FindViewById returns null for NoId.
			return FindViewTraversal(id);
		}

		public T FindViewById<T>(int id) where T : View
		{
			return CastFound<T>(FindViewById(id), id);
		}

		internal static T CastFound<T>(View found, int id) where T : View
		{
			if (found == null || found is T)
			{
				return (T)found;
			}
			throw new InvalidCastException("View '" + (ResourceCatalog.IdName(id) ?? id.ToString()) + "' is a " + found.GetType().FullName + ", not a " + typeof(T).FullName);
		}

		protected internal virtual View FindViewTraversal(int id)
		{
			return Id == id ? this : null;
		}

		// Called by the layout inflater with the element's attributes ("android:text", "app:menu" ...) before children are added.
		protected internal virtual void OnInflate(IDictionary<string, string> attributes)
		{
			if (attributes.TryGetValue("android:id", out string id))
			{
				Id = ResourceCatalog.ResolveReference(id);
			}
			if (attributes.TryGetValue("android:visibility", out string visibility))
			{
				Visibility = visibility == "gone" ? ViewStates.Gone : visibility == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
			}
			if (attributes.TryGetValue("android:enabled", out string enabled))
			{
				Enabled = enabled != "false";
			}
			if (attributes.TryGetValue("android:clickable", out string clickable))
			{
				Clickable = clickable == "true";
			}
			if (attributes.TryGetValue("android:tag", out string tag))
			{
				Tag = ResourceCatalog.ResolveText(tag);
			}
			// Only @ references set the background in this stub, whereas Android also accepts
			// color literals such as #RRGGBB.
			if (attributes.TryGetValue("android:background", out string background) && background.StartsWith("@", StringComparison.Ordinal))
			{
				int resource = ResourceCatalog.ResolveReference(background);
				Background = resource == 0 ? null : Drawable.FromResource(resource);
			}
		}

		// Called by the layout inflater after the element's children were added.
		protected internal virtual void OnFinishInflate()
		{
		}

		// One line for the host's screen dump: type, id name and state.
		public virtual string Describe()
		{
			StringBuilder text = new StringBuilder(GetType().Name);
			string name = Id == NoId ? null : ResourceCatalog.IdName(Id);
			if (name != null)
			{
				text.Append(" #").Append(name);
			}
			if (Visibility != ViewStates.Visible)
			{
				text.Append(" [").Append(Visibility.ToString().ToLowerInvariant()).Append(']');
			}
			if (!Enabled)
			{
				text.Append(" [disabled]");
			}
			string state = DescribeState();
			if (!string.IsNullOrEmpty(state))
			{
				text.Append(' ').Append(state);
			}
			return text.ToString();
		}

		protected virtual string DescribeState()
		{
			return null;
		}

		public interface IOnClickListener : IJavaObject
		{
			void OnClick(View v);
		}

		public interface IOnTouchListener : IJavaObject
		{
			bool OnTouch(View v, MotionEvent e);
		}

		public interface IOnDragListener : IJavaObject
		{
			bool OnDrag(View v, DragEvent e);
		}

		public class LongClickEventArgs : EventArgs
		{
			public LongClickEventArgs(bool handled)
			{
				Handled = handled;
			}

			public bool Handled { get; set; }
		}

		public class TouchEventArgs : EventArgs
		{
			public TouchEventArgs(bool handled, MotionEvent e)
			{
				Handled = handled;
				Event = e;
			}

			public bool Handled { get; set; }

			public MotionEvent Event { get; }
		}

		public class DragEventArgs : EventArgs
		{
			public DragEventArgs(bool handled, DragEvent e)
			{
				Handled = handled;
				Event = e;
			}

			public bool Handled { get; set; }

			public DragEvent Event { get; }
		}

		public class DragShadowBuilder : Java.Lang.Object
		{
			public DragShadowBuilder(View view)
			{
				View = view;
			}

			public View View { get; }

			public virtual void OnProvideShadowMetrics(Point outShadowSize, Point outShadowTouchPoint)
			{
				outShadowSize.Set(View?.Width ?? 0, View?.Height ?? 0);
				outShadowTouchPoint.Set(outShadowSize.X / 2, outShadowSize.Y / 2);
			}
		}
	}

	public class ViewGroup : View
	{
		private readonly List<View> children = new List<View>();

		public ViewGroup(Context context) : base(context)
		{
		}

		public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
		}

		public virtual Android.Views.Animations.LayoutAnimationController LayoutAnimation { get; set; }

		public virtual int ChildCount => children.Count;

		public virtual View GetChildAt(int index)
		{
			return index >= 0 && index < children.Count ? children[index] : null;
		}

		public virtual void AddView(View child)
		{
			AddView(child, -1);
		}

		public virtual void AddView(View child, int index)
		{
			if (child.Parent != null)
			{
				throw new InvalidOperationException("The specified child already has a parent. You must call RemoveView() on the child's parent first.");
			}
			if (child.LayoutParameters == null)
			{
				child.LayoutParameters = GenerateLayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
			}
			child.Parent = this;
			// In this stub an index past the end appends the child, whereas Android's ViewGroup
			// throws IndexOutOfBoundsException.
			if (index < 0 || index > children.Count)
			{
				children.Add(child);
			}
			else
			{
				children.Insert(index, child);
			}
		}

		public virtual void AddView(View child, LayoutParams layoutParams)
		{
			child.LayoutParameters = layoutParams;
			AddView(child, -1);
		}

		public virtual void RemoveView(View view)
		{
			if (children.Remove(view))
			{
				view.Parent = null;
			}
		}

		public virtual void RemoveAllViews()
		{
			foreach (View child in children)
			{
				child.Parent = null;
			}
			children.Clear();
		}

		/// <summary>
		/// This stub never calls it, because ViewGroup keeps View's DispatchTouchEvent, so touches
		/// are not routed to children as Android's ViewGroup does.
		/// </summary>
		public virtual bool OnInterceptTouchEvent(MotionEvent ev)
		{
			return false;
		}

		// The layout params this container gives a child (inflated or added without any).
		protected internal virtual LayoutParams GenerateLayoutParams(int width, int height)
		{
			// This stub gives every child MarginLayoutParams, whereas Android's plain ViewGroup
			// generates LayoutParams without margins.
			return new MarginLayoutParams(width, height);
		}

		protected internal override View FindViewTraversal(int id)
		{
			if (Id == id)
			{
				return this;
			}
			foreach (View child in children.ToList())
			{
				View found = child.FindViewTraversal(id);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1;
			public const int WrapContent = -2;

			public LayoutParams(int width, int height)
			{
				Width = width;
				Height = height;
			}

			public LayoutParams(LayoutParams source) : this(source.Width, source.Height)
			{
			}

			public int Width { get; set; }

			public int Height { get; set; }
		}

		public class MarginLayoutParams : LayoutParams
		{
			public MarginLayoutParams(int width, int height) : base(width, height)
			{
			}

			public MarginLayoutParams(LayoutParams source) : base(source)
			{
				if (source is MarginLayoutParams margins)
				{
					SetMargins(margins.LeftMargin, margins.TopMargin, margins.RightMargin, margins.BottomMargin);
				}
			}

			public int LeftMargin { get; set; }

			public int TopMargin { get; set; }

			public int RightMargin { get; set; }

			public int BottomMargin { get; set; }

			public virtual void SetMargins(int left, int top, int right, int bottom)
			{
				LeftMargin = left;
				TopMargin = top;
				RightMargin = right;
				BottomMargin = bottom;
			}
		}
	}

	public class ContextThemeWrapper : ContextWrapper
	{
		public ContextThemeWrapper()
		{
		}

		protected ContextThemeWrapper(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}
	}
}
