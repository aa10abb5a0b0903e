namespace ObbeRio.Data
{
    ///<summary>
    /// File helper interface to be implemented by individual platforms.  Platforms will implement this interface so that shared code can access and store files in
    /// the proper platform-specific locations.
    ///</summary>
    public interface IFileHelper
    {
        // Generic method to return default location for app files, in case plugins cannot find a platform specific implementation.
        string GetLocalFilePath(string filename);

        #region Device_List_Operations

        /// <summary>
        /// Every file group is keyed by license, so each system's devices, events, widgets and
        /// system data live apart.
        /// </summary>
        bool DoesDeviceFileExist(string license);
        /// <summary>
        /// Contents go in and out as serialized text; parsing and serializing stay with the caller.
        /// </summary>
        System.Threading.Tasks.Task<string> GetDevicesFile(string license);
        System.Threading.Tasks.Task CreateDevicesFileAsync(string license, string serializedDeviceList);

        #endregion Device_List_Operations

        #region System_Operations
        bool DoesSystemFileExist(string license);
        System.Threading.Tasks.Task<string> GetSystemFile(string license);
        System.Threading.Tasks.Task CreateSystemFileAsync(string license, string serializedSystem);
        #endregion

        #region Image_Operations

        /// <summary>
        /// Images also take a path, so one license can hold many images; GetImageFilePath returns a
        /// location rather than bytes.
        /// </summary>
        bool DoesImageFileExist(string license, string path);
        string GetImageFilePath(string license, string path);
        System.Threading.Tasks.Task<byte[]> GetImageFileBytesAsync(string license, string path);
        System.Threading.Tasks.Task CreateImageFileAsync(string license, string path, byte[] imageBytes);
        #endregion Image_Operations

        #region Event_Operations
        bool DoesEventFileExist(string license);
        System.Threading.Tasks.Task<string> GetEventFile(string license);
        System.Threading.Tasks.Task CreateEventFileAsync(string license, string serializedEventList);
        #endregion Event_Operations

        #region Widget_Operations
        bool DoesWidgetFileExist(string license);
        System.Threading.Tasks.Task<string> GetWidgetFile(string license);
        System.Threading.Tasks.Task CreateWidgetFileAsync(string license, string serializedWidgetList);
        #endregion
    }
}
