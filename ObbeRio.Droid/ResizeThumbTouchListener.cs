/*
 * Resizes a placed widget when one of its four edge handles is dragged; each instance serves one
 * side, and OnTouch passes events to that side's handler. While the finger moves, the handler
 * stretches the outer container and the centered inner border, so the dragged edge follows the
 * finger and the opposite edge stays put. On release that edge snaps to the nearest grid line. If
 * the span changes and CanResizeInCellMethod approves, ResizeWidgetMethod receives the new area;
 * otherwise the container returns to the widget's current cells. Density and the cell sizes must
 * be set before touches arrive.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using ObbeRio.Model;

namespace ObbeRio.Droid
{
    public class ResizeThumbTouchListener : Java.Lang.Object, View.IOnTouchListener
    {
        /// <summary>
        /// Screen density factor; it is used only to turn the 18 dp Margin into pixels.
        /// </summary>
        public float Density { get; set; }
        /// <summary>
        /// Called with widget id, column, row, column span and row span once a release lands on a
        /// new, approved size.
        /// </summary>
        private Action<string, int, int, int, int> ResizeWidgetMethod;
        /// <summary>
        /// Takes the same arguments as ResizeWidgetMethod and decides whether the widget may occupy
        /// that area.
        /// </summary>
        private Func<string, int, int, int, int, bool> CanResizeInCellMethod;
        private View ResizeContainer;
        /// <summary>
        /// The visible frame inside the container, looked up by id in the constructor.
        /// </summary>
        private View ResizeBorder;
        private Widget Widget;
        private ERectangleSide Side;
        /// <summary>
        /// Window.Top turns raw screen y into window y for the top and bottom handles, and
        /// Window.Right caps the right handle.
        /// </summary>
        private Android.Graphics.Rect Window;

        /// <summary>
        /// Width of one grid column in pixels; it must be nonzero, because the release step divides
        /// by it.
        /// </summary>
        public int ColumnWidthPixels { get; set; }
        public int RowHeightPixels { get; set; }
        /// <summary>
        /// Gap between the container edge and the widget edge. With Density 2 it is 36 pixels, and
        /// in the dimension being resized the container is two Margins larger than its border.
        /// </summary>
        private int Margin => (int)(Density * 18);

        public ResizeThumbTouchListener(ERectangleSide side, Action<string, int, int, int, int> resizeWidgetMethod,
            Func<string, int, int, int, int, bool> canResizeInCellMethod, View resizeContainer, Widget widget, Android.Graphics.Rect window)
        {
            Side = side;
            ResizeWidgetMethod = resizeWidgetMethod;
            CanResizeInCellMethod = canResizeInCellMethod;
            ResizeContainer = resizeContainer;
            ResizeBorder = ResizeContainer.FindViewById(Resource.Id.ResizePanelBorder);
            Widget = widget;
            Window = window;
        }

        public bool OnTouch(View v, MotionEvent e)
        {
            // Side is fixed at construction, so one instance only ever resizes through one edge;
            // an unknown side consumes nothing.
            switch (Side)
            {
                case ERectangleSide.Left:
                    return OnLeftTouch(e);
                case ERectangleSide.Top:
                    return OnTopTouch(e);
                case ERectangleSide.Right:
                    return OnRightTouch(e);
                case ERectangleSide.Bottom:
                    return OnBottomTouch(e);
            }
            return false;
        }

        private bool OnLeftTouch(MotionEvent motionEvent)
        {
            var borderLayoutParams = (RelativeLayout.LayoutParams)ResizeBorder.LayoutParameters;
            var outerLayoutParams = (FrameLayout.LayoutParams)ResizeContainer.LayoutParameters;
            var containerParams = new FrameLayout.LayoutParams(outerLayoutParams.Width, outerLayoutParams.Height);
            switch (motionEvent.Action)
            {
                // Returning true consumes the down event, so the later events of the gesture reach
                // this listener.
                case MotionEventActions.Down:
                    return true;
                case MotionEventActions.Move:
                    var moveX = motionEvent.RawX - 10;
                    // Positions left of the screen edge, or so far right that less than a Margin
                    // would remain before the container's right edge, are ignored; returning true
                    // keeps the gesture alive.
                    if (moveX < 0 || moveX > ResizeContainer.Right - Margin)
                    {
                        return true;
                    }
                    // The container's left edge sits one Margin left of the finger and its right
                    // edge stays fixed. With Margin 36, a finger position of 300 and Right 900,
                    // the left becomes 264 and the width 636.
                    var leftOfContainer = (int)moveX - Margin;
                    var widthOfBox = ResizeContainer.Right - leftOfContainer;
                    // A box smaller than one column plus both Margins is refused, so with
                    // 200-pixel columns and Margin 36 the width never drops below 272.
                    if (widthOfBox < ColumnWidthPixels + (Margin * 2))
                    {
                        return true;
                    }
                    containerParams = new FrameLayout.LayoutParams(widthOfBox, outerLayoutParams.Height);
                    containerParams.SetMargins(leftOfContainer, outerLayoutParams.TopMargin, 0, 0);
                    ResizeContainer.LayoutParameters = containerParams;
                    ResizeContainer.Invalidate();

                    // The border follows the container but stays two Margins narrower, centered in
                    // it.
                    var dragBorderParams = new RelativeLayout.LayoutParams(widthOfBox - (Margin * 2), borderLayoutParams.Height);
                    dragBorderParams.AddRule(LayoutRules.CenterInParent);
                    ResizeBorder.LayoutParameters = dragBorderParams;
                    ResizeBorder.Invalidate();
                    return true;
                case MotionEventActions.Up:
                    // The container's left edge snaps to the nearest column line. With 200-pixel
                    // columns, Left 530 gives column 2 with remainder 130, which is at least half
                    // a column, so the result is column 3.
                    var newColumn = (ResizeContainer.Left) / ColumnWidthPixels;
                    var move = (ResizeContainer.Left) % ColumnWidthPixels < (ColumnWidthPixels / 2) ? false : true;
                    if (move)
                    { newColumn++; }
                    // Moving the left edge left grows the span by the same number of columns. A
                    // widget at column 4 whose edge snaps to column 3 gets a change of +1.
                    var columnSpanChange = (Widget.Column - newColumn);
                    // Pixel bounds of the widget's current cells, used to put the container back
                    // when no resize is made.
                    var pixelWidth = ((Widget.ColumnSpan) * ColumnWidthPixels);
                    var pixelLeft = (Widget.Column * ColumnWidthPixels);

                    // Check if widget resize is possible
                    if (columnSpanChange != 0)
                    {
                        if (CanResizeInCellMethod(Widget.Id, newColumn, Widget.Row, (Widget.ColumnSpan + columnSpanChange), Widget.RowSpan))
                        {
                            var newColSpan = Widget.ColumnSpan + columnSpanChange;
                            // After approval the span is still forced to at least one column.
                            if (newColSpan <= 0) { newColSpan = 1; }
                            // On success the container is left as dragged and the method returns
                            // at once.
                            ResizeWidgetMethod(Widget.Id, newColumn, Widget.Row, newColSpan, Widget.RowSpan);
                            return true;
                        }
                    }

                    // we're releasing the finger, resize the container to one that fits
                    containerParams = new FrameLayout.LayoutParams(pixelWidth + Margin * 2, outerLayoutParams.Height);
                    // Puts the container back one Margin outside the widget's current cells when
                    // the span is unchanged or the resize was refused.
                    containerParams.SetMargins(pixelLeft - Margin, outerLayoutParams.TopMargin, 0, 0);
                    ResizeContainer.LayoutParameters = containerParams;
                    ResizeContainer.Invalidate();
                    var borderParams = new RelativeLayout.LayoutParams(pixelWidth, borderLayoutParams.Height);
                    borderParams.AddRule(LayoutRules.CenterInParent);
                    ResizeBorder.LayoutParameters = borderParams;
                    ResizeBorder.Invalidate();
                    return true;
            }

            return true;
        }

        private bool OnTopTouch(MotionEvent motionEvent)
        {
            var borderLayoutParams = (RelativeLayout.LayoutParams)ResizeBorder.LayoutParameters;
            var outerLayoutParams = (FrameLayout.LayoutParams)ResizeContainer.LayoutParameters;
            var containerParams = new FrameLayout.LayoutParams(outerLayoutParams.Width, outerLayoutParams.Height);
            switch (motionEvent.Action)
            {
                case MotionEventActions.Move:
                    // RawY is a screen coordinate; subtracting Window.Top gives the position
                    // within the window.
                    var moveY = motionEvent.RawY - Window.Top;
                    if (moveY < 0 || moveY > ResizeContainer.Bottom + Window.Top)
                    {
                        return true;
                    }
                    // The top edge moves to one Margin above the finger while the bottom stays
                    // fixed, so the height grows as the finger moves up.
                    var topOfContainer = (int)moveY - Margin;
                    var heightOfBox = ResizeContainer.Bottom - topOfContainer;

                    // Heights below one row plus both Margins are refused.
                    if (heightOfBox < RowHeightPixels + (Margin * 2))
                    {
                        return true;
                    }

                    containerParams = new FrameLayout.LayoutParams(outerLayoutParams.Width, heightOfBox);
                    containerParams.SetMargins(outerLayoutParams.LeftMargin, topOfContainer, 0, 0);
                    ResizeContainer.LayoutParameters = containerParams;
                    ResizeContainer.Invalidate();

                    var dragBorderParams = new RelativeLayout.LayoutParams(borderLayoutParams.Width, heightOfBox - (Margin * 2));
                    dragBorderParams.AddRule(LayoutRules.CenterInParent);
                    ResizeBorder.LayoutParameters = dragBorderParams;
                    ResizeBorder.Invalidate();
                    return true;
                case MotionEventActions.Up:
                    // The top edge snaps to the nearest row line. With 150-pixel rows, Top 320
                    // gives row 2 with remainder 20, which is below half a row, so row 2 stays.
                    var newRow = (ResizeContainer.Top) / RowHeightPixels;
                    var move = (ResizeContainer.Top) % RowHeightPixels < (RowHeightPixels / 2) ? false : true;
                    if (move)
                    { newRow++; }
                    // Raising the top edge by one row makes this +1, and the row span grows by the
                    // same amount.
                    var rowSpanChange = (Widget.Row - newRow);
                    var pixelHeight = ((Widget.RowSpan) * RowHeightPixels);
                    var pixelTop = (Widget.Row * RowHeightPixels);

                    if (rowSpanChange != 0)
                    {
                        if (CanResizeInCellMethod(Widget.Id, Widget.Column, newRow, Widget.ColumnSpan, (Widget.RowSpan + rowSpanChange)))
                        {
                            var newRowSpan = Widget.RowSpan + rowSpanChange;
                            ResizeWidgetMethod(Widget.Id, Widget.Column, newRow, Widget.ColumnSpan, newRowSpan);
                            return true;
                        }
                    }

                    // Puts the container back around the widget's current rows, keeping its left
                    // margin.
                    containerParams = new FrameLayout.LayoutParams(outerLayoutParams.Width, pixelHeight + Margin * 2);
                    containerParams.SetMargins(outerLayoutParams.LeftMargin, pixelTop - Margin, 0, 0);
                    ResizeContainer.LayoutParameters = containerParams;
                    ResizeContainer.Invalidate();
                    var borderParams = new RelativeLayout.LayoutParams(borderLayoutParams.Width, pixelHeight);
                    borderParams.AddRule(LayoutRules.CenterInParent);
                    ResizeBorder.LayoutParameters = borderParams;
                    ResizeBorder.Invalidate();
                    break;
            }
            return true;
        }

        private bool OnRightTouch(MotionEvent motionEvent)
        {
            var borderLayoutParams = (RelativeLayout.LayoutParams)ResizeBorder.LayoutParameters;
            var outerLayoutParams = (FrameLayout.LayoutParams)ResizeContainer.LayoutParameters;
            var containerParams = new FrameLayout.LayoutParams(outerLayoutParams.Width, outerLayoutParams.Height);
            switch (motionEvent.Action)
            {
                case MotionEventActions.Move:
                    var moveX = motionEvent.RawX + 10;
                    // The finger must stay at least one Margin right of the container's left edge
                    // and no further right than Window.Right.
                    if (moveX < ResizeContainer.Left + Margin || moveX > Window.Right)
                    {
                        return true;
                    }
                    // The left margin stays unchanged, so only the right edge follows the finger.
                    var widthOfBox = (int)(moveX - ResizeContainer.Left);
                    if (widthOfBox < ColumnWidthPixels + (Margin * 2))
                    {
                        return true;
                    }
                    containerParams = new FrameLayout.LayoutParams(widthOfBox, outerLayoutParams.Height);
                    containerParams.SetMargins(outerLayoutParams.LeftMargin, outerLayoutParams.TopMargin, 0, 0);
                    ResizeContainer.LayoutParameters = containerParams;
                    ResizeContainer.Invalidate();

                    var dragBorderParams = new RelativeLayout.LayoutParams(widthOfBox - (Margin * 2), borderLayoutParams.Height);
                    dragBorderParams.AddRule(LayoutRules.CenterInParent);
                    ResizeBorder.LayoutParameters = dragBorderParams;
                    ResizeBorder.Invalidate();
                    return true;
                case MotionEventActions.Up:
                    // The container's right edge snaps to the nearest column line, giving the
                    // column just past the widget's last one.
                    var newColumn = (ResizeContainer.Right) / ColumnWidthPixels;
                    var move = (ResizeContainer.Right) % ColumnWidthPixels < (ColumnWidthPixels / 2) ? false : true;
                    if (move)
                    { newColumn++; }
                    // Compares the old end column with the snapped one. A widget at column 1
                    // spanning 3 ends at 4; a right edge snapping to 5 gives a change of -1 and a
                    // new span of 4.
                    var columnSpanChange = (Widget.Column + Widget.ColumnSpan) - newColumn;
                    var newColumnSpan = Widget.ColumnSpan - columnSpanChange;

                    var pixelWidth = ((Widget.ColumnSpan) * ColumnWidthPixels);
                    if (columnSpanChange != 0)
                    {
                        if (CanResizeInCellMethod(Widget.Id, Widget.Column, Widget.Row, newColumnSpan, Widget.RowSpan))
                        {
                            ResizeWidgetMethod(Widget.Id, Widget.Column, Widget.Row, newColumnSpan, Widget.RowSpan);
                            return true;
                        }
                    }

                    // Restores the width of the current span plus two Margins, keeping the left
                    // position.
                    containerParams = new FrameLayout.LayoutParams(pixelWidth + Margin * 2, outerLayoutParams.Height);
                    containerParams.SetMargins(outerLayoutParams.LeftMargin, outerLayoutParams.TopMargin, 0, 0);
                    ResizeContainer.LayoutParameters = containerParams;
                    ResizeContainer.Invalidate();
                    var borderParams = new RelativeLayout.LayoutParams(pixelWidth, borderLayoutParams.Height);
                    borderParams.AddRule(LayoutRules.CenterInParent);
                    ResizeBorder.LayoutParameters = borderParams;
                    ResizeBorder.Invalidate();
                    break;
            }
            return true;
        }

        private bool OnBottomTouch(MotionEvent motionEvent)
        {
            var borderLayoutParams = (RelativeLayout.LayoutParams)ResizeBorder.LayoutParameters;
            var outerLayoutParams = (FrameLayout.LayoutParams)ResizeContainer.LayoutParameters;
            var containerParams = new FrameLayout.LayoutParams(outerLayoutParams.Width, outerLayoutParams.Height);
            switch (motionEvent.Action)
            {
                case MotionEventActions.Move:
                    var moveY = motionEvent.RawY - Window.Top;
                    // Only a lower limit applies here: the finger must stay one Margin below the
                    // container's top.
                    if (moveY < ResizeContainer.Top + Margin)
                    {
                        return true;
                    }
                    // Height runs from the container's fixed top down to the finger.
                    var heightOfBox = (int)moveY - ResizeContainer.Top;
                    if (heightOfBox < RowHeightPixels + (Margin * 2))
                    {
                        return true;
                    }
                    containerParams = new FrameLayout.LayoutParams(outerLayoutParams.Width, heightOfBox);
                    containerParams.SetMargins(outerLayoutParams.LeftMargin, outerLayoutParams.TopMargin, 0, 0);
                    ResizeContainer.LayoutParameters = containerParams;
                    ResizeContainer.Invalidate();

                    var dragBorderParams = new RelativeLayout.LayoutParams(borderLayoutParams.Width, heightOfBox - (Margin * 2));
                    dragBorderParams.AddRule(LayoutRules.CenterInParent);
                    ResizeBorder.LayoutParameters = dragBorderParams;
                    ResizeBorder.Invalidate();
                    return true;
                case MotionEventActions.Up:
                    // The bottom edge snaps to the nearest row line, the row just below the
                    // widget's last one.
                    var newRow = ResizeContainer.Bottom / RowHeightPixels;
                    var move = ResizeContainer.Bottom % RowHeightPixels < (RowHeightPixels / 2) ? false : true;
                    if (move)
                    { newRow++; }

                    // A widget at row 2 spanning 2 ends at row 4; a bottom snapping to 3 gives a
                    // change of 1 and a new span of 1.
                    var rowSpanChange = (Widget.Row + Widget.RowSpan) - newRow;
                    var newRowSpan = Widget.RowSpan - rowSpanChange;

                    var pixelHeight = ((Widget.RowSpan) * RowHeightPixels);
                    if (rowSpanChange != 0)
                    {
                        if (CanResizeInCellMethod(Widget.Id, Widget.Column, Widget.Row, Widget.ColumnSpan, newRowSpan))
                        {
                            ResizeWidgetMethod(Widget.Id, Widget.Column, Widget.Row, Widget.ColumnSpan, newRowSpan);
                            pixelHeight = newRowSpan * RowHeightPixels;
                            return true;
                        }
                    }

                    // Restores the height of the current span plus two Margins, keeping the top
                    // and left in place.
                    containerParams = new FrameLayout.LayoutParams(outerLayoutParams.Width, pixelHeight + Margin * 2);
                    containerParams.SetMargins(outerLayoutParams.LeftMargin, outerLayoutParams.TopMargin, 0, 0);
                    ResizeContainer.LayoutParameters = containerParams;
                    ResizeContainer.Invalidate();
                    var borderParams = new RelativeLayout.LayoutParams(borderLayoutParams.Width, pixelHeight);
                    borderParams.AddRule(LayoutRules.CenterInParent);
                    ResizeBorder.LayoutParameters = borderParams;
                    ResizeBorder.Invalidate();
                    break;
            }
            return true;
        }

        /// <summary>
        /// Builds params for a grid area inset by margin on every side. With 200-by-150 cells,
        /// column 2, row 1, a one-by-one span and margin 10, the width is 180, the height 130, the
        /// left 410 and the top 160.
        /// </summary>
        private FrameLayout.LayoutParams GenerateGridLayoutParams(int column, int row, int columnSpan, int rowSpan, int margin)
        {
            var height = (rowSpan * RowHeightPixels) - (margin * 2);
            var width = (columnSpan * ColumnWidthPixels) - (margin * 2);
            var hMargin = (column * ColumnWidthPixels) + margin;
            var vMargin = (row * RowHeightPixels) + margin;
            var layoutParams = new FrameLayout.LayoutParams(width, height);
            layoutParams.SetMargins(hMargin, vMargin, 0, 0);

            return layoutParams;
        }
    }
}
