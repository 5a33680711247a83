/*
 * Base for typed MQTT-SN messages, built on the raw packet's buffer and cursor. Decoding runs
 * DecodeStart, which copies the source bytes and places the cursor after the header, then the
 * subclass's reads, then DecodeEnd, which throws unless the cursor sits exactly at the end.
 * Encoding mirrors this: EncodeStart sizes the buffer and writes the header, the subclass writes
 * its fields, and EncodeEnd throws unless every byte was written.
 */
using System;
using System.Linq;


namespace MqttSnUdpBridge.Packet.Parsed
{
    public class MqttsnParsedMsg : MqttsnRawPacket
    {
        public bool EncodeOk;

        /// <summary>
        /// Given null directions, the raw constructor leaves an empty buffer, so the append in
        /// DecodeStart becomes a plain copy of the source bytes.
        /// </summary>
        public MqttsnParsedMsg(MqttsnRawPacket pkt, MqttsnMsgType t) : base(null, null)
        {
            this.DecodedText = "";
            this.EncodeOk = false;
            this.DecodeOk = false;
            this.DecodeFail = false;
            this.RdWrCursor = 0;
            this.MsgType = t;
            if (pkt != null)
            {
                Decode(pkt);
            }
        }

        public void DecodedText_AddReturnCode(int code)
        {
            DecodedText = DecodedText + " rc(" + code.ToString() + ")";
        }

        public void DecodedText_AddMsgId(int msgid)
        {
            DecodedText = DecodedText + " msgid(0x" + msgid.ToString("x4") + ")";
        }

        public void DecodedText_AddTopicId(int inPacket, MqttsnTopicId p)
        {
            DecodedText = DecodedText + " topic(0x" + inPacket.ToString("x4") + ")";
            if (p != null)
            {
                DecodedText = DecodedText + " " + p.Name;
            }
        }

        /// <summary>
        /// copy the data out of the raw packer.
        /// 
        /// </summary>
        /// <param name="pkt"></param>
        /// <exception cref="Exception"></exception>
        public virtual void Decode(MqttsnRawPacket pkt)
        {
            DecodeStart(pkt);
            // Skipping every remaining byte accepts any body, so only a header rejected by
            // DecodeStart makes this fail.
            RdSkip(RdGetRemainingLength());
            DecodeEnd();
        }

        /// <summary>
        /// standard start to register each packet .
        ///  and get ready to decode bytes from it.
        /// </summary>
        /// <param name="pkt"></param>
        public void DecodeStart(MqttsnRawPacket pkt)
        {
            DirectionFrom = pkt.DirectionFrom;
            DirectionTo = pkt.DirectionTo;

            // typically bytes have already been added
            RxMoreBytes(pkt.DataBytes);

            // malformed.
            if (DataBytes.Length == 0)
            {
                // Failures here only set DecodeFail. A subclass's next read may throw
                // MqttsnRdError first; otherwise DecodeEnd turns the flag into MqttsnDecodeError.
                DecodeFail = true;
                return;
            }

            // invalid length
            if (DataBytes[0] == 0)
            {
                DecodeFail = true;
                return;
            }


            // In the short form [len][type] the type is byte 1 and reading resumes at 2. The long
            // form 01 hi lo type puts it at byte 3, with reading at 4.
            if (DataBytes[0] != 1)
            {
                if (DataBytes.Length < 2)
                {
                    DecodeFail = true;
                    return;
                }
                this.MsgType = (MqttsnMsgType)DataBytes[1];
                this.RdWrCursor = 2;
                return;
            }

            // impossible length
            if (DataBytes.Length < 4)
            {
                DecodeFail = true;
                return;
            }

            this.MsgType = (MqttsnMsgType)DataBytes[3];
            this.RdWrCursor = 4;
        }

        public void EncodeStart(int lengthValue)
        {
            EncodeOk = false;
            this.RdWrCursor = 0;
            // The length given counts one length byte. Lengths above 255 use the three-byte
            // prefix, which adds 2; e.g. 300 is written as 01 01 2E.
            if (lengthValue > 0xff)
            {
                lengthValue += 2;
                DataBytes = new byte[lengthValue];
                Wr8(1);
                Wr8(lengthValue >> 8);
                Wr8(lengthValue);
            }
            else
            {
                DataBytes = new byte[lengthValue];
                Wr8(lengthValue);
            }
            Wr8((int)(this.MsgType));
        }

        public void EncodeEnd()
        {
            // Equality means the length given to EncodeStart matched the bytes written. Writing
            // too many has already thrown MqttsnWrError from Wr8; writing too few throws here.
            this.EncodeOk = (this.RdWrCursor == this.DataBytes.Length);

            if (!EncodeOk)
            {
                throw new MqttsnEncodeError();
            }
        }

        public void DecodeEnd()
        {
            // A body that is not fully consumed, e.g. one extra trailing byte, fails even when
            // each field read succeeded.
            if (DecodeFail || (RdWrCursor != DataBytes.Length))
            {
                DecodeOk = false;
                DecodeFail = true;
            }
            else
            {
                DecodeOk = true;
                DecodeFail = false;
            }

            if (!DecodeOk)
            {
                throw new MqttsnDecodeError();
            }
        }
    }
}
