/*
 * A JSON-mapped camera record with name, id, snapshot string and pan/tilt flag, plus two display
 * fields that JSON skips: the time the snapshot was last refreshed and whether it failed.
 */
using System;
using Newtonsoft.Json;

namespace ObbeRio.Model.Cameras
{
    [JsonObject]
    public class HsCamera
    {
        //Properties.  
        [JsonProperty("Name")]
        public string Name { get; set; }
        [JsonProperty("ID")]
        public string Id { get; set; }
        [JsonProperty("SnapShot")]
        public string SnapShot { get; set; }
        [JsonProperty("SupportsPanTilt")]
        public bool SupportsPanTilt { get; set; }

        //convenience methods to help keep track of snapshot for display purposes
        [JsonIgnore]
        public DateTime SnapshotTimeStamp { get; set; }
        [JsonIgnore]
        public bool IsSnapshotError { get; set; }

        //Constructors
        public HsCamera(string id)
        {
            Id = id;
        }

        public HsCamera(string id, string name)
        {
            Id = id;
            Name = name;
        }

        /// <summary>
        /// Copies only the four serialized fields, so the timestamp and error flag start at their
        /// defaults.
        /// </summary>
        public HsCamera(HsCamera camera)
        {
            Id = camera.Id;
            Name = camera.Name;
            SnapShot = camera.SnapShot;
            SupportsPanTilt = camera.SupportsPanTilt;
        }

        [JsonConstructor]
        public HsCamera() { }

        /// <summary>
        /// Id and SupportsPanTilt are kept; the timestamp uses local time.
        /// </summary>
        public void Update(HsCamera camera)
        {
            Name = camera.Name;
            SnapShot = camera.SnapShot;
            SnapshotTimeStamp = DateTime.Now;
            IsSnapshotError = false;

        }
    }
}
