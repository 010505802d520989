/*
 * Reads and writes structs as consecutive fixed-size records in a memory-mapped file, which maps
 * either a disk file or a named shared region. Position is one byte cursor shared by reads and
 * writes. Each record call opens a fresh view, copies the struct's marshalled bytes through an
 * unmanaged buffer, and advances Position by the marshalled size. The array overloads repeat the
 * single-record calls until they reach the count, the array length or the first failure.
 */
namespace Item
{
    using System;
    using System.IO.MemoryMappedFiles;
    using System.Runtime.InteropServices;

    public sealed class MappedFile : IDisposable
    {
        private MemoryMappedFile file;

        public MappedFile(string filename)
            : this()
        {
            // CreateFromFile maps an existing file, with its current size as the capacity.
            this.file = MemoryMappedFile.CreateFromFile(filename);
        }

        public MappedFile(string name, int capacity)
            : this()
        {
            // Opening a name that already exists shares its contents with every other mapping of
            // that name.
            this.file = MemoryMappedFile.CreateOrOpen(name, capacity);
        }

        private MappedFile()
        {
            // Both public constructors chain here, so Position starts at 0.
            this.Position = 0;
        }

        public long Position { get; set; }

        public void Dispose()
        {
            if (this.file != null)
            {
                this.file.Dispose();
                this.file = null;
            }
        }

        /// <summary>
        /// Position is advanced past the record on success, so repeated reads return consecutive
        /// records.
        /// </summary>
        public int Read<T>(out T dat)
            where T : struct
        {
            IntPtr p = IntPtr.Zero;
            try
            {
                // The unmanaged size is the record stride. For a struct holding an int and a byte,
                // SizeOf gives 8 under default packing, so successive reads start at 0, 8 and 16.
                int size = Marshal.SizeOf(typeof(T));

                byte[] buff = new byte[size];
                using (var view = this.file.CreateViewAccessor())
                {
                    // A read past the mapped capacity throws. The catch below then returns 0, and
                    // Position stays unchanged.
                    view.ReadArray(this.Position, buff, 0, size);
                }

                p = Marshal.AllocHGlobal(size);
                Marshal.Copy(buff, 0, p, size);

                dat = (T)Marshal.PtrToStructure(p, typeof(T));
                this.Position += size;
                return 1;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            finally
            {
                // Frees the buffer on both the success path and the failure path. The check skips
                // the free when the code failed before allocating.
                if (p != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(p);
                }
            }

            dat = default(T);
            return 0;
        }

        public int Read<T>(T[] dat, int count)
            where T : struct
        {
            // The return value is the number of records transferred. With a 5-element array and a
            // count of 10, at most 5 are read, and a failure on the third read returns 2.
            int loop = 0;
            for (; loop < count && loop < dat.Length; ++loop)
            {
                if (this.Read(out dat[loop]) == 0)
                {
                    break;
                }
            }

            return loop;
        }

        /// <summary>
        /// Position is advanced past the record on success, so successive writes fill consecutive
        /// records.
        /// </summary>
        public int Write<T>(T dat)
            where T : struct
        {
            IntPtr p = IntPtr.Zero;
            try
            {
                int size = Marshal.SizeOf(typeof(T));

                p = Marshal.AllocHGlobal(size);
                // The buffer is freshly allocated, so no earlier structure needs releasing.
                Marshal.StructureToPtr(dat, p, false);

                byte[] buff = new byte[size];
                Marshal.Copy(p, buff, 0, size);

                using (var view = this.file.CreateViewAccessor())
                {
                    view.WriteArray(this.Position, buff, 0, size);
                }

                // Position advances only after the bytes have been written.
                this.Position += size;
                return 1;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            finally
            {
                if (p != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(p);
                }
            }

            return 0;
        }

        public int Write<T>(T[] dat, int count)
            where T : struct
        {
            // Works like the array Read: a failed Write stops the loop, and the return value is
            // the number of records written.
            int loop = 0;
            for (; loop < count && loop < dat.Length; ++loop)
            {
                if (this.Write(dat[loop]) == 0)
                {
                    break;
                }
            }

            return loop;
        }
    }
}
