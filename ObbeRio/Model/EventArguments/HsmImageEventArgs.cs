/*
 * Carries either the downloaded image bytes of one device or, through the one-argument
 * constructor, a faulted result whose exception names the device.
 */
using System;

namespace ObbeRio.Model.EventArguments
{
    public class HsmImageEventArgs : HsmEventArgs
    {
        public string DeviceRef { get; set; }
        public byte[] ImageBytes { get; set; } = new byte[0];

        public HsmImageEventArgs(string deviceRef, byte[] imageBytes) : base()
        {
            DeviceRef = deviceRef;
            // A null array becomes empty, so ImageBytes is not null after this constructor.
            ImageBytes = imageBytes ?? new byte[0];
        }

        /// <summary>
        /// The image of the device could not be loaded
        /// </summary>
        public HsmImageEventArgs(string deviceRef) : base()
        {
            DeviceRef = deviceRef;
            IsFaulted = true;
            InnerException = new Exception("No image for device " + deviceRef);
        }
    }
}
