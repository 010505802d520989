/*
 * Declares one method that returns a 16-bit checksum value.
 */
namespace Verup16.Preset
{
    public interface ICheckSum
    {
        ushort CalcSum();
    }
}
