/*
 * Four-byte operator access block: one permission flag byte followed by three reserve bytes,
 * marshaled in sequence with no padding.
 */
using System.Runtime.InteropServices;

namespace Verup16.Preset
{
    /// <summary>
    /// オペレーター アクセス（調整卓専用）
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct StOperatorAccess
    {
        public byte flag;               // オペレーター アクセス許可フラグ。
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] reserve;          // リザーブ

    }
}
