/*
 * Dashboard widget showing an HsCamera. The sizing constructors set the Camera type and copy the
 * camera's name, so the camera must not be null, while the copy constructor takes Type and Name
 * from the source through the base.
 */
using ObbeRio.Model.Cameras;
using Newtonsoft.Json;

namespace ObbeRio.Model.Widgets
{
    [JsonObject]
    public class CameraWidget : Widget
    {
        public HsCamera Camera { get; set; }

        public CameraWidget(int columnSpan, int rowSpan, HsCamera camera) : base(columnSpan, rowSpan)
        {
            Type = EWidgetType.Camera;
            Camera = camera;
            Name = Camera.Name;
        }

        public CameraWidget(int column, int row, int rowSpan, int columnSpan, HsCamera camera) : base(column, row, rowSpan, columnSpan)
        {
            Type = EWidgetType.Camera;
            Camera = camera;
            Name = Camera.Name;
        }

        public CameraWidget(CameraWidget widget) : base(widget)
        {
            Camera = widget.Camera;
        }

        [JsonConstructor]
        public CameraWidget() { }
    }
}
