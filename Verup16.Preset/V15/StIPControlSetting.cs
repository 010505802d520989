/*
 * IP control settings in a 24-byte sequential block: a port number, two notification flags,
 * reserve bytes, a 16-byte notification address and its port number.
 */
using System.Runtime.InteropServices;

namespace Verup16.Preset.V15
{
    /// <summary>
    /// IP制御設定
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct StIPControlSetting
    {
        /// <summary>
        /// Byte offsets are: port 0, the flags 2 and 3, reserve 4 to 5, address 6 to 21,
        /// notification port 22.
        /// </summary>
        public ushort portNumber;                       // 2Bytes
        public byte notification;                       // 1Byte
        public byte audioLevelNotification;             // 1bytes
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] reserve;                          // 2Byte
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] notificationAddress;              // 16Byte
        public ushort notificationPortNumber;           // 2Byte
    }
};
