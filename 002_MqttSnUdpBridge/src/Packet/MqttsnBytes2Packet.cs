using System;
using MqttSnUdpBridge.Device;

namespace MqttSnUdpBridge.Packet
{
    /// <summary>
    /// Frames a byte stream into MQTT-SN packets and hands each whole packet to the callback.
    /// </summary>
    public class MqttsnBytes2Packet : LogHelper, IDisposable
    {
        readonly string from;
        readonly string to;
        readonly SocketSend onPacket;
        readonly GatewayUdpBridge parent;
        MqttsnRawPacket packet;

        public MqttsnBytes2Packet(string from, string to, SocketSend onPacket, GatewayUdpBridge parent)
        {
            this.from = from;
            this.to = to;
            this.onPacket = onPacket;
            this.parent = parent;
            packet = new MqttsnRawPacket(from, to);
        }

        public int InitialTimeout => packet.LongTimeout;
        public int ShortTimeout => packet.ShortTimeout;
        public int CurrentTimeout => packet.GetTimeout();
        public int RxNeedCount => packet.RxNeedCount;
        public int BytesPresent => packet.BytesPresent;

        public void Clear() => packet.Clear();
        public void TimeoutCheck() => packet.TimeoutCheck();

        /// <summary>
        /// Adds data[offset .. offset + count) to the packet. Returns the timeout for the next
        /// read, or -1 when the bytes do not make a valid frame (the packet is then dropped).
        /// </summary>
        public int ProcessBytes(byte[] data, int offset, int count)
        {
            packet.RxMoreBytes(data.AsSpan(offset, count).ToArray());
            var nNeed = packet.RxNeedCount;
            if (nNeed < 0)
            {
                packet.HexDump(LogLevel.Error, "bad frame");
                packet.Clear();
                return -1;
            }
            if (nNeed == 0)
            {
                var done = packet;
                packet = new MqttsnRawPacket(from, to);
                if (parent != null && parent.Config.DecodeMqttSN_Packets)
                {
                    LogDecoded(done);
                }
                onPacket(done);
            }
            return packet.GetTimeout();
        }

        void LogDecoded(MqttsnRawPacket pkt)
        {
            try
            {
                LogInfo(((MqttsnRawPacket)MqttsnPacketDecoder.DecodePacket(pkt)).Title);
            }
            catch (Exception xcp)
            {
                pkt.HexDump(LogLevel.Error, "cannot decode: " + xcp.GetType().Name);
            }
        }

        public void Dispose()
        {
            packet?.Dispose();
        }
    }
}
