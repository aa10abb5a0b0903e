/*
 * Device control action kinds; without explicit values they number 0 through 3.
 */
namespace ObbeRio.Model.EventArguments
{
    public enum EControlDeviceAction
    {
        Control,
        Dialog,
        Error,
        Color
    }
}
