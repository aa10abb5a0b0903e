using System;

namespace ObbeRio.Model.EventArguments
{
    public class HsmCameraEventArgs : HsmEventArgs
    {
        public string CameraId { get; set; }
        public string OldCameraId { get; set; }

        public HsmCameraEventArgs(string camera, string oldCamera) : base()
        {
            if (camera == null || oldCamera == null)
            {
                IsFaulted = true;
                InnerException = new Exception("Camera is null");
                return;
            }

            CameraId = camera;
            OldCameraId = oldCamera;
        }

        public HsmCameraEventArgs(string camera) : base()
        {
            if (camera == null)
            {
                IsFaulted = true;
                InnerException = new Exception("Camera is null");
                return;
            }

            CameraId = camera;
        }

        public HsmCameraEventArgs(string cameraId, Exception exception) : base(exception)
        {
            CameraId = cameraId;
        }

        public HsmCameraEventArgs(Exception exception) : base(exception)
        {
        }

        public HsmCameraEventArgs()
        {
        }
    }
}
