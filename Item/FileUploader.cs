/*
 * Opens a file for reading and hands it out in chunks through Read. Each call records where its
 * chunk began in Offset and replaces the requested length with the byte count actually read.
 * Select returns a two-letter code that it picks from the file length, PacketSize and the current
 * position. Dispose releases the stream, and after that Read returns false.
 */
namespace Item
{
    using System;
    using System.IO;

    public sealed class FileUploader : IDisposable
    {
        private FileStream stream;

        public FileUploader(string filename)
        {
            // FileShare.ReadWrite lets the file open even while another handle has it open for
            // writing.
            this.stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            // 0x400 is a default of 1024 bytes.
            this.PacketSize = 0x400;
            this.Offset = 0L;
        }

        public string Select
        {
            get
            {
                // The length test comes before the position tests, so a file no longer than one
                // packet always gives "NC". For a 3000-byte file with PacketSize 1024, reads of
                // 1024, 1024 and 952 bytes leave the position at 1024 ("CS"), then 2048 ("CM"),
                // then 3000 ("CE").
                if (this.stream.Length <= this.PacketSize)
                {
                    return "NC";
                }
                else if (this.stream.Position == this.stream.Length)
                {
                    return "CE";
                }
                else if (this.stream.Position == this.PacketSize)
                {
                    return "CS";
                }
                else
                {
                    return "CM";
                }
            }
        }

        public long Offset { get; private set; }

        public long Position
        {
            get { return this.stream.Position; }
            set { this.stream.Position = value; }
        }

        public string Type { get; set; }

        public bool ErrorTest { get; set; }

        public int PacketSize { get; set; }

        public bool Read(out byte[] buff, ref int length)
        {
            if (this.stream != null)
            {
                try
                {
                    // Offset is captured before reading because Read advances the stream position.
                    this.Offset = this.stream.Position;
                    buff = new byte[length];
                    length = this.stream.Read(buff, 0, length);
                    if (length > 0)
                    {
                        return true;
                    }
                }
                catch
                {
                }
            }

            // End of file, a disposed stream and a swallowed exception all end here, with a null
            // buffer and a length of zero.
            buff = null;
            length = 0;
            return false;
        }

        public void Dispose()
        {
            if (this.stream != null)
            {
                this.stream.Close();
                this.stream.Dispose();
                this.stream = null;
            }
        }
    }
}
