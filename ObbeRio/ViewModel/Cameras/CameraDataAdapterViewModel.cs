using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObbeRio.Model.Data;
using ObbeRio.Model.EventArguments;
using ObbeRio.Util;

namespace ObbeRio.ViewModel.Cameras
{
    /// <summary>
    ///     The cameras of the camera list, kept up to date with the data store while the list is shown
    /// </summary>
    public class CameraDataAdapterViewModel
    {
        public List<CameraViewModel> Cameras { get; private set; } = new List<CameraViewModel>();

        private static BravoBexDataStore DataStore => BravoBexDataStore.Instance;

        public event EventHandler DataRefresh;

        /// <summary>
        /// The argument is the camera's index in Cameras.
        /// </summary>
        public event EventHandler<int> CameraUpdate;

        public CameraDataAdapterViewModel()
        {
        }

        private void OnCameraRefreshed(object sender, HsmCameraEventArgs args)
        {
            // Every camera was downloaded again
            if (string.IsNullOrEmpty(args.CameraId))
            {
                // A failed full download keeps the current list as it is.
                if (!args.IsFaulted)
                {
                    RefreshList();
                }
                return;
            }

            // The system gave the camera a new id
            if (!string.IsNullOrEmpty(args.OldCameraId))
            {
                // The camera keeps its place in the list under its new id.
                int oldIndex = Cameras.FindIndex(c => c.CameraId == args.OldCameraId);
                if (oldIndex >= 0)
                {
                    Cameras[oldIndex] = new CameraViewModel(args.CameraId);
                    NotifyCameraUpdate(oldIndex);
                }
                return;
            }

            // Events for cameras that are not listed are ignored.
            int index = Cameras.FindIndex(c => c.CameraId == args.CameraId);
            if (index < 0)
            {
                return;
            }

            Cameras[index].UpdateSnapshot();
            NotifyCameraUpdate(index);
        }

        private void NotifyCameraUpdate(int position)
        {
            // A subscriber's exception is logged so it does not travel back into the data store's
            // event.
            try
            {
                CameraUpdate?.Invoke(this, position);
            }
            catch (Exception ex)
            {
                HsLog.Log(this, "Error while notifying subscribers about camera update");
                HsLog.Log(ex);
            }
        }

        private void RefreshList()
        {
            HsLog.Log(this, "Refreshing camera list");
            // A listed camera keeps its view model, so that HideList also stops the snapshot request it has scheduled
            Cameras = DataStore.CameraMap.Values
                               .OrderBy(c => c.Name)
                               .Select(c => Cameras.Find(camera => camera.CameraId == c.Id) ?? new CameraViewModel(c.Id))
                               .ToList();
            // Every camera reads its snapshot again after the list is rebuilt.
            Cameras.ForEach(camera => camera.UpdateSnapshot());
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

        /// <summary>
        ///     Start listening to the data store, show the cached cameras and download them again
        /// </summary>
        public void ShowList()
        {
            HsLog.Log(this, "Subscribing to events");
            DataStore.CameraRefreshed += OnCameraRefreshed;
            // The work runs off the caller's thread, so ShowList returns at once.
            Task.Run(async () =>
            {
                // With nothing cached, the list is built only by the refresh handler once a full
                // download is reported.
                if (DataStore.CameraMap.Count == 0)
                {
                    await DataStore.LoadAllCamerasAsync();
                    return;
                }

                // The cached cameras are shown first, and then they are downloaded again.
                RefreshList();
                await DataStore.RefreshAllCamerasAsync();
            });
        }

        /// <summary>
        ///     Stop listening to the data store and drop the scheduled snapshot requests
        /// </summary>
        public void HideList()
        {
            // The view models stay in Cameras, so a later ShowList can reuse them.
            DataStore.CameraRefreshed -= OnCameraRefreshed;
            foreach (var camera in Cameras)
            {
                camera.StopSnapshotRefresh();
            }
        }
    }
}
