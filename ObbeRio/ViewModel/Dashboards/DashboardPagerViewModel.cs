/*
 * Drives the dashboard pager: it mirrors the store's dashboard map, keeps one selected dashboard,
 * and relays store refreshes to the view through DashboardDataRefreshed or Error. The constructor
 * subscribes to the store's WidgetDataRefreshed and Dispose unsubscribes, so each instance should
 * be disposed. StartPage loads dashboards before starting the store's device refresh loop, and
 * StopPage stops it. Deleting or clearing goes through the store maps, then reruns the refresh
 * handler and writes the widgets file.
 */
using ObbeRio.Model;
using ObbeRio.Model.Data;
using ObbeRio.Model.EventArguments;
using ObbeRio.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ObbeRio.ViewModel.Dashboards
{
    public class DashboardPagerViewModel : IDisposable
    {
        public event EventHandler DashboardDataRefreshed;
        public event EventHandler<string> Error;

        private static BravoBexDataStore DataStore => BravoBexDataStore.Instance;

        public Dictionary<string, Dashboard> Dashboards = new Dictionary<string, Dashboard>();

        public Dashboard SelectedDashboard { get; set; }

        private int DefaultNumRows = 10;

        public DashboardPagerViewModel()
        {
            HsLog.Log(this, "Constructing");
            DataStore.WidgetDataRefreshed += OnDashboardDataRefreshed;
        }

        public void Dispose()
        {
            HsLog.Log(this, "Disposing");
            DataStore.WidgetDataRefreshed -= OnDashboardDataRefreshed;
        }

        /// <summary>
        /// Also called directly by RequestDashboardsUpdate and after deletions, with a new argument
        /// object, to reuse the same reload path.
        /// </summary>
        private void OnDashboardDataRefreshed(object sender, HsmEventArgs args)
        {
            HsLog.Log(this, "Dashboard data refreshed");

            if (args.IsFaulted)
            {
                HsLog.Log(args.InnerException);
                Error?.Invoke(this, args.InnerException.Message);
            }
            else
            {
                LoadDashboards();
            }
        }

        public async Task LoadDashboards()
        {
            HsLog.Log(this, "Loading dashboards");
            Dashboards = DataStore.DashboardMap;

            // With no dashboards the method returns early, so DashboardDataRefreshed is not raised
            // and SelectedDashboard stays as it was.
            if (Dashboards.Count == 0)
            {
                HsLog.Log(this, "Error while loading dashboards. No dashboards found");
                return;
            }

            HsLog.Log(this, $"{Dashboards.Count} dashboards loaded");

            // A selection is kept across reloads. Only when none is set does it fall back to the
            // first value in the map's enumeration order.
            if (SelectedDashboard is null)
            {
                SelectedDashboard = Dashboards.Values.ToList()[0];
                HsLog.Log(this, $"Selecting dashboard {SelectedDashboard.Id}");
            }

            DashboardDataRefreshed?.Invoke(this, EventArgs.Empty);
        }

        public async Task StartPage()
        {
            await LoadDashboards();
            DataStore.StartDeviceRefreshLoop();
        }

        public void StopPage()
        {
            DataStore.StopDeviceRefreshLoop();
        }

        public void SetSelectedDashboardById(string dashboardId)
        {
            // Throws KeyNotFoundException when the id is not in Dashboards.
            SelectedDashboard = Dashboards[dashboardId];
        }

        public async Task RequestDashboardsUpdate()
        {
            OnDashboardDataRefreshed(this, new HsmEventArgs());
        }

        public void DeleteSelectedDashboard()
        {
            // The dashboard with id "DEFAULT" can't be deleted, and the call then does nothing.
            if (SelectedDashboard.Id == "DEFAULT")
            {
                return;
            }

            DataStore.DashboardMap.Remove(SelectedDashboard.Id);

            // ToList takes a snapshot so widgets can be removed from WidgetMap inside the loop.
            // Every widget whose DashboardId matches is removed along with the dashboard.
            foreach (var widget in DataStore.WidgetMap.Values.ToList())
            {
                if (widget.DashboardId == SelectedDashboard.Id)
                {
                    DataStore.WidgetMap.Remove(widget.Id);
                }
            }

            // Clearing the selection first makes the following reload pick the first remaining
            // dashboard.
            SelectedDashboard = null;
            OnDashboardDataRefreshed(this, new HsmEventArgs());
            DataStore.WriteWidgetsFileAsync();
        }

        public void ClearWidgetsOnSelectedDashboard()
        {
            foreach (var widget in DataStore.WidgetMap.Values.ToList())
            {
                if (widget.DashboardId == SelectedDashboard.Id)
                {
                    DataStore.WidgetMap.Remove(widget.Id);
                }
            }

            OnDashboardDataRefreshed(this, new HsmEventArgs());
            DataStore.WriteWidgetsFileAsync();
        }

        /// <summary>
        ///     Whether the current system supports voice commands
        /// </summary>
        /// <returns>True when the major version is greater than 2</returns>
        public bool CanUseVoiceCommand()
        {
            return DataStore.ActiveSystem.MajorVersion > 2;
        }

        /// <summary>
        ///     Send a voice command for processing by BravoBex
        /// </summary>
        /// <param name="phrase">The phrase to process</param>
        /// <returns>The result of the command, or an empty string on failure</returns>
        public async Task<string> SendVoiceCommand(string phrase)
        {
            try
            {
                return await DataStore.SendVoiceCommand(phrase);
            }
            catch (Exception e)
            {
                HsLog.Log(this, e.StackTrace);
                return "";
            }
        }

        public bool HasDashboardDataChanged(int numDashboards)
        {
            // Compares counts only. For example, a caller holding 3 sees no change if one
            // dashboard was added and one deleted, leaving 3.
            return DataStore.DashboardMap.Count != numDashboards;
        }
    }
}
