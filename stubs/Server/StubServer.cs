// Stand-in for the home controller's JSON API (<url>JSON?request=...) and the MyHS account and relay service, on loopback only.
// Answers the requests ObbeRio's BravoBexApi makes from the in-memory Home; the relay picks the system by licenseid.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ObbeRio.Server
{
    public sealed class StubServer : IDisposable
    {
        private const string PermissionDeniedPage = "<html><head><title>401 - Unauthorized</title></head><body><h1>401 - Unauthorized: Access is denied due to invalid credentials.</h1>"
            + "<p>You do not have permission to view this directory or page using the credentials that you supplied.</p></body></html>";
        private const string OfflineText = "Cannot connect to system, might be offline";
        private static readonly string[] PanDirections = { "upstart", "upstop", "downstart", "downstop", "leftstart", "leftstop", "rightstart", "rightstop" };

        private readonly HttpListener Listener = new HttpListener();
        private readonly object HomeLock = new object();

        public Home Home { get; }

        /// <summary>
        /// "http://127.0.0.1:PORT/"
        /// </summary>
        public string Url { get; }

        private StubServer(Home home, string url)
        {
            Home = home;
            Url = url;
            Listener.Prefixes.Add(url);
            // The MyHS URLs point at localhost, so that the relay differs from the direct-login URL
            Listener.Prefixes.Add(url.Replace("127.0.0.1", "localhost"));
            Listener.Start();
            Task.Run(ListenAsync);
        }

        /// <summary>
        /// Starts the server on 127.0.0.1 (port 0: a free port) with home.json and images/ from dataFolder (default: beside this assembly)
        /// </summary>
        public static StubServer Start(int port = 0, string dataFolder = null)
        {
            var home = new Home(dataFolder ?? Path.GetDirectoryName(typeof(StubServer).Assembly.Location));
            for (var attempt = 0; ; attempt++)
            {
                var chosenPort = port != 0 ? port : FreePort();
                try
                {
                    return new StubServer(home, "http://127.0.0.1:" + chosenPort + "/");
                }
                catch (HttpListenerException) when (port == 0 && attempt < 5)
                {
                    // The free port was taken in the meantime: try another
                }
            }
        }

        // Read access for tests, on the system a licence names (default: the online system the server is directly)
        public double GetDeviceValue(string deviceRef, string license = null) => WithSystem(license, system => (double)Home.FindDevice(system, deviceRef)["value"]);

        /// <summary>
        /// Sets a device as if it changed at home (a switch was pressed), without any client
        /// </summary>
        public void SetDeviceValue(string deviceRef, double value, string license = null) => WithSystem(license, system =>
        {
            Home.SetDevice(system, Home.FindDevice(system, deviceRef), value);
            return 0;
        });

        public List<string> RunEvents => WithSystem(null, system => Home.RunEvents.ToList());

        public List<string> CameraPans => WithSystem(null, system => Home.CameraPans.ToList());

        public void Dispose()
        {
            Listener.Close();
        }

        private T WithSystem<T>(string license, Func<JObject, T> use)
        {
            lock (HomeLock)
            {
                return use(Home.FindSystem(license));
            }
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private async Task ListenAsync()
        {
            while (Listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await Listener.GetContextAsync();
                }
                catch (Exception)
                {
                    // Listener closed
                    return;
                }
                _ = Task.Run(() => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            var status = 200;
            string body;
            try
            {
                var request = context.Request;
                var query = HttpUtility.ParseQueryString(request.Url.Query);
                var post = request.HttpMethod == "POST" ? JObject.Parse(new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd()) : null;
                if (!request.Url.AbsolutePath.Equals("/JSON", StringComparison.OrdinalIgnoreCase))
                {
                    status = 404;
                    body = "Not found";
                }
                else if (!IsAuthorized(request, query))
                {
                    status = 401;
                    context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"BravoBex\"");
                    body = PermissionDeniedPage;
                }
                else
                {
                    lock (HomeLock)
                    {
                        body = Answer(request, query, post, ref status);
                    }
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Error while answering " + context.Request.Url + ": " + e);
                status = 500;
                body = Response("Error, " + e.Message);
            }
            try
            {
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.ContentType = body.StartsWith("{") ? "application/json; charset=utf-8" : "text/html; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception e)
            {
                // The client went away
                Console.Error.WriteLine("Error while sending the answer to " + context.Request.Url + ": " + e.Message);
            }
        }

        /// <summary>
        /// The basic Authorization header and the user/pass of the query, whichever are sent, must name the account; one must be sent
        /// </summary>
        private bool IsAuthorized(HttpListenerRequest request, NameValueCollection query)
        {
            var expected = Home.Username + ":" + Home.Password;
            var header = request.Headers["Authorization"];
            var headerMatches = true;
            if (header != null)
            {
                try
                {
                    headerMatches = header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase)
                        && Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim())) == expected;
                }
                catch (FormatException)
                {
                    headerMatches = false;
                }
            }
            var hasQuery = query["user"] != null || query["pass"] != null;
            var queryMatches = !hasQuery || query["user"] + ":" + query["pass"] == expected;
            return (header != null || hasQuery) && headerMatches && queryMatches;
        }

        private string Answer(HttpListenerRequest request, NameValueCollection query, JObject post, ref int status)
        {
            var action = post != null ? (string)post["action"] : query["request"];
            if (action == "getsystems")
            {
                return Json(new JObject(new JProperty("response", "ok"), new JProperty("Systems",
                    new JArray(Home.Systems.Select(s => new JObject(
                        new JProperty("license", s["license"]),
                        new JProperty("friendly_name", s["friendly_name"]),
                        new JProperty("hslocalip", (bool)s["online"] ? Url.Substring("http://".Length).TrimEnd('/') : ""),
                        new JProperty("hswanip", (string)s["wan_ip"] ?? ""),
                        new JProperty("detected_wan_ip", request.RemoteEndPoint.Address.ToString())))))));
            }

            var license = post != null ? request.Headers["licenseid"] : query["licenseid"];
            var system = Home.FindSystem(license);
            if (system == null || !(bool)system["online"])
            {
                // The relay has no connection to that system
                status = 503;
                return OfflineText;
            }

            var deviceRef = post != null ? (string)post["deviceref"] : query["ref"];
            var device = deviceRef != null ? Home.FindDevice(system, deviceRef) : null;
            switch (action)
            {
                case "hsversion":
                    return Response((string)system["version"]);
                case "getsetting":
                    var setting = query["setting"] == "licenseid" ? system["license"] : system["settings"][query["setting"] ?? ""];
                    return setting == null ? Response("Error, no setting " + query["setting"]) : Json(new JObject(new JProperty("value", setting)));
                case "pluginversion":
                    var plugin = system["plugins"]?[query["plugin"] ?? ""];
                    return Response(plugin == null ? "Error, plugin " + query["plugin"] + " is not installed" : (string)plugin["version"]);
                case "pluginfunction":
                    return query["plugin"] == "Z-Wave" && query["function"] == "ZwaveFunction" && query["p1"] == "interfaces"
                        ? Json(List("Z-Wave Interfaces", "List", system["plugins"]?["Z-Wave"]?["interfaces"] ?? new JArray()))
                        : Response("Error, unknown plugin function");
                case "getlocations":
                    var locations = List("Locations", "Location1", new JArray(Home.Devices(system).Select(d => (string)d["location"]).Distinct().OrderBy(l => l)));
                    locations["Location2"] = new JArray(Home.Devices(system).Select(d => (string)d["location2"]).Distinct().OrderBy(l => l));
                    return Json(locations);
                case "getstatus":
                    return Json(List("Devices", "Devices", new JArray(SelectDevices(system, query["ref"])
                        .Where(d => IsInLocation(query["location1"], d["location"]) && IsInLocation(query["location2"], d["location2"]))
                        .Select(Home.DeviceStatus))));
                case "getcontrol":
                    return GetControl(system, query["ref"] ?? "");
                case "getdeviceschanged":
                    return Json(new JObject(new JProperty("refs", new JArray(Home.DevicesChangedSince(system, query["devicechangeid"] ?? "")))));
                case "controldevicebyvalue":
                case "controldevicebyindex":
                    return ControlDevice(system, device, post != null ? (double)post["value"] : ParseNumber(query["value"]), query["String"]);
                case "setdeviceproperty":
                    var property = query["property"];
                    if (device == null || !new[] { "name", "location", "location2" }.Contains(property))
                    {
                        return Response("Error, cannot set " + property + " of device " + deviceRef);
                    }
                    Home.SetDeviceProperty(system, device, property, query["value"] ?? "");
                    return Response("ok");
                case "getevents":
                    return Json(List("Events", "Events", new JArray(system["events"].Select(EventWithoutActions))));
                case "runevent":
                    var homeEvent = system["events"].FirstOrDefault(e => (string)e["id"] == query["id"]);
                    if (homeEvent == null)
                    {
                        return Response("Error, no event " + query["id"]);
                    }
                    Home.RunEvent(system, (JObject)homeEvent);
                    return Response("ok");
                case "getcameras":
                    return Json(List("Cameras", "Cameras", new JArray(system["cameras"].Select(Camera))));
                case "getcamerasnapshot":
                    var camera = FindCamera(system, query["camid"]);
                    return camera == null ? Response("Error, no camera " + query["camid"]) : Json(Camera(camera));
                case "pancamera":
                    var pannedCamera = FindCamera(system, query["camid"]);
                    if (pannedCamera == null || !(bool)pannedCamera["SupportsPanTilt"] || !PanDirections.Contains(query["direction"]))
                    {
                        return Response("Error, camera " + query["camid"] + " cannot pan " + query["direction"]);
                    }
                    Home.CameraPans.Add(system["license"] + ":" + query["camid"] + ":" + query["direction"]);
                    return Response("ok");
                case "getimage":
                    var image = Home.ReadImage(query["path"]);
                    return Json(new JObject(new JProperty("Response", image == null ? "Error, no image " + query["path"] : "ok"),
                        new JProperty("FileBase64", image == null ? "" : Convert.ToBase64String(image))));
                case "getimages":
                    var paths = ((string)post["statusimages"] ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Distinct();
                    return Json(List("Images", "Images", new JArray(paths.Select(p => new { Path = p, Bytes = Home.ReadImage(p) }).Where(i => i.Bytes != null)
                        .Select(i => new JObject(new JProperty("path", i.Path), new JProperty("base64Image", Convert.ToBase64String(i.Bytes)))))));
                case "voicecommand":
                    return Response(VoiceCommand(system, query["phrase"] ?? ""));
                default:
                    return Response("Error, unknown request " + action);
            }
        }

        private string GetControl(JObject system, string refs)
        {
            var devices = SelectDevices(system, refs).Where(d => Home.ControlPairs(d).Any()).ToList();
            var answer = List("Devices", "Devices", new JArray(devices.Select(d =>
                new JObject(new JProperty("ref", d["ref"]), new JProperty("control_pairs", Home.DeviceControlPairs(d))))));
            if (refs != "all" && !refs.Contains(","))
            {
                // One ref: the device's control pairs at the top level too
                if (devices.Count == 0)
                {
                    return Response("Error, device " + refs + " has no controls");
                }
                answer["ref"] = devices[0]["ref"];
                answer["control_pairs"] = Home.DeviceControlPairs(devices[0]);
            }
            return Json(answer);
        }

        private string ControlDevice(JObject system, JObject device, double value, string text)
        {
            if (device == null)
            {
                return Response("Error, no such device");
            }
            var pair = Home.ControlPairs(device).FirstOrDefault(p => text != null && ((string)p["control_type"] == "ColorPicker" || (string)p["control_type"] == "TextBoxString"));
            if ((string)pair?["control_type"] == "ColorPicker")
            {
                // The colour picker sends the colour as hex text: it becomes the value
                if (!int.TryParse(text.TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var colour))
                {
                    return Response("Error, " + text + " is not a colour");
                }
                value = colour;
            }
            if (double.IsNaN(value) || !Home.AcceptsValue(device, value))
            {
                return Response("Error, device " + device["ref"] + " has no control for " + value.ToString(CultureInfo.InvariantCulture));
            }
            Home.SetDevice(system, device, value, (string)pair?["control_type"] == "TextBoxString" ? text : null);
            return Json(List("Devices", "Devices", new JArray(Home.DeviceStatus(device))));
        }

        /// <summary>
        /// An enabled event voice command runs the event; "[turn] &lt;control label&gt; [the] &lt;device name&gt;" controls the device
        /// </summary>
        private string VoiceCommand(JObject system, string phrase)
        {
            var spoken = phrase.Trim().ToLowerInvariant();
            var homeEvent = system["events"].FirstOrDefault(e => (bool)e["voice_command_enabled"] && ((string)e["voice_command"]).ToLowerInvariant() == spoken);
            if (homeEvent != null)
            {
                Home.RunEvent(system, (JObject)homeEvent);
                return "Running " + homeEvent["Name"];
            }
            var words = spoken.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var device = Home.Devices(system).Where(d => spoken.Contains(((string)d["name"]).ToLowerInvariant())).OrderByDescending(d => ((string)d["name"]).Length).FirstOrDefault();
            var pair = device == null ? null : Home.ControlPairs(device)
                .Where(p => p["range"] == null && !new[] { "ColorPicker", "TextBoxNumber", "TextBoxString" }.Contains((string)p["control_type"]))
                .FirstOrDefault(p => ((string)p["label"]).ToLowerInvariant().Split(' ').All(words.Contains));
            if (pair == null)
            {
                return "Sorry, I did not understand \"" + phrase + "\"";
            }
            Home.SetDevice(system, device, (double)pair["control_value"]);
            return device["name"] + " is " + device["status"];
        }

        private static IEnumerable<JObject> SelectDevices(JObject system, string refs)
        {
            if (refs == "all")
            {
                return Home.Devices(system);
            }
            var wanted = (refs ?? "").Split(',').Select(r => r.Trim()).ToList();
            return Home.Devices(system).Where(d => wanted.Contains((string)d["ref"]));
        }

        private static bool IsInLocation(string filter, JToken location) => string.IsNullOrEmpty(filter) || filter == "all" || filter == (string)location;

        private static JObject FindCamera(JObject system, string cameraId) => (JObject)system["cameras"].FirstOrDefault(c => (string)c["ID"] == cameraId);

        private JObject Camera(JToken camera)
        {
            var snapshot = Home.ReadImage((string)camera["snapshot"]);
            return new JObject(new JProperty("Name", camera["Name"]), new JProperty("ID", camera["ID"]),
                new JProperty("SnapShot", snapshot == null ? "" : Convert.ToBase64String(snapshot)), new JProperty("SupportsPanTilt", camera["SupportsPanTilt"]));
        }

        private static JObject EventWithoutActions(JToken homeEvent)
        {
            var copy = (JObject)homeEvent.DeepClone();
            copy.Remove("actions");
            return copy;
        }

        private static JObject List(string name, string listName, JToken list) =>
            new JObject(new JProperty("Name", "BravoBex " + name), new JProperty("Version", "1.0"), new JProperty(listName, list));

        private static string Response(string text) => Json(new JObject(new JProperty("response", text)));

        private static string Json(JObject answer) => answer.ToString(Formatting.None);

        private static double ParseNumber(string text)
        {
            // The system reads numbers in the invariant form ("21.5")
            return double.TryParse((text ?? "").Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var number) ? number : double.NaN;
        }
    }
}
