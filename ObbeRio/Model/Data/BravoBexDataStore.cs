using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using ObbeRio.Data;
using ObbeRio.Model.Cameras;
using ObbeRio.Model.Devices;
using ObbeRio.Model.EventArguments;
using ObbeRio.Model.Events;
using ObbeRio.Model.Exceptions;
using ObbeRio.Model.Systems;
using ObbeRio.Model.Users;
using ObbeRio.Model.Widgets;
using ObbeRio.Shared.Widgets;
using ObbeRio.Util;
using Newtonsoft.Json;
using Xamarin.Forms;
using Timer = System.Timers.Timer;

namespace ObbeRio.Model.Data
{
	/// <summary>
	/// Process-wide singleton holding all session state. The static semaphores serialize device map
	/// updates, image downloads and disk writes, and allow two camera operations at once.
	/// </summary>
	public class BravoBexDataStore
	{
		//Semaphore to prevent overlapping updates to the device 
		//map caused by the main device update loop and user initiated
		//device updates.
		private static SemaphoreSlim DeviceThread = new SemaphoreSlim(1, 1);
		private static SemaphoreSlim ImageDownloadThread = new SemaphoreSlim(1, 1);
		private static SemaphoreSlim DiskWriteThread = new SemaphoreSlim(1, 1);
		private static SemaphoreSlim CameraThread = new SemaphoreSlim(2, 2);
		private static SemaphoreSlim DashboardThread = new SemaphoreSlim(1, 1);
		private static readonly BravoBexDataStore SingleInstance = new BravoBexDataStore();
		public static BravoBexDataStore Instance
		{
			get { return SingleInstance; }
		}

		//Events
		public event EventHandler DashboardLoad;
		/// <summary>
		/// The progress events carry {progress, max}, or null when loading starts without a known
		/// count.
		/// </summary>
		public event EventHandler<int[]> WidgetLoad;
		public event EventHandler<int[]> DeviceLoad;
		public event EventHandler<int[]> ImageLoad;

		private void OnDashboardLoad()
		{
			this.DashboardLoad?.Invoke(this, EventArgs.Empty);
		}

		private void OnWidgetLoad()
		{
			this.WidgetLoad?.Invoke(this, null);
		}
		private void OnWidgetLoad(int progress, int max)
		{
			this.WidgetLoad?.Invoke(this, new int[]{progress, max});
		}

		private void OnDeviceLoad(int progress, int max)
		{
			this.DeviceLoad?.Invoke(this, new int[]{progress, max});
		}

		private void OnDeviceLoad()
		{
			this.DeviceLoad?.Invoke(this, null);
		}

		private void OnImageLoad(int progress, int max)
		{
			this.ImageLoad?.Invoke(this, new int[]{progress, max});
		}

		private void OnImageLoad()
		{
			this.ImageLoad?.Invoke(this, null);
		}
		public event EventHandler<HsmDeviceEventArgs> DeviceDataRefreshed;
		public event EventHandler<HsmImageEventArgs> ImageUpdated;
		public event EventHandler DeviceListFilterChange;
		public event EventHandler LoginRequired;
		public event EventHandler<HsmEventArgs> WidgetDataRefreshed;
		public event EventHandler<HsmCameraEventArgs> CameraRefreshed;

