/*
 * Fixed 12-byte login record: one login byte, nine password bytes and two reserve bytes, laid out
 * in sequence with no padding.
 */
using System.Runtime.InteropServices;

namespace Verup16.Preset
{
    /// <summary>
    /// ログインパス
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct StLoginPass
    {
        public byte login;
        /// <summary>
        /// The password is marshaled inline as exactly nine bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
        public byte[] password;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] reserve;
    }
}
