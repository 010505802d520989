/*
 * The whole preset pattern marshaled as one sequential block. It holds a version word and reserve,
 * then the nested CU audio, recorder, SE, conference and DU settings. A fixed DU table, the int
 * and bank-name settings and trailing reserve follow.
 */
using System.Runtime.InteropServices;

namespace Verup16.Preset.V15
{
    /// <summary>
    ///  プリセットパターンデータ
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct PresetPattern
    {
        // バージョン
        public uint structVersion;          //★★★本構造体の変更時は値を＋１すること★★★
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] reserve2;             // 4Bytes  リザーブ

        public StCUAudioSetting cuAudioSetting;
        public StRecorderSetting recorderSetting;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public StSESetting[] seSetting;
        public StConferenceSetting conferenceSetting;
        public StDUCommon duSetting;
        public uint count;                                  //     4Bytes
        /// <summary>
        /// Always marshaled as 50 inline DU entries, whatever value count holds.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 50)]
        public StDU[] du;
        public StIntCommon intSetting;
        public StBankName bankName;
        /// <summary>
        /// The 592 trailing reserve bytes are part of the fixed layout size.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 592)]
        public byte[] reserve3;                             //   592Bytes  リザーブ
    }
}
