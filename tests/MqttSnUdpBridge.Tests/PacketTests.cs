/*
 * Tests the MQTT-SN packet layer on byte arrays alone, with no I/O. Decode wraps the bytes in a
 * raw packet and runs MqttsnPacketDecoder. The encoding test sets packet fields and compares the
 * bytes Encode writes. The framer test feeds chunks to MqttsnBytes2Packet and collects each whole
 * packet it hands to its callback. The decoder carries topic names learnt from REGISTER and REGACK
 * into later PUBLISH decodes, so the order of Decode calls within a test matters.
 */
using System.Collections.Generic;
using MqttSnUdpBridge.Packet;
using MqttSnUdpBridge.Packet.Parsed;
using MqttSnUdpBridge.Utilities;
using Xunit;

namespace MqttSnUdpBridge.Tests
{
    public class PacketTests
    {
        static object Decode(params byte[] bytes)
        {
            // Each call builds a fresh raw packet, so only the decoder carries anything from one
            // Decode call to the next.
            var raw = new MqttsnRawPacket("a", "b");
            raw.RxMoreBytes(bytes);
            return MqttsnPacketDecoder.DecodePacket(raw);
        }

        [Fact]
        public void DecoderNamesTopicsLearntFromRegisterAndRegack()
        {
            // PUBACK: length 7, type 0x0d, topic id 0x0001, msgid 0x0002, return code 0.
            var puback = Assert.IsType<MqttsnPuback>(Decode(0x07, 0x0d, 0x00, 0x01, 0x00, 0x02, 0x00));
            Assert.Equal(" msgid(0x0002) rc(0) topic(0x0001)", puback.DecodedText);

            // REGISTER "sens/x" (msgid 5), REGACK gives it id 0x2a, then a PUBLISH on 0x2a.
            Decode(0x0c, 0x0a, 0x00, 0x00, 0x00, 0x05, 0x73, 0x65, 0x6e, 0x73, 0x2f, 0x78);
            // REGACK: length 7, type 0x0b, topic id 0x002a, msgid 0x0005 matching the REGISTER,
            // return code 0.
            Decode(0x07, 0x0b, 0x00, 0x2a, 0x00, 0x05, 0x00);
            // PUBLISH: length 9, type 0x0c, flags 0, topic 0x002a, msgid 0, then the data 0x68
            // 0x69, which is "hi".
            var publish = Assert.IsType<MqttsnPublish>(Decode(0x09, 0x0c, 0x00, 0x00, 0x2a, 0x00, 0x00, 0x68, 0x69));
            Assert.Contains("topic(0x002a) sens/x", publish.DecodedText);
            Assert.Equal("hi", publish.Data.AsStringSafe);
        }

        [Fact]
        public void DecoderRejectsBadLengthsAndWrapsUnknownTypes()
        {
            // one byte more than the PUBACK body, and a CONNACK without its return code
            Assert.Throws<MqttsnDecodeError>(() => Decode(0x08, 0x0d, 0x00, 0x01, 0x00, 0x02, 0x00, 0xff));
            // A body too short to read is raised as MqttsnRdError, not as the MqttsnDecodeError
            // used for the wrong length above.
            Assert.Throws<MqttsnRdError>(() => Decode(0x02, 0x05));
            // An unrecognised type byte does not throw. The bytes are wrapped in MqttsnUnknown,
            // which keeps the raw type.
            var unknown = Assert.IsType<MqttsnUnknown>(Decode(0x04, 0xc8, 0x01, 0x02));
            Assert.Equal(0xc8, (int)unknown.MsgType);
        }

        [Fact]
        public void EncodeWritesTheDeclaredLength()
        {
            // Expected bytes: 6 bytes of header and fields, then the 4 client id bytes, giving the
            // length 0x0a.
            var connect = new MqttsnConnect(null) { ProtocolId = 1, Duration = 60, ClientId = new MqttsnStringByteConverter("dev1") };
            connect.Flags.ByteValue = 0x04;
            connect.Encode();
            Assert.Equal(new byte[] { 0x0a, 0x04, 0x04, 0x01, 0x00, 0x3c, 0x64, 0x65, 0x76, 0x31 }, connect.DataBytes);

            // The msgid is written big-endian after the 2-byte header: 0x1234 becomes 0x12 0x34.
            var pubcomp = new MqttsnPubcomp(null) { MsgId = 0x1234 };
            pubcomp.Encode();
            Assert.Equal(new byte[] { 0x04, 0x0e, 0x12, 0x34 }, pubcomp.DataBytes);

            // 300 data bytes take the three-byte length form: 7 + 300 + 2 = 0x135.
            var publish = new MqttsnPublish(null) { TopicIdInPacket = 1, Data = new MqttsnStringByteConverter(new byte[300]) };
            publish.Encode();
            // A leading 0x01 marks the three-byte length form, followed by the big-endian length
            // 0x0135 (309) and then the type 0x0c.
            Assert.Equal(new byte[] { 0x01, 0x01, 0x35, 0x0c }, publish.DataBytes[..4]);
            // Decoding the encoded bytes must give back all 300 data bytes, so the long length
            // form is read back correctly.
            Assert.Equal(300, Assert.IsType<MqttsnPublish>(Decode(publish.DataBytes)).Data.Length);
        }

        [Fact]
        public void FramerHandsOnWholePacketsAndDropsBadFrames()
        {
            var sent = new List<byte[]>();
            var framer = new MqttsnBytes2Packet("a", "b", p => sent.Add(p.DataBytes), null);
            // CONNACK in two pieces, then a zero length and a datagram longer than it declares
            Assert.Equal(framer.ShortTimeout, framer.ProcessBytes(new byte[] { 0xff, 0x03, 0x05 }, 1, 2));
            // The third byte completes the CONNACK, which is handed on, and the framer goes back
            // to its initial wait.
            Assert.Equal(framer.InitialTimeout, framer.ProcessBytes(new byte[] { 0x00 }, 0, 1));
            // A leading zero is not a valid length, so the frame is dropped and -1 is returned.
            Assert.Equal(-1, framer.ProcessBytes(new byte[] { 0x00, 0x05 }, 0, 2));
            // The chunk declares 3 bytes but carries 4, so the whole frame is dropped rather than
            // split.
            Assert.Equal(-1, framer.ProcessBytes(new byte[] { 0x03, 0x05, 0x00, 0xff }, 0, 4));
            // Only the CONNACK from the first two chunks reaches the callback.
            Assert.Equal(new[] { new byte[] { 0x03, 0x05, 0x00 } }, sent);
            // Neither dropped frame leaves bytes buffered for the next packet.
            Assert.Equal(0, framer.BytesPresent);
        }
    }
}
