/*
 * Lets each grid cell act as a drop target while a widget is moved to a new position. When a drag
 * whose clip label marks it as a widget move starts, the cell takes layout parameters from the
 * supplied generator for its column and row. While the drag hovers over the cell it shows a
 * highlight shape, which is cleared when the drag leaves. A drop reports the dragged widget id
 * with this cell's column and row. When the drag ends, the cell returns to its default parameters
 * and the end callback runs.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace ObbeRio.Droid
{
    public class GridCellWidgetDragEventListener : Java.Lang.Object, View.IOnDragListener
    {
        private int Column;
        private int Row;
        private FrameLayout.LayoutParams DefaultParams;
        Action<string, int, int> MoveWidgetCallback;
        Action EndMoveWidgetCallback;
        Func<int, int, FrameLayout.LayoutParams> GenerateLayoutParamsMethod;

        public GridCellWidgetDragEventListener(int column, int row, FrameLayout.LayoutParams defaultParams,
            Action<string, int, int> moveWidgetCallback, Func<int, int, FrameLayout.LayoutParams> generateLayoutParamsMethod, Action endMoveWidgetCallback)
        {
            Column = column;
            Row = row;
            DefaultParams = defaultParams;
            MoveWidgetCallback = moveWidgetCallback;
            GenerateLayoutParamsMethod = generateLayoutParamsMethod;
            EndMoveWidgetCallback = endMoveWidgetCallback;
        }

        public bool OnDrag(View view, DragEvent e)
        {
            switch (e.Action)
            {

                case DragAction.Started:
                    // Only drags carrying this clip label are accepted. Returning false for any
                    // other drag keeps this cell out of it.
                    if (e.ClipDescription.Label == "KEY_DRAG_WIDGET_ID")
                    {
                        view.LayoutParameters = GenerateLayoutParamsMethod(Column, Row);
                        view.Invalidate();
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                case DragAction.Entered:
                    view.SetBackgroundResource(Resource.Drawable.AddGridSquareShape);
                    view.Invalidate();
                    return true;
                case DragAction.Location:
                    return true;
                case DragAction.Exited:
                    view.SetBackgroundColor(Android.Graphics.Color.Transparent);       
                    view.Invalidate();
                    return true;
                case DragAction.Drop:
                    // The widget id is the text of the first clip item, so the drag must have been
                    // started with at least one item.
                    var widgetId = e.ClipData.GetItemAt(0).Text;
                    view.SetBackgroundColor(Android.Graphics.Color.Transparent);
                    view.Invalidate();
                    MoveWidgetCallback(widgetId, Column, Row);
                    return true;
                case DragAction.Ended:
                    view.SetBackgroundColor(Android.Graphics.Color.Transparent);
                    // Restores the parameters given at construction, undoing the layout applied
                    // when the drag started.
                    view.LayoutParameters = DefaultParams;
                    view.Invalidate();
                    EndMoveWidgetCallback();
                    return true;
                default:
                    return false;
            }
        }
    }
}
