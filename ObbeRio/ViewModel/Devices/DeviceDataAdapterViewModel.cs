/*
 * Keeps the on-screen device list in step with the shared BravoBexDataStore. It builds one view
 * model per top-level device, applying the store's location and text filter, and patches single
 * rows when the store reports a change to one device. ShowList does a full build, then subscribes
 * to the store's refresh and filter events and starts the store's refresh loop; HideList undoes
 * all three. Full rebuilds and single-row updates both take the one-slot WorkThread semaphore
 * before changing Devices. Listeners hear of changes through DataRefresh for a whole new list, and
 * through DeviceUpdate or DeviceRemove with the affected position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ObbeRio.Model.Data;
using ObbeRio.Model.Devices;
using ObbeRio.Model.EventArguments;
using ObbeRio.Util;

namespace ObbeRio.ViewModel.Devices
{
    public class DeviceDataAdapterViewModel : IDisposable
    {
        /// <summary>
        /// Rows in display order; the positions passed to the getters and carried by DeviceUpdate
        /// and DeviceRemove index this list. A full rebuild replaces the whole list object instead
        /// of editing it, so a reference taken earlier keeps the old rows.
        /// </summary>
        public List<DeviceViewModel> Devices { get; private set; } = new List<DeviceViewModel>();

        /// <summary>
        /// Local copy of the filter that RefreshListAsync and UpdateDeviceByRefAsync read; it
        /// starts empty and is replaced from the store only in OnFilterChanged.
        /// </summary>
        private DeviceListFilter SelectedFilter { get; set; } = new DeviceListFilter();

        private static BravoBexDataStore DataStore => BravoBexDataStore.Instance;

        /// <summary>
        /// One-slot semaphore guarding Devices. Each exit path of the rebuild and update work has
        /// to release it exactly once, or later updates wait forever and later rebuilds give up
        /// after their five-second wait.
        /// </summary>
        private SemaphoreSlim WorkThread = new SemaphoreSlim(1, 1);

        public event EventHandler DataRefresh;

        public event EventHandler<string> Error;

        /// <summary>
        /// Carries the position in Devices of a row that was rebuilt in place.
        /// </summary>
        public event EventHandler<int> DeviceUpdate;

        /// <summary>
        /// Carries the position the row had before removal; the rows after it have already moved up
        /// by one.
        /// </summary>
        public event EventHandler<int> DeviceRemove;


        public DeviceDataAdapterViewModel()
        {
        }

        public void Dispose()
        {
            HsLog.Log(this, "Disposing");
        }

        /// <summary>
        /// Routes a store notification: a failed download only raises Error, an empty ref means the
        /// whole set changed and triggers a full rebuild, and any other ref patches one row.
        /// Neither task is awaited, so this returns before the list changes.
        /// </summary>
        private void OnDeviceDataRefreshed(object sender, HsmDeviceEventArgs args)
        {
            if (args.IsFaulted)
            {
                Error?.Invoke(this, "Error while downloading devices. Retrying...");
                return;
            }

            if (args.DeviceRef.IsEmpty())
            {
                RefreshListAsync();
                return;
            }

            UpdateDeviceByRefAsync(args.DeviceRef);
        }

        private void OnFilterChanged(object sender, EventArgs args)
        {
            // The filter is copied before the rebuild starts, because RefreshListAsync reads
            // SelectedFilter rather than the store.
            SelectedFilter = DataStore.DeviceListFilter;
            try
            {
                RefreshListAsync();
            }
            catch (Exception ex)
            {
                HsLog.Log(this, "Error while refreshing list after filter change");
                HsLog.Log(ex);
            }
        }

        /// <summary>
        /// Placeholder rows from failed builds are plain DeviceViewModel, so they report false
        /// here; a position outside Devices throws.
        /// </summary>
        public bool IsPositionThermostatDevice(int position)
        {
            return Devices[position] is ThermostatViewModel;
        }

        public ThermostatViewModel GetThermostatViewModelByPosition(int position)
        {
            // Returns null rather than throwing when the row is not a thermostat.
            return Devices[position] as ThermostatViewModel;
        }

        /// <summary>
        /// Refs are stored as strings; -1 stands for a row whose ref does not parse as a long and
        /// for a position outside the list, with the exception logged.
        /// </summary>
        public long GetDeviceRefByPosition(int position)
        {
            try
            {
                return long.Parse(Devices[position].DeviceRef);
            }
            catch (Exception ex)
            {
                HsLog.Log(ex);
                return -1;
            }
        }

        /// <summary>
        /// Turns a click on a row into a store action. A location click builds a fresh filter, so
        /// any text filter or earlier location choice is dropped; the filter is handed to the
        /// store, not to SelectedFilter, and reaches this adapter through OnFilterChanged. Refresh
        /// asks the store to reload just that device.
        /// </summary>
        public void PostDeviceClick(object sender, DeviceListClickEventArgs args)
        {
            var device = DataStore.DeviceMap[args.DeviceRef];
            var newFilter = new DeviceListFilter();

            switch (args.Action)
            {
                // With Location1 first, this action narrows by the device's Location alone; in the
                // other order, device.Location2 goes into Location1Filter and Location into
                // Location2Filter, matching how RefreshListAsync swaps the comparisons for that
                // order.
                case EDeviceListClickActionType.Location1:
                    if (DataStore.ActiveSystem.IsLocation1First)
                    {
                        newFilter.Location1Filter = device.Location;
                    }
                    else
                    {
                        newFilter.Location2Filter = device.Location;
                        newFilter.Location1Filter = device.Location2;
                    }
                    DataStore.SetDeviceFilter(newFilter);
                    break;
                // Mirror of the case above: with Location1 first this narrows by both levels,
                // otherwise only by device.Location2 as the Location1 filter.
                case EDeviceListClickActionType.Location2:
                    if (DataStore.ActiveSystem.IsLocation1First)
                    {
                        newFilter.Location1Filter = device.Location;
                        newFilter.Location2Filter = device.Location2;
                    }
                    else
                    {
                        newFilter.Location1Filter = device.Location2;
                    }
                    DataStore.SetDeviceFilter(newFilter);
                    break;
                case EDeviceListClickActionType.Refresh:
                    DataStore.RefreshDeviceByRefAsync(args.DeviceRef);
                    break;
            }
        }

        /// <summary>
        /// Builds a complete replacement list, publishes it in one assignment, then raises
        /// DataRefresh. It waits at most 5000 ms for WorkThread; on timeout it logs and returns,
        /// leaving Devices unchanged and raising no event, so the caller gets no sign that nothing
        /// was rebuilt.
        /// </summary>
        public async Task RefreshListAsync()
        {
            HsLog.Log(this, "Refreshing device list");
            var newDeviceList = new List<DeviceViewModel>();

            await WorkThread.WaitAsync(5000).ContinueWith(async threadWait =>
            {
                if (!threadWait.Result)
                {
                    HsLog.Log(this, "Timeout while waiting for thread");
                    return;
                }

                try
                {
                    HsLog.Log(this, "Binding thread");

                    // Only top-level devices get rows; a change to a child device is shown by
                    // rebuilding its parent's row in UpdateDeviceByRefAsync.
                    var devicesRefs = DataStore.DeviceMap.Values.Where(d => d.IsTopLevelDevice).Select(device => device.Ref).ToList();

                    HsLog.Log(this, $"Refreshing {devicesRefs.Count} devices");
                
                    List<HsDevice> filteredDevices;
                    if (SelectedFilter.IsEmptyFilter)
                    {
                        foreach (var deviceRef in devicesRefs)
                        {
                            if (DataStore.DeviceMap[deviceRef].IsThermostat)
                            {
                                try
                                {
                                    // A row that fails to build is replaced by an empty
                                    // DeviceViewModel rather than skipped, so the list keeps one
                                    // row per selected ref.
                                    newDeviceList.Add(new ThermostatViewModel(deviceRef));
                                }
                                catch (Exception ex)
                                {
                                    HsLog.Log(ex);
                                    newDeviceList.Add(new DeviceViewModel());
                                }
                            }
                            else
                            {
                                try
                                {
                                    newDeviceList.Add(new DeviceViewModel(deviceRef, false));
                                }
                                catch (Exception ex)
                                {
                                    HsLog.Log(ex);
                                    newDeviceList.Add(new DeviceViewModel());
                                }
                            }
                        }
                        Devices = newDeviceList;
                        HsLog.Log(this, "Releasing bound thread");
                        // The semaphore is released before DataRefresh, so a subscriber that
                        // starts another refresh or update from its handler is not held up by this
                        // one. A throwing handler is caught right here, so it cannot reach the
                        // outer catch and release a second time.
                        WorkThread.Release();
                        try
                        {
                            DataRefresh?.Invoke(this, EventArgs.Empty);
                        }
                        catch (Exception ex)
                        {
                            HsLog.Log(this, "Error while notifying subscribers about data refresh");
                            HsLog.Log(ex);
                        }

                        return;
                    }

                    // Filtering runs over every device and narrows to top-level ones afterwards,
                    // so a matching child does not bring in its parent. With Location1 first,
                    // Location1Filter is compared with Location and Location2Filter with
                    // Location2, and a blank filter field matches everything. Example:
                    // Location1Filter "Kitchen" with the other fields blank keeps the devices
                    // whose Location equals "Kitchen" exactly. TextFilter is tested against both
                    // locations and the name.
                    if (DataStore.ActiveSystem.IsLocation1First)
                    {
                        filteredDevices = DataStore.DeviceMap.Values.ToList()
                                                   .Where(d => string.IsNullOrWhiteSpace(SelectedFilter.Location1Filter) || d.Location.Equals(SelectedFilter.Location1Filter))
                                                   .Where(d => string.IsNullOrWhiteSpace(SelectedFilter.Location2Filter) || d.Location2.Equals(SelectedFilter.Location2Filter))
                                                   .Where(d => string.IsNullOrWhiteSpace(SelectedFilter.TextFilter)
                                                            || d.Location.CaseInsensitiveContains(SelectedFilter.TextFilter) 
                                                            || d.Location2.CaseInsensitiveContains(SelectedFilter.TextFilter)
                                                            || d.Name.CaseInsensitiveContains(SelectedFilter.TextFilter)
                                                         )
                                                   .ToList();
                    }
                    else
                    {
                        // In the other order the comparisons swap: Location1Filter is tested
                        // against Location2 and Location2Filter against Location, with blank
                        // fields detected by IsEmpty.
                        filteredDevices = DataStore.DeviceMap.Values.ToList()
                                                   .Where(d => SelectedFilter.Location1Filter.IsEmpty() || d.Location2.Equals(SelectedFilter.Location1Filter))
                                                   .Where(d => SelectedFilter.Location2Filter.IsEmpty() || d.Location.Equals(SelectedFilter.Location2Filter))
                                                   .Where(d => SelectedFilter.TextFilter.IsEmpty()
                                                            || d.Location.CaseInsensitiveContains(SelectedFilter.TextFilter)
                                                            || d.Location2.CaseInsensitiveContains(SelectedFilter.TextFilter)
                                                            || d.Name.CaseInsensitiveContains(SelectedFilter.TextFilter)
                                                         )
                                                   .ToList();
                    }
                
                    // Refs are taken from the filtered set and looked up again in DeviceMap to
                    // choose the view model type.
                    devicesRefs = filteredDevices.Where(d => d.IsTopLevelDevice).Select(device => device.Ref).ToList();
                    foreach (var deviceRef in devicesRefs)
                    {
                        if (DataStore.DeviceMap[deviceRef].IsThermostat)
                        {
                            try
                            {
                                newDeviceList.Add(new ThermostatViewModel(deviceRef));
                                // continue stops a thermostat, or its placeholder, from also
                                // getting a plain DeviceViewModel row below.
                                continue;
                            }
                            catch (Exception ex)
                            {
                                HsLog.Log(ex);
                                newDeviceList.Add(new DeviceViewModel());
                                continue;
                            }
                        }
                        try
                        {
                            newDeviceList.Add(new DeviceViewModel(deviceRef, false));
                        }
                        catch (Exception ex)
                        {
                            HsLog.Log(ex);
                            newDeviceList.Add(new DeviceViewModel());
                        }
                    }
                    Devices = newDeviceList;
                    HsLog.Log(this, "Releasing bound thread");
                    WorkThread.Release();
                    try
                    {
                        DataRefresh?.Invoke(this, EventArgs.Empty);
                    }
                    catch (Exception ex)
                    {
                        HsLog.Log(this, "Error while notifying subscribers about data refresh");
                        HsLog.Log(ex);
                    }
                }
                catch (Exception ex)
                {
                    // When building fails, Devices keeps its previous list and the semaphore is
                    // freed here.
                    HsLog.Log(this, "Error while building the device list");
                    HsLog.Log(ex);
                    WorkThread.Release();
                }
            });
        }

        /// <summary>
        /// Runs on a separate long-running task so the caller is not blocked. The first rebuild
        /// finishes before the store events are subscribed and the refresh loop starts, so the
        /// loop's notifications find an existing list. Each call adds one subscription per event
        /// and HideList removes one, so every ShowList needs its own HideList.
        /// </summary>
        public void ShowList()
        {
            HsLog.Log(this, "Showing list");
            Task.Factory.StartNew(async () =>
            {
                // rebuilt each time: a primary device or the filter may have changed while the list was hidden
                await RefreshListAsync();

                HsLog.Log(this, "Subscribing to events");
                DataStore.DeviceDataRefreshed += OnDeviceDataRefreshed;
                DataStore.DeviceListFilterChange += OnFilterChanged;


                HsLog.Log(this, "Starting device refresh loop");
                DataStore.StartDeviceRefreshLoop();
            }, TaskCreationOptions.LongRunning);
        }

        public void HideList()
        {
            // Stops the loop before unsubscribing; a rebuild or update already started still runs
            // and may still raise events.
            DataStore.StopDeviceRefreshLoop();
            DataStore.DeviceDataRefreshed -= OnDeviceDataRefreshed;
            DataStore.DeviceListFilterChange -= OnFilterChanged;
        }

        /// <summary>
        /// Patches the single row affected by a change to deviceRef, on a continuation the caller
        /// does not wait for. If the ref is already in the list, its row is removed when the ref
        /// has left DeviceMap and rebuilt in place otherwise. A ref that is not in the list is
        /// never inserted; at most its parent's row is rebuilt. Passing isThermostat as true forces
        /// a ThermostatViewModel whatever the map says.
        /// </summary>
        private async Task UpdateDeviceByRefAsync(string deviceRef, bool isThermostat = false)
        {
            // Waits with no timeout, unlike RefreshListAsync, so updates queue behind a running
            // rebuild instead of being dropped.
            WorkThread.WaitAsync().ContinueWith(t =>
            {
                try
                {

                    // device stays null when the ref is no longer in the map; for a listed ref
                    // that is the removal case handled below.
                    DataStore.DeviceMap.TryGetValue(deviceRef, out var device);

                    // try to find by passed ref, useful in case of removal
                    string targetDeviceRef = deviceRef;
                    int index = Devices.FindIndex(d => d.DeviceRef == deviceRef);
                    if (index >= 0)
                    {
                        // in case it was removed
                        if (!DataStore.DeviceMap.ContainsKey(deviceRef))
                        {
                            // Each early return frees the semaphore itself because it skips the
                            // shared release at the end; here the release also comes before
                            // DeviceRemove is raised.
                            Devices.RemoveAt(index);
                            WorkThread.Release();
                            DeviceRemove?.Invoke(this, index);
                            return;
                        }
                    }
                    else
                    {
                        // not found in the list, see if it's top level device, or standalone device
                        // in case of filter, ignore it
                        if (device.IsRootDevice || device.IsStandaloneDevice)
                        {
                            // With a filter active, a root or standalone device missing from the
                            // list is taken as filtered out and ignored; with no filter it falls
                            // through to the parent check.
                            if (!SelectedFilter.IsEmptyFilter)
                            {
                                WorkThread.Release();
                                return;
                            }
                        }

                        // if not top level device, report that parent device has been updated, if parent exists
                        if (device.ParentDeviceRef.IsEmpty())
                        {
                            // A device with no row and no parent leaves nothing to refresh.
                            WorkThread.Release();
                            return;
                        }

                        // A child change is shown by rebuilding its parent's row, so index and
                        // targetDeviceRef switch to the parent; an unlisted parent ends the
                        // update.
                        index = Devices.FindIndex(d => d.DeviceRef == device.ParentDeviceRef);
                        targetDeviceRef = device.ParentDeviceRef;
                        if (index < 0)
                        {
                            WorkThread.Release();
                            return;
                        }

                    }

                    if (isThermostat || DataStore.DeviceMap[targetDeviceRef].IsThermostat)
                    {
                        try
                        {
                            // A failed build leaves an empty placeholder in the row, as in
                            // RefreshListAsync, so positions stay aligned.
                            Devices[index] = new ThermostatViewModel(targetDeviceRef);
                        }
                        catch (Exception ex)
                        {
                            HsLog.Log(ex);
                            Devices[index] = new DeviceViewModel();

                        }
                    }
                    else
                    {
                        try
                        {
                            Devices[index] = new DeviceViewModel(targetDeviceRef, false);
                        }
                        catch (Exception ex)
                        {
                            HsLog.Log(ex);
                            Devices[index] = new DeviceViewModel();
                        }
                    }

                    try
                    {
                        // Raised while the semaphore is still held, unlike the removal path.
                        DeviceUpdate?.Invoke(this, index);
                    }
                    catch (Exception ex)
                    {
                        HsLog.Log(this, "Error while notifying subscribers about data refresh");
                        HsLog.Log(ex);
                    }
                }
                catch (Exception ex)
                {
                    HsLog.Log(ex, "Error while trying to update device in list");

                }
                // Shared release for the paths that did not return early, including the path
                // through the catch above.
                WorkThread.Release();
            });
        }
    }
}
