/*
 * Exposes the home-automation server's JSON endpoint as static async calls. Each public method
 * fills one of the query-string templates below with the system's base URL, the user's encoded
 * credentials and the system license, sends it through GetRequestWithAuthAsync (or PostRequest for
 * the JSON-body calls), and turns the reply into a model type with Newtonsoft.Json. Replies are
 * screened by plain substring checks for permission, offline, access and error markers, which
 * become InvalidCredentialException, SystemOfflineException or HsmException. Most methods log the
 * exception type and source under LogTag and rethrow with the stack intact, while
 * GetImageFromUrlAsync returns null instead. The only shared state is read-only: the templates,
 * MyHsUrl and LogTag.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Security.Authentication;
using System.Text;
using System.Threading.Tasks;
using ObbeRio.Model.Cameras;
using ObbeRio.Model.Devices;
using ObbeRio.Model.Exceptions;
using ObbeRio.Model.Systems;
using ObbeRio.Model.Users;
using ObbeRio.Util;
using Newtonsoft.Json;
using ObbeRio.Model.Api;
using ObbeRio.Model.Events;

namespace ObbeRio.Model.Data
{
    /// <summary>
    /// Holds no per-call state, so every method can run concurrently; each one builds its own
    /// HttpClient or web client and disposes it before returning.
    /// </summary>
    public static class BravoBexApi
    {
        /// <summary>
        /// MyHS account service; OBBERIO_MYHS_URL points it (and the relay, HsmSystem.MyHsRelayUrl) elsewhere
        /// </summary>
        public static readonly string MyHsUrl = HsmSystem.GetMyHsUrl("https://connect.example/");
        /// <summary>
        /// Minimum server version that GetVersionAsync accepts, compared one dot-separated number
        /// at a time rather than as a string.
        /// </summary>
        private const string RequiredHsVersion = "3.0.0.470";

        /// <summary>
        /// Bare endpoint used for POST calls, whose parameters travel in the JSON body and headers
        /// instead of the query string.
        /// </summary>
        private const string UrlPostControl = "{0}JSON";
        /// <summary>
        /// In every GET template, {0} is the base URL and must end with a slash for the joined
        /// address to be well formed. Values are inserted exactly as passed; only username and
        /// password arrive pre-encoded from HsUser.
        /// </summary>
        private const string UrlGetImage = "{0}JSON?request=getimage&path={1}&user={2}&pass={3}&licenseid={4}";
        private const string UrlGetPluginVersion = "{0}JSON?request=pluginversion&plugin={1}&user={2}&pass={3}&licenseid={4}";
        private const string UrlSetDeviceProperty = "{0}JSON?request=setdeviceproperty&ref={1}&property={2}&value={3}&user={4}&pass={5}&licenseid={6}";
        private const string UrlGetLocations = "{0}JSON?request=getlocations&user={1}&pass={2}&licenseid={3}";

        private const string UrlGetSetting = "{0}JSON?request=getsetting&setting={1}&user={2}&pass={3}&licenseid={4}";

        private const string UrlGetControl = "{0}JSON?request=getcontrol&ref={1}&user={2}&pass={3}&licenseid={4}";
        private const string UrlGetStatus = "{0}JSON?request=getstatus&ref={1}&location1={2}&location2={3}&user={4}&pass={5}&licenseid={6}";
        private const string UrlGetDevicesChanged = "{0}JSON?request=getdeviceschanged&devicechangeid={1}&user={2}&pass={3}&licenseid={4}";

        /// <summary>
        /// Unlike the other templates, this one takes no licenseid and is filled with MyHsUrl
        /// instead of a system URL.
        /// </summary>
        private const string UrlGetSystems = "{0}JSON?request=getsystems&user={1}&pass={2}";

        private const string UrlGetVersion = "{0}JSON?request=hsversion&user={1}&pass={2}&licenseid={3}";
        /// <summary>
        /// Calls a Z-Wave plugin function with fixed arguments, so only credentials and license
        /// vary.
        /// </summary>
        private const string UrlGetZwaveInterfaces = "{0}JSON?request=pluginfunction&plugin=Z-Wave&function=ZwaveFunction&p1=interfaces&p2=null&user={1}&pass={2}&licenseid={3}";

        private const string UrlGetEvents = "{0}JSON?request=getevents&user={1}&pass={2}&licenseid={3}";
        private const string UrlRunEvent = "{0}JSON?request=runevent&id={1}&user={2}&pass={3}&licenseid={4}";

        /// <summary>
        /// Both control templates ask the server to wait for the device change, and the control
        /// methods return the first device in the reply.
        /// </summary>
        private const string UrlControlByIndex = "{0}JSON?request=controldevicebyindex&ref={1}&String={2}&value={3}&user={4}&pass={5}&licenseid={6}&waitfordevicechange=true";
        private const string UrlControlByValue = "{0}JSON?request=controldevicebyvalue&ref={1}&value={2}&user={3}&pass={4}&licenseid={5}&waitfordevicechange=true";

        private const string UrlGetCameras = "{0}JSON?request=getcameras&user={1}&pass={2}&licenseid={3}";
        private const string UrlGetCameraSnapshot = "{0}JSON?request=getcamerasnapshot&camid={1}&user={2}&pass={3}&licenseid={4}";
        private const string UrlPanCamera = "{0}JSON?request=pancamera&camid={1}&direction={2}&user={3}&pass={4}&licenseid={5}";

        private const string UrlVoiceCommand = "{0}JSON?request=voicecommand&phrase={1}&user={2}&pass={3}&licenseid={4}";

        /// <summary>
        /// Setting names sent through GetSettingAsync; the matching getters parse the returned
        /// Value as a bool or return it as text.
        /// </summary>
        private const string Location1First = "bLocationFirst";
        private const string UseLocation2 = "bUseLocation2";
        private const string LocationLabel1 = "gLocLabel";
        private const string LocationLabel2 = "gLocLabel2";
        /// <summary>
        /// Serves twice: as the setting name read by GetSettingLicenseIdAsync and as the header
        /// name that PostRequest uses for the license.
        /// </summary>
        private const string LicenseId = "licenseid";

        /// <summary>
        /// Full type name, passed as the tag on every HsLog.Log call in this class that takes one.
        /// </summary>
        private static readonly string LogTag = typeof(BravoBexApi).ToString();

        /// <summary>
        /// Sends a GET with no Authorization header and the default HttpClient timeout. The HTTP
        /// status code is never checked, so the body text alone decides the outcome.
        /// </summary>
        private static async Task<string> GetRequestAsync(Uri uri)
        {
            try
            {
                using (var client = new HttpClient())
                using (var requestMessage = new HttpRequestMessage(HttpMethod.Get, uri))
                using (var responseMessage = await client.SendAsync(requestMessage))
                {
                    var content = await responseMessage.Content.ReadAsStringAsync();
                    // The server signals bad credentials with this page text in the body, so the
                    // text is turned into InvalidCredentialException before any JSON parsing.
                    if (content.Contains("You do not have permission to view this directory or page"))
                    {
                        throw new InvalidCredentialException("The specified user was not found or the password was incorrect");
                    }
                    return content;
                }
            }
            catch (Exception e)
            {
                // Logs only the exception type and source. The bare throw keeps the original stack
                // trace for the caller.
                HsLog.Log(LogTag, e.GetType().ToString());
                HsLog.Log(LogTag, e.Source);
                throw;
            }
        }
        /// <summary>
        /// The request path used by every GET method here. It puts the auth string into the
        /// Authorization header exactly as given and caps the call at 20 seconds. As with the
        /// HttpClient class in general, an expired timeout comes out of SendAsync as a
        /// TaskCanceledException.
        /// </summary>
        private static async Task<string> GetRequestWithAuthAsync(Uri uri, string auth)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    // Must be set before the first SendAsync on this client; the per-request
                    // client makes that hold on every call.
                    client.Timeout = TimeSpan.FromSeconds(20);
                    using (var requestMessage = new HttpRequestMessage(HttpMethod.Get, uri))
                    {
                        requestMessage.Headers.Add("Authorization", auth);
                        using (var responseMessage = await client.SendAsync(requestMessage))
                        {
                            var content = await responseMessage.Content.ReadAsStringAsync();
                            // Same permission-page check as the unauthenticated helper, so callers
                            // need not repeat it on raw text.
                            if (content.Contains("You do not have permission to view this directory or page"))
                            {
                                throw new InvalidCredentialException("The specified user was not found or the password was incorrect");
                            }
                            return content;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Logs a fixed message only. Most callers' own catch blocks then log the type and
                // source again, so one failure yields several log lines.
                HsLog.Log(LogTag, "Error while making GET request");
                throw;
            }
        }

        /// <summary>
        /// Fetches a file from the server as JSON holding base64 text and decodes it to bytes.
        /// Invalid base64 makes Convert.FromBase64String throw FormatException, which is logged and
        /// rethrown like the HsmException cases.
        /// </summary>
        public static async Task<byte[]> GetImageAsync(string path, HsmSystem system, HsUser user)
        {
            try
            {
                var responseString =
                    await GetRequestWithAuthAsync(
                        new Uri(string.Format(UrlGetImage, system.Url, path, user.EncodedUsername, user.EncodedPassword, system.License)), user.AuthorizationString);

                // A reply of the JSON literal null, or an empty body, deserializes to null and is
                // reported as HsmException below.
                var image = JsonConvert.DeserializeObject<ImageFile>(responseString);
                if (image == null)
                {
                    throw new HsmException("Error retrieving image. NULL");
                }

                // A reply that parses but carries no image data is rejected before decoding.
                if (image.FileBase64.IsEmpty())
                {
                    throw new HsmException("Error retrieving image. No image returned");
                }

                return Convert.FromBase64String(image.FileBase64);
            }
            catch (Exception e)
            {
                HsLog.Log(LogTag, e.GetType().ToString());
                HsLog.Log(LogTag, e.Source);
                throw;
            }
        }

        /// <summary>
        /// Downloads raw bytes from any absolute URL, with no server credentials or license added.
        /// On any failure it logs and returns null instead of throwing, so callers must check for
        /// null.
        /// </summary>
        public static async Task<byte[]> GetImageFromUrlAsync(string url)
        {
            try
            {
                using (var client = new ConfigurableWebClient())
                {
                    return await client.DownloadDataTaskAsync(url);
                }
            }
            catch (Exception e)
            {
                HsLog.Log(LogTag, e.GetType().ToString());
                HsLog.Log(LogTag, e.Source);
            }
            return null;
        }

        /// <summary>
        /// Shared helper behind the setting getters. It returns the deserialized wrapper unchanged,
        /// and each getter reads its Value.
        /// </summary>
        private static async Task<JsonResponseValue> GetSettingAsync(string setting, HsmSystem system, HsUser user)
        {
            try
            {
                var responseString =
                    await GetRequestWithAuthAsync(
                        new Uri(string.Format(UrlGetSetting, system.Url, setting, user.EncodedUsername,
                            user.EncodedPassword, system.License)), user.AuthorizationString);

                return JsonConvert.DeserializeObject<JsonResponseValue>(responseString);
            }
            catch (Exception e)
            {
                HsLog.Log(LogTag, e.GetType().ToString());
                HsLog.Log(LogTag, e.Source);
                throw;
            }
        }

        /// <summary>
        /// Reads the server's own license id setting. The Value string is returned unparsed.
        /// </summary>
        public static async Task<string> GetSettingLicenseIdAsync(HsmSystem system, HsUser user)
        {
            try
            {
                var result = await GetSettingAsync(LicenseId, system, user);

                return result.Value;
            }
            catch (Exception e)
            {
                HsLog.Log(LogTag, e.GetType().ToString());
                HsLog.Log(LogTag, e.Source);
                throw;
            }
        }

        /// <summary>
        /// bool.Parse accepts True or false in any letter case, with surrounding whitespace. Any
        /// other Value, including null, throws, and the exception is logged and rethrown.
        /// </summary>
        public static async Task<bool> GetSettingLocation1FirstAsync(HsmSystem system, HsUser user)
        {
            try
            {
                var result = await GetSettingAsync(Location1First, system, user);

                return bool.Parse(result.Value);
            }
            catch (Exception e)
            {
                HsLog.Log(LogTag, e.GetType().ToString());
                HsLog.Log(LogTag, e.Source);
                throw;
            }
        }

        /// <summary>
        /// Parsed the same way as the location-first setting, so any Value other than a true/false
        /// word makes the call fail.
        /// </summary>
        public static async Task<bool> GetSettingUseLocation2Async(HsmSystem system, HsUser user)
        {
            try
            {
                var result = await GetSettingAsync(UseLocation2, system, user);

                return bool.Parse(result.Value);
            }
            catch (Exception e)
            {
                HsLog.Log(LogTag, e.GetType().ToString());
                HsLog.Log(LogTag, e.Source);
                throw;
            }
        }

        /// <summary>
        /// Returns the second location label's text as stored, unparsed.
        /// </summary>
        public static async Task<string> GetSettingLocationLabel2Async(HsmSystem system, HsUser user)
        {
            try
            {
                var result = await GetSettingAsync(LocationLabel2, system, user);

                return result.Value;
            }
            catch (Exception e)
            {
                HsLog.Log(LogTag, e.GetType().ToString());
                HsLog.Log(LogTag, e.Source);
                throw;
            }
        }

        /// <summary>
        /// Returns the first location label's text as stored, unparsed.
        /// </summary>
        public static async Task<string> GetSettingLocationLabelAsync(HsmSystem system, HsUser user)
        {
            try
            {
                var result = await GetSettingAsync(LocationLabel1, system, user);

                return result.Value;
            }
            catch (Exception e)
            {
                HsLog.Log(LogTag, e.GetType().ToString());
                HsLog.Log(LogTag, e.Source);
                throw;
            }
        }

        /// <summary>
        /// Queries the account service at MyHsUrl rather than a home system, and returns the list
        /// of systems available to this user.
        /// </summary>
        public static async Task<SystemList> GetSystemsAsync(HsUser user)
        {
            try
            {
                var responseString =
                    await GetRequestWithAuthAsync(
                        new Uri(string.Format(UrlGetSystems, MyHsUrl, user.EncodedUsername, user.EncodedPassword)), user.AuthorizationString);

                var systems = JsonConvert.DeserializeObject<SystemList>(responseString);
                // An empty list is reported as bad credentials, not as "no systems".
                if (systems == null || systems.Systems.Count <= 0)
                {
                    throw new InvalidCredentialException("The specified user was not found or the password was incorrect");
                }

                // Only the first system's License is checked. Any license text containing
                // "Invalid" is treated as a failed login.
                if (systems.Systems[0].License.Contains("Invalid"))
                {
                    throw new InvalidCredentialException("The specified user was not found or the password was incorrect");
                }

                return systems;
            }
            catch (Exception e)
            {
                HsLog.Log(LogTag, e.GetType().ToString());
                HsLog.Log(LogTag, e.Source);
                throw;
            }
        }

        /// <summary>
        /// Fetches the server version and rejects servers older than RequiredHsVersion with
        /// VersionMismatchException. The offline marker is checked first, then null parsing, then
        /// the version comparison.
        /// </summary>
        public static async Task<JsonResponse> GetVersionAsync(HsmSystem system, HsUser user)
        {
            try
            {
                var responseString =
                    await GetRequestWithAuthAsync(
                        new Uri(string.Format(UrlGetVersion, system.Url, user.EncodedUsername, user.EncodedPassword, system.License)), user.AuthorizationString);

                // Checked on the raw text before deserializing, so an offline reply is never
                // parsed as JSON.
                if (responseString.Contains("Cannot connect to system, might be offline"))
                {
                    throw new SystemOfflineException("Cannot connect to system, might be offline");
                }

                var version = JsonConvert.DeserializeObject<JsonResponse>(responseString);

                // A null parse result is reported as missing credentials rather than as bad data.
                if (version == null)
                {
                    throw new InvalidCredentialException("Username and password is required for this system");
                }

                // An exact string match returns at once and skips the numeric comparison.
                if (version.Response == RequiredHsVersion)
                {
                    return version;
                }

                var currentVersionSplit = version.Response.Split('.');
                var requiredVersionSplit = RequiredHsVersion.Split('.');

                for (var i = 0; i < requiredVersionSplit.Length; i++)
                {
                    if ((int.Parse(requiredVersionSplit[i]) > int.Parse(currentVersionSplit[i])))
                    {
                        throw new VersionMismatchException(RequiredHsVersion, version.Response, system.License);
                    }
                    if (int.Parse(currentVersionSplit[i]) > int.Parse(requiredVersionSplit[i]))
                    {
                        break;
                    }
                }
                return version;
            }
            catch (Exception e)
            {
                HsLog.Log(LogTag, e.GetType().ToString());
                HsLog.Log(LogTag, e.Source);
                throw;
            }
        }

        /// <summary>
        /// Returns the parsed reply with no checks, so a null result or an error text in Response
        /// reaches the caller unchanged.
        /// </summary>
        public static async Task<JsonResponse> GetPluginVersionAsync(string plugin, HsmSystem system, HsUser user)
        {
            try
            {
                var responseString =
                    await GetRequestWithAuthAsync(
                        new Uri(string.Format(UrlGetPluginVersion, system.Url, plugin, user.EncodedUsername, user.EncodedPassword, system.License)), user.AuthorizationString);

                return JsonConvert.DeserializeObject<JsonResponse>(responseString);
            }
            catch (Exception e)
            {
                HsLog.Log(LogTag, e.GetType().ToString());
                HsLog.Log(LogTag, e.Source);
                throw;
            }
        }

        /// <summary>
        /// Returns the location data as parsed, with no emptiness check.
        /// </summary>
        public static async Task<BravoBexLocationData> GetLocationsAsync(HsmSystem system, HsUser user)
        {
            try
            {
                var responseString =
                    await GetRequestWithAuthAsync(
                        new Uri(string.Format(UrlGetLocations, system.Url, user.EncodedUsername, user.EncodedPassword, system.License)), user.AuthorizationString);

                return JsonConvert.DeserializeObject<BravoBexLocationData>(responseString);
            }
            catch (Exception e)
            {
                HsLog.Log(LogTag, e.GetType().ToString());
                HsLog.Log(LogTag, e.Source);
                throw;
            }
        }

        /// <summary>
        /// Returns the interface list as parsed, with no emptiness check.
        /// </summary>
        public static async Task<InterfaceList> GetZwaveInterfacesAsync(HsmSystem system, HsUser user)
        {
            try
            {
                var responseString =
                    await GetRequestWithAuthAsync(
                        new Uri(string.Format(UrlGetZwaveInterfaces, system.Url, user.EncodedUsername, user.EncodedPassword, system.License)), user.AuthorizationString);

                return JsonConvert.DeserializeObject<InterfaceList>(responseString);
            }
            catch (Exception e)
            {
                HsLog.Log(LogTag, e.GetType().ToString());
                HsLog.Log(LogTag, e.Source);
                throw;
            }
        }

        /// <summary>
        /// Fetches the control pairs for one device reference. A reply with no pairs, or any reply
        /// text containing "Error", becomes HsmException.
        /// </summary>
        public static async Task<BravoBexDeviceControl> GetDeviceControlAsync(string deviceRef, HsmSystem system, HsUser user)
        {
            try
            {
                var responseString =
                    await GetRequestWithAuthAsync(
                        new Uri(string.Format(UrlGetControl, system.Url, deviceRef, user.EncodedUsername,
                            user.EncodedPassword, system.License)), user.AuthorizationString);

                // This substring test runs on the raw text before parsing, so it matches the word
                // anywhere in the reply.
                if (responseString.Contains("Error"))
                {
                    throw new HsmException("No devices were found matching the given reference ID");
                }

                var data = JsonConvert.DeserializeObject<BravoBexDeviceControl>(responseString);
                // Covers both a null parse result and a missing or empty pair list with the same
                // exception.
                if ((data?.ControlPairs == null) || (data.ControlPairs?.Count <= 0))
                {
                    throw new HsmException("No devices were found matching the given reference ID");
                }
                return data;
            }
            catch (Exception e)
            {
                HsLog.Log(LogTag, e.GetType().ToString());
                HsLog.Log(LogTag, e.Source);
                throw;
            }
        }

        /// <summary>
        /// Passing the literal "all" as the reference requests controls for every device, and an
        /// empty device list is treated as a failure.
        /// </summary>
        public static async Task<ControlData> GetAllControlsAsync(HsmSystem system, HsUser user)
        {
            try
            {
                var responseString =
                    await
                        GetRequestWithAuthAsync(
                            new Uri(string.Format(UrlGetControl, system.Url, "all", user.EncodedUsername,
                            user.EncodedPassword, system.License)), user.AuthorizationString);

                var data = JsonConvert.DeserializeObject<ControlData>(responseString);
                if ((data?.Devices == null) || (data.Devices?.Count <= 0))
                {
                    throw new HsmException("No devices were found matching the given reference ID");
                }
                return data;
            }
            catch (Exception e)
            {
                HsLog.Log(LogTag, e.GetType().ToString());
                HsLog.Log(LogTag, e.Source);
                throw;
            }
        }

        /// <summary>
        /// Joins the references with commas, so ["12", "34"] is sent as ref=12,34. An empty
        /// sequence sends an empty ref, which normally leads to the no-devices HsmException.
        /// </summary>
        public static async Task<ControlData> GetDeviceControlsByRefsAsync(IEnumerable<string> deviceRefs, HsmSystem system, HsUser user)
        {
            try
            {
                var refsString = string.Join(",", deviceRefs);
                var responseString =
                    await GetRequestWithAuthAsync(
                        new Uri(string.Format(UrlGetControl, system.Url, refsString, user.EncodedUsername,
                                user.EncodedPassword, system.License)), user.AuthorizationString);

                var data = JsonConvert.DeserializeObject<ControlData>(responseString);
                if ((data?.Devices == null) || (data.Devices?.Count <= 0))
                {
                    throw new HsmException("No devices were found matching the given reference ID");
                }

                return data;
            }
            catch (HsmException)
            {
                throw;
            }
            catch (Exception e)
            {
                HsLog.Log(LogTag, "Error while getting device controls");
                HsLog.Log(e);
                throw;
            }
        }

        /// <summary>
        /// Controls a device by sending a value string and a numeric value. It returns the first
        /// device in the reply; InvalidCredentialException means access was refused and
        /// HsmException means no device came back.
        /// </summary>
        public static async Task<BravoBexDevice> ControlDeviceByIndexAsync(string deviceRef, string value, double controlValue, HsmSystem system, HsUser user)
        {
            try
            {
                // InvariantCulture keeps the decimal point in controlValue, so 2.5 becomes "2.5"
                // even under a culture that would write "2,5".
                var responseString =
                    await GetRequestWithAuthAsync(
                        new Uri(string.Format(CultureInfo.InvariantCulture, UrlControlByIndex, system.Url, deviceRef, value, controlValue, user.EncodedUsername,
                            user.EncodedPassword, system.License)), user.AuthorizationString);

                var data = JsonConvert.DeserializeObject<BravoBexDeviceList>(responseString);

                // A reply is treated as access-denied only when it contains both "Error" and
                // "access".
                if (responseString.Contains("Error") && responseString.Contains("access"))
                {
                    throw new InvalidCredentialException("The user does not have access to this device");
                }

                if (data?.Devices == null || data.Devices.Count < 1)
                {
                    throw new HsmException("Bad data returned. Error while controlling device " + deviceRef);
                }
                // Only the first device is returned, even if the reply lists more.
                return data.Devices[0];
            }
            catch (Exception e)
            {
                HsLog.Log(LogTag, e.GetType().ToString());
                HsLog.Log(LogTag, e.Source);
                throw;
            }

        }

        /// <summary>
        /// Same flow as control by index, but only a numeric value is sent. InvariantCulture again
        /// fixes the decimal separator.
        /// </summary>
        public static async Task<BravoBexDevice> ControlDeviceByValueAsync(string deviceRef, double value, HsmSystem system, HsUser user)
        {
            try
            {
                var responseString =
                    await GetRequestWithAuthAsync(
                        new Uri(string.Format(CultureInfo.InvariantCulture, UrlControlByValue, system.Url, deviceRef, value, user.EncodedUsername,
                            user.EncodedPassword, system.License)), user.AuthorizationString);

                var data = JsonConvert.DeserializeObject<BravoBexDeviceList>(responseString);

                if (responseString.Contains("Error") && responseString.Contains("access"))
                {
                    throw new InvalidCredentialException("The user does not have access to this device");
                }

                if (data?.Devices == null || data.Devices.Count < 1)
                {
                    throw new HsmException("Bad data returned. Error while controlling device " + deviceRef);
                }
                return data.Devices[0];
            }
            catch (Exception e)
            {
                HsLog.Log(LogTag, e.GetType().ToString());
                HsLog.Log(LogTag, e.Source);
                throw;
            }
        }

        /// <summary>
        /// Fetches the status of one device or a comma-separated list, filtered by the two location
        /// values. An empty or missing device list becomes HsmException.
        /// </summary>
        public static async Task<BravoBexDeviceList> GetDeviceStatusAsync(string deviceRef, string location1,
            string location2, HsmSystem system, HsUser user)
        {
            try
            {
                var responseString =
                    await GetRequestWithAuthAsync(
                        new Uri(string.Format(UrlGetStatus, system.Url, deviceRef, location1, location2,
                            user.EncodedUsername, user.EncodedPassword, system.License)), user.AuthorizationString);
                var data = JsonConvert.DeserializeObject<BravoBexDeviceList>(responseString);

                if ((data?.Devices == null) || (data.Devices?.Count <= 0))
                {
                    throw new HsmException("No devices were found matching the given reference ID");
                }
                return data;
            }
            catch (Exception e)
            {
                HsLog.Log(LogTag, e.GetType().ToString());
                HsLog.Log(LogTag, e.Source);
                throw;
            }
        }

        /// <summary>
        /// Asks for every device with no reference or location narrowing, by passing "all" in all
        /// three positions.
        /// </summary>
        public static async Task<BravoBexDeviceList> GetAllDevicesAsync(HsmSystem system, HsUser user)
        {
            try
            {
                return await GetDeviceStatusAsync("all", "all", "all", system, user);
            }
            catch (Exception e)
            {
                HsLog.Log(LogTag, e.GetType().ToString());
                HsLog.Log(LogTag, e.Source);
                throw;
            }
        }

        /// <summary>
        /// Joins the references with commas the same way as GetDeviceControlsByRefsAsync, with both
        /// locations set to "all".
        /// </summary>
        public static async Task<BravoBexDeviceList> GetDevicesByRefsAsync(IEnumerable<string> deviceRefs, HsmSystem system, HsUser user)
        {
            try
            {
                return await GetDeviceStatusAsync(string.Join(",", deviceRefs), "all", "all", system, user);
            }
            catch (Exception e)
            {
                HsLog.Log(e);
                throw;
            }
        }

        /// <summary>
        /// Sends sessionId as the device-change id and returns the references the server reports as
        /// changed. An empty list is returned as-is; only a missing list is an error.
        /// </summary>
        public static async Task<List<string>> GetDevicesChangedSinceAsync(string sessionId, HsmSystem system, HsUser user)
        {
            try
            {
                var responseString =
                    await
                        GetRequestWithAuthAsync(
                            new Uri(string.Format(UrlGetDevicesChanged, system.Url, sessionId, user.EncodedUsername,
                                user.EncodedPassword, system.License)), user.AuthorizationString);
                if (responseString == null)
                {
                    throw new ArgumentNullException();
                }
                HsLog.Log((object)responseString, responseString);
                var data = JsonConvert.DeserializeObject<DevicesChangedResponse>(responseString);

                // Refs being null means the reply was not the expected shape, which is treated as
                // a communication error.
                if (data?.Refs == null)
                {
                    throw new HsmException("Error while communicating with the system");
                }
                return data.Refs;
            }
            catch (Exception e)
            {
                // Logs the exception twice, the second time with the session id attached so a
                // failing poll can be traced.
                HsLog.Log(e);
                HsLog.Log(e, sessionId);
                throw;
            }
        }

        /// <summary>
        /// property and value are inserted into the query exactly as passed. The parsed reply is
        /// returned without inspecting its Response.
        /// </summary>
        public static async Task<JsonResponse> SetDevicePropertyAsync(string deviceRef, string property, string value,
            HsmSystem system, HsUser user)
        {
            try
            {
                var responseString =
                    await GetRequestWithAuthAsync(
                        new Uri(string.Format(UrlSetDeviceProperty, system.Url, deviceRef, property, value, user.EncodedUsername,
                            user.EncodedPassword, system.License)), user.AuthorizationString);

                return JsonConvert.DeserializeObject<JsonResponse>(responseString);
            }
            catch (Exception e)
            {
                HsLog.Log(LogTag, e.GetType().ToString());
                HsLog.Log(LogTag, e.Source);
                throw;
            }
        }

        /// <summary>
        /// Returns the event list as parsed, with no emptiness check.
        /// </summary>
        public static async Task<BravoBexEventList> GetAllEventsAsync(HsmSystem system, HsUser user)
        {
            try
            {
                var responseString =
                    await GetRequestWithAuthAsync(
                        new Uri(string.Format(UrlGetEvents, system.Url, user.EncodedUsername,
                            user.EncodedPassword, system.License)), user.AuthorizationString);

                return JsonConvert.DeserializeObject<BravoBexEventList>(responseString);
            }
            catch (Exception e)
            {
                HsLog.Log(LogTag, e.GetType().ToString());
                HsLog.Log(LogTag, e.Source);
                throw;
            }
        }

        /// <summary>
        /// Runs an event by its numeric id. The reply's Response text is the only success signal.
        /// </summary>
        public static async Task RunEventAsync(int eventId, HsmSystem system, HsUser user)
        {
            try
            {
                var responseString =
                    await GetRequestWithAuthAsync(
                        new Uri(string.Format(UrlRunEvent, system.Url, eventId, user.EncodedUsername,
                            user.EncodedPassword, system.License)), user.AuthorizationString);

                var data = JsonConvert.DeserializeObject<JsonResponse>(responseString);

                // Any Response containing "Error" is treated as failure.
                if (data.Response.Contains("Error"))
                {
                    throw new HsmException("Error while running event " + eventId);
                }
            }
            catch (Exception e)
            {
                HsLog.Log(LogTag, e.GetType().ToString());
                HsLog.Log(LogTag, e.Source);
                throw;
            }
        }

        /// <summary>
        /// Returns only the Cameras list from the parsed wrapper.
        /// </summary>
        public static async Task<List<HsCamera>> GetAllCameras(HsmSystem system, HsUser user)
        {
            try
            {
                var responseString =
                    await GetRequestWithAuthAsync(
                        new Uri(string.Format(UrlGetCameras, system.Url, user.EncodedUsername, user.EncodedPassword, system.License)), user.AuthorizationString);

                var data = JsonConvert.DeserializeObject<CameraList>(responseString);

                return data.Cameras;
            }
            catch (Exception e)
            {
                HsLog.Log(LogTag, e.GetType().ToString());
                HsLog.Log(LogTag, e.Source);
                throw;
            }
        }

        /// <summary>
        /// A reply whose parsed camera has no Name is treated as "not found", even if the request
        /// itself succeeded.
        /// </summary>
        public static async Task<HsCamera> GetCameraSnapShot(string cameraId, HsmSystem system, HsUser user)
        {
            try
            {
                var responseString =
                    await GetRequestWithAuthAsync(
                        new Uri(string.Format(UrlGetCameraSnapshot, system.Url, cameraId, user.EncodedUsername, user.EncodedPassword, system.License)), user.AuthorizationString);

                var data = JsonConvert.DeserializeObject<HsCamera>(responseString);
                if (data == null || string.IsNullOrEmpty(data.Name))
                {
                    throw new HsmException("No camera found with the given ID");
                }

                return data;
            }
            catch (Exception e)
            {
                HsLog.Log(LogTag, e.GetType().ToString());
                HsLog.Log(LogTag, e.Source);
                throw;
            }
        }

        /// <summary>
        /// The direction is sent as its enum member name. The reply body is discarded, so only
        /// transport errors or the permission page surface as exceptions.
        /// </summary>
        public static async Task PanCamera(string cameraId, EPanCameraDirection direction, HsmSystem system, HsUser user)
        {
            try
            {
                await GetRequestWithAuthAsync(
                        new Uri(string.Format(UrlPanCamera, system.Url, cameraId, direction.ToString(),
                            user.EncodedUsername, user.EncodedPassword, system.License)), user.AuthorizationString);
            }
            catch (Exception e)
            {
                HsLog.Log(LogTag, e.GetType().ToString());
                HsLog.Log(LogTag, e.Source);
                throw;
            }
        }

        /// <summary>
        /// The phrase is inserted into the query exactly as passed, and the parsed reply is
        /// returned for the caller to read.
        /// </summary>
        public static async Task<JsonResponse> VoiceCommand(string phrase, HsmSystem system, HsUser user)
        {
            try
            {
                var responseString =
                    await GetRequestWithAuthAsync(
                        new Uri(string.Format(UrlVoiceCommand, system.Url, phrase,
                            user.EncodedUsername, user.EncodedPassword, system.License)), user.AuthorizationString);

                return JsonConvert.DeserializeObject<JsonResponse>(responseString);
            }
            catch (Exception e)
            {
                HsLog.Log(LogTag, e.GetType().ToString());
                HsLog.Log(LogTag, e.Source);
                throw;
            }
        }

        /// <summary>
        /// Posts a JSON body, with the Authorization and licenseid values in headers rather than
        /// the query string. It uses the default HttpClient timeout and returns the body without
        /// the permission-page check, so callers test the text themselves.
        /// </summary>
        private static async Task<string> PostRequest(Uri uri, string jsonData, string auth, string license)
        {
            try
            {
                using (var client = new HttpClient())
                using (var requestMessage = new HttpRequestMessage(HttpMethod.Post, uri))
                {
                    requestMessage.Headers.Add("Authorization", auth);
                    requestMessage.Headers.Add(LicenseId, license);
                    // StringContent sets the Content-Type to application/json with UTF-8, matching
                    // the serialized request.
                    requestMessage.Content = new StringContent(jsonData, Encoding.UTF8, "application/json");
                    using (var response = await client.SendAsync(requestMessage))
                    {
                        return await response.Content.ReadAsStringAsync();
                    }
                }
            }
            catch (Exception e)
            {
                HsLog.Log(LogTag, e.GetType().ToString());
                HsLog.Log(LogTag, e.Source);
                throw;
            }
        }

        /// <summary>
        /// Serializes the batch request to JSON, posts it to the bare endpoint and returns the
        /// parsed reply without further checks.
        /// </summary>
        public static async Task<ImageBatchResponse> GetImagesBatch(ImageBatchRequest request, HsmSystem system, HsUser user)
        {
            try
            {
                var uri = new Uri(string.Format(UrlPostControl, system.Url));

                var jsonRequest = JsonConvert.SerializeObject(request);

                var responseString = await PostRequest(uri, jsonRequest, user.AuthorizationString, system.License);

                return JsonConvert.DeserializeObject<ImageBatchResponse>(responseString);
            }
            catch (Exception e)
            {
                HsLog.Log(LogTag, e.GetType().ToString());
                HsLog.Log(LogTag, e.Source);
                throw;
            }
        }

        /// <summary>
        /// POST version of control by value. Unlike the GET variants, it tests for access denial on
        /// the raw text before deserializing, then returns the first device in the reply.
        /// </summary>
        public static async Task<BravoBexDevice> ControlDeviceByValue(ControlByValue request, HsmSystem system, HsUser user)
        {
            try
            {
                var uri = new Uri(string.Format(UrlPostControl, system.Url));

                var jsonRequest = JsonConvert.SerializeObject(request);

                var responseString = await PostRequest(uri, jsonRequest, user.AuthorizationString, system.License);

                if (responseString.Contains("Error") && responseString.Contains("access"))
                {
                    throw new InvalidCredentialException("The user does not have access to this device");
                }

                var data = JsonConvert.DeserializeObject<BravoBexDeviceList>(responseString);

                if (data?.Devices == null || data.Devices.Count < 1)
                {
                    // The error message takes the device reference from the request object, since
                    // there is no separate reference parameter here.
                    throw new HsmException("Bad data returned. Error while controlling device " + request.DeviceRef);
                }

                return data.Devices[0];
            }
            catch (Exception e)
            {
                HsLog.Log(LogTag, e.GetType().ToString());
                HsLog.Log(LogTag, e.Source);
                throw;
            }
        }
    }
}
