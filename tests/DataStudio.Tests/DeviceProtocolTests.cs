/*
 * Feeds hand-built byte replies and frames to the device message parsers and the Thingy ADPCM
 * decoder, and a minimal JSON text to the simple-device description, then checks the decoded
 * fields. The frame test reuses one parser across calls, showing that a sync or length failure
 * leaves it able to parse the next good frame.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using DataStudio.Models.Capture.PluginHelpers.DeviceCommandProtocol;
using DataStudio.Models.Capture.PluginHelpers.GenericSimpleDevice;
using DataStudio.Models.Capture.PluginHelpers.NordicThingy;
using Newtonsoft.Json;
using Xunit;

namespace DataStudio.Tests
{
    /// <summary>
    /// Replies and data frames of the boards, parsed from bytes as the device classes receive
    /// them. (The commands themselves are built with WinRT's DataWriter, which does not run here.)
    /// </summary>
    public class DeviceProtocolTests
    {
        [Fact]
        public void StatusReplyIsParsed()
        {
            // After the command id, 0x10,0x27,0,0 is 10000 little-endian for bytes stored. 5,0,0,0
            // gives status bits 5, and the six bytes that follow are the counters in the order
            // compared below.
            var reply = new byte[] { (byte)DeviceCommandProtocolDef.TMgmtCmdId.StatusQuery, 0x10, 0x27, 0, 0, 0x05, 0, 0, 0, 7, 8, 9, 10, 0, 12 };
            var status = new DeviceCommandStatusMessage();

            status.ParseNewStatusMessage(reply);

            // With status bits 5 and error number 0, the reply is expected to read as recording
            // with no error.
            Assert.Equal((10000u, 5u, true, false), (status.BytesStoredSD, status.StatusBits, status.IsRecording, status.AnyError));
            Assert.Equal(new byte[] { 7, 8, 9, 10, 0, 12 }, new[] { status.CommProtocolRxPackets, status.CommProtocolTxPackets, status.CommOverrunCount, status.FileSystemOverrunCount, status.ErrorNum, status.ErrorCounter });
            Assert.True(status.Updated);
        }

        /// <summary>
        /// The first row shows that trailing NULs are dropped and "Jun-2021" reads as 1 June 2021.
        /// In the second row the month "Foo" is not recognised, and the date is expected to fall
        /// back to 1 January of year 1.
        /// </summary>
        [Theory]
        [InlineData("C Jun-2021\0\0", "C Jun-2021", true, 2021, 6)]
        [InlineData("A Foo-2021", "A Foo-2021", false, 1, 1)]
        public void VersionReplyIsParsed(string text, string version, bool supportsCollection, int year, int month)
        {
            var message = new DeviceCommandVersionMessage();

            message.Parse(new byte[] { (byte)DeviceCommandProtocolDef.TMgmtCmdId.Version }.Concat(Encoding.UTF8.GetBytes(text)).ToArray());

            Assert.Equal((version, supportsCollection, new DateTime(year, month, 1), true), (message.VersionString, message.SupportsCollection, message.VersionDate, message.Updated));
        }

        [Fact]
        public async Task SimpleStreamFrameIsUnwrapped()
        {
            // Sync, length (6 + payload), reserved, channel, sequence, payload, XOR from reserved on.
            var frame = new byte[] { 0xFF, 10, 0, 0, 2, 0x2A, 0, 0, 0, 1, 2, 3, 4, 0 };
            // The two-byte length is 10 (6 + 4 payload bytes). The XOR runs over indices 3 to 12,
            // from the reserved byte through the payload: 0^2^42^0^0^0^1^2^3^4 = 44.
            frame[^1] = frame.Skip(3).Take(10).Aggregate((byte)0, (crc, b) => (byte)(crc ^ b));
            var parser = new SimpleStreamV2Parser();

            Assert.Equal(SimpleStreamV2Parser.STATUS_PARSE_OK, await parser.ParseData(frame, 4));
            // Sequence 42 comes from the four little-endian bytes 0x2A,0,0,0, and after the frame
            // the previous sequence equals the current one.
            Assert.Equal((42u, (byte)2, 42u), (parser.Sequence, parser.Channel, parser.PrevSequence));
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, parser.ProcessedBuffer);

            frame[0] = 0;
            Assert.Equal(SimpleStreamV2Parser.STATUS_SYNC_FAIL, await parser.ParseData(frame, 4));

            // A short buffer fails on its length and leaves the parser usable.
            Assert.Equal(SimpleStreamV2Parser.STATUS_LENGTH_FAIL, await parser.ParseData(new byte[] { 0xFF, 10, 0 }, 4));
            // With the sync byte restored, the same frame parses again after both failures.
            frame[0] = 0xFF;
            Assert.Equal(SimpleStreamV2Parser.STATUS_PARSE_OK, await parser.ParseData(frame, 4));
        }

        [Fact]
        public void DeviceDescriptionWithoutOptionalKeysKeepsItsDefaults()
        {
            var description = JsonConvert.DeserializeObject<GenericSimpleDeviceJsonDescription>("{\"column_location\":{\"AccelerometerX\":0}}");

            // The JSON holds only column_location, so sample rate -1, 6 samples per packet and
            // version 1 are the description's own defaults.
            Assert.Equal((-1, 6, 1), (description.SampleRate, description.SamplesPerPacket, description.Version));
        }

        [Theory]
        [InlineData(new byte[] { 0x01, 0x00, 0, 0x70 }, new short[] { 267, 269 })]
        [InlineData(new byte[] { 0x7F, 0xF0, 200, 0x07 }, new short[] { 32767, 32767 })]
        [InlineData(new byte[] { 0x01, 0x00 }, new short[0])]
        public void ThingyAdpcmFrameIsDecoded(byte[] frame, short[] samples)
        {
            // The two-byte frame decodes to no samples. The second row's samples stay at the
            // 16-bit maximum rather than wrapping to negative values.
            Assert.Equal(samples, NordicThingyDevice.DecodeAdpcmFrame(frame));
        }
    }
}
