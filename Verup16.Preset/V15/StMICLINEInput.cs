/*
 * One MIC/LINE input: input type and mixer floor bytes, two reserve bytes, then two inline
 * MIC/LINE settings.
 */
using System.Runtime.InteropServices;

namespace Verup16.Preset.V15
{
    /// <summary>
    /// MIC/LINE 音声
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct StMICLINEInput
    {
        public byte inputType;						// 1oyte  入力タイプ
        public byte mixFloor;							// 1oyte  入力タイプ（オートゲイン・コントロールによるミキサフロア）を設定します。

		/// <summary>
		/// The reserve bytes keep the header at four bytes before the settings array.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
		public byte[] reserve;							// 2Byte リザーブ

	    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public StMICLINESetting[] setting;
    };

}
