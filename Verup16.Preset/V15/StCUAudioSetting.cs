/*
 * CU audio settings laid out for marshaling: fixed arrays of MIC/LINE inputs, interpretation
 * returns, outputs and reserved output slots, plus aux and fbs blocks, then level and routing
 * bytes.
 */
using System.Runtime.InteropServices;

namespace Verup16.Preset.V15
{
    /// <summary>
    /// 音声設定（CU本体）
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct StCUAudioSetting
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public StMICLINEInput[] micLINEInput;
        public StAuxInput auxInput;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public StInput[] interpretationReturn;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public StOutput[] output;
        /// <summary>
        /// Four output-shaped reserve slots keep their space in the layout.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public StOutput[] reserve;
        public StFBSBase fbs;
        /// <summary>
        /// recLevel and playLevel take offsets 0 and 2 from here, then audioRouting, bypass and mix
        /// take offsets 4, 5 and 6.
        /// </summary>
        public ushort recLevel;                 // 2Bytes
        public ushort playLevel;                // 2Bytes
        public byte audioRouting;               // 1Byte
        public byte bypass;						// 1Byte
		public byte mix;						// 1Byte
        /// <summary>
        /// With the seven bytes above, these 97 reserve bytes make a 104-byte tail after fbs.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 97)]
        public byte[] reserve2;                 // 97Bytes リザーブ
    }
}
