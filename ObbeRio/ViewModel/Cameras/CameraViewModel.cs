using System;
using System.Threading;
using System.Threading.Tasks;
using ObbeRio.Model.Cameras;
using ObbeRio.Model.Data;
using ObbeRio.Model.EventArguments;
using ObbeRio.Util;

namespace ObbeRio.ViewModel.Cameras
{
    /// <summary>
    ///     One camera and its snapshot, as the camera list, the camera widgets and the camera page show it
    /// </summary>
    public class CameraViewModel
    {
        protected static BravoBexDataStore DataStore => BravoBexDataStore.Instance;

        // The scheduled snapshot request of this view model; asking again schedules it anew
        private CancellationTokenSource SnapshotRefreshCancellation = new CancellationTokenSource();

        /// <summary>
        /// MinValue means the first request is not held back by an earlier one.
        /// </summary>
        private DateTime LastSnapshotRequestTime = DateTime.MinValue;

        public string CameraId { get; protected set; }

        /// <summary>
        /// Returns null when there is no id or the data store does not know it.
        /// </summary>
        public HsCamera Camera => CameraId != null && DataStore.CameraMap.ContainsKey(CameraId) ? DataStore.CameraMap[CameraId] : null;

        /// <summary>
        ///     Milliseconds between two snapshot requests
        /// </summary>
        public int RefreshInterval { get; set; } = 10000;

        public string NameText => Camera?.Name;

        public bool IsNameVisible => true;

        /// <summary>
        /// Never null; it is an empty array whenever there is nothing to show.
        /// </summary>
        public byte[] Snapshot { get; private set; } = new byte[0];

        /// <summary>
        ///     True once a snapshot (or its error) has arrived
        /// </summary>
        public bool IsSnapshotVisible { get; private set; }

        public bool IsErrorVisible { get; private set; }

        /// <summary>
        /// Shows the cached snapshot at once but does not schedule a request.
        /// </summary>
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
        ///     Asks the data store for a new snapshot once the refresh interval has passed since the last snapshot and
        ///     this view model's last request; the data store reports it through CameraRefreshed, and the view asks again
        /// </summary>
        public async Task ShowCameraSlowSnapshot()
        {
            var cancellation = new CancellationTokenSource();
            // Only the latest call keeps its wait. Any earlier pending call is cancelled and ends
            // silently in the TaskCanceledException catch.
            Interlocked.Exchange(ref SnapshotRefreshCancellation, cancellation).Cancel();
            var snapshotTime = Camera?.SnapshotTimeStamp ?? DateTime.MinValue;
            // For example, a snapshot at 0 s, a last request at 5 s and an interval of 10000 ms
            // give a request at 15 s.
            var requestTime = (snapshotTime > LastSnapshotRequestTime ? snapshotTime : LastSnapshotRequestTime) + TimeSpan.FromMilliseconds(RefreshInterval);
            try
            {
                var delay = requestTime - DateTime.Now;
                if (delay > TimeSpan.Zero)
                {
                    await Task.Delay(delay, cancellation.Token);
                }

                // A newer snapshot has come meanwhile: its CameraRefreshed redraws the view, which asks again
                if ((Camera?.SnapshotTimeStamp ?? DateTime.MinValue) > snapshotTime)
                {
                    return;
                }
                // Set before the request, so a failed request still spaces out the next one.
                LastSnapshotRequestTime = DateTime.Now;
                // The handler removes itself at the next event for this camera.
                DataStore.CameraRefreshed += OnSnapshotRequestDone;
                await DataStore.GetCameraSnapshotByIdAsync(CameraId);
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception e)
            {
                HsLog.Log(e, "Error while requesting snapshot of camera " + CameraId);
            }
        }

        // Not every view is redrawn when a request fails, so the view model asks again itself
        private void OnSnapshotRequestDone(object sender, HsmCameraEventArgs args)
        {
            // Events for other cameras, including full refreshes with no id, leave the handler
            // subscribed.
            if (args.CameraId != CameraId)
            {
                return;
            }
            DataStore.CameraRefreshed -= OnSnapshotRequestDone;
            // Only failures are retried here, and never after StopSnapshotRefresh.
            if (args.IsFaulted && !SnapshotRefreshCancellation.IsCancellationRequested)
            {
                ShowCameraSlowSnapshot();
            }
        }

        /// <summary>
        ///     Drops the snapshot request this view model has scheduled
        /// </summary>
        public virtual void StopSnapshotRefresh()
        {
            // The token only cancels the wait. A download that has already started is not
            // cancelled.
            SnapshotRefreshCancellation.Cancel();
            DataStore.CameraRefreshed -= OnSnapshotRequestDone;
        }
    }
}
