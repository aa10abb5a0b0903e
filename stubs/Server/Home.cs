// Stand-in for the home controller ("the system") and the MyHS account service: the in-memory home loaded from home.json
// (the account, its systems, their devices, events and cameras) and what a controller does to it when devices are controlled.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ObbeRio.Server
{
    public sealed class Home
    {
        private const int ThermostatApi = 16;

        private readonly JObject Data;
        private readonly string ImagesFolder;
        private long ChangeCounter;
        // "license/ref" -> ChangeCounter at the device's last change; "license/session id" -> ChangeCounter at the session's last call
        private readonly Dictionary<string, long> DeviceChanges = new Dictionary<string, long>();
        private readonly Dictionary<string, long> Sessions = new Dictionary<string, long>();

        public string DataFolder { get; }
        public string Username => (string)Data["account"]["username"];
        public string Password => (string)Data["account"]["password"];
        public IEnumerable<JObject> Systems => Data["systems"].Cast<JObject>();

        /// <summary>
        /// "license:event id" of each event run, in order
        /// </summary>
        public List<string> RunEvents { get; } = new List<string>();

        /// <summary>
        /// "license:camera id:direction" of each pan request, in order
        /// </summary>
        public List<string> CameraPans { get; } = new List<string>();

        public Home(string dataFolder)
        {
            DataFolder = Path.GetFullPath(dataFolder);
            ImagesFolder = Path.Combine(DataFolder, "images") + Path.DirectorySeparatorChar;
            Data = JObject.Parse(File.ReadAllText(Path.Combine(DataFolder, "home.json")));
            var now = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
            foreach (var system in Systems)
            {
                foreach (var device in Devices(system))
                {
                    device["last_change"] = now;
                    ApplyValue(device, (double)device["value"], (string)device["text"]);
                }
                foreach (var device in Devices(system).Where(d => (string)d["relationship"] == "ParentRoot"))
                {
                    UpdateThermostat(system, device);
                }
            }
        }

        /// <summary>
        /// The system a request is for: by licence on the relay; without one, the system this controller is (the first online one)
        /// </summary>
        public JObject FindSystem(string license)
        {
            return string.IsNullOrEmpty(license)
                ? Systems.First(s => (bool)s["online"])
                : Systems.FirstOrDefault(s => (string)s["license"] == license);
        }

        public static IEnumerable<JObject> Devices(JObject system) => (system["devices"] ?? new JArray()).Cast<JObject>();

        public static JObject FindDevice(JObject system, string deviceRef) => Devices(system).FirstOrDefault(d => (string)d["ref"] == deviceRef);

        public static IEnumerable<JObject> ControlPairs(JObject device) => (device["control_pairs"] ?? new JArray()).Cast<JObject>();

        /// <summary>
        /// The device as getstatus reports it
        /// </summary>
        public static JObject DeviceStatus(JObject device)
        {
            var status = (JObject)device.DeepClone();
            status.Remove("status_pairs");
            status.Remove("control_pairs");
            status.Remove("text");
            return status;
        }

        /// <summary>
        /// The device's control pairs as getcontrol reports them
        /// </summary>
        public static JArray DeviceControlPairs(JObject device)
        {
            var pairs = new JArray();
            foreach (var pair in ControlPairs(device))
            {
                var copy = (JObject)pair.DeepClone();
                copy.AddFirst(new JProperty("ref", device["ref"]));
                pairs.Add(copy);
            }
            return pairs;
        }

        /// <summary>
        /// Whether one of the device's control pairs lets a user set this value
        /// </summary>
        public static bool AcceptsValue(JObject device, double value)
        {
            return ControlPairs(device).Any(pair =>
            {
                switch ((string)pair["control_type"])
                {
                    case "ValuesRange":
                    case "ValuesRangeSlider":
                        return value >= (double)pair["range"]["range_start"] && value <= (double)pair["range"]["range_end"];
                    case "TextBoxNumber":
                    case "TextBoxString":
                    case "ColorPicker":
                        return true;
                    default:
                        return (double)pair["control_value"] == value;
                }
            });
        }

        /// <summary>
        /// Sets a device to a value (and a text for text controls) as the controller does: its status and status image follow
        /// its status pairs, the change is recorded for getdeviceschanged and a thermostat updates its operating state
        /// </summary>
        public void SetDevice(JObject system, JObject device, double value, string text = null)
        {
            var before = (string)device["value"] + "|" + (string)device["status"];
            ApplyValue(device, value, text);
            if (before != (string)device["value"] + "|" + (string)device["status"])
            {
                device["last_change"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
                DeviceChanges[system["license"] + "/" + device["ref"]] = ++ChangeCounter;
                if ((string)device["relationship"] == "Child")
                {
                    UpdateThermostat(system, FindDevice(system, (string)device["associated_devices"].FirstOrDefault()));
                }
            }
        }

        public void SetDeviceProperty(JObject system, JObject device, string property, string value)
        {
            device[property] = value;
            DeviceChanges[system["license"] + "/" + device["ref"]] = ++ChangeCounter;
        }

        /// <summary>
        /// Refs changed since the previous call with this session id; a new session id starts from now
        /// </summary>
        public List<string> DevicesChangedSince(JObject system, string sessionId)
        {
            var prefix = system["license"] + "/";
            var changed = new List<string>();
            if (Sessions.TryGetValue(prefix + sessionId, out var lastCall))
            {
                changed = DeviceChanges.Where(c => c.Key.StartsWith(prefix) && c.Value > lastCall).Select(c => c.Key.Substring(prefix.Length)).ToList();
            }
            Sessions[prefix + sessionId] = ChangeCounter;
            return changed;
        }

        public void RunEvent(JObject system, JObject homeEvent)
        {
            RunEvents.Add(system["license"] + ":" + homeEvent["id"]);
            foreach (var action in homeEvent["actions"] ?? new JArray())
            {
                var device = FindDevice(system, (string)action["ref"]);
                if (device != null)
                {
                    SetDevice(system, device, (double)action["value"]);
                }
            }
        }

        /// <summary>
        /// The bytes of a file under images/, or null
        /// </summary>
        public byte[] ReadImage(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            var fullPath = Path.GetFullPath(Path.Combine(DataFolder, path.TrimStart('/', '\\')));
            return fullPath.StartsWith(ImagesFolder) && File.Exists(fullPath) ? File.ReadAllBytes(fullPath) : null;
        }

        private static void ApplyValue(JObject device, double value, string text)
        {
            var pair = (device["status_pairs"] ?? new JArray()).FirstOrDefault(p => p["value"] != null
                ? (double)p["value"] == value
                : value >= (double)p["from"] && value <= (double)p["to"]);
            string status;
            if (text != null)
            {
                status = text;
                device["text"] = text;
            }
            else if (pair == null)
            {
                status = value.ToString(CultureInfo.InvariantCulture);
            }
            else if (pair["value"] != null)
            {
                status = (string)pair["status"];
            }
            else
            {
                var number = (bool?)pair["hex"] == true
                    ? ((int)value).ToString("X6")
                    : value.ToString("F" + ((int?)pair["decimals"] ?? 0), CultureInfo.InvariantCulture);
                status = pair["prefix"] + number + pair["suffix"];
            }
            device["value"] = value;
            device["status"] = status;
            device["status_image"] = (string)pair?["image"] ?? "";
        }

        /// <summary>
        /// A thermostat heats when its mode is Heat or Auto and the temperature is below the heat setpoint, cools when
        /// its mode is Cool or Auto and the temperature is above the cool setpoint; the fan runs then, or when set On
        /// </summary>
        private void UpdateThermostat(JObject system, JObject root)
        {
            if (root == null || (int)root["device_type"]["device_api"] != ThermostatApi)
            {
                return;
            }
            var children = root["associated_devices"].Select(r => FindDevice(system, (string)r)).Where(d => d != null).ToList();
            JObject Child(int type, int subType) => children.FirstOrDefault(d => (int)d["device_type"]["device_type"] == type
                && (subType < 0 || (int)d["device_type"]["device_sub_type"] == subType));
            double Value(JObject device) => (double)device["value"];
            JObject temperature = Child(2, -1), heat = Child(6, 1), cool = Child(6, 2), mode = Child(3, -1);
            JObject fanMode = Child(4, -1), operatingState = Child(1, -1), fanStatus = Child(5, -1);
            if (new[] { temperature, heat, cool, mode, fanMode, operatingState, fanStatus }.Contains(null))
            {
                return;
            }
            // Modes: 0 Off, 1 Heat, 2 Cool, 3 Auto. Operating states: 0 Idle, 1 Heating, 2 Cooling
            var modeValue = Value(mode);
            var operating = (modeValue == 1 || modeValue == 3) && Value(temperature) < Value(heat) ? 1
                : (modeValue == 2 || modeValue == 3) && Value(temperature) > Value(cool) ? 2 : 0;
            SetDevice(system, operatingState, operating);
            SetDevice(system, fanStatus, Value(fanMode) == 1 || operating != 0 ? 1 : 0);
        }
    }
}
