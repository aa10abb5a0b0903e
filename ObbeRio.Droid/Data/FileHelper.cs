/*
 * Stores per-license data on device storage: each license string names a folder under the app's
 * personal folder holding devices.json, system.json, events.json, widgets.json and image files at
 * caller-given relative paths. Every exists check, reader and writer rebuilds the same path by
 * combining the personal folder, the license and a fixed or given file name, so nothing is cached
 * between calls. Readers throw FileNotFoundException for a missing file, and readers and writers
 * log any failure's message and rethrow it. Writers create missing folders and replace the old
 * file; the widget writer goes through a temporary file and a rename. The assembly attribute
 * registers the class with Xamarin.Forms' DependencyService for IFileHelper.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using ObbeRio.Data;
using ObbeRio.Model;
using ObbeRio.Util;
using Java.IO;
using Newtonsoft.Json;
using File = Java.IO.File;
using FileNotFoundException = System.IO.FileNotFoundException;

[assembly: Xamarin.Forms.Dependency(typeof(ObbeRio.Droid.Data.FileHelper))]

namespace ObbeRio.Droid.Data
{
    public class FileHelper : IFileHelper
    {
        /// <summary>
        /// Root of every license folder; all paths below start here.
        /// </summary>
        private string ApplicationPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        /// <summary>
        /// The type's full name, used as the tag on this class's log lines.
        /// </summary>
        private readonly string LogTag = (typeof(FileHelper)).ToString();

        public string GetLocalFilePath(string filename)
        {
            // For example, a personal folder of /data/files and filename "L1" give /data/files/L1,
            // which callers then use as the parent folder of a Java File.
            return Path.Combine(ApplicationPath, filename);
        }

        public bool DoesDeviceFileExist(string license)
        {
            var basePath = GetLocalFilePath(license);
            // Java's File(parent, child) joins the license folder and the fixed name without
            // touching the disk; Exists() does the check.
            var deviceFile = new File(basePath, "devices.json");
            return deviceFile.Exists();
        }

        public bool DoesSystemFileExist(string license)
        {
            var basePath = GetLocalFilePath(license);
            var systemFile = new File(basePath, "system.json");
            return systemFile.Exists();
        }

        public async Task<string> GetDevicesFile(string license)
        {
            try
            {
                var basePath = GetLocalFilePath(license);
                var deviceFile = new File(basePath, "devices.json");

                HsLog.Log(LogTag, "Reading devices file: " + deviceFile.Path);

                // Thrown inside the try, so it is logged and then rethrown to the caller like any
                // other failure.
                if (!deviceFile.Exists())
                    throw new FileNotFoundException();

                // The file's byte length sizes the buffer; an empty file gives a zero-length array
                // and so an empty string.
                var jsonSize = (int)deviceFile.Length();
                var bytes = new byte[jsonSize];
                var fs = new FileInputStream(deviceFile);
                fs.Read(bytes);
                fs.Close();

                // Decoded as ASCII, the same encoding CreateDevicesFileAsync writes with.
                return Encoding.ASCII.GetString(bytes);
            }
            catch (Exception e)
            {
                HsLog.Log(LogTag, e.Message);
                // A bare throw keeps the original exception and stack trace for the caller.
                throw;
            }
        }

        public bool DoesImageFileExist(string license, string path)
        {
            var basePath = GetLocalFilePath(license);
            var imageFile = new File(basePath, path);
            return imageFile.Exists();
        }

        /// <summary>
        /// Builds and returns the path without checking that the file exists; DoesImageFileExist
        /// does that check.
        /// </summary>
        public string GetImageFilePath(string license, string path)
        {
            var basePath = GetLocalFilePath(license);
            var imageFile = new File(basePath, path);
            HsLog.Log(LogTag, "Reading image: " + imageFile.Path);
            return imageFile.Path;
        }

        /// <summary>
        /// Same read steps as the JSON readers, but the raw bytes are returned without decoding.
        /// </summary>
        public async Task<byte[]> GetImageFileBytesAsync(string license, string path)
        {
            try
            {
                var basePath = GetLocalFilePath(license);
                var imageFile = new File(basePath, path);

                HsLog.Log(LogTag, "Reading image: " + imageFile.Path);

                if (!imageFile.Exists())
                    throw new FileNotFoundException();

                var size = (int)imageFile.Length();
                var bytes = new byte[size];
                var fs = new FileInputStream(imageFile);
                fs.Read(bytes);
                fs.Close();

                return bytes;
            }
            catch (Exception e)
            {
                HsLog.Log(LogTag, e.Message);
                throw;
            }
        }

        public async Task CreateImageFileAsync(string license, string path, byte[] imageBytes)
        {
            // A null byte array is logged and ignored, leaving any existing file at that path as
            // it was.
            if (imageBytes == null)
            {
                HsLog.Log(this, "null image");
                return;
            }

            var basePath = GetLocalFilePath(license);
            var imageFile = new File(basePath, path);

            HsLog.Log(LogTag, "Writing image: " + imageFile.Path);

            // Any existing file is removed before writing, outside the try, so an error here
            // reaches the caller without this class logging it.
            if (imageFile.Exists())
                imageFile.Delete();

            try
            {
                // Creates the license folder and any subfolders in the image path on first write;
                // Mkdirs returns false when they already exist, which is harmless here.
                imageFile.ParentFile.Mkdirs();
                // Rebuilds the same path from the parent folder and file name.
                var finalFile = new File(imageFile.ParentFile, imageFile.Name);
                var output = new FileOutputStream(finalFile);
                output.Write(imageBytes);
                output.Close();
            }
            catch (Exception e)
            {
                HsLog.Log(LogTag, e.Message);
                throw;
            }
        }

        public async Task CreateDevicesFileAsync(string license, string serializedDeviceList)
        {
            var basePath = GetLocalFilePath(license);
            var deviceFile = new File(basePath, "devices.json");

            HsLog.Log(LogTag, "Writing devices file: " + deviceFile.Path);

            if (deviceFile.Exists())
                deviceFile.Delete();

            try
            {
                deviceFile.ParentFile.Mkdirs();
                var finalFile = new File(deviceFile.ParentFile, deviceFile.Name);
                var output = new FileOutputStream(finalFile);
                // Encoded as ASCII so GetDevicesFile's ASCII decoding reads it back with the same
                // encoding.
                var buffer = Encoding.ASCII.GetBytes(serializedDeviceList);
                output.Write(buffer);
                output.Close();
                HsLog.Log(LogTag, "Writing devices file: " + deviceFile.Path + " success");
            }
            catch (Exception e)
            {
                HsLog.Log(LogTag, e.Message);
                throw;
            }
        }

        /// <summary>
        /// Follows the same read steps as GetDevicesFile, for system.json.
        /// </summary>
        public async Task<string> GetSystemFile(string license)
        {
            try
            {
                var basePath = GetLocalFilePath(license);
                var systemFile = new File(basePath, "system.json");

                HsLog.Log(LogTag, "Reading system file: " + systemFile.Path);

                if (!systemFile.Exists())
                    throw new FileNotFoundException();

                var jsonSize = (int)systemFile.Length();
                var bytes = new byte[jsonSize];
                var fs = new FileInputStream(systemFile);
                fs.Read(bytes);
                fs.Close();

                return Encoding.ASCII.GetString(bytes);
            }
            catch (Exception e)
            {
                HsLog.Log(LogTag, e.Message);
                throw;
            }
        }

        /// <summary>
        /// Follows the same write steps as CreateDevicesFileAsync, for system.json.
        /// </summary>
        public async Task CreateSystemFileAsync(string license, string serializedSystem)
        {
            var basePath = GetLocalFilePath(license);
            var systemFile = new File(basePath, "system.json");

            HsLog.Log(LogTag, "Writing system file: " + systemFile.Path);

            if (systemFile.Exists())
                systemFile.Delete();

            try
            {
                systemFile.ParentFile.Mkdirs();
                var finalFile = new File(systemFile.ParentFile, systemFile.Name);
                var output = new FileOutputStream(finalFile);
                var buffer = Encoding.ASCII.GetBytes(serializedSystem);
                output.Write(buffer);
                output.Close();
                HsLog.Log(LogTag, "Writing system file: " + systemFile.Path + " success");
            }
            catch (Exception e)
            {
                HsLog.Log(LogTag, e.Message);
                throw;
            }
        }

        /// <summary>
        /// Events use the same exists, read and write pattern as devices, with events.json.
        /// </summary>
        public bool DoesEventFileExist(string license)
        {
            var basePath = GetLocalFilePath(license);
            var eventFile = new File(basePath, "events.json");
            return eventFile.Exists();
        }

        public async Task<string> GetEventFile(string license)
        {
            try
            {
                var basePath = GetLocalFilePath(license);
                var eventFile = new File(basePath, "events.json");

                HsLog.Log(LogTag, "Reading event file: " + eventFile.Path);

                if (!eventFile.Exists())
                    throw new FileNotFoundException();

                var jsonSize = (int)eventFile.Length();
                var bytes = new byte[jsonSize];
                var fs = new FileInputStream(eventFile);
                fs.Read(bytes);
                fs.Close();

                return Encoding.ASCII.GetString(bytes);
            }
            catch (Exception e)
            {
                HsLog.Log(LogTag, e.Message);
                throw;
            }
        }

        public async Task CreateEventFileAsync(string license, string serializedEventList)
        {
            var basePath = GetLocalFilePath(license);
            var eventFile = new File(basePath, "events.json");

            HsLog.Log(LogTag, "Writing event file: " + eventFile.Path);

            if (eventFile.Exists())
                eventFile.Delete();

            try
            {
                eventFile.ParentFile.Mkdirs();
                var finalFile = new File(eventFile.ParentFile, eventFile.Name);
                var output = new FileOutputStream(finalFile);
                var buffer = Encoding.ASCII.GetBytes(serializedEventList);
                output.Write(buffer);
                output.Close();
                HsLog.Log(LogTag, "Writing event file: " + eventFile.Path + " success");
            }
            catch (Exception e)
            {
                HsLog.Log(LogTag, e.Message);
                throw;
            }
        }

        /// <summary>
        /// Widgets use the same exists and read pattern, but their writer goes through a temporary
        /// file.
        /// </summary>
        public bool DoesWidgetFileExist(string license)
        {
            var basePath = GetLocalFilePath(license);
            var widgetFile = new File(basePath, "widgets.json");
            return widgetFile.Exists();
        }

        public async Task<string> GetWidgetFile(string license)
        {
            try
            {
                var basePath = GetLocalFilePath(license);
                var widgetFile = new File(basePath, "widgets.json");

                HsLog.Log(LogTag, "Reading widgets file: " + widgetFile.Path);

                if (!widgetFile.Exists())
                    throw new FileNotFoundException();

                var jsonSize = (int)widgetFile.Length();
                var bytes = new byte[jsonSize];
                var fs = new FileInputStream(widgetFile);
                fs.Read(bytes);
                fs.Close();

                return Encoding.ASCII.GetString(bytes);
            }
            catch (Exception e)
            {
                HsLog.Log(LogTag, e.Message);
                throw;
            }
        }

        public async Task CreateWidgetFileAsync(string license, string serializedWidgetList)
        {
            var basePath = GetLocalFilePath(license);
            // The temporary file sits in the same license folder, so the final rename stays within
            // one directory.
            var tempWidgetFile = new File(basePath, "widgets.json.temp");
            var widgetFile = new File(basePath, "widgets.json");

            HsLog.Log(LogTag, "Writing widgets file: " + widgetFile.Path);

            // A temporary file left by an earlier write that failed is cleared before writing the
            // new one.
            if (tempWidgetFile.Exists())
                tempWidgetFile.Delete();

            try
            {
                tempWidgetFile.ParentFile.Mkdirs();
                var finalFile = new File(tempWidgetFile.ParentFile, tempWidgetFile.Name);
                var output = new FileOutputStream(finalFile);
                var buffer = Encoding.ASCII.GetBytes(serializedWidgetList);
                output.Write(buffer);
                output.Close();

                // Possible consequences of a bad serialization are already dealt with
                // so only worry about the consequences of an exception above, which is
                // likey to be some sort of OS resource issue.

                // So now we swap out the old for the new

                if (widgetFile.Exists())
                    widgetFile.Delete();

                // Between the delete above and this rename no widgets.json exists; Java's RenameTo
                // reports failure by returning false, not by throwing.
                finalFile.RenameTo(widgetFile);

                HsLog.Log(LogTag, "Writing widgets file: " + widgetFile.Path + " success");
            }
            catch (Exception e)
            {
                HsLog.Log(LogTag, e.Message);
                throw;
            }
        }
    }
}
