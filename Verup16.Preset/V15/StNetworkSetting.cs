/*
 * Network settings marshaled in order: IP settings, a discovery flag, IP control, NTP, time zone
 * and daylight-saving data, with reserve bytes after the single-byte fields.
 */
using System.Runtime.InteropServices;

namespace Verup16.Preset.V15
{
    /// <summary>
    /// ネットワーク設定
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct StNetworkSetting
    {
        public StIPSetting ipSetting;
        public byte allowDiscovery;                 // 1Byte
        /// <summary>
        /// Three reserve bytes pad allowDiscovery to four bytes before the 24-byte IP control
        /// block.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] reserve1;                     // 3Bytes
        public StIPControlSetting ipControlSetting; // 24Bytes
        public StNTPSetting ntpSetting;
        public byte timeZone;                       // 1byte
        /// <summary>
        /// These reserve bytes likewise pad timeZone to four bytes before daylightSavingTime.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] reserve2;                     // 3bytes
        public StDaylightSaving daylightSavingTime;
    };
}
