using System.Runtime.InteropServices;

namespace Verup16.Preset
{
    /// <summary>
    /// AUX音声 調整卓のみ
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct StAuxInput
    {
        /// <summary>
        /// level, flag and reserve take 4 bytes, so eqRemote starts at offset 4.
        /// </summary>
        public ushort level;			// [Int/M. Out]	2Byte
        public byte flag;				// [Int/M. Out]	1Byte
        public byte reserve;			// [Int/M. Out]	1Byte
        public StEqLib eqRemote;        // [Int/M. Out]	REMOTE のイコライザに関する情報
    }
}
