/*
 * View models that show a camera as a dashboard widget with a refresh interval of 5000, plus a
 * create/edit variant that fetches one snapshot on request. GetCameraSnapshot subscribes to the
 * store's CameraRefreshed event before asking for the snapshot, and the handler removes itself,
 * refreshes the image through UpdateSnapshot and then raises SnapshotLoad.
 */
using ObbeRio.Model.EventArguments;
using System;
using System.Threading.Tasks;
using ObbeRio.Model.Widgets;
using ObbeRio.Util;
using ObbeRio.ViewModel.Cameras;

namespace ObbeRio.ViewModel.Dashboards
{
    public class CameraWidgetViewModel : CameraViewModel
    {
        public string NameText { get => Widget.Name; }
        public bool IsNameVisible { get => Widget.ShowName; }
        public string WidgetId { get => Widget.Id; }
        public string SourceName { get; set; }
        public CameraWidget Widget { get; set; }
        public CameraWidgetViewModel(CameraWidget widget) : base(widget.Camera.Id)
        {
            Widget = widget;
            RefreshInterval = 5000;
            SourceName = Camera?.Name;
        }
        /// <summary>
        /// When the id is not in DataStore.CameraMap, the constructor returns early, so Widget and
        /// SourceName stay null and RefreshInterval keeps its base value.
        /// </summary>
        public CameraWidgetViewModel(string cameraId) : base(cameraId)
        {
            if (!DataStore.CameraMap.ContainsKey(cameraId))
            {
                HsLog.Log(this,"No camera in datastore");
                return;
            }
            var camera = DataStore.CameraMap[cameraId];
            Widget = new CameraWidget(2, 2, camera);
            RefreshInterval = 5000;
            SourceName = Camera.Name;
        }
    }
    public class CreateEditCameraWidgetViewModel : CameraWidgetViewModel
    {
        public CreateEditCameraWidgetViewModel(CameraWidget widget) : base(widget)
        {
        }
        public CreateEditCameraWidgetViewModel(String cameraId) : base(cameraId)
        { }
        public async Task GetCameraSnapshot()
        {
            // Subscribing before the request means a refresh raised while the request runs is
            // still seen.
            DataStore.CameraRefreshed += OnCameraRefreshed;
            DataStore.GetCameraSnapshotByIdAsync(CameraId);
        }

        public event EventHandler SnapshotLoad;
        private void OnCameraRefreshed(object sender , HsmCameraEventArgs e)
        {
            // The handler removes itself first, so it runs once per GetCameraSnapshot call; it
            // does not check which camera the event names.
            DataStore.CameraRefreshed -= OnCameraRefreshed;
            UpdateSnapshot();
            SnapshotLoad?.Invoke(this,EventArgs.Empty);
        }
    }
}
