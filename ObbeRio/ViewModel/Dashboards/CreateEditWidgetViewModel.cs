/*
 * Holds the state of the screen that creates or edits a dashboard widget: the widget, its target
 * dashboard and the list of dashboards to pick from, all read from and written back to the shared
 * BravoBexDataStore. One constructor loads an existing widget by id for editing; the other starts
 * a blank widget of a given type on the first dashboard. GetDashboards must run before
 * SelectDashboard, which indexes the list it fills. CreateWidget or SaveWidget then moves the
 * widget to the chosen dashboard when needed, stores it in WidgetMap and starts writing the
 * widgets file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using ObbeRio.Model;
using ObbeRio.Model.Data;
using ObbeRio.Model.Widgets;
using ObbeRio.Util;
using ObbeRio.ViewModel.Devices;

namespace ObbeRio.ViewModel.Dashboards
{
    public class CreateEditWidgetViewModel 
    {
        public EWidgetMode Mode { get; set; }
        public List<Dashboard> Dashboards { get; set; } = new List<Dashboard>();
        public EWidgetType Type { get; set; }
        public string DashboardName { get; set; }
        public Widget Widget { get; set; }
        public Dashboard Dashboard { get; set; }
        protected static BravoBexDataStore DataStore => BravoBexDataStore.Instance;
        /// <summary>
        /// Position given to a widget moved to another dashboard; this class only ever sets these
        /// two fields to -1.
        /// </summary>
        private int WidgetColumn = -1;
        private int WidgetRow = -1;
        public CreateEditWidgetViewModel(string widgetId)
        {
            Mode = EWidgetMode.Edit;
            // An empty id returns with Widget, Dashboard and DashboardName null while Mode is
            // already Edit.
            if (widgetId.IsEmpty())
            {
                HsLog.Log(this,"sourceRef is empty");
                return;
            }
            HsLog.Log(this,"Edit widget activity using widget id:" + widgetId);
            if (!DataStore.WidgetMap.ContainsKey(widgetId))
            {
                HsLog.Log(this,"No widget that matches that key");
                Widget = null;
                return;
            }
            Widget = DataStore.WidgetMap[widgetId];
            // A widget whose dashboard id is missing from the map falls back to the first
            // dashboard; First throws if the map is empty.
            Dashboard = !DataStore.DashboardMap.ContainsKey(Widget.DashboardId)
                ? DataStore.DashboardMap.Values.First()
                : DataStore.DashboardMap[Widget.DashboardId];
            DashboardName = Dashboard.Name;
            Type = Widget.Type;
        }
       
        public CreateEditWidgetViewModel(EWidgetType type)
        {
            Type = type;
            Mode = EWidgetMode.Create;
            // First throws InvalidOperationException when no dashboard exists.
            Dashboard = DataStore.DashboardMap.Values.First();
            DashboardName = Dashboard.Name;
            Widget = new Widget(); 
        } 
        /// <summary>
        /// An unknown ref gives Undefined, a thermostat gives Thermostat and any other known device
        /// gives Device.
        /// </summary>
        public static EWidgetType DetermineTypeByDeviceRef(string deviceRef)
        {
            if (!DataStore.DeviceMap.ContainsKey(deviceRef))
            {
                return EWidgetType.Undefined;
            }
            if (DataStore.DeviceMap[deviceRef].IsThermostat)
            {
                return EWidgetType.Thermostat;
            }
            return EWidgetType.Device;
        }
        public List<Dashboard> GetDashboards()
        {
            Dashboards = DataStore.DashboardMap.Values.ToList();
            return Dashboards;
        }
        /// <summary>
        /// Returns the chosen dashboard's name; an out-of-range position is logged and the
        /// exception is rethrown to the caller.
        /// </summary>
        public string SelectDashboard(int position)
        {
            try
            {
               var dashboard = Dashboards[position];
               // Position is reset only when the choice differs from the current dashboard, so
               // picking the same one again keeps it.
               if (dashboard.Id != Dashboard.Id)
               {
                   WidgetColumn = -1;
                   WidgetRow = -1;
               }
                Dashboard = dashboard;
                return Dashboard.Name;

            }
            catch (Exception e)
            {
                HsLog.Log(this,"Error while selecting dashboard");
                HsLog.Log(e);
                throw;
            }
        }
        public void CreateWidget()
        {
            // Thermostat widgets get a row span of 3, other device widgets that show controls or
            // related devices get 2, and all others keep their span.
            if(Widget is DeviceWidget deviceWidget)
            {
                if (Widget.Type == EWidgetType.Thermostat)
                {
                    Widget.RowSpan = 3;
                }
                else if (deviceWidget.ShowControls || deviceWidget.ShowRelatedDevices)
                {
                    Widget.RowSpan = 2;
                }
            }
            // Only a change of dashboard applies WidgetColumn and WidgetRow, so a widget kept on
            // its dashboard keeps its position.
            if (Widget.DashboardId != Dashboard.Id)
            {
                Widget.Column = WidgetColumn;
                Widget.Row = WidgetRow;
                Widget.DashboardId = Dashboard.Id;
            }
            // Dictionary.Add throws ArgumentException if the id is already in WidgetMap; the file
            // write is started but not awaited.
            DataStore.WidgetMap.Add(Widget.Id,Widget);
            DataStore.WriteWidgetsFileAsync();
        }
        public void SaveWidget()
        {
            if (Widget.DashboardId != Dashboard.Id)
            {
                Widget.Column = WidgetColumn;
                Widget.Row = WidgetRow;
                Widget.DashboardId = Dashboard.Id;
            }
            // Indexer assignment adds or replaces, so saving works whether or not the id is
            // already in the map.
            DataStore.WidgetMap[Widget.Id] = Widget;
            DataStore.WriteWidgetsFileAsync();
        }
    }
}
