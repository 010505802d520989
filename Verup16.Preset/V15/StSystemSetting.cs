/*
 * Lays out the preset's system settings as a sequential, 4-byte-packed struct so marshalling puts
 * every field at a fixed offset; fixed-size byte arrays hold the machine name and reserved space.
 */
using System.Runtime.InteropServices;

namespace Verup16.Preset.V15
{
	// プリセットデータ内システム設定情報を表す構造体
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct StSystemSetting
	{
		// マシン名(31バイト)
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 31)]
		public byte[] machineName;

		// [予備]
		public byte reserve;

		// 記録設定(65バイト)
		public StPermissionSetting permissionSetting;

		// ネットワーク設定情報(18バイト)
		public StNetworkSetting networkSetting;

		// SOSデータ設定
		public StSOSSetting sosSetting;

		public byte linkPortSetting;

		// 通信ログ設定
		public byte logging;

		// [予備]
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
		public byte[] reserve2;

		// [予備] 必要になる時があったら設定
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
		public byte[] reserve4;

		/// <summary>
		/// Sits after the reserved blocks, so its offset depends on each preceding field's size.
		/// </summary>
		public StCULinkSetting cuLinkSetting;

		/// <summary>
		/// Trailing 68 reserved bytes keep the struct's total size fixed.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 68)]
		public byte[] reserve3;
	}
}
