/*
 * xUnit tests for the Item helpers, each run inside a GUID-named temporary folder that the
 * constructor creates and Dispose deletes recursively. They check FileUploader packets and resend,
 * Log appends, MappedFile over a file and over a shared name, and StructuredFile on its default
 * store and on a file.
 */
namespace Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using Item;
    using Xunit;

    /// <summary>
    /// Three uint fields packed at 4 make a 12-byte record, the unit the offsets and byte counts
    /// below are counted in.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct Rec
    {
        public uint A;
        public uint B;
        public uint C;
    }

    public sealed class ItemTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public ItemTests()
        {
            Directory.CreateDirectory(this.dir);
        }

        public void Dispose()
        {
            Directory.Delete(this.dir, true);
        }

        [Fact]
        public void FileUploaderSendsPacketsAndResendsThroughOffset()
        {
            File.WriteAllBytes(this.InDir("small"), new byte[0x400]);
            using (var up = new FileUploader(this.InDir("small")))
            {
                Assert.Equal("NC", up.Select);
            }

            // With 0x400-byte packets, 2500 bytes split into 1024, 1024 and 2500 - 2048 = 452,
            // marked CS, CM and CE; Offset stays at 2048, the start of the last packet.
            byte[] data = Enumerable.Range(0, 2500).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(this.InDir("big"), data);
            var uploader = new FileUploader(this.InDir("big"));
            byte[] buff;
            Assert.Equal(0x400, Next(uploader, out buff));
            Assert.Equal("CS", uploader.Select);
            Assert.Equal(0x400, Next(uploader, out buff));
            Assert.Equal("CM", uploader.Select);
            Assert.Equal(452, Next(uploader, out buff));
            Assert.Equal("CE", uploader.Select);
            Assert.Equal(2048L, uploader.Offset);

            // Setting Position to Offset resends the last packet with bytes 2048 onward; past the
            // end, and after Dispose, the length comes back 0.
            uploader.Position = uploader.Offset;
            Assert.Equal(452, Next(uploader, out buff));
            Assert.Equal(data.Skip(2048), buff.Take(452));
            Assert.Equal(0, Next(uploader, out buff));
            Assert.Null(buff);
            uploader.Dispose();
            Assert.Equal(0, Next(uploader, out buff));
        }

        [Fact]
        public void LogAppendsUtf8LinesAndSwallowsAMissingFolder()
        {
            // A non-ASCII line checks that reading back as UTF-8 matches; logging under a missing
            // folder must neither throw nor create the file.
            var log = new Log { LogFileName = this.InDir("a.log") };
            log.OutputLog("一行目");
            log.OutputLog("second");
            Assert.Equal(new[] { "一行目", "second" }, File.ReadAllLines(this.InDir("a.log"), System.Text.Encoding.UTF8));

            log.LogFileName = this.InDir("missing/a.log");
            log.OutputLog("lost");
            Assert.False(File.Exists(log.LogFileName));
        }

        [Fact]
        public void MappedFileOnAFileMovesThroughRecords()
        {
            // The 36-byte file holds exactly three records; asking for 5 into a two-element array
            // returns 2, and a Position of 1 << 20 lies past the end and reads 0.
            File.WriteAllBytes(this.InDir("map"), new byte[36]);
            using (var map = new MappedFile(this.InDir("map")))
            {
                Assert.Equal(3, map.Write(new[] { R(1), R(2), R(3) }, 3));
                map.Position = 0;
                var read = new Rec[2];
                Assert.Equal(2, map.Read(read, 5));
                Assert.Equal(new[] { 1u, 2u }, read.Select(r => r.A));
                Rec one;
                Assert.Equal(1, map.Read(out one));
                Assert.Equal(3u, one.A);
                map.Position = 1 << 20;
                Assert.Equal(0, map.Read(out one));
            }

            // The third record starts at byte 24 = 2 × 12, so its A value 3 there shows the write
            // reached the file.
            Assert.Equal(3u, BitConverter.ToUInt32(File.ReadAllBytes(this.InDir("map")), 24));
        }

        [Fact]
        public void MappedFileByNameIsSeenByASecondOpen()
        {
            string name = Guid.NewGuid().ToString("N");
            using (var first = new MappedFile(name, 64))
            using (var second = new MappedFile(name, 64))
            {
                Assert.Equal(1, first.Write(R(7)));
                Rec read;
                Assert.Equal(1, second.Read(out read));
                Assert.Equal(7u, read.A);
            }
        }

        [Fact]
        public void StructuredFileReadsBackRecordsAndBytes()
        {
            using (var file = new StructuredFile())
            {
                // One 12-byte Rec plus two bytes taken from index 1 (8 and 7) leave Position at
                // 14; reading 4 bytes then returns only those 2.
                file.Open();
                file.Write(R(1));
                file.Write(new byte[] { 9, 8, 7 }, 1, 2);
                Assert.Equal(14L, file.Position);
                file.Position = 0;
                Rec read;
                Assert.Equal(12, file.Read(out read));
                Assert.Equal(3u, read.C);
                var bytes = new byte[4];
                Assert.Equal(2, file.Read(bytes, 0, 4));
                Assert.Equal(new byte[] { 8, 7, 0, 0 }, bytes);
                Assert.Equal(0, file.Read(out read));

                // A lone uint after the record gives a 4-byte short read whose struct has A = 7
                // and B, C left zero.
                file.Open(this.InDir("records"), FileMode.Create);
                file.Write(R(5));
                file.Write(7u);
                file.Position = 0;
                Assert.Equal(12, file.Read(out read));
                Assert.Equal(4, file.Read(out read));
                Assert.Equal(new[] { 7u, 0u, 0u }, new[] { read.A, read.B, read.C });
            }
        }

        private static int Next(FileUploader uploader, out byte[] buff)
        {
            int length = uploader.PacketSize;
            uploader.Read(out buff, ref length);
            return length;
        }

        private static Rec R(uint a)
        {
            return new Rec { A = a, B = a + 1, C = a + 2 };
        }

        private string InDir(string name)
        {
            return Path.Combine(this.dir, name);
        }
    }
}
