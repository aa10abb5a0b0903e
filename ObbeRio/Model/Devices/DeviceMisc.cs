/*
 * Miscellaneous device flags, each a distinct power of two so they combine with bitwise OR; the
 * values equal EMisc's decimal ones, which add IS_LIGHT at 0x2000.
 */
namespace ObbeRio.Model.Devices
{
    internal enum EDeviceMisc
    {
        NoLog = 0x00000008,
        StatusOnly = 0x00000010,
        Hidden = 0x00000020,
        IncludePowerfail = 0x00000080,
        ShowValues = 0x00000100,
        AutoVoiceCommand = 0x00000200,
        VoiceCommandConfirm = 0x00000400,
        MyhsDeviceChangeNotify = 0x00000800,
        SetDoesNotChangeLastChange = 0x00001000,
        NoStatusTrigger = 0x00020000,
        NoGraphicsDisplay = 0x00040000,
        NoStatusDisplay = 0x00080000,
        ControlPopup = 0x00100000,
        HideInMobile = 0x00200000,
        /// <summary>
        /// The unused entries fill bits 0x00400000 to 0x40000000; this enum is int-backed, so
        /// 0x80000000 isn't listed.
        /// </summary>
        MiscUnused09 = 0x00400000,
        MiscUnused10 = 0x00800000,
        MiscUnused11 = 0x01000000,
        MiscUnused12 = 0x02000000,
        MiscUnused13 = 0x04000000,
        MiscUnused14 = 0x08000000,
        MiscUnused15 = 0x10000000,
        MiscUnused16 = 0x20000000,
        MiscUnused17 = 0x40000000
    }
}
