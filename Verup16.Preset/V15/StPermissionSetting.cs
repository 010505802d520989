using System.Runtime.InteropServices;

namespace Verup16.Preset.V15
{
	// 記録設定(65バイト)
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct StPermissionSetting
	{
		// 管理者パスワード(16バイト)
		public StLoginPass administratorLoginPass;

		// オペレータログインPass(16バイト)
		public StLoginPass operatorLoginPass;

		// オペレーターログインの操作制限(33バイト)
		public StOperatorAccess operatorAccess;
	}
}
