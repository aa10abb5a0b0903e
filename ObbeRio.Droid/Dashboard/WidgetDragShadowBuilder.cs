/*
 * Builds a drag shadow the size of the dragged view, touched at the center of one grid cell.
 */
using Android.Graphics;
using Android.Views;

namespace ObbeRio.Droid.Dashboard
{
    public class WidgetDragShadowBuilder : View.DragShadowBuilder
    {
        public WidgetDragShadowBuilder(int columnWidth, int rowHeight, View view) : base(view)
        {
            ColumnWidth = columnWidth;
            RowHeight = rowHeight;
        }

        public override void OnProvideShadowMetrics(Point outShadowSize, Point outShadowTouchPoint)
        {
            outShadowSize.Set(View.Width, View.Height);
            // With 200 px columns and 120 px rows, the touch point is (100, 60).
            outShadowTouchPoint.Set(ColumnWidth / 2, RowHeight / 2);
        }

        int ColumnWidth;
        int RowHeight;
    }
}
