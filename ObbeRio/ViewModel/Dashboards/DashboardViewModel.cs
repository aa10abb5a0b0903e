/*
 * Backs one dashboard's grid view and designer. ShowDashboard collects the ids of the dashboard's
 * widgets, builds lookups from device refs and camera ids to widget ids, subscribes to the store's
 * device and camera refresh events, and raises DashboardLoad; HideDashboard removes those
 * handlers. Store refreshes become WidgetUpdate events carrying a widget id, either for the
 * matched widgets or, on a refresh of everything, for all widgets of that kind. ConfigureGrid must
 * run before the grid methods, which keep CellIdArray, the widget id occupying each column and row
 * cell, in step with widget positions.
 */
using ObbeRio.Model;
using ObbeRio.Model.Data;
using ObbeRio.Model.EventArguments;
using ObbeRio.Model.Exceptions;
using ObbeRio.Model.Widgets;
using ObbeRio.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ObbeRio.ViewModel.Dashboards
{
    public class DashboardViewModel : IDisposable
    {
        public event EventHandler DashboardLoad;
        public event EventHandler<string> WidgetUpdate;
        public event EventHandler<string> Error;

        private static BravoBexDataStore DataStore => BravoBexDataStore.Instance;

        public float ScreenDensity { get; set; }
        public int ColumnWidthPixels { get; set; }
        public int RowHeightPixels { get; set; }
        public int DefaultMargin { get; set; }

        public int NumColumns { get; set; } = 4;
        public int DefaultNumRows { get; set; } = 10;

        /// <summary>
        /// Indexed [column, row]. An empty or null entry is a free cell.
        /// </summary>
        public string[,] CellIdArray { get; set; }
        public string SelectedWidgetId { get; set; }
        public bool IsInitialized { get; set; }

        public Dashboard Dashboard { get; set; }

        /// <summary>
        /// Reads the store's WidgetMap by SelectedWidgetId on every access, so it reflects the
        /// current entry.
        /// </summary>
        public Widget SelectedWidget => DataStore.WidgetMap[SelectedWidgetId];

        /// <summary>
        /// Each element is a pair [device ref, widget id], keyed on the ref. One ref can list
        /// several widgets, and one widget can sit under several refs.
        /// </summary>
        public ILookup<string, string[]> DeviceRefs { get; set; } = new List<string[]>().ToLookup(s => s[0]);

        public ILookup<string, string[]> CameraIds { get; set; } = new List<string[]>().ToLookup(s => s[0]);

        public List<string> WidgetIds { get; set; } = new List<string>();

        public DashboardViewModel(string dashboardId)
        {
            HsLog.Log(this, "Constructing");

            // Checked up front so a missing id fails with a message naming it.
            if (!DataStore.DashboardMap.ContainsKey(dashboardId))
            {
                throw new KeyNotFoundException($"No dashboard found with the ID of {dashboardId}");
            }

            Dashboard = DataStore.DashboardMap[dashboardId];
        }

        public void Dispose()
        {
            HsLog.Log(this, "Disposing");
        }

        #region Event listeners

        /// <summary>
        ///     Event listener for refresh event on the BravoBexDataStore
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="args">Arguments from refresh event</param>
        private void OnCameraRefreshed(object sender, HsmCameraEventArgs args)
        {
            if (args.IsFaulted)
            {
                return;
            }

            // If refresh data is for all cameras
            if (string.IsNullOrEmpty(args.CameraId))
            {
                RefreshAllCameraWidgetsAsync();
            }
            else if (CameraIds.Contains(args.CameraId))
            {
                // item[1] is the widget id, so each widget on this dashboard showing the camera
                // gets one WidgetUpdate.
                foreach (var item in CameraIds[args.CameraId])
                {
                    WidgetUpdate?.Invoke(this, item[1]);
                }
            }
        }

        /// <summary>
        ///     Event listener for refresh event on the BravoBexDataStore
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="args">Arguments from refresh event</param>
        private void OnDeviceDataRefreshed(object sender, HsmDeviceEventArgs args)
        {
            // A failed device download raises Error and sends no widget updates.
            if (args.IsFaulted)
            {
                Error?.Invoke(this, "Error while downloading devices. Retrying...");
                return;
            }

            // If refresh data is for all devices
            if (string.IsNullOrWhiteSpace(args.DeviceRef))
            {
                RefreshAllDeviceWidgetsAsync();
            }
            else if (DeviceRefs.Contains(args.DeviceRef))
            {
                // Every widget showing this device, or a device associated with it, gets a
                // WidgetUpdate.
                foreach (var item in DeviceRefs[args.DeviceRef])
                {
                    WidgetUpdate?.Invoke(this, item[1]);
                }
            }
        }

        #endregion

        public async Task RefreshAllDeviceWidgetsAsync()
        {
            var devicesToWidgetsMap = new List<string[]>();
            // The lookup is emptied while the pairs are rebuilt, so single-device events arriving
            // meanwhile match no widget until the new lookup is assigned at the end.
            DeviceRefs = new List<string[]>().ToLookup(s => s[0]);
            foreach (var widgetId in WidgetIds)
            {
                if (DataStore.WidgetMap[widgetId] is DeviceWidget deviceWidget)
                {
                    // A widget is mapped under its own device ref and every associated device ref
                    // the store returns, so updates to any of them reach it.
                    foreach (var deviceRef in from d in DataStore.GetDeviceAndAssociatedByRef(deviceWidget.DeviceRef) select d.Ref)
                    {
                        devicesToWidgetsMap.Add(new[] { deviceRef, widgetId });
                    }

                    // Raised once per device widget, whatever number of refs it maps to.
                    WidgetUpdate?.Invoke(this, widgetId);
                }
            }

            DeviceRefs = devicesToWidgetsMap.ToLookup(i => i[0]);
        }

        public async Task RefreshAllCameraWidgetsAsync()
        {
            var camerasToWidgetsMap = new List<string[]>();
            CameraIds = new List<string[]>().ToLookup(s => s[0]);
            foreach (var widgetId in WidgetIds)
            {
                if (DataStore.WidgetMap[widgetId] is CameraWidget cameraWidget)
                {
                    // Each camera widget maps to its camera's id.
                    camerasToWidgetsMap.Add(new[] { cameraWidget.Camera.Id, widgetId });
                    WidgetUpdate?.Invoke(this, widgetId);
                }
            }

            CameraIds = camerasToWidgetsMap.ToLookup(i => i[0]);
        }

        /// <summary>
        ///     Get the widget data from the data store based on the active dashboard
        /// </summary>
        public async Task ShowDashboard()
        {
            HsLog.Log(this, "Showing Dashboard");
            // OrderByDescending on the bool HasLocation puts widgets that have a location before
            // those that don't, so placed widgets are handled first.
            WidgetIds = DataStore
                .WidgetMap.Values
                .Where(w => w.DashboardId == Dashboard.Id)
                .OrderByDescending(w => w.HasLocation)
                .Select(w => w.Id)
                .ToList();

            var devicesToWidgetsMap = new List<string[]>();
            DeviceRefs = new List<string[]>().ToLookup(s => s[0]);

            var camerasToWidgetsMap = new List<string[]>();
            CameraIds = new List<string[]>().ToLookup(s => s[0]);

            HsLog.Log(this, $"Dashboard has {WidgetIds.Count} widgets");
            foreach (var widgetId in WidgetIds)
            {
                var widget = DataStore.WidgetMap[widgetId];

                HsLog.Log(this, $"Initializing widget {widgetId}");

                switch (widget)
                {
                    case DeviceWidget deviceWidget:
                        // A device widget with no ref, or with a ref not in DeviceMap, stays in
                        // WidgetIds but gets no device mapping, so single-device events never
                        // reach it.
                        if (deviceWidget.DeviceRef is null ||
                            !DataStore.DeviceMap.ContainsKey(deviceWidget.DeviceRef))
                        {
                            HsLog.Log(this, "No device that matches the widget ref");
                            continue;
                        }

                        foreach (var deviceRef in DataStore.GetDeviceAndAssociatedByRef(deviceWidget.DeviceRef)
                                     .Select(d => d.Ref))
                        {
                            devicesToWidgetsMap.Add(new[] { deviceRef, widgetId });
                        }

                        break;
                    case CameraWidget cameraWidget:
                        camerasToWidgetsMap.Add(new[] { cameraWidget.Camera.Id, widgetId });
                        break;
                }
            }

            DeviceRefs = devicesToWidgetsMap.ToLookup(i => i[0]);
            CameraIds = camerasToWidgetsMap.ToLookup(i => i[0]);

            // Handlers are added on each call and HideDashboard removes them, so Show and Hide
            // calls need to be paired.
            DataStore.DeviceDataRefreshed += OnDeviceDataRefreshed;
            DataStore.CameraRefreshed += OnCameraRefreshed;

            // Exceptions from DashboardLoad subscribers are logged and swallowed, so the handlers
            // above stay attached.
            try
            {
                DashboardLoad?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception e)
            {
                HsLog.Log(this, "Error while notifying subscribers about dashboard load");
                HsLog.Log(e);
            }
        }

        /// <summary>
        ///     Stop listening for data events and stop refreshing widgets
        /// </summary>
        public async Task HideDashboard()
        {
            DataStore.DeviceDataRefreshed -= OnDeviceDataRefreshed;
            DataStore.CameraRefreshed -= OnCameraRefreshed;
        }

        /// <summary>
        ///     Configure the grid based on device's screen size
        /// </summary>
        /// <param name="widthPixels">The width of the window in pixels</param>
        /// <param name="heightPixels">The height of the window in pixels</param>
        /// <param name="density">The density of the screen</param>
        public void ConfigureGrid(int widthPixels, int heightPixels, float density)
        {
            // Example with density 2.75 and a 1080x1920 window: the margin is (int)22 = 22 and the
            // column width 1080/4 = 270. The row height is (int)264 = 264, and DefaultNumRows is
            // 1920/264 = 7 by integer division.
            ScreenDensity = density;
            DefaultMargin = (int)(8f * density);
            ColumnWidthPixels = widthPixels / NumColumns;
            RowHeightPixels = (int)(96f * density);

            DefaultNumRows = heightPixels / RowHeightPixels;
            // The cell array is sized from the dashboard's own NumRows, not from DefaultNumRows,
            // so a dashboard can be taller than the window.
            CellIdArray = new string[NumColumns, Dashboard.NumRows];

            IsInitialized = true;
        }

        public List<Widget> GetAllWidgets()
        {
            var widgets = new List<Widget>();
            foreach (var widgetId in WidgetIds)
            {
                widgets.Add(DataStore.WidgetMap[widgetId]);
            }

            // Widgets with a location come first. The ids come from WidgetIds, so the list holds
            // the widgets loaded by ShowDashboard minus any removed through DeleteWidgetById.
            return widgets.OrderByDescending(w => w.HasLocation).ToList();
        }

        public Widget GetWidgetById(string widgetId)
        {
            return DataStore.WidgetMap[widgetId];
        }

        public void DeleteWidgetById(string widgetId)
        {
            // Cells are cleared while the widget can still be read from WidgetMap, before it is
            // removed from the list, the map and the file.
            ClearGridCellsForWidget(DataStore.WidgetMap[widgetId]);
            WidgetIds.Remove(widgetId);
            DataStore.WidgetMap.Remove(widgetId);
            DataStore.WriteWidgetsFileAsync();
        }

        /// <summary>
        ///     Clear all the grid cells for a given widget
        /// </summary>
        /// <param name="widget">The widget</param>
        public void ClearGridCellsForWidget(Widget widget)
        {
            // Columns run from Column to Column + ColumnSpan - 1, and the index equal to
            // NumColumns is skipped. Rows likewise skip the index equal to Dashboard.NumRows.
            for (var i = widget.Column; i < widget.Column + widget.ColumnSpan; i++)
            {
                if (i == NumColumns)
                {
                    continue;
                }

                for (var j = widget.Row; j < widget.Row + widget.RowSpan; j++)
                {
                    if (j == Dashboard.NumRows)
                    {
                        continue;
                    }

                    CellIdArray[i, j] = "";
                }
            }
        }

        /// <summary>
        ///     Fill all the grid cells for a given widget
        /// </summary>
        /// <param name="widget">The widget</param>
        public void FillGridCellsForWidget(Widget widget)
        {
            // Same span walk as ClearGridCellsForWidget, writing the widget's id into each cell
            // instead of an empty string.
            for (var i = widget.Column; i < widget.Column + widget.ColumnSpan; i++)
            {
                if (i == NumColumns)
                {
                    continue;
                }

                for (var j = widget.Row; j < widget.Row + widget.RowSpan; j++)
                {
                    if (j == Dashboard.NumRows)
                    {
                        continue;
                    }

                    CellIdArray[i, j] = widget.Id;
                }
            }
        }

        /// <summary>
        ///     Find the first open cell that the widget will fit into
        /// </summary>
        /// <param name="widget">The widget to find a cell for</param>
        /// <returns>An array containing the column and row index</returns>
        public int[] FindFirstOpenCellForWidget(Widget widget)
        {
            HsLog.Log(this, $"Finding cell for widget {widget.Id}");
            var isOpen = true;

            // Scans top-left candidates row by row, left to right, and returns the first where
            // every cell of the widget's span is inside the grid and free. With 4 columns, a 2x1
            // widget on a grid whose row 0 holds widgets in columns 0 and 1 fails at (0,0) and
            // (1,0) and returns [2, 0].
            for (var j = 0; j < Dashboard.NumRows; j++)
            {
                for (var i = 0; i < NumColumns; i++)
                {
                    isOpen = true;

                    for (var w = i; w < i + widget.ColumnSpan; w++)
                    {
                        // Reaching index NumColumns or a filled cell marks the candidate closed
                        // and ends the column loop.
                        if (!isOpen || w == NumColumns || !string.IsNullOrEmpty(CellIdArray[w, j]))
                        {
                            isOpen = false;
                            break;
                        }

                        for (var h = j; h < j + widget.RowSpan; h++)
                        {
                            // A closed row found here only breaks this loop. The !isOpen test on
                            // the next column, or the check after the loop, then rejects the
                            // candidate.
                            if (h == Dashboard.NumRows || !string.IsNullOrEmpty(CellIdArray[w, h]))
                            {
                                isOpen = false;
                                break;
                            }
                        }
                    }

                    if (isOpen)
                    {
                        HsLog.Log(this, $"Found cell {i},{j}");
                        return new int[] { i, j };
                    }
                }
            }

            HsLog.Log(this, $"Defaulting to new row {Dashboard.NumRows + 1}");
            // With no fit, the answer is column 0 of the row just past the grid, index NumRows.
            // ResizeGridForWidget can then grow the grid to hold it.
            return new int[] { 0, Dashboard.NumRows };
        }

        /// <summary>
        ///     Resize the designer grid to accommodate a new widget
        /// </summary>
        /// <param name="widget">The widget</param>
        public void ResizeGridForWidget(Widget widget)
        {
            HsLog.Log(this, $"Resizing grid for widget {widget.Id} to {NumColumns}x{widget.LastRow + 1}");

            var oldNumRows = Dashboard.NumRows;

            // The grid becomes exactly as tall as the widget's last row, so LastRow 11 gives 12
            // rows. Both the Dashboard held here and the store's map entry get the new count.
            Dashboard.NumRows = widget.LastRow + 1;
            DataStore.DashboardMap[Dashboard.Id].NumRows = Dashboard.NumRows;

            var newCellIdArray = new string[NumColumns, Dashboard.NumRows];

            // Existing cell ids are copied into the new array for the old row count. New rows
            // start as null, which counts as free.
            for (var i = 0; i < NumColumns; i++)
            {
                for (var j = 0; j < oldNumRows; j++)
                {
                    newCellIdArray[i, j] = CellIdArray[i, j];
                }
            }

            CellIdArray = newCellIdArray;
            WriteWidgetsFile();
        }

        public bool CanDropWidgetInCell(string selectedWidgetId, int column, int row)
        {
            if (string.IsNullOrEmpty(selectedWidgetId))
            {
                return false;
            }

            // Spans come from SelectedWidget, which reads the SelectedWidgetId property, while
            // cell ownership is compared against the argument.
            var widget = SelectedWidget;

            for (var i = column; i < column + widget.ColumnSpan; i++)
            {
                if (i == NumColumns)
                {
                    return false;
                }

                for (var j = row; j < row + widget.RowSpan; j++)
                {
                    if (j == Dashboard.NumRows)
                    {
                        return false;
                    }

                    // Cells already held by the widget being moved count as free, so it can be
                    // dropped over part of its own current area. For example, a 1x2 widget at
                    // (0,0) can move to (0,1).
                    if (!string.IsNullOrEmpty(CellIdArray[i, j]) && CellIdArray[i, j] != selectedWidgetId)
                    {
                        return false;
                    }
                }
            }

            HsLog.Log(this, $"Widget {selectedWidgetId} can be dropped in {column},{row}");
            return true;
        }

        public bool CanResizeWidgetInCell(string widgetId, int column, int row, int columnSpan, int rowSpan)
        {
            if (string.IsNullOrEmpty(widgetId))
            {
                return false;
            }

            // Same check as CanDropWidgetInCell but with the proposed spans given directly, so a
            // widget can grow into its own cells.
            for (var i = column; i < column + columnSpan; i++)
            {
                if (i == NumColumns)
                {
                    return false;
                }

                for (var j = row; j < row + rowSpan; j++)
                {
                    if (j == Dashboard.NumRows)
                    {
                        return false;
                    }

                    if (!string.IsNullOrEmpty(CellIdArray[i, j]) && CellIdArray[i, j] != widgetId)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public void WriteWidgetsFile()
        {
            DataStore.WriteWidgetsFileAsync();
        }

        public async Task RunEventByIdAsync(int eventId)
        {
            try
            {
                // Only HsmException is caught and turned into an Error event; other exceptions
                // propagate to the caller.
                await DataStore.RunEventByIdAsync(eventId);
            }
            catch (HsmException e)
            {
                HsLog.Log(e);
                Error?.Invoke(this, e.Message);
            }
        }

        public void SetWidgetPosition(string widgetId, int widgetColumn, int widgetRow)
        {
            // Only the stored widget changes; CellIdArray and the widgets file are not touched
            // here.
            DataStore.WidgetMap[widgetId].Column = widgetColumn;
            DataStore.WidgetMap[widgetId].Row = widgetRow;
        }

        public void SetWidgetSize(Widget widget)
        {
            // Copies position and spans onto the store's entry for the same id. As with
            // SetWidgetPosition, grid cells and the file are left to the caller.
            DataStore.WidgetMap[widget.Id].Column = widget.Column;
            DataStore.WidgetMap[widget.Id].ColumnSpan = widget.ColumnSpan;
            DataStore.WidgetMap[widget.Id].Row = widget.Row;
            DataStore.WidgetMap[widget.Id].RowSpan = widget.RowSpan;
        }

        public bool IsControlDevice(string deviceRef)
        {
            return DataStore.DeviceMap[deviceRef].IsControlDevice;
        }

        public bool IsToggleDevice(string deviceRef)
        {
            return DataStore.DeviceMap[deviceRef].IsToggleSwitch;
        }

        public bool TryToggleDeviceByRef(string deviceRef)
        {
            var device = DataStore.DeviceMap[deviceRef];

            // Non-toggle devices are left alone and report false. Toggles are sent the value
            // GetOppositeToggleControlValue returns for the current state.
            if (!device.IsToggleSwitch)
            {
                return false;
            }

            DataStore.ControlDeviceByValue(deviceRef, device.GetOppositeToggleControlValue());
            return true;
        }
    }
}
