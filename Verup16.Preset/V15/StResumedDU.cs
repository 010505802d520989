/*
 * Pairs a DU serial number with its StDU data in a sequential, 4-byte-packed marshalling layout.
 */
using System;
using System.Runtime.InteropServices;

namespace Verup16.Preset.V15
{
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct StResumedDU
	{
		/// <summary>
		/// DU識別番号
		/// 
		/// <para>範囲 0000-9999</para>
		/// </summary>
		public UInt32 serialNumber;

		public StDU du;
	}
}
