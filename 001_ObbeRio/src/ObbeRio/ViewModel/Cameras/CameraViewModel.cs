using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ObbeRio.Model.Cameras;
using ObbeRio.Model.Data;
using ObbeRio.Util;

namespace ObbeRio.ViewModel.Cameras
{
    /// <summary>
    ///     One camera and its snapshot, as the camera list, the camera widgets and the camera page show it
    /// </summary>
    public class CameraViewModel
    {
        protected static BravoBexDataStore DataStore => BravoBexDataStore.Instance;

        // Camera id -> time of the last (or the next scheduled) snapshot request, shared by every view of a camera
        private static readonly Dictionary<string, DateTime> SnapshotRequestTimes = new Dictionary<string, DateTime>();

        private CancellationTokenSource SnapshotRefreshCancellation = new CancellationTokenSource();

        public string CameraId { get; protected set; }

        public HsCamera Camera => CameraId != null && DataStore.CameraMap.ContainsKey(CameraId) ? DataStore.CameraMap[CameraId] : null;

        /// <summary>
        ///     Milliseconds between two snapshot requests
        /// </summary>
        public int RefreshInterval { get; set; } = 10000;

        public string NameText => Camera?.Name;

        public bool IsNameVisible => true;

        public byte[] Snapshot { get; private set; } = new byte[0];

        /// <summary>
        ///     True once a snapshot (or its error) has arrived
        /// </summary>
        public bool IsSnapshotVisible { get; private set; }

        public bool IsErrorVisible { get; private set; }

        public CameraViewModel(string cameraId)
        {
            CameraId = cameraId;
            UpdateSnapshot();
        }

        /// <summary>
        ///     Reads the camera's snapshot from the data store
        /// </summary>
        public void UpdateSnapshot()
        {
            // The data store adds a camera it does not know yet together with its first snapshot
            var camera = Camera;
            if (camera == null)
            {
                Snapshot = new byte[0];
                IsSnapshotVisible = false;
                IsErrorVisible = false;
                return;
            }

            // The data store sets the snapshot to null when downloading it failed, and to "" before the first download
            if (camera.SnapShot == null)
            {
                Snapshot = new byte[0];
                IsSnapshotVisible = true;
                IsErrorVisible = true;
                return;
            }

            if (camera.SnapShot.Length == 0)
            {
                Snapshot = new byte[0];
                IsSnapshotVisible = false;
                IsErrorVisible = false;
                return;
            }

            try
            {
                Snapshot = Convert.FromBase64String(camera.SnapShot);
                IsSnapshotVisible = true;
                IsErrorVisible = false;
            }
            catch (FormatException e)
            {
                HsLog.Log(e, "Snapshot of camera " + CameraId + " is not base64");
                Snapshot = new byte[0];
                IsSnapshotVisible = true;
                IsErrorVisible = true;
            }
        }

        /// <summary>
        ///     Asks the data store for a new snapshot once the refresh interval has passed since the last one;
        ///     the data store reports it through CameraRefreshed
        /// </summary>
        public async Task ShowCameraSlowSnapshot()
        {
            var snapshotTime = Camera?.SnapshotTimeStamp ?? DateTime.MinValue;
            DateTime requestTime;
            var interval = TimeSpan.FromMilliseconds(RefreshInterval);
            lock (SnapshotRequestTimes)
            {
                var lastRequestTime = DateTime.MinValue;
                if (SnapshotRequestTimes.TryGetValue(CameraId, out lastRequestTime) && lastRequestTime > DateTime.Now
                    && lastRequestTime <= DateTime.Now + interval)
                {
                    // A request is already scheduled for this camera, soon enough for this view
                    return;
                }

                requestTime = DateTime.Now;
                if (snapshotTime + interval > requestTime)
                {
                    requestTime = snapshotTime + interval;
                }
                if (lastRequestTime <= DateTime.Now && lastRequestTime != DateTime.MinValue && lastRequestTime + interval > requestTime)
                {
                    requestTime = lastRequestTime + interval;
                }
                SnapshotRequestTimes[CameraId] = requestTime;
            }

            var cameraId = CameraId;
            try
            {
                var delay = requestTime - DateTime.Now;
                if (delay > TimeSpan.Zero)
                {
                    await Task.Delay(delay, SnapshotRefreshCancellation.Token);
                }
                await DataStore.GetCameraSnapshotByIdAsync(cameraId);
            }
            catch (TaskCanceledException)
            {
                lock (SnapshotRequestTimes)
                {
                    SnapshotRequestTimes.Remove(cameraId);
                }
            }
            catch (Exception e)
            {
                HsLog.Log(e, "Error while requesting snapshot of camera " + cameraId);
            }
        }

        /// <summary>
        ///     Drops the snapshot request this view model has scheduled
        /// </summary>
        public virtual void StopSnapshotRefresh()
        {
            SnapshotRefreshCancellation.Cancel();
            SnapshotRefreshCancellation = new CancellationTokenSource();
        }
    }
}
