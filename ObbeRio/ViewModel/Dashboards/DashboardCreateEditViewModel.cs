/*
 * Backs a create-or-edit dashboard form. The constructor either starts a fresh dashboard or takes
 * an existing one from the shared store's dashboard map. SaveDashboard or DeleteDashboard then
 * change that map and ask the store to write its widgets file.
 */
using ObbeRio.Model;
using ObbeRio.Model.Data;
using ObbeRio.Util;

namespace ObbeRio.ViewModel.Dashboards
{
    public class DashboardCreateEditViewModel
    {
        private static BravoBexDataStore DataStore => BravoBexDataStore.Instance;

        public Dashboard Dashboard { get; set; }

        public bool IsEditing { get; set; }

        public DashboardCreateEditViewModel(string dashboardId)
        {
            // An empty, null or whitespace-only id means create. Any other id is read from
            // DashboardMap as an existing entry and marks the form as editing.
            if (string.IsNullOrWhiteSpace(dashboardId))
            {
                HsLog.Log(this, "Creating new dashboard");
                Dashboard = new Dashboard("New Dashboard");
            }
            else
            {
                HsLog.Log(this, $"Editing dashboard {dashboardId}");
                Dashboard = DataStore.DashboardMap[dashboardId];
                IsEditing = true;
            }
        }

        public void SaveDashboard(string name, int numRows)
        {
            Dashboard.Name = name;
            Dashboard.NumRows = numRows;

            // Keyed on Dashboard.Id, so the same call both adds a new dashboard and replaces an
            // edited one.
            if (DataStore.DashboardMap.ContainsKey(Dashboard.Id))
            {
                HsLog.Log(this, $"Saving dashboard {Dashboard.Name} : {Dashboard.Id}");
                DataStore.DashboardMap[Dashboard.Id] = Dashboard;
            }
            else
            {
                HsLog.Log(this, $"Creating dashboard {Dashboard.Name} : {Dashboard.Id}");
                DataStore.DashboardMap.Add(Dashboard.Id, Dashboard);
            }

            DataStore.WriteWidgetsFileAsync();
        }

        public void DeleteDashboard()
        {
            // Deleting a dashboard that was never saved only returns, and nothing is written.
            if (!DataStore.DashboardMap.ContainsKey(Dashboard.Id))
            {
                return;
            }

            DataStore.DashboardMap.Remove(Dashboard.Id);
            DataStore.WriteWidgetsFileAsync();
        }
    }
}
