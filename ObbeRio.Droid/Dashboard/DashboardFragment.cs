/*
 * Shows one dashboard as a grid of widget cards, each placed by absolute margins inside a
 * FrameLayout, with a second FrameLayout that holds drop-target cells and the resize frame. A
 * DashboardViewModel owns the grid geometry, widget positions and occupied cells. The fragment
 * listens to its load, update and error events between OnStart and OnStop, and builds or refreshes
 * one view holder per widget id. Clicks, long clicks and drags on the cards lead to device
 * control, running events, a popup menu, drag-and-drop moves or the resize frame. Each completed
 * move or resize writes the widgets file through the view model.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.Constraints;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using ObbeRio.Droid.Util;
using ObbeRio.Model;
using ObbeRio.Model.Devices;
using ObbeRio.Model.EventArguments;
using ObbeRio.Model.Widgets;
using ObbeRio.ViewModel.Dashboards;
using System;
using System.Collections.Generic;
using Object = Java.Lang.Object;
using PopupMenu = Android.Support.V7.Widget.PopupMenu;
using HsLog = ObbeRio.Util.HsLog;

namespace ObbeRio.Droid.Dashboard
{
    /// <summary>
    /// Implements View.IOnTouchListener only so that touches on the widget grid itself can close
    /// the resize frame; OnCreateView registers it on WidgetGrid and nowhere else.
    /// </summary>
    public class DashboardFragment : Fragment, View.IOnTouchListener
    {
        /// <summary>
        /// WidgetGrid holds the widget card views. CellGrid holds ResizeContainer as its first
        /// child, plus the temporary drop cells added while a drag is running.
        /// </summary>
        private FrameLayout WidgetGrid;
        private FrameLayout CellGrid;

        private CoordinatorLayout Layout;

        private Util.CorrectedNestedScrollView ScrollView;

        private Snackbar ActiveSnackbar;

        private ProgressBar ProgressBar;

        private ConstraintLayout EmptyLayout;

        private DisplayMetrics DisplayMetrics;

        /// <summary>
        /// IsDragging and IsResizing make OnDashboardLoad skip redrawing, so a load that arrives
        /// during an edit leaves the cards where they are. IsLongPressed is set once the popup menu
        /// is shown. It is cleared when a menu item is chosen, when the menu is dismissed, when a
        /// drag ends, or when the grid is touched during a resize.
        /// </summary>
        private bool IsDragging = false;
        private bool IsResizing = false;
        private bool IsLongPressed = false;

        private RelativeLayout ResizeContainer;
        private View ResizeBorder;

        private PopupMenu PopupMenu;

        /// <summary>
        /// Maps each widget id to the view holder of its card. Dictionary.Add throws on a duplicate
        /// key, so OnDashboardLoad redraws ids already present instead of adding them again.
        /// ClearWidgetFromGridById removes entries.
        /// </summary>
        private Dictionary<string, WidgetViewHolder> WidgetViews = new Dictionary<string, WidgetViewHolder>();

        /// <summary>
        /// Read from an integer resource in OnCreateView.
        /// </summary>
        private int ControlSpanCount;

        /// <summary>
        /// Supplied by the creator through NewInstance. ShowResizeBorder invokes it with false and
        /// HideResizeBorder invokes it with true.
        /// </summary>
        private Action<bool> ToggleSwipeAction;

        /// <summary>
        /// The dialog tag and the last device control dialog that was shown.
        /// OpenDeviceControlDialog uses them to dismiss a still-visible dialog before showing a new
        /// one.
        /// </summary>
        private const string DeviceControlDialogFragmentTag = "DEVICECONTROLDIALOG";
        private DeviceControlDialog.DeviceControlDialogFragment DeviceControlFragment = null;

        /// <summary>
        /// Set only by NewInstance, not from the arguments bundle.
        /// </summary>
        private DashboardViewModel ViewModel;

        /// <summary>
        /// Creates the fragment with a view model for the given dashboard id and stores the swipe
        /// callback. Both values are held in fields rather than in fragment arguments.
        /// </summary>
        public static DashboardFragment NewInstance(string dashboardId, Action<bool> toggleSwipeAction)
        {
            return new DashboardFragment
            {
                ViewModel = new DashboardViewModel(dashboardId),
                ToggleSwipeAction = toggleSwipeAction
            };
        }

        /// <summary>
        /// Inflates the layout, finds the views and puts the hidden resize frame into CellGrid. It
        /// reads the display size and has the view model derive the grid geometry from width,
        /// height and density. Both grids are then sized to the full screen width, with a height of
        /// RowHeightPixels times NumRows plus one. For example, a 200 px row height and 6 rows give
        /// a height of 1201 px.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.layout_dashboard, container, false);

            ProgressBar = view.FindViewById<ProgressBar>(Resource.Id.pb_dashboard);

            Layout = view.FindViewById<CoordinatorLayout>(Resource.Id.layout_dashboard);

            ScrollView = view.FindViewById<Util.CorrectedNestedScrollView>(Resource.Id.scroll_dashboard);
            EmptyLayout = view.FindViewById<ConstraintLayout>(Resource.Id.layout_dashboard_empty);

            ScrollView.ScrollbarFadingEnabled = true;

            ControlSpanCount = Resources.GetInteger(Resource.Integer.control_span_width);

            WidgetGrid = view.FindViewById<FrameLayout>(Resource.Id.layout_dashboard_widgets);
            WidgetGrid.SetOnTouchListener(this);
            CellGrid = view.FindViewById<FrameLayout>(Resource.Id.layout_dashboard_cells);

            // Inflated with no root, so the layout parameters are replaced just below before the
            // view is used.
            ResizeContainer = inflater.Inflate(Resource.Layout.layout_resize, null, false) as RelativeLayout;
            ResizeBorder = ResizeContainer.FindViewById(Resource.Id.ResizePanelBorder);
            CellGrid.AddView(ResizeContainer);
            var layoutParams = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            layoutParams.SetMargins(0, 0, 0, 0);
            ResizeContainer.LayoutParameters = layoutParams;
            ResizeContainer.Visibility = ViewStates.Gone;

            // Raises the resize frame above the drop cells that are later added to the same
            // CellGrid.
            ResizeContainer.TranslationZ = 4;
            ResizeContainer.Elevation = 4;

            DisplayMetrics = new DisplayMetrics();
            Activity.WindowManager.DefaultDisplay.GetMetrics(DisplayMetrics);

            // Must run before RowHeightPixels and Dashboard.NumRows are read on the next lines,
            // because the grid sizes depend on them.
            ViewModel.ConfigureGrid(DisplayMetrics.WidthPixels, DisplayMetrics.HeightPixels, DisplayMetrics.Density);

            WidgetGrid.LayoutParameters = new ConstraintLayout.LayoutParams(DisplayMetrics.WidthPixels, ViewModel.RowHeightPixels * ViewModel.Dashboard.NumRows + 1);
            CellGrid.LayoutParameters = new ConstraintLayout.LayoutParams(DisplayMetrics.WidthPixels, ViewModel.RowHeightPixels * ViewModel.Dashboard.NumRows + 1);

            return view;
        }

        /// <summary>
        /// Subscribes to the view model events here and unsubscribes in OnStop, so the handlers
        /// never run while the fragment is stopped. MeasureGrid re-applies the grid height in case
        /// the row count has changed.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();

            ViewModel.WidgetUpdate += OnWidgetUpdate;
            ViewModel.Error += OnError;
            ViewModel.DashboardLoad += OnDashboardLoad;

            MeasureGrid();
        }

        /// <summary>
        /// Drawing itself happens in OnDashboardLoad when the view model raises DashboardLoad.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();

            ViewModel.ShowDashboard();
        }

        /// <summary>
        /// Closes the resize frame, clears the selection and the drag flag, and then hides the
        /// dashboard, so the edit state does not survive a pause.
        /// </summary>
        public override void OnPause()
        {
            base.OnPause();
            HideResizeBorder();
            ViewModel.SelectedWidgetId = string.Empty;
            IsDragging = false;
            ViewModel.HideDashboard();
        }

        public override void OnStop()
        {
            base.OnStop();

            ViewModel.WidgetUpdate -= OnWidgetUpdate;
            ViewModel.Error -= OnError;
            ViewModel.DashboardLoad -= OnDashboardLoad;
        }

        /// <summary>
        /// An empty widget list hides the scroll view and the progress bar and returns. Otherwise
        /// each widget is redrawn if its id already has a view holder, or added to the grid if it
        /// does not. Each redraw or add runs in its own try block, so one failing widget is logged
        /// and the rest are still drawn.
        /// </summary>
        private void OnDashboardLoad(object sender, EventArgs e)
        {
            HsLog.Log(this, "Dashboard loaded");

            if (ViewModel.WidgetIds.Count == 0)
            {
                ScrollView.Hide();
                ProgressBar.Hide();
                return;
            }

            // A load that arrives during a drag or a resize leaves the current cards untouched.
            if (IsDragging || IsResizing)
                return;

            if (WidgetGrid == null)
                return;

            HsLog.Log(this, $"Drawing {ViewModel.WidgetIds.Count} widgets");

            // Draw Widgets

            var widgets = ViewModel.GetAllWidgets();

            foreach (var widget in widgets)
            {
                if (WidgetViews.ContainsKey(widget.Id))
                {
                    try
                    {
                        RedrawWidgetById(widget.Id);
                    }
                    catch (Exception ex)
                    {
                        HsLog.Log(this, $"Error while redrawing widget {widget.Id}");
                        HsLog.Log(ex);
                    }
                    continue;
                }

                try
                {
                    AddWidgetToGrid(widget);
                }
                catch (Exception ex)
                {
                    HsLog.Log(this, $"Error while adding widget {widget.Id} to grid");
                    HsLog.Log(ex);
                }
            }

            ScrollView.Show();
            ProgressBar.Hide();
        }

        private void OnError(object sender, string e)
        {
            HsLog.Log(this, e);
        }

        /// <summary>
        /// Refreshes a single card. The id must already be in WidgetViews, or the dictionary
        /// indexer in RedrawWidgetById throws KeyNotFoundException.
        /// </summary>
        private void OnWidgetUpdate(object sender, string widgetId)
        {
            RedrawWidgetById(widgetId);
        }

        /// <summary>
        /// Only a Down event on the widget grid itself is looked at. If the resize frame is open it
        /// is closed. The method returns false so the touch is not consumed and can still reach the
        /// views that would otherwise receive it. Every other action is reported as handled.
        /// </summary>
        public bool OnTouch(View clickedView, MotionEvent touchEvent)
        {
            var action = touchEvent.Action;

            if (action == MotionEventActions.Down && clickedView.Id == Resource.Id.layout_dashboard_widgets)
            {
                HsLog.Log(this, "Touch logged on grid");
                if (IsResizing)
                {
                    HideResizeBorder();
                    IsLongPressed = false;
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Dismisses any popup menu that the preceding long press opened, then starts the drag
        /// using the card's view.
        /// </summary>
        private void OnWidgetDrag(object sender, WidgetEventArgs e)
        {
            var widget = ViewModel.GetWidgetById(e.WidgetId);
            var clickedView = WidgetViews[e.WidgetId].View;

            PopupMenu?.Dismiss();

            StartWidgetDrag(clickedView, widget);
        }

        /// <summary>
        /// Ignored while the scroll view is scrolling. Otherwise scrolling is locked and a popup
        /// menu is built on the card. Both the item handler and the dismiss handler unlock
        /// scrolling only when no resize is active, because the resize frame keeps scrolling
        /// locked.
        /// </summary>
        private void OnWidgetLongClick(object sender, WidgetEventArgs e)
        {
            if (ScrollView.IsScrolling)
                return;

            ScrollView.CanScroll = false;

            var widget = ViewModel.GetWidgetById(e.WidgetId);

            View itemView = WidgetViews[e.WidgetId].View;
            PopupMenu = new PopupMenu(Activity, itemView);
            PopupMenu.MenuInflater.Inflate(Resource.Menu.menu_widget, PopupMenu.Menu);

            // Event widgets have no info screen, so the info item is hidden for them.
            if (widget.Type == EWidgetType.Event)
            {
                PopupMenu.Menu.FindItem(Resource.Id.menu_widget_info).SetVisible(false);
            }

            PopupMenu.MenuItemClick += (object o, PopupMenu.MenuItemClickEventArgs menuArgs) =>
            {
                switch (menuArgs.Item.ItemId)
                {
                    case Resource.Id.menu_widget_info:
                        // Device widgets open device details for their primary or own ref, and
                        // camera widgets open camera details. Any other widget type does nothing
                        // here.
                        if (widget is DeviceWidget deviceWidget)
                        {
                            OpenDeviceInfoForWidget(deviceWidget);
                        }
                        else if (widget is CameraWidget cameraWidget)
                        {
                            StartActivity(CameraDetails.CameraDetailsActivity.NewInstance(Activity, cameraWidget.Camera.Id));
                        }
                        break;
                    case Resource.Id.menu_widget_edit:
                        StartActivity(WidgetCreateEdit.WidgetCreateEditActivity.NewInstance(Activity, widget));
                        break;
                    case Resource.Id.menu_widget_resize:
                        // Works as a toggle. Choosing resize on the widget that is already
                        // selected closes the frame; choosing it on any other widget opens the
                        // frame around that widget.
                        if (ViewModel.SelectedWidgetId == widget.Id)
                        {
                            ViewModel.SelectedWidgetId = string.Empty;
                            HideResizeBorder();
                        }
                        else
                        {
                            ViewModel.SelectedWidgetId = widget.Id;
                            ShowResizeBorder(widget);
                        }
                        break;
                    case Resource.Id.menu_widget_delete:
                        // The card and its grid cells are removed before the view model deletes
                        // the widget, because ClearWidgetFromGridById looks the widget up by id in
                        // the view model.
                        ClearWidgetFromGridById(widget.Id);
                        ViewModel.DeleteWidgetById(widget.Id);
                        break;
                }
                if (!IsResizing)
                {
                    ScrollView.CanScroll = true;
                }
                IsLongPressed = false;
            };

            // Closing the menu without choosing an item restores the same scrolling and long-press
            // state as the item handler.
            PopupMenu.DismissEvent += (object o, PopupMenu.DismissEventArgs args) =>
            {
                if (!IsResizing)
                {
                    ScrollView.CanScroll = true;
                }
                IsLongPressed = false;
            };
            PopupMenu.Show();
            IsLongPressed = true;
        }

        /// <summary>
        /// While the resize frame is open, a click only closes it. Thermostat widgets always open
        /// device details. Other device widgets either toggle, open the control dialog or show a
        /// snackbar. Event widgets run their event, and camera widgets open camera details. Event
        /// runs and toggles ask for confirmation when ConfirmBeforeControl is set.
        /// </summary>
        private void OnWidgetClick(object sender, WidgetEventArgs e)
        {
            var widget = ViewModel.GetWidgetById(e.WidgetId);

            if (IsResizing)
            {
                HideResizeBorder();
                return;
            }

            if (widget is DeviceWidget deviceWidget)
            {
                if (deviceWidget.Type == EWidgetType.Thermostat)
                {
                    StartActivity(DeviceDetail.DeviceDetailActivity.NewInstance(Activity, deviceWidget.Device.Ref));
                    return;
                }

                // The device to act on is chosen in this order: the widget's own primary ref if it
                // is set; else the device's primary ref, if the widget's PrimaryDeviceRef is not
                // "-1" and the device has one; else the widget's DeviceRef.
                var deviceRef = deviceWidget.DeviceRef;

                if (deviceWidget.IsPrimaryDeviceSet)
                {
                    deviceRef = deviceWidget.PrimaryDeviceRef;
                }
                else if (deviceWidget.PrimaryDeviceRef != "-1" && deviceWidget.Device.IsPrimaryDeviceSet)
                {
                    deviceRef = deviceWidget.Device.PrimaryDeviceRef;
                }

                if (ViewModel.IsControlDevice(deviceRef))
                {
                    if (ViewModel.IsToggleDevice(deviceRef) && deviceWidget.UseAsToggle)
                    {
                        // On the confirmation path the toggle runs only from the Yes handler, and
                        // its result is not checked. No control dialog opens as a fallback, and No
                        // does nothing.
                        if (widget.ConfirmBeforeControl)
                        {
                            var confirmationDialog = new AlertDialog.Builder(Activity);
                            confirmationDialog.SetTitle($"Toggle this device on/off?")
                                .SetMessage(widget.Name)
                                .SetPositiveButton("Yes", (object send, DialogClickEventArgs args) =>
                                {
                                    ViewModel.TryToggleDeviceByRef(deviceRef);
                                })
                                .SetNegativeButton("NO", (object send, DialogClickEventArgs args) => { })
                                .Show();
                            return;
                        }
                        else if (ViewModel.TryToggleDeviceByRef(deviceRef))
                        {
                            return;
                        }
                    }

                    OpenDeviceControlDialog(deviceRef);
                }
                else
                {
                    // A device without controls gets a long snackbar whose action opens the device
                    // detail screen for the chosen ref.
                    ShowSnackbar($"No controls for device.", "Device Info", (View v) =>
                    {
                        StartActivity(DeviceDetail.DeviceDetailActivity.NewInstance(Activity, deviceRef));
                    }, Snackbar.LengthLong);
                }
            }
            else if (widget is EventWidget eventWidget)
            {
                if (widget.ConfirmBeforeControl)
                {
                    var confirmationDialog = new AlertDialog.Builder(Activity);
                    confirmationDialog.SetTitle($"Run this event?")
                        .SetMessage(eventWidget.Event.Name)
                        .SetPositiveButton("Yes", (object send, DialogClickEventArgs args) =>
                        {
                            // The event run is started without awaiting it, so the click handler
                            // returns at once.
                            ViewModel.RunEventByIdAsync(eventWidget.Event.Id);
                        })
                        .SetNegativeButton("NO", (object send, DialogClickEventArgs args) => { })
                        .Show();
                    return;
                }

                ViewModel.RunEventByIdAsync(eventWidget.Event.Id);
            }
            else if (widget is CameraWidget cameraWidget)
            {
                StartActivity(CameraDetails.CameraDetailsActivity.NewInstance(Activity, cameraWidget.Camera.Id));
            }
        }

        /// <summary>
        /// Raised only by the full-size device widget holder. The dialog gets the device ref, the
        /// control value and the numeric value cast to int. It is shown through Layout.Post, so it
        /// appears on a later pass of the UI queue.
        /// </summary>
        private void OnShowColorPicker(object sender, DeviceControlClickEventArgs args)
        {
            var colorDialog = Devices.ColorPickerDialog.NewInstance(args.DeviceRef, args.ControlValue, (int)args.Value);
            Layout.Post(() =>
            {
                colorDialog.Show(ChildFragmentManager, "COLORPICKER");
            });
        }

        /// <summary>
        /// Passed to every drop cell's listener and also called at the end of MoveWidgetById. Drop
        /// cells are removed only when CellGrid holds more than the resize frame and a widget is
        /// still selected. The selection, scrolling and long-press state are then reset
        /// unconditionally.
        /// </summary>
        public void EndWidgetDragDrop()
        {
            IsDragging = false;
            if (CellGrid.ChildCount != 1 && !string.IsNullOrEmpty(ViewModel.SelectedWidgetId))
            {
                ResetCellGrid();
            }
            ViewModel.SelectedWidgetId = string.Empty;
            ScrollView.CanScroll = true;
            IsLongPressed = false;
        }

        #region Dashboard UI Stuff

        /// <summary>
        /// HideResizeBorder empties SelectedWidgetId, so the selection must be set after it. Every
        /// cell where the view model allows this widget to drop gets a transparent 1x1 view. Each
        /// of these views carries a listener wired to the move, preview-layout and end callbacks.
        /// For example, 4 columns and 6 rows mean 24 checks. The cells are added through
        /// CellGrid.Post, so they appear after this method returns.
        /// </summary>
        private void StartWidgetDrag(View clickedView, Widget widget)
        {
            HideResizeBorder();

            ViewModel.SelectedWidgetId = widget.Id;

            for (int column = 0; column < ViewModel.NumColumns; column++)
            {
                for (int row = 0; row < ViewModel.Dashboard.NumRows; row++)
                {
                    if (ViewModel.CanDropWidgetInCell(widget.Id, column, row))
                    {
                        var cell = new View(CellGrid.Context);
                        cell.SetBackgroundColor(Color.Transparent);

                        var cellLayoutParams = GenerateGridLayoutParams(column, row, 1, 1, ViewModel.DefaultMargin);
                        cell.LayoutParameters = cellLayoutParams;

                        // The cell's own column and row, and its layout parameters, are handed to
                        // the listener. It reports them back through MoveWidgetById and
                        // GenerateGridLayoutParamsForSelectedWidget.
                        cell.SetOnDragListener(new GridCellWidgetDragEventListener(column, row, cellLayoutParams, MoveWidgetById, GenerateGridLayoutParamsForSelectedWidget, EndWidgetDragDrop));

                        cell.Tag = new int[] { column, row };

                        CellGrid.Post(() =>
                        {
                            CellGrid.AddView(cell);
                        });
                    }
                }
            }

            // The dragged widget's id travels in the clip data as plain text.
            var data = ClipData.NewPlainText("KEY_DRAG_WIDGET_ID", widget.Id);

            // The drag shadow builder is given one column width and one row height along with the
            // card view.
            var shadowBuilder = new WidgetDragShadowBuilder(ViewModel.ColumnWidthPixels, ViewModel.RowHeightPixels, clickedView);

            IsDragging = true;
            // StartDragAndDrop exists from API 24; older versions use StartDrag with the same
            // arguments.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
            {
                clickedView.StartDragAndDrop(data, shadowBuilder, null, 0);
            }
            else
            {
                clickedView.StartDrag(data, shadowBuilder, null, 0);
            }
        }

        /// <summary>
        /// The old cells are cleared before Column and Row change, so the cleared cells are the
        /// ones the widget used to occupy; the new cells are then filled. The view's tag and layout
        /// are updated on the view's own queue. The position is recorded in the view model, the
        /// drag state is ended, and the widgets file is written last.
        /// </summary>
        private void MoveWidgetById(string widgetId, int column, int row)
        {
            var widget = ViewModel.GetWidgetById(widgetId);
            var viewHolder = WidgetViews[widgetId];

            ViewModel.ClearGridCellsForWidget(widget);

            widget.Column = column;
            widget.Row = row;

            ViewModel.FillGridCellsForWidget(widget);

            viewHolder.View.Post(() =>
            {
                viewHolder.View.Tag = new int[] { column, row };
                viewHolder.View.LayoutParameters = GenerateGridLayoutParamsForWidget(widget, ViewModel.DefaultMargin);
            });

            ViewModel.SetWidgetPosition(widgetId, column, row);

            EndWidgetDragDrop();

            ViewModel.WriteWidgetsFile();
        }

        /// <summary>
        /// Called by the resize thumb listeners with the new geometry. The card and its old cells
        /// are removed and the widget takes the new column, row and spans. A fresh card is then
        /// added, so the layout matches the new span, for example switching to the slim layout at
        /// span 1. The frame is reopened around the new size, which also rebuilds the thumb
        /// listeners.
        /// </summary>
        public void ResizeWidgetById(string widgetId, int column, int row, int columnSpan, int rowSpan)
        {
            ViewModel.SelectedWidgetId = string.Empty;

            try
            {
                var widget = ViewModel.GetWidgetById(widgetId);

                ClearWidgetFromGridById(widgetId);

                widget.Column = column;
                widget.Row = row;
                widget.ColumnSpan = columnSpan;
                widget.RowSpan = rowSpan;

                ViewModel.SetWidgetSize(widget);

                HideResizeBorder();
                AddWidgetToGrid(widget);
                ShowResizeBorder(widget);

                ViewModel.WriteWidgetsFile();
            }
            catch (KeyNotFoundException e)
            {
                HsLog.Log(this, e.StackTrace);
                Layout.Post(() =>
                {
                    Toast.MakeText(Context, "Error while resizing widget.  Please try again.", ToastLength.Short).Show();
                });
            }
        }

        /// <summary>
        /// Only the visibility change is posted. The flags, the selection and the swipe and scroll
        /// state change immediately. The null-conditional checks let this run even when
        /// ResizeContainer or ScrollView is not set.
        /// </summary>
        private void HideResizeBorder()
        {
            ResizeContainer?.Post(() =>
            {
                ResizeContainer.Visibility = ViewStates.Gone;
            });
            IsResizing = false;
            ToggleSwipeAction?.Invoke(true);
            ViewModel.SelectedWidgetId = string.Empty;
            if (ScrollView != null)
            {
                ScrollView.CanScroll = true;
            }
        }

        /// <summary>
        /// The posted block sizes the frame to the widget's rectangle grown by an 18 dp padding on
        /// every side, and sizes the inner border to exactly the widget's rectangle, centred in the
        /// frame. For example, at density 2 the padding is 36 px. A widget at column 1, row 1,
        /// spanning 2 columns of 270 px and 1 row of 200 px, gets a frame 612 x 272 at margins
        /// (234, 164) and a border 540 x 200.
        /// </summary>
        private void ShowResizeBorder(Widget widget)
        {
            ResizeContainer.Post(() =>
            {
                var paddingInPixels = (int)(ViewModel.ScreenDensity * 18);

                var containerViewHeightPixels = widget.RowSpan * ViewModel.RowHeightPixels + paddingInPixels * 2;
                var containerViewWidthPixels = widget.ColumnSpan * ViewModel.ColumnWidthPixels + paddingInPixels * 2;
                var containerPositionXPixels = widget.Column * ViewModel.ColumnWidthPixels - paddingInPixels;
                var containerPositionYPixels = widget.Row * ViewModel.RowHeightPixels - paddingInPixels;

                var containerLayoutParams = new FrameLayout.LayoutParams(containerViewWidthPixels, containerViewHeightPixels);
                containerLayoutParams.SetMargins(containerPositionXPixels, containerPositionYPixels, 0, 0);
                ResizeContainer.LayoutParameters = containerLayoutParams;

                containerViewHeightPixels = widget.RowSpan * ViewModel.RowHeightPixels;
                containerViewWidthPixels = widget.ColumnSpan * ViewModel.ColumnWidthPixels;
                containerPositionXPixels = widget.Column * ViewModel.ColumnWidthPixels;
                containerPositionYPixels = widget.Row * ViewModel.RowHeightPixels;

                var layoutParams = new RelativeLayout.LayoutParams(containerViewWidthPixels, containerViewHeightPixels);
                layoutParams.AddRule(LayoutRules.CenterInParent);
                ResizeBorder.LayoutParameters = layoutParams;

                ResizeContainer.Visibility = ViewStates.Visible;
            });

            // Locks scrolling, marks the resize as active, disables swiping and selects the
            // widget. These happen immediately, while the layout work above waits for the post.
            ScrollView.CanScroll = false;
            ScrollView.IsScrolling = false;
            IsResizing = true;
            ToggleSwipeAction(false);

            ViewModel.SelectedWidgetId = widget.Id;

            var gridLocation = new int[2];
            WidgetGrid.GetLocationOnScreen(gridLocation);

            // The area given to the thumbs runs from the grid's on-screen top to the scroll view's
            // bottom offset by that same top, and spans the width of the grid.
            var gridArea = new Rect(0, gridLocation[1], WidgetGrid.Right, ScrollView.Bottom + gridLocation[1]);

            // Each of the four thumbs gets its own listener for one side. The left and right
            // thumbs get the column width and the top and bottom thumbs get the row height; all
            // four get the screen density.
            var viewLeft = ResizeContainer.FindViewById<ImageView>(Resource.Id.resize_thumb_left);
            viewLeft.SetOnTouchListener(new ResizeThumbTouchListener(ERectangleSide.Left, ResizeWidgetById, ViewModel.CanResizeWidgetInCell, ResizeContainer, widget, gridArea)
            {
                ColumnWidthPixels = ViewModel.ColumnWidthPixels,
                Density = ViewModel.ScreenDensity
            });

            var viewTop = ResizeContainer.FindViewById<ImageView>(Resource.Id.resize_thumb_top);
            viewTop.SetOnTouchListener(new ResizeThumbTouchListener(ERectangleSide.Top, ResizeWidgetById, ViewModel.CanResizeWidgetInCell, ResizeContainer, widget, gridArea)
            {
                RowHeightPixels = ViewModel.RowHeightPixels,
                Density = ViewModel.ScreenDensity
            });

            var viewRight = ResizeContainer.FindViewById<ImageView>(Resource.Id.resize_thumb_right);
            viewRight.SetOnTouchListener(new ResizeThumbTouchListener(ERectangleSide.Right, ResizeWidgetById, ViewModel.CanResizeWidgetInCell, ResizeContainer, widget, gridArea)
            {
                ColumnWidthPixels = ViewModel.ColumnWidthPixels,
                Density = ViewModel.ScreenDensity
            });

            var viewBottom = ResizeContainer.FindViewById<ImageView>(Resource.Id.resize_thumb_bottom);
            viewBottom.SetOnTouchListener(new ResizeThumbTouchListener(ERectangleSide.Bottom, ResizeWidgetById, ViewModel.CanResizeWidgetInCell, ResizeContainer, widget, gridArea)
            {
                RowHeightPixels = ViewModel.RowHeightPixels,
                Density = ViewModel.ScreenDensity
            });
        }

        /// <summary>
        /// A widget without a position (column or row of -1) takes the first open cell the view
        /// model finds, and that position is saved. If the widget's last row is past the current
        /// row count, the grid is enlarged. The card layout depends on the type: a column span of 1
        /// uses the slim layout, and event widgets always use it. An unknown widget class or device
        /// type returns before any view, cell or holder is recorded.
        /// </summary>
        private void AddWidgetToGrid(Widget widget)
        {
            CardView cardView;
            WidgetViewHolder newViewHolder;

            if (widget.Column == -1 || widget.Row == -1)
            {
                HsLog.Log(this, "Widget has no location");
                var cell = ViewModel.FindFirstOpenCellForWidget(widget);

                widget.Column = cell[0];
                widget.Row = cell[1];

                ViewModel.SetWidgetPosition(widget.Id, widget.Column, widget.Row);

                if (widget.LastRow > ViewModel.Dashboard.NumRows)
                {
                    ResizeGridForWidget(widget);
                }
            }

            HsLog.Log(this, "Determining widget type");
            if (widget is DeviceWidget deviceWidget)
            {
                if (deviceWidget.Type == EWidgetType.Device)
                {
                    if (widget.ColumnSpan == 1)
                    {
                        cardView = LayoutInflater.Inflate(Resource.Layout.slim_device_widget, WidgetGrid, false) as CardView;
                        cardView.Tag = new int[] { widget.Column, widget.Row };
                        cardView.LayoutParameters = GenerateGridLayoutParams(widget.Column, widget.Row, widget.ColumnSpan, widget.RowSpan, ViewModel.DefaultMargin);

                        newViewHolder = new SlimDeviceWidgetViewHolder(cardView);
                        (newViewHolder as SlimDeviceWidgetViewHolder).SetViewModel(new DeviceWidgetViewModel(deviceWidget));
                    }
                    else
                    {
                        cardView = LayoutInflater.Inflate(Resource.Layout.device_widget, WidgetGrid, false) as CardView;
                        cardView.Tag = new int[] { widget.Column, widget.Row };
                        cardView.LayoutParameters = GenerateGridLayoutParams(widget.Column, widget.Row, widget.ColumnSpan, widget.RowSpan, ViewModel.DefaultMargin);

                        newViewHolder = new DeviceWidgetViewHolder(cardView);
                        (newViewHolder as DeviceWidgetViewHolder).SetViewModel(new DeviceWidgetViewModel(deviceWidget));
                        (newViewHolder as DeviceWidgetViewHolder).ShowColorPicker += OnShowColorPicker;
                    }
                }
                else if (deviceWidget.Type == EWidgetType.Thermostat)
                {
                    if (widget.ColumnSpan == 1)
                    {
                        cardView = LayoutInflater.Inflate(Resource.Layout.slim_device_widget, WidgetGrid, false) as CardView;
                        cardView.Tag = new int[] { widget.Column, widget.Row };
                        cardView.LayoutParameters = GenerateGridLayoutParams(widget.Column, widget.Row, widget.ColumnSpan, widget.RowSpan, ViewModel.DefaultMargin);

                        newViewHolder = new SlimThermostatWidgetViewHolder(cardView);
                        (newViewHolder as SlimThermostatWidgetViewHolder).SetViewModel(new ThermostatWidgetViewModel(deviceWidget));
                    }
                    else
                    {
                        cardView = LayoutInflater.Inflate(Resource.Layout.thermostat_widget, WidgetGrid, false) as CardView;
                        cardView.Tag = new int[] { widget.Column, widget.Row };
                        cardView.LayoutParameters = GenerateGridLayoutParams(widget.Column, widget.Row, widget.ColumnSpan, widget.RowSpan, ViewModel.DefaultMargin);

                        newViewHolder = new ThermostatWidgetViewHolder(cardView);
                        (newViewHolder as ThermostatWidgetViewHolder).SetViewModel(new ThermostatWidgetViewModel(deviceWidget));
                    }
                }
                else
                    return;
            }
            else if (widget is EventWidget eventWidget)
            {
                cardView = LayoutInflater.Inflate(Resource.Layout.slim_device_widget, WidgetGrid, false) as CardView;
                cardView.Tag = new int[] { widget.Column, widget.Row };
                cardView.LayoutParameters = GenerateGridLayoutParams(widget.Column, widget.Row, widget.ColumnSpan, widget.RowSpan, ViewModel.DefaultMargin);

                newViewHolder = new SlimEventWidgetViewHolder(cardView);
                (newViewHolder as SlimEventWidgetViewHolder).SetViewModel(new EventWidgetViewModel(eventWidget));
            }
            else if (widget is CameraWidget cameraWidget)
            {
                cardView = LayoutInflater.Inflate(Resource.Layout.layout_camera_widget, WidgetGrid, false) as CardView;
                cardView.Tag = new int[] { widget.Column, widget.Row };
                cardView.LayoutParameters = GenerateGridLayoutParams(widget.Column, widget.Row, widget.ColumnSpan, widget.RowSpan, ViewModel.DefaultMargin);

                newViewHolder = new CameraWidgetViewHolder(cardView);
                (newViewHolder as CameraWidgetViewHolder).SetViewModel(new CameraWidgetViewModel(cameraWidget));
            }
            else
                return;

            // The click, long-click and drag events of every new holder are routed to this
            // fragment's handlers.
            newViewHolder.OnClick += OnWidgetClick;
            newViewHolder.OnLongClick += OnWidgetLongClick;
            newViewHolder.OnDrag += OnWidgetDrag;

            // The cells are marked as occupied before the holder is recorded. Dictionary.Add
            // throws if the id already has a holder. The card view itself is added on the grid's
            // queue.
            ViewModel.FillGridCellsForWidget(widget);

            WidgetViews.Add(widget.Id, newViewHolder);

            WidgetGrid.Post(() =>
            {
                WidgetGrid.AddView(cardView);
            });
        }

        /// <summary>
        /// Reuses the existing holder and gives it a new view model built from the widget's current
        /// data. The holder's type, fixed when the card was added, decides which view model is
        /// built. A device widget whose holder matches none of the four device holder types is left
        /// unchanged.
        /// </summary>
        private void RedrawWidgetById(string widgetId)
        {
            var widget = ViewModel.GetWidgetById(widgetId);
            var viewHolder = WidgetViews[widgetId];

            if (widget is DeviceWidget deviceWidget)
            {
                if (viewHolder is SlimDeviceWidgetViewHolder slimDeviceWidget)
                {
                    slimDeviceWidget.SetViewModel(new DeviceWidgetViewModel(deviceWidget));
                }
                else if (viewHolder is DeviceWidgetViewHolder deviceWidgetViewHolder)
                {
                    deviceWidgetViewHolder.SetViewModel(new DeviceWidgetViewModel(deviceWidget));
                }
                else if (viewHolder is ThermostatWidgetViewHolder thermostatWidget)
                {
                    thermostatWidget.SetViewModel(new ThermostatWidgetViewModel(deviceWidget));
                }
                else if (viewHolder is SlimThermostatWidgetViewHolder slimThermostatWidget)
                {
                    slimThermostatWidget.SetViewModel(new ThermostatWidgetViewModel(deviceWidget));
                }
            }
            else if (widget is EventWidget eventWidget)
            {
                (viewHolder as SlimEventWidgetViewHolder).SetViewModel(new EventWidgetViewModel(eventWidget));
            }
            else if (widget is CameraWidget cameraWidget)
            {
                (viewHolder as CameraWidgetViewHolder).SetViewModel(new CameraWidgetViewModel(cameraWidget));
            }
        }

        /// <summary>
        /// Removes the card view at once rather than through a post, drops the holder entry and
        /// frees the widget's cells. It throws KeyNotFoundException when the id has no holder.
        /// </summary>
        private void ClearWidgetFromGridById(string widgetId)
        {
            var widget = ViewModel.GetWidgetById(widgetId);

            var viewHolder = WidgetViews[widgetId];

            WidgetGrid.RemoveView(viewHolder.View);
            WidgetViews.Remove(widgetId);

            ViewModel.ClearGridCellsForWidget(widget);
        }

        /// <summary>
        /// Converts grid units to a pixel rectangle inset by the margin on every side, placed by
        /// its left and top margins. For example, with 270 px columns, 200 px rows and a margin of
        /// 8, column 1 and row 2 spanning 2 x 1 give a size of 524 x 184 at (278, 408).
        /// </summary>
        private FrameLayout.LayoutParams GenerateGridLayoutParams(int column, int row, int columnSpan, int rowSpan, int margin)
        {
            var viewHeight = rowSpan * ViewModel.RowHeightPixels - (margin * 2);
            var viewWidth = columnSpan * ViewModel.ColumnWidthPixels - (margin * 2);
            var viewX = column * ViewModel.ColumnWidthPixels + margin;
            var viewY = row * ViewModel.RowHeightPixels + margin;

            var layoutParams = new FrameLayout.LayoutParams(viewWidth, viewHeight);
            layoutParams.SetMargins(viewX, viewY, 0, 0);
            return layoutParams;
        }

        private FrameLayout.LayoutParams GenerateGridLayoutParamsForWidget(Widget widget, int margin)
        {
            return GenerateGridLayoutParams(widget.Column, widget.Row, widget.ColumnSpan, widget.RowSpan, margin);
        }

        /// <summary>
        /// Used by the drop cells to size a preview at the hovered cell. The size comes from the
        /// selected widget's spans. It returns null when no widget is selected.
        /// </summary>
        private FrameLayout.LayoutParams GenerateGridLayoutParamsForSelectedWidget(int column, int row)
        {
            if (string.IsNullOrEmpty(ViewModel.SelectedWidgetId))
            {
                return null;
            }

            var widget = ViewModel.SelectedWidget;

            return GenerateGridLayoutParams(column, row, widget.ColumnSpan, widget.RowSpan, ViewModel.DefaultMargin);
        }

        /// <summary>
        /// Opens device details for the widget's primary ref when one is set, and for its own
        /// DeviceRef otherwise.
        /// </summary>
        private void OpenDeviceInfoForWidget(DeviceWidget deviceWidget)
        {
            if (deviceWidget.IsPrimaryDeviceSet)
            {
                StartActivity(DeviceDetail.DeviceDetailActivity.NewInstance(Activity, deviceWidget.PrimaryDeviceRef));
            }
            else
            {
                StartActivity(DeviceDetail.DeviceDetailActivity.NewInstance(Activity, deviceWidget.DeviceRef));
            }
        }

        /// <summary>
        /// The view model adds rows for the widget, then both grids are re-measured to the new
        /// height.
        /// </summary>
        private void ResizeGridForWidget(Widget widget)
        {
            HsLog.Log(this, "Resizing grid");

            ViewModel.ResizeGridForWidget(widget);

            MeasureGrid();
        }

        /// <summary>
        /// RemoveAllViews also removes the resize frame, so it is hidden and added back as the only
        /// child. EndWidgetDragDrop's child-count check relies on this.
        /// </summary>
        private void ResetCellGrid()
        {
            CellGrid.RemoveAllViews();

            HideResizeBorder();

            CellGrid.AddView(ResizeContainer);
        }

        /// <summary>
        /// Re-applies the same height formula as OnCreateView to both grids, each on its own view
        /// queue, and skips any grid that is not yet set.
        /// </summary>
        private void MeasureGrid()
        {
            WidgetGrid?.Post(() =>
            {
                WidgetGrid.LayoutParameters = new ConstraintLayout.LayoutParams(DisplayMetrics.WidthPixels, ViewModel.RowHeightPixels * ViewModel.Dashboard.NumRows + 1);
            });

            CellGrid?.Post(() =>
            {
                CellGrid.LayoutParameters = new ConstraintLayout.LayoutParams(DisplayMetrics.WidthPixels, ViewModel.RowHeightPixels * ViewModel.Dashboard.NumRows + 1);
            });
        }

        /// <summary>
        /// A still-visible earlier dialog is dismissed before the field is replaced with the new
        /// one. The new dialog is shown in the child fragment manager under the fixed tag.
        /// </summary>
        private void OpenDeviceControlDialog(string devRef)
        {
            if (DeviceControlFragment != null && DeviceControlFragment.IsVisible)
            {
                DeviceControlFragment.Dismiss();
            }
            DeviceControlFragment = DeviceControlDialog.DeviceControlDialogFragment.NewInstance(devRef);
            DeviceControlFragment.Show(ChildFragmentManager, DeviceControlDialogFragmentTag);
        }

        #endregion

        /// <summary>
        /// Only one snackbar is kept: a shown one is dismissed before the new one is made on the
        /// coordinator layout. The action text takes the primary color, and Show runs on the UI
        /// thread. The default length is indefinite; OnWidgetClick passes LengthLong.
        /// </summary>
        private void ShowSnackbar(string message, string actionText, Action<View> action, int length = Snackbar.LengthIndefinite)
        {
            if (ActiveSnackbar != null && ActiveSnackbar.IsShown)
            {
                ActiveSnackbar.Dismiss();
            }

            ActiveSnackbar = Snackbar.Make(Layout, message, length);
            ActiveSnackbar.SetAction(actionText, action);

            ActiveSnackbar.SetActionTextColor(ContextCompat.GetColor(Activity, Resource.Color.colorPrimary));
            Activity.RunOnUiThread(() =>
            {
                ActiveSnackbar.Show();
            });
        }
    }
}
