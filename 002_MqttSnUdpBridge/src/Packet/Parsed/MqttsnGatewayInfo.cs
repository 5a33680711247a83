/*
 * Holds a GWINFO's gateway id and address. The address is whatever bytes follow the id, so its
 * size comes from the packet length.
 */
namespace MqttSnUdpBridge.Packet.Parsed
{
    sealed internal class MqttsnGatewayInfo : MqttsnParsedMsg
    {
        public int GwId;
        public byte[] GwAddr;

        public MqttsnGatewayInfo(MqttsnRawPacket raw) : base(null, MqttsnMsgType.Gwinfo)
        {
            GwId = 0;
            GwAddr = new byte[0];
            if (raw != null)
            {
                Decode(raw);
            }
        }

        public override void Decode(MqttsnRawPacket pkt)
        {
            DecodeStart(pkt);
            GwId = Rd8();
            // -1 reads all remaining bytes, so a packet that ends right after the id gives an
            // empty address.
            GwAddr = RdByteArray(-1);
            DecodeEnd();
            if (DecodeOk)
            {
                DecodedText = "gwid: " + GwId.ToString() + "addr:";
                foreach (var x in GwAddr)
                {
                    DecodedText = DecodedText + " " + x.ToString("x02");
                }
            }
        }

        public void Encode()
        {
            // 3 counts the length, type and id bytes; a 4-byte address gives 7.
            EncodeStart(3 + GwAddr.Length);
            Wr8(GwId);
            WrBytes(GwAddr, 0, GwAddr.Length);
            EncodeEnd();
        }
    }
}
