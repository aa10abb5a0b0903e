/*
 * Saved widget layout: widgets grouped by kind into three lists, plus the dashboards. The
 * mixed-list constructor sorts each widget into its list by runtime type and skips any other kind,
 * such as a plain Widget.
 */
using ObbeRio.Model.Widgets;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ObbeRio.Model
{
    [JsonObject]
    public class WidgetFile
    {
        /// <summary>
        /// Device widgets are stored under the JSON key Widgets, not DeviceWidgets, so renaming
        /// this key changes the file format.
        /// </summary>
        [JsonProperty("Widgets")]
        public List<DeviceWidget> DeviceWidgets { get; set; }
        public List<EventWidget> EventWidgets { get; set; }
        public List<CameraWidget> CameraWidgets { get; set; }

        public List<Dashboard> Dashboards { get; set; }

        [JsonConstructor]
        public WidgetFile() { }

        public WidgetFile(List<Widget> widgets, List<Dashboard> dashboards)
        {
            DeviceWidgets = new List<DeviceWidget>();
            EventWidgets = new List<EventWidget>();
            CameraWidgets = new List<CameraWidget>();

            foreach (Widget widget in widgets)
            {
                // Subtype tests run in order; the three subtypes are siblings, so order matters
                // only for a class derived from one of them.
                if (widget is DeviceWidget deviceWidget)
                {
                    DeviceWidgets.Add(deviceWidget);
                }
                else if (widget is EventWidget eventWidget)
                {
                    EventWidgets.Add(eventWidget);
                }
                else if (widget is CameraWidget cameraWidget)
                {
                    CameraWidgets.Add(cameraWidget);
                }
            }
            
            Dashboards = dashboards;
        }

        public WidgetFile(List<DeviceWidget> deviceWidgets, List<EventWidget> eventWidgets, List<CameraWidget> cameraWidgets, List<Dashboard> dashboards)
        {
            DeviceWidgets = deviceWidgets;
            EventWidgets = eventWidgets;
            CameraWidgets = cameraWidgets;
            Dashboards = dashboards;
        }
    }
}
