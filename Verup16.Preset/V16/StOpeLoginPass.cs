using System.Runtime.InteropServices;

namespace Verup16.Preset.V16
{
	// オペレーター認証情報
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct StOpeLoginPass
	{
		// オペレーターパス
		public StLoginPass loginPass;

		// オペレーターログインの操作制限
		public StOperatorAccess access;

		// ユーザー表記(31バイト)
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 31)]
		public byte[] name;

		// [予備]
		public byte reserve;
	}
}
