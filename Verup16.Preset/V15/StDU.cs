/*
 * One entry of the preset's DU table: topology, a 31-byte name, single-byte options, mic and rear
 * LED settings, and reserve bytes.
 */
using System.Runtime.InteropServices;

namespace Verup16.Preset.V15
{
    /// <summary>
    ///  DU
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct StDU
    {
        public StTopology topology;
        /// <summary>
        /// The 31 name bytes plus the reserve byte below fill 32 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 31)]
        public byte[] name;                             // 31Bytes

        // 1oyte リザーブ
        public byte reserve; 
        
        public byte priority;                           // 1Byte
        public byte audioGroupAssign;					// 1oyte 
		public byte micOnTriggerMode;					// 1oyte
		public byte speakerSetting;						// 1oyte
		public StMicSetting micSetting;
        public StRearLEDSetting rearLEDSetting;
        public byte interpretationPattern;				// 1oyte
		public byte unitType;                           // 1oyte ユニット種類（通訳用B／通訳用 C）
		/// <summary>
		/// These six reserve bytes follow interpretationPattern and unitType, giving an eight-byte
		/// tail.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
		public byte[] reserve1;							//  6Byte リザーブ
    };
}
