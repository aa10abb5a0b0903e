/*
 * Device API codes, each a distinct single bit, with NoApi as zero.
 */
namespace ObbeRio.Model.Devices
{
    internal enum EDeviceApi
    {
        NoApi = 0x00000000,
        PlugIn = 0x00000004,
        Thermostat = 0x00000010,
        Media = 0x00000020,
        Security = 0x00000008,
        SourceSwitch = 0x000000040,
        Script = 0x00000080,
        Energy = 0x000000100
    }
}
