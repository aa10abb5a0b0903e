/*
 * Actions a device-list click can request, numbered from zero in declaration order.
 */
namespace ObbeRio.Model.EventArguments
{
    public enum EDeviceListClickActionType
    {
        Information,
        ShowControls,
        Refresh,
        DragDrop,
        Menu,
        NewWidget,
        Location1,
        Location2,
        AssociatedDevices,
        MusicControls,
        Notifications,
        Triggers
    }
}