		private void OnDeviceListFilterChange()
		{
			this.DeviceListFilterChange?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Subscriber exceptions are logged here instead of reaching the download or file-load
		/// paths that raise this event.
		/// </summary>
		private async Task OnImageUpdated(HsmImageEventArgs args)
		{
			try
			{
				this.ImageUpdated?.Invoke(this, args);
			}
			catch (Exception ex)
			{
				HsLog.Log(this, "Error while notifying subscribers about image update");
				HsLog.Log(ex);
			}
		}

		private void OnDeviceDataRefreshed(HsmDeviceEventArgs args)
		{
			DeviceDataRefreshed?.Invoke(this, args);
		}

		private void OnWidgetDataRefreshed(HsmEventArgs args)
		{
			WidgetDataRefreshed?.Invoke(this, args);
		}

		private void OnCameraDataRefresh(HsmCameraEventArgs args)
		{
			CameraRefreshed?.Invoke(this, args);
		}
		//Public properties

		//UserData
		//Login information needed to access a HS3 system.
		//If no UserData is stored, the user will be
		//taken to the login screen.
		public HsUser UserData{ get; set; }

		//ActiveSystem
		//The system data for the HS3 instance that the user is
		//currently connected to.
		public HsmSystem ActiveSystem { get; private set; }

		//IsLocation1First
		//Typically LocationA is 'Room' and LocationB is 'Floor'
		//but this can be changed by the user.
		public bool IsLocation1First { get { return this.ActiveSystem.IsLocation1First; } }

		//IsSessionEnded
		//This value can be read by any class to know whether or not there is 
		//an active session.  This is useful for things like cancelling the
		//camera refresh requests when the user navigates on their own rather
		//than using the Back button
		public bool IsSessionEnded { get; private set; }

		//Private members

		//Version
		public readonly string Version = "B0.3.9";
		private IFileHelper FileHelper { get; set; }
		

		//Public properties
		public void InitFileHelper()
		{
			// Null until this runs. StartNewSessionAsync and TryLoadSystemFromFileAsync call it
			// when needed.
			this.FileHelper = DependencyService.Get<IFileHelper>();
		}
		//DeviceMap
		//Main data structure for hold all device data
		public Dictionary<string, HsDevice> DeviceMap { get; set; } = new Dictionary<string, HsDevice>();

		//FilterListItems
		//All device filter options
		public List<DeviceFilterListItem> FilterListItems { get; set; } = new List<DeviceFilterListItem>();

		//DeviceListFilter
		//The user defined filter for which devices to show
		public DeviceListFilter DeviceListFilter { get; private set; } = new DeviceListFilter();

		//ImageMap
		//Structure used to hold the image bytes.  Images are downloaded separately
		//from the device list and stored here until the end of the session or user
		//triggered refresh.
		private Dictionary<string, byte[]> ImageMap { get; set; } = new Dictionary<string, byte[]>();
		//Images are loaded from file and downloaded on different threads
		private readonly object ImageMapLock = new object();

		//WidgetMap
		//Main data structure that holds all widget data
		public Dictionary<string, Widget> WidgetMap { get; set; } = new Dictionary<string, Widget>();

		public Dictionary<string, Dashboard> DashboardMap { get; set; } = new Dictionary<string, Dashboard>();

		public Dashboard ActiveDashboard { get; set; } = new Dashboard("My Home")
		{
			NumRows = 10
		};

		public Dictionary<string, HsCamera> CameraMap { get; set; } = new Dictionary<string, HsCamera>();

		//Any response from BravoBexApi that holds device or image data contains the current
		//session ID as a sub-property of the querystring property in the JSON response
		//object.
		private Guid SessionId { get; set; } = Guid.NewGuid();

		//DeviceRefreshTimer
		//This timer handles updating only devices with the dv attribute 
		//in the HSTouchRequest object. It does this by returning the new dv value.
		//The device list is then examined to see if this value is different from what is stored.
		//If there are updates these are downloaded.
		private Timer DeviceRefreshTimer = new Timer(5000);
		/// <summary>
		/// The cancellation sources are only polled. They are never passed to requests, so calls
		/// already in flight run to completion.
		/// </summary>
		private CancellationTokenSource DeviceRefreshCancellationToken = new CancellationTokenSource();

		//ImageDownloadTimer
		//This timer handles the batch image downloading.  It  
		//is much less efficient to download images individually.
		private Timer ImageDownloadTimer = new Timer(5000);
		private CancellationTokenSource ImageDownloadCancellationToken = new CancellationTokenSource();

		//CameraRefreshTimer
		//This timer handles updating the data for the currently displayed camera snapshot, and is
		//disposable when the user navigates way from the camera display screen.
		private CancellationTokenSource CameraRefreshCancellationToken = new CancellationTokenSource();

		//DahsboardRefreshTimer
		//This timer handles retrieving the list of available dashboards from BravoBex.
		private Timer DashboardRefreshTimer = new Timer(5000);
		private CancellationTokenSource DashboardRefreshCancellationToken = new CancellationTokenSource();

		private BravoBexDataStore()
		{

		}

		//Public methods

		/// <summary>
		/// Returns a list of system details to allow the user to determine the appropriate HS3 instance to log into
		/// </summary>
		/// <param name="user">The login info for the HS3 instance</param>
		/// <returns>The list of systems associated with BravoBex.com account for the HS3 instance and the user provided</returns>
		/// <exception cref="HsLoginException">Thrown when login fails</exception>
		public async Task<SystemList> GetSystemsAsync(HsUser user)
		{
			try
			{
				return await BravoBexApi.GetSystemsAsync(user);
			}
			catch (Exception ex)
			{
				HsLog.Log(ex);
				throw;
			}
		}

		/// <summary>
		/// Connect to the HS system
		/// </summary>
		/// <param name="system">The system to connect to</param>
		/// <param name="user">The user to connect as</param>
		public async Task ConnectToSystemAsync(HsmSystem system, HsUser user)
		{

			// For the relay URL on the same LAN, the local IP is tried first. Any failure restores
			// the relay URL and falls through to a second attempt through the relay below. The
			// return skips that second attempt on success.
			if (system.Url == HsmSystem.MyHsRelayUrl)
			{
				if (system.IsOnSameLan)
				{
					system.UseLocalIp();

					HsLog.Log(this, "Connecting to " + system.Url);

					try
					{
						HsLog.Log(this, "Checking system version");
						JsonResponse ver = await BravoBexApi.GetVersionAsync(system, user);
						this.ActiveSystem = system;
						this.ActiveSystem.SystemVersion = ver.Response;
						this.UserData = user;

						//Attempt to load the settings for the system we are logging into from 
						//the device's file system if the system folder exists.
						try
						{
							// TryLoadSystemFromFileAsync turns any cache read failure into
							// FileNotFoundException, so a missing or unreadable file both lead to
							// the web API. A license lookup failure throws HsmException instead
							// and aborts the connection.
							this.ActiveSystem = await TryLoadSystemFromFileAsync(this.ActiveSystem, this.UserData);
						}
						catch (FileNotFoundException fnf)
						{
							HsLog.Log(fnf);
							//If there was no file available, get system settings 
							//from BravoBex's web API instead.
							await GetSystemSettingsAsync(this.ActiveSystem, this.UserData);
						}
						catch (Exception ex)
						{
							HsLog.Log(ex);
							throw;
						}

						return;
					}
					catch (Exception ex)
					{
						HsLog.Log(ex);
						//Cleanup
						this.ActiveSystem = null;
						this.UserData = null;
						system.UseMyHs();
					}
				}
			}

			HsLog.Log(this, "Connecting to " + system.Url);

			try
			{
				HsLog.Log(this, "Checking system version");
				JsonResponse ver = await BravoBexApi.GetVersionAsync(system, user);
				this.ActiveSystem = system;
				this.ActiveSystem.SystemVersion = ver.Response;
				this.UserData = user;

				//Attempt to load the settings for the system we are logging into from 
				//the device's file system if the system folder exists.
				try
				{
					// Same order as the LAN branch. The version check must succeed before
					// ActiveSystem and UserData are set, and both are cleared again if any later
					// step throws.
					this.ActiveSystem = await TryLoadSystemFromFileAsync(this.ActiveSystem, this.UserData);
				}
				catch (FileNotFoundException fnf)
				{
					HsLog.Log(fnf);
					//If there was no file available, get system settings 
					//from BravoBex's web API instead.
					await GetSystemSettingsAsync(this.ActiveSystem, this.UserData);
				}
				catch (Exception ex)
				{
					HsLog.Log(ex);
					throw;
				}
			}
			catch (Exception ex)
			{
				HsLog.Log(ex);
				//Cleanup
				this.ActiveSystem = null;
				this.UserData = null;
				throw;
			}
		}

		/// <summary>
		/// Clears all cached device and image data, downloads all devices from the HS
		/// system the user is connecting to, downloads all images for those devices, and caches the device file along with
		/// cache file references for the images and widget configuration.  Notifies subscribers when done.  Intended to be
		/// only used once per user session.
		/// </summary>
		public async Task StartNewSessionAsync()
		{
			HsLog.Log(this, "Starting new session");

			this.IsSessionEnded = false;
			//Reset state
			this.DeviceMap = new Dictionary<string, HsDevice>();
			this.ImageMap = new Dictionary<string, byte[]>();
			this.FilterListItems = new List<DeviceFilterListItem>();
			this.WidgetMap = new Dictionary<string, Widget>();
			this.DashboardMap = new Dictionary<string, Dashboard>();
			this.CameraMap = new Dictionary<string, HsCamera>();
			// SessionId is sent with every changed-since query, so a new id starts change tracking
			// afresh for this session.
			this.SessionId = Guid.NewGuid();
			this.ActiveDashboard = new Dashboard("My Home")
			{
				NumRows = 10
			};
			//Remove all event handlers to avoid double handling on re-login
			this.ImageUpdated = null;
			this.LoginRequired = null;
			this.DeviceListFilterChange = null;
			this.DeviceDataRefreshed = null;
			this.WidgetDataRefreshed = null;
			this.CameraRefreshed = null;

			if (this.FileHelper == null)
			{
				this.InitFileHelper();
			}
			
			//Load widgets first, since device request needs that information
			HsLog.Log(this, "Loading dashboards and widgets");
			this.OnDashboardLoad();

			//Folowing two dashboards are templates
			Dashboard defaultDashboard = new Dashboard("My Home")
			{
				NumRows = 10
			};
			Dashboard upgradedDashboard = new Dashboard("Recovered")
			{
				NumRows = 10
			};


			try
			{
				//Load widgets
				WidgetFile widgetFile = await this.TryLoadWidgetFileAsync();

				//Any widgets assigned to columns or dashboards that don't exist get
				//moved to the upgraded dashboard which gets created.  This is where
				//widget files from < B0.3.5 will land.
				Dictionary<string, Dashboard> widgetDashboards = widgetFile.Dashboards.ToDictionary(d => d.Id);
				
				if (widgetDashboards.Count == 0)
				{
					//Account for the fact that the default BravoBex 
					//theme has no widgets at all
					widgetDashboards.Add(defaultDashboard.Id, defaultDashboard);
				}

				int progress = 0;
				// For example, 3 device, 2 event and 1 camera widgets give max 6, reported as 0
				// then 1 through 6.
				int max = widgetFile.DeviceWidgets.Count + widgetFile.EventWidgets.Count + widgetFile.CameraWidgets.Count;
				this.OnWidgetLoad(progress, max);
				Dictionary<string, Widget> newWidgetMap = new Dictionary<string, Widget>();
				
				foreach (DeviceWidget widget in widgetFile.DeviceWidgets)
				{
					progress += 1;
					this.OnWidgetLoad(progress, max);

					// Widgets without a dashboard, such as ones from older files, are moved to the
					// Recovered dashboard.
					if (widget.DashboardId.IsEmpty())
					{
						widget.DashboardId = upgradedDashboard.Id;
					}

					newWidgetMap.Add(widget.Id, widget);
				}
				foreach (EventWidget widget in widgetFile.EventWidgets)
				{
					progress += 1;
					this.OnWidgetLoad(progress, max);

					if (widget.DashboardId.IsEmpty())
					{
						widget.DashboardId = upgradedDashboard.Id;
					}

					newWidgetMap.Add(widget.Id, widget);
				}

				foreach (CameraWidget widget in widgetFile.CameraWidgets)
				{
					progress += 1;
					this.OnWidgetLoad(progress, max);

					if (widget.DashboardId.IsEmpty())
					{
						widget.DashboardId = upgradedDashboard.Id;
					}

					newWidgetMap.Add(widget.Id, widget);
				}

				//Put any errant widget in the upgraded dashboard if it is not already there
				if (newWidgetMap.Values.Any(w => w.DashboardId == upgradedDashboard.Id))
				{
					widgetDashboards.Add(upgradedDashboard.Id, upgradedDashboard);
				}

				try
				{
					this.DashboardMap = widgetDashboards;
					this.WidgetMap = newWidgetMap;
				}
				catch (Exception ex)
				{
					HsLog.Log(ex);
					this.DashboardMap = new Dictionary<string, Dashboard>();
					this.DashboardMap.Add(defaultDashboard.Id, defaultDashboard);
					this.WidgetMap = new Dictionary<string, Widget>();
				}

				this.OnWidgetDataRefreshed(new HsmWidgetEventArgs());
			}
			catch (FileNotFoundException fnf)
			{
				HsLog.Log(fnf);
				// Without arguments, the progress event carries a null array instead of {progress,
				// max}.
				this.OnWidgetLoad();
				this.WidgetMap = new Dictionary<string, Widget>();
				this.DashboardMap = new Dictionary<string, Dashboard>();
				this.DashboardMap.Add(defaultDashboard.Id, defaultDashboard);
				this.OnWidgetDataRefreshed(new HsmWidgetEventArgs());
				//Cache empty widget file
				this.WriteWidgetsFileAsync();
			}
			catch (Exception ex)
			{
				// Unlike the missing-file case, nothing is written here, so the file on disk stays
				// as it was. The exception travels in the event args.
				HsLog.Log(ex);
				this.OnWidgetLoad();
				this.DashboardMap = new Dictionary<string, Dashboard>();
				this.DashboardMap.Add(defaultDashboard.Id, defaultDashboard);
				this.WidgetMap = new Dictionary<string, Widget>();
				this.OnWidgetDataRefreshed(new HsmWidgetEventArgs(ex));
			}
			HsLog.Log(this, "Done loading dashboards and widgets");

			// Widgets and dashboards must be loaded before devices.
			await this.LoadDevicesForNewSessionAsync();
			
		}

		private async Task LoadDevicesForNewSessionAsync()
		{
			//Load all devices
			HsLog.Log(this, "Loading devices");
			this.OnDeviceLoad();
			try
			{
				Dictionary<string, HsDevice> newDeviceMap = new Dictionary<string, HsDevice>();

				//Save device changed index value so that it can be used for
				//next device refresh.
				await BravoBexApi.GetDevicesChangedSinceAsync(this.SessionId.ToString(), this.ActiveSystem, this.UserData);

				//Load all devices into map
				newDeviceMap = await this.DownloadAllDevicesAsync();
				HsLog.Log(this, "Devices downloaded");

				//Try to load devices from device file
				//use that data to populate the PrimaryDevice and Location2Label
				//where possible.
				Dictionary<string, HsDevice> devicesFromFileWithPrimary = new Dictionary<string, HsDevice>();
				// The device file is optional. A missing file, a parse error or duplicate Refs all
				// give an empty map here instead of failing the load.
				try
				{
					List<HsDevice> devicesFromFile = await this.TryLoadDevicesFromFileAsync();
					devicesFromFileWithPrimary = devicesFromFile.ToDictionary(d => d.Ref);
				}
				catch(Exception ex)
				{
					HsLog.Log(ex);
					devicesFromFileWithPrimary = new Dictionary<string, HsDevice>();
				}

				//Load any images if they exist
				int deviceLoadProgress = 0;
				int deviceLoadMax = newDeviceMap.Count;
				this.OnDeviceLoad(deviceLoadProgress, deviceLoadMax);
				
				List<string> neededImagePaths = new List<string>();

				foreach (HsDevice device in newDeviceMap.Values)
				{
					deviceLoadProgress += 1;
					this.OnDeviceLoad(deviceLoadProgress, deviceLoadMax);

					// Restores the user-chosen primary from devices.json. Only devices with a
					// primary set are written there, so others keep what DownloadAllDevicesAsync
					// assigned.
					if(devicesFromFileWithPrimary.ContainsKey(device.Ref))
					{
						device.PrimaryDeviceRef = devicesFromFileWithPrimary[device.Ref].PrimaryDeviceRef;
					}

					if (device.StatusImage.IsEmpty())
					{
						continue;
					}
					if (neededImagePaths.Contains(device.StatusImage))
					{
						continue;
					}

					//Check to see if a URL was cached
					try
					{
						Uri uri;
						// http and https status images are not batched. They are fetched later one
						// at a time through DownloadImageByDeviceRefAsync.
						if(Uri.TryCreate(device.StatusImage, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
						{
							continue;
						}
					}
					catch(Exception ex)
					{
						HsLog.Log(this, "Error while trying to create URI for status image");
						HsLog.Log(ex);
					}

					if(this.FileHelper.DoesImageFileExist(this.ActiveSystem.FolderName, device.StatusImage))
					{
						try{
							byte[] imageBytes = await this.FileHelper.GetImageFileBytesAsync(this.ActiveSystem.FolderName, device.StatusImage);
							if(!this.ImageMap.ContainsKey(device.StatusImage))
							{
								this.ImageMap.Add(device.StatusImage, imageBytes);
							}
							else
							{
								this.ImageMap[device.StatusImage] = imageBytes;
							}
						}
						catch(Exception ex)
						{
							HsLog.Log(this, "Error while loading image file");
							HsLog.Log(ex);
							// An unreadable cached image is queued for the batch download like a
							// missing one.
							neededImagePaths.Add(device.StatusImage);
						}
					}
					else
					{
						neededImagePaths.Add(device.StatusImage);
					}
				}

				this.OnImageLoad();
				if (neededImagePaths.Count > 0)
				{
					// This default lets a failed batch download still build the filter list and
					// publish the devices.
					ImageBatchResponse batchResponse = new ImageBatchResponse { Images = new List<BatchImageFile>() };
					try
					{
						batchResponse = await GetImagesBatchAsync(neededImagePaths.ToArray());
					}
					catch(Exception ex)
					{
						HsLog.Log(this, "Error while downloading status images");
						HsLog.Log(ex);
					}
					int imageDownloadProgress = 0;
					int imageDownloadMax = batchResponse.Images.Count;
					this.OnImageLoad(imageDownloadProgress, imageDownloadMax);
					//Cache images
					foreach(BatchImageFile image in batchResponse)
					{
						imageDownloadProgress += 1;
						this.OnImageLoad(imageDownloadProgress, imageDownloadMax);
						try
						{
							// Invalid base64 throws FormatException. It is caught per image, so
							// one bad image does not stop the rest.
							byte[] img = Convert.FromBase64String(image.Base64Image);

							if(!this.ImageMap.ContainsKey(image.Path))
							{
								this.ImageMap.Add(image.Path, img);
							}
							else
							{
								this.ImageMap[image.Path] = img;
							}

							//Write image to cache
							this.WriteImageFileAsync(image.Path, img);
						}
						catch(Exception ex)
						{
							HsLog.Log(this, "Error while caching image");
							HsLog.Log(ex);
						}
					}
				}

				//Create device filter list
				this.FilterListItems = this.BuildFilterList(this.ActiveSystem, newDeviceMap.Values);

				// DeviceMap is swapped in only after the filter list is built. On any failure it
				// stays as the empty map set when the session started.
				this.DeviceMap = newDeviceMap;
				this.OnDeviceDataRefreshed(new HsmDeviceEventArgs());
			}
			catch (Exception ex)
			{
				HsLog.Log(ex);
				this.OnDeviceDataRefreshed(new HsmDeviceEventArgs(ex));
			}
		}

		/// <summary>
		/// Clears all cached device and image data and sets the ActiveSystem and ActiveDashboard
		/// to null to prevent accidental attempts to use these.
		/// </summary>
		public void EndActiveSession()
		{
			// ActiveSystem becomes null, so later downloads throw InvalidSessionException.
			// UserData and the refresh timers are left as they are.
			this.IsSessionEnded = true;
			this.ActiveSystem = null;
			this.DeviceMap = new Dictionary<string, HsDevice>();
			this.ImageMap = new Dictionary<string, byte[]>();
			this.FilterListItems = new List<DeviceFilterListItem>();
			this.WidgetMap = new Dictionary<string, Widget>();
			this.DashboardMap = new Dictionary<string, Dashboard>();
			this.CameraMap = new Dictionary<string, HsCamera>();
			this.ActiveDashboard = new Dashboard("My Home")
			{
				NumRows = 10
			};
			//Remove all event handlers to avoid double handling on re-login
			this.ImageUpdated = null;
			this.LoginRequired = null;
			this.DeviceListFilterChange = null;
			this.DeviceDataRefreshed = null;
			this.WidgetDataRefreshed = null;
			this.CameraRefreshed = null;
		}

		/// <summary>
		/// Fetches the license first when it is missing. An empty license from the API leaves
		/// License unset and continues. Any failure while checking or reading the cached file is
		/// rethrown as FileNotFoundException.
		/// </summary>
		private async Task<HsmSystem> TryLoadSystemFromFileAsync(HsmSystem system, HsUser user)
		{
			if (system == null)
			{
				throw new HsmException("System must be specified");
			}

			if(string.IsNullOrEmpty(system.License))
			{
				if (user == null)
				{
					throw new HsmException("User must be specified to get the system License ID");
				}

				try
				{
					string license = await BravoBexApi.GetSettingLicenseIdAsync(system, user);

					if(!string.IsNullOrEmpty(license))
					{
						system.License = license;
					}
				}
				catch (Exception ex)
				{
					HsLog.Log(this, ex.Source);
					HsLog.Log(this, ex.Message);
					//Force the user back to login so they can specify the system to connect to manually.
					throw new HsmException("Can't load system settings without a license ID");
				}
			}

			if (this.FileHelper == null)
			{
				this.InitFileHelper();
			}

			try
			{
				if (!this.FileHelper.DoesSystemFileExist(system.FolderName))
				{
					throw new FileNotFoundException("System file not found");
				}

				HsmSystem savedSystemState = JsonConvert.DeserializeObject<HsmSystem>(await this.FileHelper.GetSystemFile(system.FolderName));
				//Update settings from API using cached info
				system.UpdateSettings(savedSystemState);
				return system;
			}
			catch (Exception ex)
			{
				HsLog.Log(this, "Error while reading saved system settings");
				HsLog.Log(ex);
				throw new FileNotFoundException("Error while reading saved system settings");
			}
		}

		private async Task<HsmSystem> GetSystemSettingsAsync(HsmSystem system, HsUser user)
		{
			if(system == null)
			{
				throw new HsmException("System must be specified");
			}
			try
			{
				system.Location1Label = await BravoBexApi.GetSettingLocationLabelAsync(system, user);
				system.UseLocation2 = await BravoBexApi.GetSettingUseLocation2Async(system, user);

				if(system.UseLocation2)
				{
					// Location2Label is fetched only when UseLocation2 is set. Otherwise it keeps
					// whatever value the system already had.
					system.Location2Label = await BravoBexApi.GetSettingLocationLabel2Async(system, user);
				}

				system.IsLocation1First = await BravoBexApi.GetSettingLocation1FirstAsync(system, user); 
			}
			catch (Exception ex)
			{
				HsLog.Log(this, ex.Source);
				HsLog.Log(this, ex.Message);
				throw;
			}
			
			//Save the system file to cache so these don't need to be reloaded everytime next session
			Task.Run(async () =>
			{
				try
				{
					//Write cached system file
					string systemJson = JsonConvert.SerializeObject(system);
					await this.FileHelper.CreateSystemFileAsync(system.FolderName, systemJson);
				}
				catch (Exception ex)
				{
					HsLog.Log(this, "Error while writing system file");
					HsLog.Log(this, ex.Message);
				}
			});
			
			return system;
		}

		/// <summary>
		/// Starts the timer loop which triggers a device refresh every 5 seconds.
		/// </summary>
		public void StartDeviceRefreshLoop()
		{
			// A cancelled CancellationTokenSource cannot be reset, so it is replaced.
			if (DeviceRefreshCancellationToken.IsCancellationRequested)
			{
				DeviceRefreshCancellationToken = new CancellationTokenSource();
			}
			// The previous timer is stopped before being replaced, so only one timer raises ticks.
			// It repeats every 5000 ms.
			DeviceRefreshTimer?.Stop();
			DeviceRefreshTimer = new Timer(5000);
			DeviceRefreshTimer.Elapsed += this.OnDeviceRefreshTimerTick;
			DeviceRefreshTimer.Start();
		}

		private void OnDeviceRefreshTimerTick(object sender, ElapsedEventArgs args)
		{
			// Not awaited. Overlapping ticks are resolved by DeviceThread.
			this.RefreshUpdatedDevices();
		}

		/// <summary>
		/// Get the list of devices that have been changed since the last refresh.  Uses the device changed index.
		/// </summary>
		public async Task RefreshUpdatedDevices()
		{
			// This is a blocking wait on the timer's pool thread. At 4500 ms it is shorter than
			// the 5000 ms interval, so a tick that cannot get the semaphore gives up before the
			// next tick fires.
			if(!DeviceThread.Wait(4500))
			{
				return;
			}

			// StopDeviceRefreshLoop may have run while this tick was waiting. Release before
			// returning so the semaphore count stays at one.
			if(DeviceRefreshCancellationToken.IsCancellationRequested)
			{
				DeviceThread.Release();
				return;
			}
			
			
			try
			{
				List<string> updatedRefs = await BravoBexApi.GetDevicesChangedSinceAsync(this.SessionId.ToString(), this.ActiveSystem, this.UserData);
				
				if (updatedRefs.Count > 0)
				{
					IDictionary<string, HsDevice> updatedDevices = await this.DownloadDevicesByRefsAsync(updatedRefs);
					foreach (HsDevice updatedDevice in updatedDevices.Values)
					{
						// Dictionary keys cannot be null.
						if(updatedDevice.Ref == null)
						{
							continue;
						}
						if (this.DeviceMap.ContainsKey(updatedDevice.Ref))
						{
							this.DeviceMap[updatedDevice.Ref].Update(updatedDevice);
							try
							{
								this.OnDeviceDataRefreshed(new HsmDeviceEventArgs(updatedDevice));
							}
							catch (Exception ex)
							{
								HsLog.Log(this, "Error while notifying subscribers about device update");
								HsLog.Log(ex);
							}
						}
						else
						{
							//Maybe a new device was added to the system
							//so try to get it
							this.DeviceMap.Add(updatedDevice.Ref, updatedDevice);
							try
							{
								this.OnDeviceDataRefreshed(new HsmDeviceEventArgs(updatedDevice));
							}
							catch (Exception ex)
							{
								HsLog.Log(this, "Error while notifying subscribers about device update");
								HsLog.Log(ex);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				HsLog.Log(ex);
				this.OnDeviceDataRefreshed(new HsmDeviceEventArgs(ex));
			}
			

			DeviceThread.Release();
		}

		/// <summary>
		/// Stops the timer for refreshing devices
		/// </summary>
		public void StopDeviceRefreshLoop()
		{
			DeviceRefreshTimer?.Stop();
			// Running ticks are not aborted. The cancellation is seen only at the checks after a
			// tick takes DeviceThread.
			DeviceRefreshCancellationToken.Cancel();
		}

		/// <summary>
		/// Download all devices again, clearing the device map, and notify subscribers.  Not periodic.
		/// </summary>
		public async Task RefreshDevices()
		{
			//Stop device refresh thread
			this.StopDeviceRefreshLoop();
			//Since this refresh is triggered by the user, make sure there isn't already a device refresh thread
			//that's activelly trying to run, by implementing a wait of up to 5 seconds.
			DeviceThread.WaitAsync(5000).ContinueWith(async (t) =>
			{
				//If the device thread was busy with a refresh and did not shut down,
				//then fire a notification with the error message and didn't start to prevent overlap.
				if(!t.Result)
				{
					// The semaphore was not acquired here, so nothing is released. The loop is
					// restarted because StopDeviceRefreshLoop already ran.
					this.OnDeviceDataRefreshed(new HsmDeviceEventArgs("System busy. Please wait..."));
					this.StartDeviceRefreshLoop();
					return;
				}
				//Otherwise sart refreshing devices again.
				DeviceRefreshCancellationToken = new CancellationTokenSource();
				Dictionary<string, HsDevice> newDeviceMap;
				try
				{
					newDeviceMap = await this.DownloadAllDevicesAsync();
				}
				catch (Exception ex)
				{
					HsLog.Log(ex);
					this.OnDeviceDataRefreshed(new HsmDeviceEventArgs(ex));
					DeviceThread.Release();
					this.StartDeviceRefreshLoop();
					return;
				}

				//If the cancellation token got tripped while we were downloading all devices the new device map is no longer relevant.
				if(DeviceRefreshCancellationToken.IsCancellationRequested)
				{
					DeviceThread.Release();
					return;
				}
					
				this.DeviceMap = newDeviceMap;
				this.OnDeviceDataRefreshed(new HsmDeviceEventArgs());
				DeviceThread.Release();
				this.StartDeviceRefreshLoop();
			});
		}

		public Dictionary<string, HsDevice> GetDevicesByRefs(List<string> deviceRefs)
		{
			// Refs not in DeviceMap are omitted from the result.
			return this.DeviceMap.Values.Where(d => deviceRefs.Contains(d.Ref)).ToDictionary(d => d.Ref);
		}

		/// <summary>
		/// An unknown ref throws. Child and standalone devices return a list holding only
		/// themselves.
		/// </summary>
		public List<HsDevice> GetDeviceAndAssociatedByRef(string deviceRef)
		{
			//If there is no map, throw an exception
			if (!this.DeviceMap.ContainsKey(deviceRef))
			{
				throw new KeyNotFoundException(deviceRef + " not found in cache");
			}
			List<HsDevice> deviceAndChildren = new List<HsDevice>
			{
				this.DeviceMap[deviceRef]
			};

			//If the initial request for the device is a child device 
			//or a standalone no more devices need to be downloaded
			//since a child has no children, and a standalone has
			//no other devices associated with it.
			if(deviceAndChildren[0].IsChildDevice || deviceAndChildren[0].IsStandaloneDevice)
			{
				return deviceAndChildren;
			}
			else
			{
				//otherwise try to add any child or standalone devices which are known.
				//If there are no such devices, then this root device is standalone by default.
				deviceAndChildren.AddRange(this.GetAssociatedDevicesByRef(deviceRef));
				return deviceAndChildren;
			}
		}

		public List<HsDevice> GetAssociatedDevicesByRef(string deviceRef)
		{
			var device = this.DeviceMap[deviceRef];

			if(device.AssociatedDevices.Length == 0)
			{
				return new List<HsDevice>();
			}
			// Associated devices that are themselves root devices are excluded.
			return this.DeviceMap.Values.ToList().Where(d=> device.AssociatedDevices.Contains(d.Ref) && !d.IsRootDevice).ToList();
		}

		/// <summary>
		/// Downloads information for a single device by Ref, and all of it's child devices, and updates the device map and notifies subscribers.
		/// </summary>
		/// <param name="deviceRef">The reference of the device to download</param>
		public async Task RefreshDeviceByRefAsync(string deviceRef)
		{
			//Download the device and any child devices it has and update the map and notify subscribers.
			List<string> refs = new List<string>
			{
				deviceRef
			};
			
			// An unknown deviceRef throws KeyNotFoundException here. DeviceThread is not taken.
			refs.AddRange(this.DeviceMap[deviceRef].AssociatedDevices);
			IDictionary<string, HsDevice> updatedDevices = await this.DownloadDevicesByRefsAsync(refs);
			

			foreach(HsDevice updatedDevice in updatedDevices.Values)
			{
				//An associated device left out of the cache (see DownloadAllDevicesAsync) stays out
				if(!this.DeviceMap.ContainsKey(updatedDevice.Ref))
				{
					continue;
				}
				this.DeviceMap[updatedDevice.Ref].Update(updatedDevice);
				OnDeviceDataRefreshed(new HsmDeviceEventArgs(updatedDevice));
			}
		}

		private async Task<List<HsDevice>> TryLoadDevicesFromFileAsync()
		{
			if(this.ActiveSystem == null)
			{
				throw new InvalidSessionException("No active session. System is null");
			}

			if (!this.FileHelper.DoesDeviceFileExist(this.ActiveSystem.FolderName))
			{
				HsLog.Log(this, "No devices.json file");
				throw new FileNotFoundException("Devices file not found");
			}

			try
			{
				string json = await this.FileHelper.GetDevicesFile(this.ActiveSystem.FolderName);
				DevicesFile file = JsonConvert.DeserializeObject<DevicesFile>(json);
				// Devices are returned sorted by Name.
				return file.Devices.OrderBy(d=> d.Name).ToList();
			}
			catch (Exception ex)
			{
				HsLog.Log(ex);
				throw;
			}
		}

		private async Task<Dictionary<string, HsDevice>> DownloadAllDevicesAsync()
		{
			if(this.ActiveSystem == null)
			{
				throw new InvalidSessionException("No active session. System is null");
			}

			if(this.DeviceMap == null)
			{
				throw new InvalidSessionException("No active session. Device map is null");
			}

			try
			{
				ControlData controlData = await BravoBexApi.GetAllControlsAsync(this.ActiveSystem, this.UserData);
				// Duplicate control Refs make ToDictionary throw, which fails the whole download.
				Dictionary<string, BravoBexDeviceControl> controlMap = controlData.Devices.ToDictionary(c => c.Ref);

				BravoBexDeviceList deviceList = await BravoBexApi.GetAllDevicesAsync(this.ActiveSystem, this.UserData);
				List<BravoBexDevice> devices = deviceList.Devices.OrderBy(d => d.Name).ToList();
				
				//Update and populate the map with the devices we already have, just so we 
				//don't lose device supported actions/control values.
				Dictionary<string, HsDevice> hsdMap = new Dictionary<string, HsDevice>();
				
				List<string> newDeviceRefs = new List<string>();
				
				//Need this map to hold up associations
				
				foreach (BravoBexDevice d in devices)
				{
					//Avoid colliding with HSTouch instances because this causes HS
					//to prompt the user whether or not to continue
					if((d.Misc & (long)EMisc.HIDE_IN_MOBILE) != 0)
					{
						continue;
					}
					
					//Avoid double assigning;
					if(hsdMap.ContainsKey(d.Ref))
					{
						continue;
					}
					
					// The existing HsDevice instance is reused, so fields not in the server data,
					// such as PrimaryDeviceRef, survive a full download. Update changes objects
					// that subscribers already hold, even before the new map is assigned.
					if (this.DeviceMap.ContainsKey(d.Ref))
					{
						//Only update the device, leave the control intact
						hsdMap.Add(d.Ref, this.DeviceMap[d.Ref]);
						hsdMap[d.Ref].Update(d);
						//Update control items
						if(controlMap.ContainsKey(d.Ref))
						{
							hsdMap[d.Ref].ControlPairs = controlMap[d.Ref].ControlPairs;
						}
					}
					else
					{
						//Add a new device and attempt to assign control pairs
						HsDevice newDevice = new HsDevice(d);
						if(controlMap.ContainsKey(d.Ref))
						{
							newDevice.ControlPairs = controlMap[d.Ref].ControlPairs;
						}
						hsdMap.Add(newDevice.Ref, newDevice);
						newDeviceRefs.Add(newDevice.Ref);
					}
				}
				
				HsLog.Log(this, "Attempting to assign primary device on " + newDeviceRefs.Count + " new devices");
				// Primary assignment applies only to devices not already in DeviceMap. Exactly one
				// associated control device becomes the primary. Otherwise a single status device
				// that is neither battery nor central scene becomes the primary, but only if there
				// are no control devices. For example, [battery, status A, control B] gives B,
				// [battery, status A] gives A, and two control devices give none.
				foreach(string newDeviceRef in newDeviceRefs)
				{
					HsDevice newDevice = hsdMap[newDeviceRef];
					//Update primary device ref, but only for devices without it.
					//Get all devices in the super-map that are associated with the new device
					List<HsDevice> relatedDevices = hsdMap.Values.Where(d => newDevice.AssociatedDevices.Contains(d.Ref)).ToList();
					List<HsDevice> devicesWithControl = relatedDevices.Where(d=> d.IsControlDevice).ToList();
					List<HsDevice> devicesWithStatus = relatedDevices.Where(d=> d.IsStatusDevice && !d.IsBatteryDevice && !d.IsCentralSceneDevice).ToList();
					
					//There should only ever be two or more devices there - a battery device and something else.
					//But there can be multiple control devices, only one of which is the key

					if(string.IsNullOrEmpty(newDevice.PrimaryDeviceRef))
					{
						if(devicesWithControl.Count == 1)
						{
							newDevice.PrimaryDeviceRef = devicesWithControl[0].Ref;
						}
						//This would be a sensor, but only if there are no control device associations.
						else if(devicesWithStatus.Count == 1 && devicesWithControl.Count == 0)
						{
							newDevice.PrimaryDeviceRef = devicesWithStatus[0].Ref;
						}
					}

					hsdMap[newDeviceRef] = newDevice;
				}
				return hsdMap;
			}
			catch (Exception ex)
			{
				HsLog.Log(ex);
				throw;
			}
		}

		private async Task<Dictionary<string, HsDevice>> DownloadDevicesByRefsAsync(List<string> deviceRefs)
		{
			if(this.ActiveSystem == null)
			{
				throw new InvalidSessionException("No active session. System is null");
			}

			if(deviceRefs == null)
			{
				throw new HsmException("Device reference list must be specified");
			}

			if(this.DeviceMap == null)
			{
				throw new InvalidSessionException("No active session. Device map is null");
			}

			try
			{
				//Try to get controls, but this could end in an error
				Dictionary<string, BravoBexDeviceControl> controlMap = new Dictionary<string, BravoBexDeviceControl>();
				// Controls are optional here. An HsmException leaves controlMap empty and devices
				// keep their current ControlPairs, but any other exception aborts the download.
				try
				{
					ControlData controlData = await BravoBexApi.GetDeviceControlsByRefsAsync(deviceRefs, this.ActiveSystem, this.UserData);
					controlMap = controlData.Devices.ToDictionary(c => c.Ref);
				}
				catch(HsmException)
				{

				}
				BravoBexDeviceList deviceList = await BravoBexApi.GetDevicesByRefsAsync(deviceRefs, this.ActiveSystem, this.UserData);
				List<BravoBexDevice> devices = deviceList.Devices.OrderBy(d => d.Name).ToList();
				
				//Update and populate the map with the devices we already have, just so we 
				//don't lose device supported actions/control values.
				Dictionary<string, HsDevice> hsdMap = new Dictionary<string, HsDevice>();
				
				List<string> newDeviceRefs = new List<string>();
				
				//Need this map to hold up associations
				
				foreach (BravoBexDevice d in devices)
				{
					// Unlike DownloadAllDevicesAsync, there is no HIDE_IN_MOBILE filter or
					// duplicate guard. A repeated Ref in the response makes Add throw.
					if (this.DeviceMap.ContainsKey(d.Ref))
					{
						//Only update the device, leave the control intact
						hsdMap.Add(d.Ref, this.DeviceMap[d.Ref]);
						hsdMap[d.Ref].Update(d);
						//Update control items
						if(controlMap.ContainsKey(d.Ref))
						{
							hsdMap[d.Ref].ControlPairs = controlMap[d.Ref].ControlPairs;
						}
					}
					else
					{
						//Add a new device and attempt to assign control pairs
						HsDevice newDevice = new HsDevice(d);
						if(controlMap.ContainsKey(d.Ref))
						{
							newDevice.ControlPairs = controlMap[d.Ref].ControlPairs;
						}
						hsdMap.Add(newDevice.Ref, newDevice);
						newDeviceRefs.Add(newDevice.Ref);
					}
				}
				
				foreach(string newDeviceRef in newDeviceRefs)
				{
					// Entries with an empty Ref get no primary assignment.
					if(!newDeviceRef.IsEmpty())
					{
						HsDevice newDevice = hsdMap[newDeviceRef];
						//Update primary device ref, but only for devices without it.
						//Get all devices in the super-map that are associated with the new device
						List<HsDevice> relatedDevices = hsdMap.Values.Where(d => newDevice.AssociatedDevices.Contains(d.Ref)).ToList();
						List<HsDevice> devicesWithControl = relatedDevices.Where(d=> d.IsControlDevice).ToList();
						List<HsDevice> devicesWithStatus = relatedDevices.Where(d=> d.IsStatusDevice && !d.IsBatteryDevice && !d.IsCentralSceneDevice).ToList();
						
						//There should only ever be two or more devices there - a battery device and something else.
						//But there can be multiple control devices, only one of which is the key

						if(string.IsNullOrEmpty(newDevice.PrimaryDeviceRef))
						{
							if(devicesWithControl.Count == 1)
							{
								newDevice.PrimaryDeviceRef = devicesWithControl[0].Ref;
							}
							//This would be a sensor, but only if there are no control device associations.
							else if(devicesWithStatus.Count == 1 && devicesWithControl.Count == 0)
							{
								newDevice.PrimaryDeviceRef = devicesWithStatus[0].Ref;
							}
						}
						hsdMap[newDeviceRef] = newDevice;
					}
				}
				return hsdMap;
			}
			catch (Exception ex)
			{
				HsLog.Log(ex);
				throw;
			}
		}

		

		/// <summary>
		/// Gets information for a single device by Ref
		/// </summary>
		/// <param name="deviceRef">The reference of the device to download</param>
		/// <returns>the device instance</returns>
		private async Task<HsDevice> DownloadDeviceByRefAsync(string deviceRef)
		{
			if(this.ActiveSystem == null)
			{
				throw new InvalidSessionException("No active session. System is null");
			}

			if(string.IsNullOrWhiteSpace(deviceRef))
			{
				throw new HsmException("Device reference must be specified");
			}

			if(this.DeviceMap == null)
			{
				throw new InvalidSessionException("No active session. Device map is null");
			}
			try
			{
				BravoBexDeviceList deviceList = await BravoBexApi.GetDeviceStatusAsync(deviceRef, "", "", this.ActiveSystem, this.UserData);
				BravoBexDevice device = deviceList.Devices.First();
				
				if(this.DeviceMap.ContainsKey(device.Ref))
				{
					HsDevice updatedDevice = this.DeviceMap[device.Ref];

					try
					{
						BravoBexDeviceControl control = await BravoBexApi.GetDeviceControlAsync(deviceRef, this.ActiveSystem, this.UserData);
						updatedDevice.ControlPairs = control.ControlPairs;
					}
					catch (HsmException hx)
					{
						HsLog.Log(this, hx.GetType().ToString());
						HsLog.Log(this, hx.Message);
						/* no control values to handle */
					}

					return updatedDevice;
				}
				else
				{
					HsDevice newDevice = new HsDevice(device);
					try
					{
						BravoBexDeviceControl control = await BravoBexApi.GetDeviceControlAsync(deviceRef, this.ActiveSystem, this.UserData);
						newDevice.ControlPairs = control.ControlPairs;
					}
					catch (HsmException hx)
					{
						HsLog.Log(this, hx.GetType().ToString());
						HsLog.Log(this, hx.Message);
						/* no control values to handle */
					}
					return newDevice;
				}
			}
			catch (Exception ex)
			{
				HsLog.Log(this, ex.GetType().ToString());
				HsLog.Log(this, ex.Message);
				throw;
			}
		}

		public async Task WriteDeviceFileAsync()
		{
			try
			{
				// Only devices with a primary set are saved. The file exists to restore
				// PrimaryDeviceRef when a session starts.
				List<HsDevice> assignedDevices = this.DeviceMap.Values.Where(d=> d.IsPrimaryDeviceSet).ToList();
				DevicesFile file = new DevicesFile(assignedDevices);
				string json = JsonConvert.SerializeObject(file);
				await this.FileHelper.CreateDevicesFileAsync(this.ActiveSystem.FolderName, json);
			}
			catch(Exception ex)
			{
				HsLog.Log(this, "Error while writing device file");
				HsLog.Log(this, ex.Message);
			}
		}

		private List<DeviceFilterListItem> BuildFilterList(HsmSystem system, IEnumerable<BravoBexDevice> devices)
		{
			try
			{
				HsLog.Log(this, "Building filter list");
				List<string[]> filterStrings = new List<string[]>();

				foreach (BravoBexDevice device in devices)
				{
					string[] filterPair = new string[2] { device.Location, device.Location2 };

					// List.Contains compares string arrays by reference, so every device adds its
					// own pair. The Exists checks below are what keep headers and children unique.
					if (!filterStrings.Contains(filterPair))
					{
						filterStrings.Add(filterPair);
					}
				}

				List<DeviceFilterListItem> filterListItems = new List<DeviceFilterListItem>();

				// Items are appended in first-seen order. With IsLocation1First and devices
				// (Kitchen, Floor1), (Den, Floor1), (Kitchen, Floor2), the result is Kitchen
				// header, Floor1 under Kitchen, Den header, Floor1 under Den, Floor2 under
				// Kitchen. Children of one header are not necessarily adjacent.
				foreach (string[] filterPair in filterStrings)
				{
					string location1 = filterPair[0];
					string location2 = filterPair[1];

					if (system.IsLocation1First)
					{
						//Add location 1 first
						if (!filterListItems.Exists(i => (i.Name == location1) && i.IsHeader))
						{
							filterListItems.Add(new DeviceFilterListItem(location1, true));
						}

						if (!filterListItems.Exists(i => (i.Name == location2) && i.Parent == location1))
						{
							filterListItems.Add(new DeviceFilterListItem(location2, location1));
						}
					}
					else
					{

						if (!filterListItems.Exists(i => (i.Name == location2) && i.IsHeader))
						{
							filterListItems.Add(new DeviceFilterListItem(location2, true));
						}

						if (!filterListItems.Exists(i => (i.Name == location1) && i.Parent == location2))
						{
							filterListItems.Add(new DeviceFilterListItem(location1, location2));
						}
					}

				}

				HsLog.Log(this, "Finished building filter list");
				HsLog.Log(this, filterListItems.Count + " locations identified");

				return filterListItems;
			}
			catch (Exception ex)
			{
				HsLog.Log(this, ex.GetType().ToString());
				HsLog.Log(this, ex.Source);
				HsLog.Log(this, ex.Message);
				throw;
			}
		}

		public async Task SetDeviceFilter(DeviceListFilter newFilter)
		{
			// A null filter is ignored, and subscribers are not notified.
			if (newFilter == null)
			{
				//Dont even bother refreshing if the filter being changed is null
				return;
			}
			HsLog.Log(this, "Updating device filter");
			this.DeviceListFilter = newFilter;

			try
			{
				this.OnDeviceListFilterChange();
			}
			catch (Exception ex)
			{
				HsLog.Log(this, "Error while notifying subscribers about filter change");
				HsLog.Log(ex);
			}
		}

		public void UpdateDevicePrimaryByRef(string deviceRef, string primaryRef)
		{
			// An unknown deviceRef throws KeyNotFoundException before the arguments are checked.
			HsDevice updatedDevice = this.DeviceMap[deviceRef];

			if(string.IsNullOrWhiteSpace(primaryRef))
			{
				throw new InvalidOperationException("");
			}
			
			//Allow -1 since HS3 sets this value
			if(primaryRef != "-1" && !updatedDevice.AssociatedDevices.Contains(primaryRef))
			{
				throw new InvalidOperationException();
			}
			this.DeviceMap[deviceRef].PrimaryDeviceRef = primaryRef;
			this.OnDeviceDataRefreshed(new HsmDeviceEventArgs(this.DeviceMap[deviceRef]));
			//Write to cached device file
			this.WriteDeviceFileAsync();
		}

		/// <summary>
		/// Gets the image bytes for the specified device reference, whether
		/// or not they are cached.  If the image is not cached then it tries to
		/// get the appropriate image from the active system and then cache the result.  Respects
		/// URLs for images (for example in scenes) and caches those as well if a non-error result is produced.
		/// Therefore, image paths in the HsDevice object may be asset URIs as well as regular paths.
		/// If there is an error then an empty array is returned instead with the device 
		/// added to the retry list.
		/// </summary>
		/// <param name="deviceRef">The device to get an image for</param>
		/// <returns>An array of image bytes</returns>
		public byte[] GetDeviceImageByRef(string deviceRef)
		{
			HsDevice device = this.DeviceMap[deviceRef];

			if (device.StatusImage.IsEmpty())
			{
				return new byte[]{};
			}

			//If we already have this in our map
			if(this.ImageMap.ContainsKey(device.StatusImage))
			{
				// ImageMap can hold null or an empty array for a path whose download failed. Those
				// entries are returned as they are, and no new load is started for them.
				return this.ImageMap[device.StatusImage];
			}
			//Else try to load it from file
			this.TryLoadImageFromFileByRefAsync(deviceRef);
			//Image bytes are not ready yet.
			return new byte[]{};
		}

		private async Task TryLoadImageFromFileByRefAsync(string deviceRef)
		{
			HsLog.Log(this, "Trying to load image for device " + deviceRef);
			
			HsDevice device = this.DeviceMap[deviceRef];

			if(device.StatusImage.IsEmpty())
			{
				//No image available, nothing to do.
				return;
			}

			try
			{
				byte[] imageBytes = await this.FileHelper.GetImageFileBytesAsync(this.ActiveSystem.FolderName, device.StatusImage);
				//Cache it
				lock(this.ImageMapLock)
				{
					if(!this.ImageMap.ContainsKey(device.StatusImage))
					{
						this.ImageMap.Add(device.StatusImage, imageBytes);
					}
					else
					{
						this.ImageMap[device.StatusImage] = imageBytes;
					}
				}
				this.OnImageUpdated(new HsmImageEventArgs(deviceRef, imageBytes));
			}
			catch (FileNotFoundException)
			{
				HsLog.Log(this, "Error while loading image file.  File not found");
				HsLog.Log(this, "Downloading image instead");
				await this.DownloadImageByDeviceRefAsync(deviceRef);
			}
			catch (Exception ex)
			{
				HsLog.Log(this, "Error while loading image file");
				HsLog.Log(ex);
				HsLog.Log(this, "Downloading image instead");
				await this.DownloadImageByDeviceRefAsync(deviceRef);
			}
		}

		private async Task DownloadImageByDeviceRefAsync(string deviceRef)
		{
			HsDevice device = this.DeviceMap[deviceRef];

			if (device.StatusImage.IsEmpty())
			{
				HsLog.Log(this, "Device has no image");
				//No image available, don't bother making the call
				return;
			}
			
			HsLog.Log(this, "Getting image " + device.StatusImage + " for device " + deviceRef);
			// The continuation is not awaited, so the method returns before the download. Only one
			// image downloads at a time, and a request that waits more than 10 s is dropped.
			ImageDownloadThread.WaitAsync(10000).ContinueWith(async (didEnterThread) =>
			{
				//If there was a request to download this image already and the image
				//is still in the map, no need to gawk at this request any further.
				if(!didEnterThread.Result)
				{
					HsLog.Log(this, "Timeout while waiting for available thread to download image");
					return;
				}

				// The comparison with a freshly created array is by reference and is therefore
				// always unequal, so any non-null cached entry counts as loaded, including an
				// empty array left by a failed download.
				if (this.ImageMap.ContainsKey(device.StatusImage) && this.ImageMap[device.StatusImage] != null && this.ImageMap[device.StatusImage] != new byte[]{})
				{
					HsLog.Log(this, "Image already loaded");
					OnImageUpdated(new HsmImageEventArgs(deviceRef, this.ImageMap[device.StatusImage]));
					ImageDownloadThread.Release();
					return;
				}
				try
				{
					Uri uri;
					bool hasExternalUri = Uri.TryCreate(device.StatusImage, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
					byte[] imageBytes = new byte[]{};
					if(hasExternalUri)
					{
						imageBytes = await BravoBexApi.GetImageFromUrlAsync(device.StatusImage);
					}
					else
					{
						imageBytes = await BravoBexApi.GetImageAsync(device.StatusImage, this.ActiveSystem, this.UserData);
					}

					lock(this.ImageMapLock)
					{
						if (!this.ImageMap.ContainsKey(device.StatusImage))
						{
							this.ImageMap.Add(device.StatusImage, imageBytes);
						}
						else
						{
							this.ImageMap[device.StatusImage] = imageBytes;
						}
					}
					// Released before raising the event and writing the file, so subscriber work
					// and disk I/O do not hold the single download slot.
					ImageDownloadThread.Release();

					OnImageUpdated(new HsmImageEventArgs(deviceRef, imageBytes));
					this.WriteImageFileAsync(device.StatusImage, imageBytes);
				}
				catch (Exception ex)
				{
					HsLog.Log(this, ex.GetType().ToString());
					HsLog.Log(this, ex.Source);
					HsLog.Log(this, ex.Message);
					lock(this.ImageMapLock)
					{
						// Failure states for a path: no entry becomes null; a null entry becomes
						// an empty array; a non-null entry is reset to null. Because of the check
						// above, an empty array stops further downloads through this method.
						if (!this.ImageMap.ContainsKey(device.StatusImage))
						{
							this.ImageMap.Add(device.StatusImage, null);
						}
						else if (this.ImageMap[device.StatusImage] == null)
						{
							//We already tried downloading this and it failed so mark it as failing again
							this.ImageMap[device.StatusImage] = new byte[]{};
						}
						else
						{
							//We got an error downloading but this was the first time.  Mark it as NULL to try again.
							HsLog.Log(this, "Error while downloading image " + device.StatusImage + " Will retry once more.");
							this.ImageMap[device.StatusImage] = null;
						}
					}
					ImageDownloadThread.Release();
					// Arguments without bytes tell subscribers that the download failed.
					OnImageUpdated(new HsmImageEventArgs(deviceRef));
				}
				
			});
		}

		private async Task WriteImageFileAsync(string imagePath, byte[] imageBytes)
		{
			//Need to wait no more than ten seconds for file writing thread otherwise dump it and move on.
			if(!DiskWriteThread.Wait(10000))
			{
				HsLog.Log(this, "Timeout while waiting for disk write thread");
				return;
			}
			try
			{
				await this.FileHelper.CreateImageFileAsync(this.ActiveSystem.FolderName, imagePath, imageBytes);
			}
			catch (Exception ex)
			{
				HsLog.Log(this, "Error while trying to write image " + imagePath);
				HsLog.Log(ex);
			}
			DiskWriteThread.Release();
		}
		/// <summary>
		/// Downloads images in a batch.  if hsPath ends with .png then the file is loaded from the HS3 file system. If the path starts
		/// with HTTP or HTTPS then the image is loaded from the web using the path provided.  In this circumstance, use the
		/// cached HSTouch PHP web services because they need to be run on a web server.
		/// </summary>
		/// <param name="imagePaths">The HS file path for the images to download</param>
		/// <returns>The images in a base 64 string in the ImageBatchResponse object</returns>
		public async Task<ImageBatchResponse> GetImagesBatchAsync(string[] imagePaths)
		{
			ImageBatchRequest request = new ImageBatchRequest()
			{
				Action = "getimages",
				StatusImages = String.Join(",", imagePaths)
			};
			try
			{
				return await BravoBexApi.GetImagesBatch(request, this.ActiveSystem, this.UserData);
			}
			catch (Exception ex)
			{
				HsLog.Log(this, "Error while downloading batch images");
				HsLog.Log(ex);
				throw;
			}
		}
		/// <summary>
		/// Control a device by value, and update the cached device and invoke the device refresh event when done
		/// </summary>
		/// <param name="deviceRef">The device to control</param>
		/// <param name="value">the control value</param>
		public async Task ControlDeviceByValue(string deviceRef, double value)
		{

			try
			{
				BravoBexDevice response = await BravoBexApi.ControlDeviceByValueAsync(deviceRef, value, this.ActiveSystem, this.UserData);
				// The control request runs before DeviceThread is taken. Only the map update is
				// serialized, and it happens after this method returns.
				DeviceThread.WaitAsync().ContinueWith((t) =>
				{
					HsDevice device = this.DeviceMap[deviceRef];
					device.Update(response);
					this.DeviceMap[deviceRef] = device;
					this.OnDeviceDataRefreshed(new HsmDeviceEventArgs(device));
					DeviceThread.Release();
				});
			}
			catch (Exception ex)
			{
				HsLog.Log(ex, "Error while controlling device " + deviceRef + " by value " + value);
			}
		}
		/// <summary>
		/// Control a device by ControlPair, and update the cached device and invoke the device refresh event when done
		/// </summary>
		/// <param name="deviceRef">The device to control</param>
		/// <param name="value">The string value to use when selecting this control option</param>
		/// <param name="controlValue">The Control value associated with this control option</param>
		public async Task ControlDeviceByIndexAsync(string deviceRef, string value, double controlValue)
		{
			BravoBexDevice response = await BravoBexApi.ControlDeviceByIndexAsync(deviceRef, value, controlValue, this.ActiveSystem, this.UserData);
			// A blocking wait without a timeout. API failures propagate to the caller, unlike
			// ControlDeviceByValue.
			DeviceThread.Wait();
			HsDevice device = this.DeviceMap[deviceRef];
			device.Update(response);
			this.DeviceMap[deviceRef] = device;
			this.OnDeviceDataRefreshed(new HsmDeviceEventArgs(device));
			DeviceThread.Release();
		}

		public async Task<List<HsEvent>> DownloadAllEventsAsync()
		{
			try
			{
				// Any failure returns an empty list. Callers cannot tell it apart from a system
				// with no events.
				return (await BravoBexApi.GetAllEventsAsync(this.ActiveSystem, this.UserData)).Events.OrderBy(e=> e.Name).ToList();
			}
			catch(Exception ex)
			{
				HsLog.Log(this, ex.GetType().ToString());
				HsLog.Log(this, ex.Source);
				HsLog.Log(this, ex.Message);
				return new List<HsEvent>();
			}
		}

		public async Task RunEventByIdAsync(int eventId)
		{
			try
			{
				await BravoBexApi.RunEventAsync(eventId, this.ActiveSystem, this.UserData);
			}
			catch(Exception ex)
			{
				HsLog.Log(this, ex.GetType().ToString());
				HsLog.Log(this, ex.Source);
				HsLog.Log(this, ex.Message);
				// The original error is only logged. Callers get a message meant for the user.
				throw new HsmException("There was a problem while trying to run the event. Please check your connection and try again.");
			}
		}

		public void SetActiveDashboardById(string dashboardId)
		{
			if(this.ActiveSystem == null)
			{
				throw new InvalidSessionException("No active session. System is null");
			}

			if(this.DashboardMap == null)
			{
				throw new InvalidSessionException("No active session. Dashboard map is null");
			}

			if(!this.DashboardMap.ContainsKey(dashboardId))
			{
				throw new KeyNotFoundException();
			}
			// The same Dashboard instance is shared with DashboardMap, so edits to ActiveDashboard
			// change the map entry.
			this.ActiveDashboard = this.DashboardMap[dashboardId];
		}

		private async Task<WidgetFile> TryLoadWidgetFileAsync()
		{
			if(this.ActiveSystem == null)
			{
				throw new InvalidSessionException("No active session. System is null");
			}

			if (!this.FileHelper.DoesWidgetFileExist(this.ActiveSystem.FolderName))
			{
				HsLog.Log(this, "No widgets.json file");
				throw new FileNotFoundException("Widgets file not found");
			}

			try
			{
				HsLog.Log(this, "Loading widget file");
				string json = await this.FileHelper.GetWidgetFile(this.ActiveSystem.FolderName);
				WidgetFile file = JsonConvert.DeserializeObject<WidgetFile>(json);
				HsLog.Log(this, "Loaded widget file");
				return file;
			}
			catch (Exception ex)
			{
				HsLog.Log(ex);
				throw;
			}
		}

		public async Task WriteWidgetsFileAsync()
		{
			try
			{
				List<DeviceWidget> deviceWidgets = new List<DeviceWidget>();
				List<EventWidget> eventWidgets = new List<EventWidget>();
				List<CameraWidget> cameraWidgets = new List<CameraWidget>();

				// Only the three known widget types are written. Dashboards are saved alongside
				// them.
				foreach (Widget w in this.WidgetMap.Values)
				{
					if(w is DeviceWidget dWidget)
					{
						deviceWidgets.Add(dWidget);
					}else if(w is EventWidget eWidget)
					{
						eventWidgets.Add(eWidget);
					}else if(w is CameraWidget cWidget)
					{
						cameraWidgets.Add(cWidget);
					}
				}

				WidgetFile file = new WidgetFile(deviceWidgets, eventWidgets, cameraWidgets, this.DashboardMap.Values.ToList());

				string json = JsonConvert.SerializeObject(file);
				await this.FileHelper.CreateWidgetFileAsync(this.ActiveSystem.FolderName, json);
			}
			catch (Exception ex)
			{
				HsLog.Log(ex);
				HsLog.Log(this, "Error while writing widget file");
			}
		}

		//Cameras
		public async Task LoadAllCamerasAsync()
		{
			try
			{
				if(this.CameraRefreshCancellationToken.IsCancellationRequested)
				{
					this.CameraRefreshCancellationToken = new CancellationTokenSource();
				}

				// Waits without a timeout. The cancellation is checked both before and after the
				// download, so CancelAllCameraUpdates discards a result still in progress.
				CameraThread.Wait();
				if(this.CameraRefreshCancellationToken.IsCancellationRequested)
				{
					CameraThread.Release();
					return;
				}
				// DownloadAllCamerasAsync returns an empty map on API errors, and that empty map
				// replaces CameraMap. Only its session checks throw.
				Dictionary<string, HsCamera> cameraMap = await this.DownloadAllCamerasAsync();
				if(this.CameraRefreshCancellationToken.IsCancellationRequested)
				{
					CameraThread.Release();
					return;
				}
				this.CameraMap = cameraMap;
				try
				{
					this.OnCameraDataRefresh(new HsmCameraEventArgs());
				}
				catch (Exception ex)
				{
					HsLog.Log(this, "Error while notifying subscribers about camera data refresh");
					HsLog.Log(ex);
				}
				CameraThread.Release();
			}
			catch(InvalidSessionException ix)
			{
				HsLog.Log(this, ix.GetType().ToString());
				HsLog.Log(this, ix.Source);
				HsLog.Log(this, ix.Message);
				CameraThread.Release();
				this.LoginRequired?.Invoke(this, EventArgs.Empty);
			}
			catch(Exception ex)
			{
				HsLog.Log(this, "Error while refreshing all cameras");
				HsLog.Log(ex);
				CameraThread.Release();
			}
		}

		public async Task RefreshAllCamerasAsync()
		{
			if(this.CameraRefreshCancellationToken.IsCancellationRequested)
			{
				this.CameraRefreshCancellationToken = new CancellationTokenSource();
			}
			CameraThread.WaitAsync(20000).ContinueWith(async (t) =>
			{
				//Both camera threads stayed busy: nothing was entered, so nothing is released
				if(!t.Result)
				{
					return;
				}
				try
				{
					if(this.CameraRefreshCancellationToken.IsCancellationRequested)
					{
						CameraThread.Release();
						return;
					}
					Dictionary<string, HsCamera> cameraMap = await this.DownloadAllCamerasAsync();
					if(this.CameraRefreshCancellationToken.IsCancellationRequested)
					{
						CameraThread.Release();
						return;
					}
					this.CameraMap = cameraMap;
					try
					{
						this.OnCameraDataRefresh(new HsmCameraEventArgs());
					}
					catch (Exception ex)
					{
						HsLog.Log(this, "Error while notifying subscribers about camera data refresh");
						HsLog.Log(ex);
					}
					CameraThread.Release();
					// One-shot: cancelling here also makes any snapshot request still running skip
					// its notification. The next camera call replaces the source.
					this.CameraRefreshCancellationToken.Cancel();
				}
				catch(InvalidSessionException ix)
				{
					HsLog.Log(this, ix.GetType().ToString());
					HsLog.Log(this, ix.Source);
					HsLog.Log(this, ix.Message);
					CameraThread.Release();
					this.CameraRefreshCancellationToken.Cancel();
					this.LoginRequired?.Invoke(this, EventArgs.Empty);
				}
				catch(Exception ex)
				{
					HsLog.Log(this, "Error while refreshing all cameras");
					HsLog.Log(ex);
					CameraThread.Release();
					this.CameraRefreshCancellationToken.Cancel();
				}
			});
			
		}

		/// <summary>
		/// CameraThread allows two camera operations at once, so a snapshot can run alongside a
		/// camera list refresh.
		/// </summary>
		public async Task GetCameraSnapshotByIdAsync(string cameraId)
		{
			if(this.CameraRefreshCancellationToken.IsCancellationRequested)
			{
				this.CameraRefreshCancellationToken = new CancellationTokenSource();
			}
			CameraThread.WaitAsync(20000).ContinueWith(async (t) =>
			{
				//Both camera threads stayed busy: report the failed request without releasing a thread never entered
				if(!t.Result)
				{
					this.OnCameraDataRefresh(new HsmCameraEventArgs(cameraId, new TimeoutException("Timeout while waiting for camera thread")));
					return;
				}
				try
				{
					if(this.CameraRefreshCancellationToken.IsCancellationRequested)
					{
						CameraThread.Release();
						return;
					}
					if(this.CameraMap.ContainsKey(cameraId))
					{
						//If we have this camera loaded then download the snapshot and see
						//if the ID changed or not
						HsCamera camera = this.CameraMap[cameraId];
						HsCamera newCameraData = await this.DownloadCameraSnapshotAsync(camera);
						
						// A different Id means DownloadCameraSnapshotAsync rebound the camera by
						// name. The entry is then re-keyed and the event carries both the new and
						// old Id.
						if (newCameraData.Id == cameraId)
						{
							this.CameraMap[cameraId].Update(newCameraData);
							if (this.CameraMap[cameraId].SnapShot != newCameraData.SnapShot)
							{
								HsLog.Log(this, "Error while updating snapshot in cache");
								// The Update call does not guarantee the snapshot matches the
								// download, so the downloaded snapshot is assigned directly.
								this.CameraMap[cameraId].SnapShot = newCameraData.SnapShot;
							}
							try
							{
								if(this.CameraRefreshCancellationToken.IsCancellationRequested)
								{
									CameraThread.Release();
									return;
								}
								this.OnCameraDataRefresh(new HsmCameraEventArgs(cameraId));
							}
							catch (Exception ex)
							{
								HsLog.Log(this, "Error while notifying subscribers about camera update");
								HsLog.Log(ex);
							}
							CameraThread.Release();
							return;
						}
						else
						{
							newCameraData.Update(this.CameraMap[cameraId]);
							this.CameraMap.Remove(cameraId);
							this.CameraMap.Add(newCameraData.Id, newCameraData);
							try
							{
								if(this.CameraRefreshCancellationToken.IsCancellationRequested)
								{
									CameraThread.Release();
									return;
								}
								this.OnCameraDataRefresh(new HsmCameraEventArgs(newCameraData.Id, camera.Id));
							}
							catch (Exception ex)
							{
								HsLog.Log(this, "Error while notifying subscribers about camera update");
								HsLog.Log(ex);
							}
							CameraThread.Release();
							return;
						}
					}
					else
					{
						//Otherwise get it and add it if it doesn't exist
						HsCamera newCamera = new HsCamera(cameraId);
						HsCamera updatedCamera = await this.DownloadCameraSnapshotAsync(newCamera);
						newCamera.Update(updatedCamera);
						this.CameraMap.Add(newCamera.Id, newCamera);
						try
						{
							if(this.CameraRefreshCancellationToken.IsCancellationRequested)
							{
								CameraThread.Release();
								return;
							}
							this.OnCameraDataRefresh(new HsmCameraEventArgs(cameraId));
						}
						catch (Exception ex)
						{
							HsLog.Log(this, "Error while notifying subscribers about camera update");
							HsLog.Log(ex);
						}
						CameraThread.Release();
						return;
					}

						
				}
				catch (Exception ex)
				{
					HsLog.Log(this, ex.GetType().ToString());
					HsLog.Log(this, ex.Source);
					HsLog.Log(this, ex.Message);
					try
					{
						if(this.CameraMap.ContainsKey(cameraId))
						{
							// The snapshot is cleared so that no stale image is shown with the
							// error.
							this.CameraMap[cameraId].SnapShot = null;
						}
						this.OnCameraDataRefresh(new HsmCameraEventArgs(cameraId, ex));
					}
					catch (Exception eh)
					{
						HsLog.Log(this, "Error while notifying subscribers about camera error");
						HsLog.Log(eh);
					}
					CameraThread.Release();
					return;
				}
			});
		}

		public async Task CancelAllCameraUpdates()
		{
			// Snapshot and refresh continuations check this source. Each camera method replaces a
			// cancelled source before starting.
			this.CameraRefreshCancellationToken?.Cancel();
		}

		private async Task<Dictionary<string, HsCamera>> DownloadAllCamerasAsync()
		{
			if(this.ActiveSystem == null)
			{
				throw new InvalidSessionException("No active session. System is null");
			}

			if(this.CameraMap == null)
			{
				throw new InvalidSessionException("No active session. Camera map is null");
			}

			try
			{
				List<HsCamera> cameras = await BravoBexApi.GetAllCameras(this.ActiveSystem, this.UserData);

				for (int i = 0; i < cameras.Count; i++)
				{
					HsCamera camera = cameras[i];
					// Snapshots are kept from the current CameraMap, so refreshing the list does
					// not blank displayed images. New cameras start with "".
					camera.SnapShot = "";

					if (camera.Id == null || !this.CameraMap.ContainsKey(camera.Id))
					{
						continue;
					}
					
					camera.SnapShot = this.CameraMap[camera.Id].SnapShot;
					cameras[i] =  camera;
					//Turns out that the snapshot bits can be directly assigned to image.Source and it
					//doesn't have to be cached to assign a value
					//Assigning cached value since it is faster and will not cause an observable change if value is changed (null vs cache)
				}

				// Cameras without an Id are dropped. Duplicate Ids make ToDictionary throw, which
				// gives an empty map.
				return cameras.Where(c => c.Id != null).ToDictionary(c => c.Id);
			}
			catch (Exception ex)
			{
				HsLog.Log(this, ex.GetType().ToString());
				HsLog.Log(this, ex.Source);
				HsLog.Log(this, ex.Message);
				return new Dictionary<string, HsCamera>();
			}
		}

		private async Task<HsCamera> DownloadCameraSnapshotAsync(HsCamera camera)
		{
			if(this.ActiveSystem == null)
			{
				throw new InvalidSessionException("No active session. System is null");
			}

			try
			{
				return await BravoBexApi.GetCameraSnapShot(camera.Id, this.ActiveSystem, this.UserData);
			}
			catch(HsmException hx)
			{
				HsLog.Log(this, "Error while getting snapshot");
				HsLog.Log(this, hx.GetType().ToString());
				HsLog.Log(this, hx.Source);
				HsLog.Log(this, hx.Message);

				//Try to rebind the camera ID and try again
				if(string.IsNullOrEmpty(camera.Name))
				{
					throw;
				}

				HsLog.Log(this, "Checking to see if camera ID has updated");

				// First throws when no camera has the same name, including when the list download
				// failed and came back empty. The returned camera carries the new Id.
				HsCamera newCamera = (await this.DownloadAllCamerasAsync()).Values.First(c=> c.Name == camera.Name);

				return await BravoBexApi.GetCameraSnapShot(newCamera.Id, this.ActiveSystem, this.UserData);
			}
			catch (Exception ex)
			{
				HsLog.Log(this, ex.GetType().ToString());
				HsLog.Log(this, ex.Source);
				HsLog.Log(this, ex.Message);
				throw;
			}
		}

		public async Task PanCameraById(string cameraId, EPanCameraDirection direction)
		{
			try
			{
				await BravoBexApi.PanCamera(cameraId, direction, this.ActiveSystem, this.UserData);
			}
			catch(Exception ex)
			{
				HsLog.Log(this, ex.StackTrace);
			}
		}

		public async Task<string> SendVoiceCommand(string phrase)
		{
			try
			{
				return (await BravoBexApi.VoiceCommand(phrase, this.ActiveSystem, this.UserData)).Response;
			}
			catch(Exception ex)
			{
				HsLog.Log(this, ex.StackTrace);
				throw;
			}
		}
	}
}
