using System.Runtime.InteropServices;

namespace Verup16.Preset.V15
{
    /// <summary>Only a 4-byte reserve: no code reads its fields.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct StInput
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] reserve;
    }
}
