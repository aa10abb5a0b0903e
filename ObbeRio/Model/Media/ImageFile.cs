/*
 * Holds one image as a Base64 string plus a Response string from the reply; it is marked
 * Serializable and read by Newtonsoft.Json through the empty constructor.
 */
using ObbeRio.Util;
using Newtonsoft.Json;
using System;
using Xamarin.Forms;

namespace ObbeRio.Model
{
    [Serializable]
    public class ImageFile
{
        [JsonProperty("Response")]
        public string Response { get; set; }
        [JsonProperty("FileBase64")]
        public string FileBase64 { get; set; }

        [JsonConstructor]
        public ImageFile() { }

        public ImageFile(string fileBase64)
        {
            FileBase64 = fileBase64;
        }
    }
}
