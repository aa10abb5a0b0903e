/*
 * Extends the camera view model for the camera page. It requests a snapshot every second instead
 * of every ten and sends the four pan/tilt directions to the data store as start and stop
 * commands. ShowCameraLiveSnapshot subscribes to CameraRefreshed and starts the request loop, and
 * each refresh for this camera redraws the view and schedules the next request.
 * StopSnapshotRefresh ends this: until it runs, the data store's event keeps this view model
 * subscribed and requesting.
 */
using System;
using ObbeRio.Model.Cameras;
using ObbeRio.Model.EventArguments;
using ObbeRio.Util;

namespace ObbeRio.ViewModel.Cameras
{
    /// <summary>
    ///     The camera page: a fast refreshing snapshot and the pan/tilt buttons
    /// </summary>
    public class CameraDetailsViewModel : CameraViewModel
    {
        public enum ECameraControlDirection
        {
            Left,
            Up,
            Right,
            Down
        }

        public event EventHandler SnapshotUpdate;

        /// <summary>
        /// False while the camera is not in the data store's map.
        /// </summary>
        public bool IsPanTiltEnabled => Camera?.SupportsPanTilt ?? false;

        public CameraDetailsViewModel(string cameraId) : base(cameraId)
        {
            // One second between requests, against the base default of 10000 ms.
            RefreshInterval = 1000;
        }

        /// <summary>
        /// For a changed id of this camera, the new id is adopted. An event for another camera is
        /// ignored. An event with no camera id, all cameras reloaded, redraws this one but
        /// schedules no request.
        /// </summary>
        private void OnCameraRefreshed(object sender, HsmCameraEventArgs args)
        {
            if (!string.IsNullOrEmpty(args.OldCameraId) && args.OldCameraId == CameraId)
            {
                CameraId = args.CameraId;
            }
            else if (!string.IsNullOrEmpty(args.CameraId) && args.CameraId != CameraId)
            {
                return;
            }

            UpdateSnapshot();
            NotifySnapshotUpdate();

            if (!string.IsNullOrEmpty(args.CameraId))
            {
                // Not awaited: the request waits out the rest of the interval in the background,
                // and a later call cancels it and schedules anew.
                ShowCameraSlowSnapshot();
            }
        }

        private void NotifySnapshotUpdate()
        {
            try
            {
                SnapshotUpdate?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                HsLog.Log(this, "Error while notifying subscribers about snapshot update");
                HsLog.Log(ex);
            }
        }

        /// <summary>
        ///     Show the cached snapshot, then ask for a new one every RefreshInterval
        /// </summary>
        public void ShowCameraLiveSnapshot()
        {
            DataStore.CameraRefreshed += OnCameraRefreshed;
            // Redraws with the snapshot already in the data store before the first request
            // returns.
            NotifySnapshotUpdate();
            ShowCameraSlowSnapshot();
        }

        public override void StopSnapshotRefresh()
        {
            // Unsubscribing first keeps a refresh that arrives during the stop from scheduling a
            // new request.
            DataStore.CameraRefreshed -= OnCameraRefreshed;
            base.StopSnapshotRefresh();
            DataStore.CancelAllCameraUpdates();
        }

        /// <summary>
        /// Each start command is ended by StopCameraControl with the same direction, which sends
        /// the matching stop value.
        /// </summary>
        public void StartCameraControl(ECameraControlDirection direction)
        {
            switch (direction)
            {
                case ECameraControlDirection.Left:
                    DataStore.PanCameraById(CameraId, EPanCameraDirection.leftstart);
                    break;
                case ECameraControlDirection.Up:
                    DataStore.PanCameraById(CameraId, EPanCameraDirection.upstart);
                    break;
                case ECameraControlDirection.Right:
                    DataStore.PanCameraById(CameraId, EPanCameraDirection.rightstart);
                    break;
                case ECameraControlDirection.Down:
                    DataStore.PanCameraById(CameraId, EPanCameraDirection.downstart);
                    break;
            }
        }

        public void StopCameraControl(ECameraControlDirection direction)
        {
            switch (direction)
            {
                case ECameraControlDirection.Left:
                    DataStore.PanCameraById(CameraId, EPanCameraDirection.leftstop);
                    break;
                case ECameraControlDirection.Up:
                    DataStore.PanCameraById(CameraId, EPanCameraDirection.upstop);
                    break;
                case ECameraControlDirection.Right:
                    DataStore.PanCameraById(CameraId, EPanCameraDirection.rightstop);
                    break;
                case ECameraControlDirection.Down:
                    DataStore.PanCameraById(CameraId, EPanCameraDirection.downstop);
                    break;
            }
        }
    }
}
