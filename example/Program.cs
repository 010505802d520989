/*
 * Builds a PresetPattern with structVersion 15, count 1 and a 50-element StDU array. It writes the
 * pattern to a file through StructuredFile, rewinds, and reads it back. It then prints the
 * marshalled record size beside the byte count Read returned, and the fields read back.
 */
namespace Example
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;
    using Item;
    using Verup16.Preset.V15;

    /// <summary>Writes a V15 preset pattern through StructuredFile and reads it back.</summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            string path = args.Length > 0 ? args[0] : "preset.bin";
            var pattern = new PresetPattern { structVersion = 15, count = 1, du = new StDU[50] };
            pattern.du[0].name = new byte[31];
            // The 31-byte name takes "DU-01" in its first five bytes and stays zero after them;
            // TrimEnd('\0') strips those zeros when printing.
            Encoding.ASCII.GetBytes("DU-01").CopyTo(pattern.du[0].name, 0);

            using (var file = new StructuredFile())
            {
                file.Open(path, FileMode.Create);
                file.Write(pattern);
                file.Position = 0;
                PresetPattern read;
                int size = file.Read(out read);
                Console.WriteLine("record size {0}, bytes read {1}", Marshal.SizeOf(typeof(PresetPattern)), size);
                Console.WriteLine("structVersion {0}, count {1}, du[0].name {2}", read.structVersion, read.count, Encoding.ASCII.GetString(read.du[0].name).TrimEnd('\0'));
            }
        }
    }
}
