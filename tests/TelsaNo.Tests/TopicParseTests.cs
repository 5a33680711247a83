/*
 * Each test builds an MQTTnet message with a parser's own Topic and a hand-written byte payload.
 * It then runs that reply parser and checks which fields it fills, what it resets or flags, and
 * when it throws instead.
 */
using System;
using MQTTnet;
using TelsaNo.Topics.LiveSensors;
using TelsaNo.Topics.Storage;
using TelsaNo.Topics.System;
using Xunit;

namespace TelsaNo.Tests
{
    /// <summary>
    /// The error paths of the reply parsers: short, empty, odd-sized and corrupted payloads.
    /// </summary>
    public class TopicParseTests
    {
        private static MqttApplicationMessage Message(string topic, params byte[] payload) =>
            new MqttApplicationMessageBuilder().WithTopic(topic).WithPayload(payload).Build();

        [Fact]
        public void ShortErrorMessageKeepsFieldsReadSoFar()
        {
            // The payload ends before the extended error code is complete. The fields before it
            // keep their values and the extended code stays 0.
            var error = new SystemErrorMessage(Message(SystemErrorMessage.Topic, 0, 1, 0, 2, 0, 3, 4, 0, 0));

            error.ParseMessagePayload();

            Assert.Equal(new uint[] { 1, 2, 3, 4, 0 }, new uint[] { error.MessageId, error.DynamicTopicId, error.FixedTopicId, error.StickyErrorCode, error.ExtendedErrorCode });
        }

        [Fact]
        public void ShortStatusThrows()
        {
            // Six bytes are too few for a status response, and FromMessage throws instead of
            // returning a partly filled object.
            Assert.Throws<ArgumentOutOfRangeException>(() => SystemStatusResponse.FromMessage(Message(SystemStatusResponse.Topic, 0, 0, 0, 1, 0, 0)));
        }

        [Fact]
        public void EmptyLiveSensorListClearsTheList()
        {
            var list = new LiveSensorListResponse(Message(LiveSensorListResponse.Topic));
            // A leftover entry shows that parsing replaces the list instead of appending to it.
            list.SensorList.Add(new Topics.SensorCommonItems());

            list.ParseMessagePayload();

            Assert.Empty(list.SensorList);
            Assert.True(list.Updated);
        }

        [Fact]
        public void OddSampleBytesGiveNoSamples()
        {
            // The payload leaves three sample bytes, which cannot form whole 16-bit samples.
            var data = new LiveSensorDataIn(Message(LiveSensorDataIn.Topic, 0, 0, 0, 1, 0, 1, 0, 2));

            data.ParseMessagePayload();

            Assert.Equal(3, data.SamplesAsBytes.Count);
            // With an odd byte count no Int16 samples are made at all, not even the first whole
            // pair.
            Assert.Empty(data.SamplesAsInt16);
        }

        [Theory]
        [InlineData(0x31C3, true)]
        [InlineData(0x31C4, false)]
        public void FileBlockCrcIsChecked(int crc, bool valid)
        {
            // "123456789" has the CRC-16/XMODEM 0x31C3.
            var block = new StorageGetDataResponse(Message(StorageGetDataResponse.Topic,
                0, 0, 0, 9, 0, 0, 0, 1, 0, 9, (byte)(crc >> 8), (byte)crc, 0x31, 0x32, 0x33, 0x34, 0x35, 0x36, 0x37, 0x38, 0x39));

            // The two bytes before the data carry the expected CRC, here either the correct value
            // or one more than it.
            block.ParseMessagePayload();

            // ValidData follows whether the CRC computed over the nine data bytes matches the CRC
            // in the payload.
            Assert.Equal(valid, block.ValidData);
            // The block keeps its nine bytes and their size even when the CRC does not match.
            Assert.Equal(9, block.FileDataBlock.ActualSize);
        }
    }
}
