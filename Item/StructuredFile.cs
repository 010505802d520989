/*
 * Wraps a single stream, either in memory or on disk, and reads and writes structs as raw
 * marshalled bytes as well as plain byte ranges. Open closes any current stream first, so an
 * instance holds at most one stream at a time. While no stream is open, Position reads as 0 and
 * ignores assignments, but the Read and Write methods expect an open stream.
 */
namespace Item
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;

    public sealed class StructuredFile : IDisposable
    {
        private Stream stream;

        public StructuredFile()
        {
        }

        public long Position
        {
            get
            {
                if (this.stream == null)
                {
                    return 0;
                }

                return this.stream.Position;
            }

            set
            {
                if (this.stream != null)
                {
                    this.stream.Position = value;
                }
            }
        }

        public void Open()
        {
            // Closing first releases the previous file handle before a new stream replaces it.
            this.Close();
            this.stream = new MemoryStream();
        }

        public void Open(string path, FileMode mode)
        {
            this.Close();
            this.stream = new FileStream(path, mode);
        }

        public void Close()
        {
            if (this.stream != null)
            {
                this.stream.Close();
                this.stream = null;
            }
        }

        public int Read<T>(out T buff)
            where T : struct
        {
            int size = Marshal.SizeOf(typeof(T));
            IntPtr p = IntPtr.Zero;
            try
            {
                byte[] data;
                p = Marshal.AllocHGlobal(size);
                data = new byte[size];
                // size is replaced by the count actually read. A short read still counts as
                // success, and the whole zero-filled array is marshalled. With an 8-byte struct
                // and 5 bytes left, the method returns 5, and the fields built from the last 3
                // bytes are zero.
                size = this.stream.Read(data, 0, size);
                if (size > 0)
                {
                    Marshal.Copy(data, 0, p, data.Length);
                    buff = (T)Marshal.PtrToStructure(p, typeof(T));
                    return size;
                }
                // Zero bytes read means the stream has ended, and buff comes back as the default
                // value.
                buff = default(T);
                return 0;
            }
            finally
            {
                if (p != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(p);
                }
            }
        }

        public int Read(byte[] buff, int offset, int size)
        {
            return this.stream.Read(buff, offset, size);
        }

        public void Write<T>(T buff)
            where T : struct
        {
            int size = Marshal.SizeOf(typeof(T));
            byte[] data = new byte[size];
            IntPtr p = IntPtr.Zero;
            try
            {
                p = Marshal.AllocHGlobal(size);
                // The buffer is fresh, so there is no old structure to release first.
                Marshal.StructureToPtr(buff, p, false);
                Marshal.Copy(p, data, 0, size);
                // Always writes the full marshalled size, starting at the current position.
                this.stream.Write(data, 0, size);
            }
            finally
            {
                if (p != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(p);
                }
            }
        }

        public void Write(byte[] buff, int offset, int size)
        {
            this.stream.Write(buff, offset, size);
        }

        public void Dispose()
        {
            // Dispose only closes the stream, and a later Open on this instance still works.
            this.Close();
        }
    }
}
