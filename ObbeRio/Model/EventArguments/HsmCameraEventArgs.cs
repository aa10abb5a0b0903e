/*
 * Camera event data built on HsmEventArgs. The camera-id constructors do not throw on null;
 * instead they mark the args faulted, add an inner exception and leave the ids unset, so handlers
 * check IsFaulted before reading CameraId.
 */
using System;

namespace ObbeRio.Model.EventArguments
{
    public class HsmCameraEventArgs : HsmEventArgs
    {
        public string CameraId { get; set; }
        public string OldCameraId { get; set; }

        public HsmCameraEventArgs(string cameraId, string oldCameraId) : base()
        {
            // A null in either id faults the whole args, so a camera swap needs both the new and
            // the old id.
            if (cameraId == null || oldCameraId == null)
            {
                IsFaulted = true;
                InnerException = new Exception("Camera is null");
                return;
            }

            CameraId = cameraId;
            OldCameraId = oldCameraId;
        }

        public HsmCameraEventArgs(string cameraId) : base()
        {
            if (cameraId == null)
            {
                IsFaulted = true;
                InnerException = new Exception("Camera is null");
                return;
            }

            CameraId = cameraId;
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
