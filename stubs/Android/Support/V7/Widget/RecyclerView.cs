// Stands in for the support library's RecyclerView (+ Adapter, ViewHolder, LayoutManager, ItemDecoration, State,
// ItemAnimator), LinearLayoutManager, GridLayoutManager (+ SpanSizeLookup), DividerItemDecoration and the item
// animators. A RecyclerView shown on screen binds every item of its adapter as a child view (OnCreateViewHolder for
// each view type, OnBindViewHolder for each position), and binds again after the adapter's Notify* calls, on the UI
// thread, as a layout pass would. Nothing is drawn or scrolled: every item is a child.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace Android.Support.V7.Widget
{
	public class RecyclerView : ViewGroup
	{
		public const int NoPosition = -1;

		private readonly List<ViewHolder> holders = new List<ViewHolder>();
		private readonly List<ItemDecoration> decorations = new List<ItemDecoration>();
		private readonly ItemAnimator itemAnimator = new DefaultItemAnimator();
		private readonly object pendingGate = new object();
		private readonly List<int> pendingRemovals = new List<int>();
		private readonly HashSet<int> pendingChanges = new HashSet<int>();
		private bool pendingFullUpdate;
		private bool layoutPosted;
		private Adapter adapter;
		private LayoutManager layoutManager;

		public RecyclerView(Context context) : base(context)
		{
		}

		public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public virtual bool HasFixedSize { get; set; }

		public virtual void SetLayoutManager(LayoutManager layout)
		{
			layoutManager = layout;
			RequestUpdate(-1, false);
		}

		public virtual LayoutManager GetLayoutManager()
		{
			return layoutManager;
		}

		public virtual void SetAdapter(Adapter adapter)
		{
			SwapAdapter(adapter, true);
		}

		// The new adapter takes over; with removeAndRecycleExistingViews the old adapter's item views are recycled first.
		public virtual void SwapAdapter(Adapter adapter, bool removeAndRecycleExistingViews)
		{
			this.adapter?.Unregister(this);
			if (removeAndRecycleExistingViews)
			{
				RecycleAll();
			}
			this.adapter = adapter;
			adapter?.Register(this);
			RequestUpdate(-1, false);
		}

		public virtual Adapter GetAdapter()
		{
			return adapter;
		}

		public virtual void AddItemDecoration(ItemDecoration decor)
		{
			decorations.Add(decor);
			RequestUpdate(-1, false);
		}

		public virtual ItemAnimator GetItemAnimator()
		{
			return itemAnimator;
		}

		public virtual ViewHolder GetChildViewHolder(View child)
		{
			return holders.FirstOrDefault(holder => holder.ItemView == child)
				?? throw new ArgumentException("View " + child + " is not a direct child of " + this);
		}

		internal void RequestUpdate(int changedPosition, bool removed)
		{
			lock (pendingGate)
			{
				if (removed)
				{
					pendingRemovals.Add(changedPosition);
				}
				else if (changedPosition >= 0)
				{
					pendingChanges.Add(changedPosition);
				}
				else
				{
					pendingFullUpdate = true;
				}
				if (layoutPosted)
				{
					return;
				}
				layoutPosted = true;
			}
			AndroidHost.Post(LayoutItems);
		}

		// The layout pass: only a RecyclerView on a shown window (activity, dialog, popup) lays out its items.
		private void LayoutItems()
		{
			List<int> removals;
			List<int> changes;
			bool full;
			lock (pendingGate)
			{
				layoutPosted = false;
				if (adapter == null || layoutManager == null || !IsOnWindow())
				{
					return;
				}
				removals = pendingRemovals.ToList();
				changes = pendingChanges.ToList();
				// Any removal makes every item bind again, whereas the library's RecyclerView only
				// shifts the positions of the holders after a removed item and does not call
				// OnBindViewHolder for them.
				full = pendingFullUpdate || removals.Count > 0;
				pendingRemovals.Clear();
				pendingChanges.Clear();
				pendingFullUpdate = false;
			}
			foreach (int position in removals.Where(position => position >= 0 && position < holders.Count))
			{
				Recycle(holders[position]);
				holders.RemoveAt(position);
			}
			int count = adapter.ItemCount;
			if (full || count != holders.Count)
			{
				changes = Enumerable.Range(0, count).ToList();
			}
			foreach (int position in changes.Where(position => position < count).OrderBy(position => position))
			{
				int viewType = adapter.GetItemViewType(position);
				ViewHolder holder = position < holders.Count ? holders[position] : null;
				if (holder == null || holder.ItemViewType != viewType)
				{
					if (holder != null)
					{
						Recycle(holder);
					}
					holder = adapter.OnCreateViewHolder(this, viewType);
					if (holder.ItemView.Parent != null)
					{
						throw new InvalidOperationException("ViewHolder views must not be attached when created. Ensure that you are not passing 'true' to the attachToRoot parameter of LayoutInflater.inflate(..., boolean attachToRoot)");
					}
					holder.ItemViewType = viewType;
					if (position < holders.Count)
					{
						holders[position] = holder;
					}
					else
					{
						holders.Add(holder);
					}
				}
				holder.Owner = this;
				holder.Position = position;
				adapter.OnBindViewHolder(holder, position);
			}
			while (holders.Count > count)
			{
				Recycle(holders[holders.Count - 1]);
				holders.RemoveAt(holders.Count - 1);
			}
			RemoveAllViews();
			for (int position = 0; position < holders.Count; position++)
			{
				holders[position].Position = position;
				AddView(holders[position].ItemView);
			}
			layoutManager.LayoutChildren(holders);
			State state = new State(count);
			foreach (ViewHolder holder in holders)
			{
				foreach (ItemDecoration decoration in decorations)
				{
					decoration.GetItemOffsets(new Rect(), holder.ItemView, this, state);
				}
			}
		}

		private bool IsOnWindow()
		{
			View root = this;
			while (root.Parent != null)
			{
				root = root.Parent;
			}
			return AndroidHost.Activities.Any(activity => activity.ContentView == root)
				|| AndroidHost.Dialogs.Any(dialog => dialog.ContentView == root)
				|| AndroidHost.PopupWindows.Any(window => window.ContentView == root);
		}

		private void Recycle(ViewHolder holder)
		{
			adapter?.OnViewRecycled(holder);
			holder.Owner = null;
			holder.Position = NoPosition;
		}

		private void RecycleAll()
		{
			foreach (ViewHolder holder in holders)
			{
				Recycle(holder);
			}
			holders.Clear();
			RemoveAllViews();
		}

		protected override string DescribeState()
		{
			return holders.Count + " items" + (layoutManager is GridLayoutManager grid ? " in " + grid.SpanCount + " columns" : string.Empty);
		}

		public abstract class Adapter : Java.Lang.Object
		{
			private readonly List<RecyclerView> observers = new List<RecyclerView>();

			protected Adapter()
			{
			}

			public abstract int ItemCount { get; }

			/// <summary>
			/// A plain setter in this stub, whereas the library's setHasStableIds throws
			/// IllegalStateException while the adapter has registered observers.
			/// </summary>
			public bool HasStableIds { get; set; }

			public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

			public abstract void OnBindViewHolder(ViewHolder holder, int position);

			public virtual int GetItemViewType(int position)
			{
				return 0;
			}

			public virtual long GetItemId(int position)
			{
				return NoPosition;
			}

			public virtual void OnViewRecycled(Java.Lang.Object holder)
			{
			}

			public void NotifyDataSetChanged()
			{
				Notify(-1, false);
			}

			public void NotifyItemChanged(int position)
			{
				Notify(position, false);
			}

			public void NotifyItemRemoved(int position)
			{
				Notify(position, true);
			}

			private void Notify(int position, bool removed)
			{
				List<RecyclerView> views;
				lock (observers)
				{
					views = observers.ToList();
				}
				foreach (RecyclerView view in views)
				{
					view.RequestUpdate(position, removed);
				}
			}

			internal void Register(RecyclerView view)
			{
				lock (observers)
				{
					observers.Add(view);
				}
			}

			internal void Unregister(RecyclerView view)
			{
				lock (observers)
				{
					observers.Remove(view);
				}
			}
		}

		public abstract class ViewHolder : Java.Lang.Object
		{
			protected ViewHolder(View itemView)
			{
				ItemView = itemView ?? throw new ArgumentException("itemView may not be null");
			}

			public View ItemView { get; }

			public int ItemViewType { get; internal set; }

			// Where the item is in the adapter, NoPosition when it is not bound.
			public int AdapterPosition => Owner == null ? NoPosition : Position;

			// The columns it spans and the column it starts at (grid layout).
			public int SpanSize { get; internal set; } = 1;

			public int SpanIndex { get; internal set; }

			internal RecyclerView Owner { get; set; }

			internal int Position { get; set; } = NoPosition;
		}

		public abstract class LayoutManager : Java.Lang.Object
		{
			public virtual bool SupportsPredictiveItemAnimations()
			{
				return false;
			}

			internal virtual void LayoutChildren(IList<ViewHolder> items)
			{
			}
		}

		public abstract class ItemDecoration : Java.Lang.Object
		{
			public virtual void GetItemOffsets(Rect outRect, View view, RecyclerView parent, State state)
			{
				outRect.Set(0, 0, 0, 0);
			}
		}

		public class State : Java.Lang.Object
		{
			internal State(int itemCount)
			{
				ItemCount = itemCount;
			}

			public int ItemCount { get; }
		}

		public abstract class ItemAnimator : Java.Lang.Object
		{
		}
	}

	public abstract class SimpleItemAnimator : RecyclerView.ItemAnimator
	{
		public bool SupportsChangeAnimations { get; set; } = true;
	}

	public class DefaultItemAnimator : SimpleItemAnimator
	{
	}

	public class LinearLayoutManager : RecyclerView.LayoutManager
	{
		public const int Horizontal = 0;
		public const int Vertical = 1;

		public LinearLayoutManager(Context context) : this(context, Vertical, false)
		{
		}

		public LinearLayoutManager(Context context, int orientation, bool reverseLayout)
		{
			Orientation = orientation;
			ReverseLayout = reverseLayout;
		}

		/// <summary>
		/// The attributes are ignored here, so an XML layout always gives a vertical list, whereas
		/// the library reads orientation and reverseLayout from them.
		/// </summary>
		public LinearLayoutManager(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context)
		{
		}

		/// <summary>
		/// Any value is kept here, whereas the library's setOrientation throws
		/// IllegalArgumentException for a value other than Horizontal or Vertical.
		/// </summary>
		public virtual int Orientation { get; set; }

		public virtual bool ReverseLayout { get; set; }

		public virtual bool SmoothScrollbarEnabled { get; set; } = true;
	}

	public class GridLayoutManager : LinearLayoutManager
	{
		private int spanCount = 1;
		private SpanSizeLookup spanSizeLookup;

		public GridLayoutManager(Context context, int spanCount) : base(context)
		{
			SpanCount = spanCount;
		}

		public GridLayoutManager(Context context, int spanCount, int orientation, bool reverseLayout) : base(context, orientation, reverseLayout)
		{
			SpanCount = spanCount;
		}

		/// <summary>
		/// SpanCount stays 1 here, whereas the library reads spanCount from the XML attributes.
		/// </summary>
		public GridLayoutManager(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
		{
		}

		public virtual int SpanCount
		{
			get => spanCount;
			set => spanCount = value >= 1 ? value : throw new ArgumentException("Span count should be at least 1. Provided " + value);
		}

		public virtual void SetSpanSizeLookup(SpanSizeLookup spanSizeLookup)
		{
			this.spanSizeLookup = spanSizeLookup;
		}

		// Each item asks the lookup for its span; items fill a row of SpanCount columns, then the next row.
		internal override void LayoutChildren(IList<RecyclerView.ViewHolder> items)
		{
			int column = 0;
			for (int position = 0; position < items.Count; position++)
			{
				int span = spanSizeLookup?.GetSpanSize(position) ?? 1;
				if (span > spanCount)
				{
					throw new ArgumentException("Item at position " + position + " requires " + span + " spans but GridLayoutManager has only " + spanCount + " spans.");
				}
				if (column + span > spanCount)
				{
					column = 0;
				}
				items[position].SpanSize = span;
				items[position].SpanIndex = column;
				column = (column + span) % spanCount;
			}
		}

		public abstract class SpanSizeLookup : Java.Lang.Object
		{
			protected SpanSizeLookup()
			{
			}

			public abstract int GetSpanSize(int position);
		}
	}

	/// <summary>
	/// Neither context nor orientation is kept, and the inherited offsets stay zero. The library's
	/// DividerItemDecoration instead reads the theme's listDivider drawable, rejects other
	/// orientations, and in GetItemOffsets leaves the divider's height below each item (vertical)
	/// or its width beside it (horizontal).
	/// </summary>
	public class DividerItemDecoration : RecyclerView.ItemDecoration
	{
		// The divider is drawn between items: nothing to lay out here.
		public DividerItemDecoration(Context context, int orientation)
		{
		}
	}
}
