using System.Runtime.InteropServices;

namespace Verup16.Preset.V16
{
	// CU-7000DisplayのLED制御構造体 設定版(4バイト)
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct StCUDisplayLed
	{
		// LED点灯フラグ
		// 0xff = 点灯
		// 0x00 = 消灯
		public byte flag;

		/// <summary>
		/// Pads the one-byte flag so the record stays four bytes.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
		public byte[] reserve1;
	}
}
