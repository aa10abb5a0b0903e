/*
 * Widget type and edit-mode enums, plus EMisc, a uint-backed set of device flag bits written in
 * decimal, matching EDeviceMisc's hex values with IS_LIGHT (8192) added.
 */
namespace ObbeRio.Model
{
    public enum EWidgetType
    {
        /// <summary>
        /// Zero, so unassigned widget types read as Undefined.
        /// </summary>
        Undefined = 0,
        Device = 1,
        Event = 2,
        Camera = 3,
        Thermostat = 4
    }

    public enum EWidgetMode
    {
        Create = 0,
        Edit = 1
    }

    public enum EMisc : uint
    {
        NO_LOG = 8,
        STATUS_ONLY = 16,
        HIDDEN = 32,
        INCLUDE_POWERFAIL = 128,
        SHOW_VALUES = 256,
        AUTO_VOICE_COMMAND = 512,
        VOICE_COMMAND_CONFIRM = 1024,
        MYHS_DEVICE_CHANGE_NOTIFY = 2048,
        SET_DOES_NOT_CHANGE_LAST_CHANGE = 4096,
        IS_LIGHT = 8192,
        NO_STATUS_TRIGGER = 131072,
        NO_GRAPHICS_DISPLAY = 262144,
        NO_STATUS_DISPLAY = 524288,
        CONTROL_POPUP = 1048576,
        HIDE_IN_MOBILE = 2097152
    }
}
