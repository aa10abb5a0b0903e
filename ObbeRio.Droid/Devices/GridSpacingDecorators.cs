/*
 * Grid item decorations that give each RecyclerView cell extra offsets. One adds only bottom
 * space. The other two split a fixed spacing across the columns of a GridLayoutManager, so every
 * inner gap and both outer edges get the same width. RecyclerView calls GetItemOffsets for each
 * child during layout, and the column-based versions work out the column from the adapter position
 * and the span count.
 */
using Android.Content;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Views;

namespace ObbeRio.Droid.Devices
{
    public class SimpleGridItemDecoration : RecyclerView.ItemDecoration
    {
        private readonly int Spacing;
        public SimpleGridItemDecoration(int spacing)
        {
            Spacing = spacing;
        }

        public override void GetItemOffsets(Rect outRect, View view, RecyclerView parent, RecyclerView.State state)
        {
            // Only the bottom offset is set, so items are stacked with one gap below each.
            outRect.Bottom = Spacing;
        }
    }

    //spacing split evenly between the columns
    public class EqualSpacingItemDecoration : RecyclerView.ItemDecoration
    {
        private readonly int Spacing;
        public EqualSpacingItemDecoration(int spacing)
        {
            Spacing = spacing;
        }

        public override void GetItemOffsets(Rect outRect, View view, RecyclerView parent, RecyclerView.State state)
        {
            int position = parent.GetChildViewHolder(view).AdapterPosition;
            int itemCount = state.ItemCount;
            RecyclerView.LayoutManager layoutManager = parent.GetLayoutManager();
            SetSpacingForDirection(outRect, layoutManager, position, itemCount);
        }

        private void SetSpacingForDirection(Rect outRect, RecyclerView.LayoutManager layoutManager, int position, int itemCount)
        {
            // The cast requires the RecyclerView to use a GridLayoutManager; any other layout
            // manager throws InvalidCastException here.
            int spanCount = ((GridLayoutManager) layoutManager).SpanCount;
            int rowCount = itemCount / spanCount;
            int column = position % spanCount;

            // Example with Spacing 30 and 3 spans: column 0 gets left 30 and right 10, column 1
            // gets left 20 and right 20, and column 2 gets left 10 and right 30. Each inner gap
            // then sums to 30 and both outer edges are 30.
            outRect.Left = Spacing - column * Spacing / spanCount;
            outRect.Right = (column + 1) * Spacing / spanCount;

            // With 7 items and 3 spans, rowCount is 7/3 = 2, and positions 0–4 and 6 pass this
            // test. With 5 items, rowCount is 1 by integer division, so no item gets bottom
            // spacing.
            if (position == itemCount - 1 || itemCount - position >= spanCount)
            {
                //if there are multiple rows, set bottom spacing
                if (rowCount > 1)
                    outRect.Bottom = Spacing;
            }
        }
    }

    //define left/right spacing directly
    public class DefinedGridItemDecoration : RecyclerView.ItemDecoration
    {
        private readonly int Spacing;
        public DefinedGridItemDecoration(int spacing)
        {
            Spacing = spacing;
        }

        public override void GetItemOffsets(Rect outRect, View view, RecyclerView parent, RecyclerView.State state)
        {
            int position = parent.GetChildViewHolder(view).AdapterPosition;
            int itemCount = state.ItemCount;
            RecyclerView.LayoutManager layoutManager = parent.GetLayoutManager();
            SetSpacingForDirection(outRect, layoutManager, position, itemCount);
        }

        private void SetSpacingForDirection(Rect outRect, RecyclerView.LayoutManager layoutManager, int position, int itemCount)
        {
            // Computes the same offsets as EqualSpacingItemDecoration, including the
            // GridLayoutManager cast.
            int spanCount = ((GridLayoutManager) layoutManager).SpanCount;
            int rowCount = itemCount / spanCount;
            int column = position % spanCount;

            outRect.Left = Spacing - column * Spacing / spanCount;
            outRect.Right = (column + 1) * Spacing / spanCount;

            if (position == itemCount - 1 || itemCount - position >= spanCount)
            {
                //if there are multiple rows, set bottom spacing
                if (rowCount > 1)
                    outRect.Bottom = Spacing;
            }
        }
    }
}
