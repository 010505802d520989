/*
 * Checks the marshalled layout of the V15 and V16 preset structures against fixed sizes and field
 * offsets. It also checks that a PresetPattern survives a round trip through StructuredFile on a
 * temporary file. At returns a field's byte offset from Marshal.OffsetOf, so most assertions
 * compare offsets or the gaps between them.
 */
namespace Tests
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;
    using Item;
    using Verup16.Preset;
    using Verup16.Preset.V15;
    using Verup16.Preset.V16;
    using Xunit;

    public class PresetTests
    {
        [Fact]
        public void LayoutsHoldTheStatedSizesAndOffsets()
        {
            Assert.Equal(12, Marshal.SizeOf(typeof(StLoginPass)));
            Assert.Equal(4, Marshal.SizeOf(typeof(StOperatorAccess)));
            Assert.Equal(4, Marshal.SizeOf(typeof(StCUDisplayLed)));
            Assert.Equal(4, At<StAuxInput>("eqRemote"));
            // A 31-byte gap from name to reserve gives the operator name 31 bytes.
            Assert.Equal(31, At<StOpeLoginPass>("reserve") - At<StOpeLoginPass>("name"));
            Assert.Equal(4, At<StResumedDU>("du"));
            Assert.Equal(8, At<PresetPattern>("cuAudioSetting"));
            Assert.Equal(104, Marshal.SizeOf(typeof(StCUAudioSetting)) - At<StCUAudioSetting>("recLevel"));
            Assert.Equal(4, At<StMICLINEInput>("setting"));
            // Fields sit at 0, 2, 3, 4, 6 and 22 in a 24-byte structure, so notificationAddress
            // spans 22 - 6 = 16 bytes.
            Assert.Equal(new[] { 0, 2, 3, 4, 6, 22, 24 }, new[] { At<StIPControlSetting>("portNumber"), At<StIPControlSetting>("notification"), At<StIPControlSetting>("audioLevelNotification"), At<StIPControlSetting>("reserve"), At<StIPControlSetting>("notificationAddress"), At<StIPControlSetting>("notificationPortNumber"), Marshal.SizeOf(typeof(StIPControlSetting)) });
            // ipControlSetting begins 3 bytes after reserve1 and must also land on a multiple of
            // 4.
            Assert.Equal(At<StNetworkSetting>("reserve1") + 3, At<StNetworkSetting>("ipControlSetting"));
            Assert.Equal(0, At<StNetworkSetting>("ipControlSetting") % 4);
            // In StDU, priority starts 32 bytes after name and micSetting 4 after priority, and
            // interpretationPattern fills the last 8 bytes.
            Assert.Equal(32, At<StDU>("priority") - At<StDU>("name"));
            Assert.Equal(4, At<StDU>("micSetting") - At<StDU>("priority"));
            Assert.Equal(8, Marshal.SizeOf(typeof(StDU)) - At<StDU>("interpretationPattern"));
            Assert.Equal(31, At<StSystemSetting>("reserve"));
            Assert.Equal(68, Marshal.SizeOf(typeof(StSystemSetting)) - At<StSystemSetting>("reserve3"));
        }

        [Fact]
        public void PresetPatternReadsBackThroughStructuredFile()
        {
            var pattern = new PresetPattern { structVersion = 15, count = 1, du = new StDU[50] };
            pattern.du[0].name = new byte[31];
            Encoding.ASCII.GetBytes("DU-01").CopyTo(pattern.du[0].name, 0);
            string path = Path.GetTempFileName();
            using (var file = new StructuredFile())
            {
                file.Open(path, FileMode.Create);
                file.Write(pattern);
                file.Position = 0;
                PresetPattern read;
                // Read must return the full marshalled size, and the name bytes and the 50-element
                // du array must come back intact.
                Assert.Equal(Marshal.SizeOf(typeof(PresetPattern)), file.Read(out read));
                Assert.Equal(new[] { 15u, 1u }, new[] { read.structVersion, read.count });
                Assert.Equal(pattern.du[0].name, read.du[0].name);
                Assert.Equal(50, read.du.Length);
            }

            File.Delete(path);
        }

        private static int At<T>(string field)
        {
            return Marshal.OffsetOf(typeof(T), field).ToInt32();
        }
    }
}
