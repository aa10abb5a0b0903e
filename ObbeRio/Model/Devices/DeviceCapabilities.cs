/*
 * Capability bits whose values match the EDeviceApi entries bit for bit.
 */
namespace ObbeRio.Model.Devices
{
    internal enum EDeviceCapabilities
    {
        CaIo = 0x00000004,
        CaSecurity = 0x00000008,
        CaThermostat = 0x00000010,
        CaMusic = 0x00000020,
        CaSourceSwitch = 0x00000040
    }
}
