/*
 * Keeps the device list screen's filter state and pushes each change to the shared data store,
 * then raises FilterChange so the view can rebuild. Every filter change follows the same order:
 * update SelectedFilter, hand it to DataStore.SetDeviceFilter, then notify listeners, who read the
 * new labels and lists afterwards. The location dropdowns are built from
 * DataStore.FilterListItems, with header items as location 1 choices and non-header items as
 * location 2 choices. Each list is narrowed by whatever the other location filter holds. Voice
 * commands are forwarded to the store, gated on the active system's major version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObbeRio.Model;
using ObbeRio.Model.Data;
using ObbeRio.Model.Devices;
using ObbeRio.Util;

namespace ObbeRio.ViewModel.Devices
{
    public class DeviceListViewModel : IDisposable
    {
        public string ToolbarTitle { get; } = "Devices";

        public string Location1FilterLabel
        {
            get
            {
                // With no location 1 filter set, the label falls back to the active system's first
                // location label instead of showing blank; once a value is chosen, the label shows
                // that value.
                return string.IsNullOrEmpty(SelectedFilter.Location1Filter) ? DataStore.ActiveSystem.GetFirstLocationLabel() : SelectedFilter.Location1Filter;
            }
        }
        public string Location2FilterLabel
        {
            get
            {
                return string.IsNullOrEmpty(SelectedFilter.Location2Filter) ? DataStore.ActiveSystem.GetSecondLocationLabel() : SelectedFilter.Location2Filter;
            }
        }

        public bool IsClearFilterButtonVisible
        {
            get
            {
                // Only the two location filters count here; the text filter never shows the clear
                // button, and ClearFilter leaves it in place.
                return !string.IsNullOrEmpty(SelectedFilter.Location1Filter) || !string.IsNullOrEmpty(SelectedFilter.Location2Filter);
            }
        }

        public event EventHandler FilterChange;

        /// <summary>
        /// The Change methods mutate this same instance and pass it to SetDeviceFilter again;
        /// OnFilterByDevice and OnDeviceListFilterChange replace it with another instance.
        /// </summary>
        private DeviceListFilter SelectedFilter { get; set; } = new DeviceListFilter();

        private static BravoBexDataStore DataStore => BravoBexDataStore.Instance;

        public DeviceListViewModel()
        {
        }

        public void Dispose()
        {
        }

        #region Event Handlers

        private void OnDeviceDataRefreshed(object sender, Model.EventArguments.HsmDeviceEventArgs args)
        {
            if (args.IsFaulted)
            {
            }
        }

        private void OnDeviceListFilterChange(object sender, EventArgs args)
        {
            SelectedFilter = DataStore.DeviceListFilter;
            FilterChange?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        public async Task RefreshDeviceList()
        {
            DataStore.RefreshDevices();
        }

        public async Task ChangeLocation1Filter(DeviceFilterListItem filterItem)
        {
            HsLog.Log(this, "Location 1 filter set to " + filterItem.ToString());
            string filterText = filterItem.Name;
            // The "All" entry that the filter lists put at index 0 is matched case-insensitively
            // through ToUpper and mapped to an empty string, which means no filter, e.g. "all"
            // becomes "".
            if (filterText.ToUpper() == "ALL")
            {
                filterText = "";
            }
            // The filter is set, then pushed to the store, then announced, so listeners reading
            // labels or lists see the new value.
            SelectedFilter.Location1Filter = filterText;
            DataStore.SetDeviceFilter(SelectedFilter);
            FilterChange?.Invoke(this, EventArgs.Empty);
        }

        public async Task ChangeLocation2Filter(DeviceFilterListItem filterItem)
        {
            HsLog.Log(this, "Location 2 filter set to " + filterItem.ToString());
            string filterText = filterItem.Name;
            if (filterText.ToUpper() == "ALL")
            {
                filterText = "";
            }
            // Only the location 2 slot changes; the location 1 and text filters are kept.
            SelectedFilter.Location2Filter = filterText;
            DataStore.SetDeviceFilter(SelectedFilter);
            FilterChange?.Invoke(this, EventArgs.Empty);
        }

        public async Task ChangeSearchText(string searchText)
        {
            // Search text is stored as given, with no "All" mapping, and the location filters are
            // untouched.
            SelectedFilter.TextFilter = searchText;
            DataStore.SetDeviceFilter(SelectedFilter);
            FilterChange?.Invoke(this, EventArgs.Empty);
        }

        public async Task ClearFilter()
        {
            // Only the location filters are cleared; TextFilter keeps its value.
            SelectedFilter.Location1Filter = "";
            SelectedFilter.Location2Filter = "";
            DataStore.SetDeviceFilter(SelectedFilter);
            FilterChange?.Invoke(this, EventArgs.Empty);
        }

        public void OnFilterByDevice(object sender, Model.EventArguments.DeviceListClickEventArgs args)
        {
            var device = DataStore.DeviceMap[args.DeviceRef];
            // A fresh filter replaces the current one, so any text filter or earlier location
            // choice is dropped.
            DeviceListFilter deviceFilter = new DeviceListFilter();

            switch (args.Action)
            {
                case Model.EventArguments.EDeviceListClickActionType.Location1:
                    // Location1Filter holds the first-shown location, so when the system shows
                    // location 2 first it takes device.Location2, e.g. Location "Floor" and
                    // Location2 "Room" give "Room".
                    if (DataStore.ActiveSystem.IsLocation1First)
                    {
                        deviceFilter.Location1Filter = device.Location;
                    }
                    else
                    {
                        deviceFilter.Location1Filter = device.Location2;
                    }
                    SelectedFilter = deviceFilter;
                    DataStore.SetDeviceFilter(SelectedFilter);
                    FilterChange?.Invoke(this, EventArgs.Empty);
                    break;
                case Model.EventArguments.EDeviceListClickActionType.Location2:
                    // Clicking the second location sets both levels, narrowing the list to the
                    // device's exact location pair in display order.
                    if (DataStore.ActiveSystem.IsLocation1First)
                    {
                        deviceFilter.Location1Filter = device.Location;
                        deviceFilter.Location2Filter = device.Location2;
                    }
                    else
                    {
                        deviceFilter.Location1Filter = device.Location2;
                        deviceFilter.Location2Filter = device.Location;
                    }
                    SelectedFilter = deviceFilter;
                    DataStore.SetDeviceFilter(SelectedFilter);
                    FilterChange?.Invoke(this, EventArgs.Empty);
                    break;
            }
        }

        public bool CanUseVoiceCommand()
        {
            // Voice commands are offered only to systems whose major version is 3 or higher.
            return DataStore.ActiveSystem.MajorVersion > 2;
        }
        
        // ReSharper disable once UnusedMember.Global
        public async Task<string> SendVoiceCommand(string phrase)
        {
            try
            {
                return await DataStore.SendVoiceCommand(phrase);
            }
            catch (Exception e)
            {
                // Only the stack trace is logged and an empty string is returned, so callers see a
                // failure the same way as an empty reply.
                HsLog.Log(this, e.StackTrace);
                return "";
            }
        }

        public List<DeviceFilterListItem> GetLocation1FilterList()
        {
            // Callers must wait until the store has loaded FilterListItems, or this throws.
            if (DataStore.FilterListItems == null || DataStore.FilterListItems.Count < 1)
            {
                throw new InvalidOperationException("Location list not loaded");
            }

            // Header items are the location 1 choices, sorted by name.
            List<DeviceFilterListItem> result = DataStore.FilterListItems.FindAll(i => i.IsHeader).OrderBy(i => i?.Name).ToList();

            if (!SelectedFilter.IsEmptyFilter && !string.IsNullOrWhiteSpace(SelectedFilter.Location2Filter))
            {
                // With a location 2 chosen, only headers that are the parent of some item with
                // that name survive, e.g. "Upstairs" under parents A and B keeps headers A and B.
                var location2List = DataStore.FilterListItems.Where(i => i.Name == SelectedFilter.Location2Filter);
                result = result.Where(i => location2List.Any(loc2 => loc2.Parent == i.Name)).ToList();
            }

            // GroupBy keeps the first item of each name in first-seen order, so duplicates go
            // while the sort order is kept.
            result = result.GroupBy(i => i.Name).Select(g => g.FirstOrDefault()).ToList();

            // "All" is inserted after sorting so it always heads the list; choosing it clears the
            // filter in ChangeLocation1Filter.
            result.Insert(0, new DeviceFilterListItem("All"));

            return result;
        }

        public List<DeviceFilterListItem> GetLocation2FilterList()
        {
            if (DataStore.FilterListItems == null || DataStore.FilterListItems.Count < 1)
            {
                throw new InvalidOperationException("Location list not loaded");
            }

            // Non-header items are the location 2 choices, sorted by name.
            List<DeviceFilterListItem> result = DataStore.FilterListItems.FindAll(i => !i.IsHeader).OrderBy(i => i?.Name).ToList();

            if (!SelectedFilter.IsEmptyFilter && !string.IsNullOrWhiteSpace(SelectedFilter.Location1Filter))
            {
                // With a location 1 chosen, only items whose Parent equals it remain.
                result = result.FindAll(i => i.Parent == SelectedFilter.Location1Filter).ToList();
            }

            // The same location 2 name under several parents collapses to one entry.
            result = result.GroupBy(i => i.Name).Select(g => g.FirstOrDefault()).ToList();

            result.Insert(0, new DeviceFilterListItem("All"));

            return result;
        }
    }
}
