/*
 * Defines the system topic messages. Request types publish on fixed norlerio/sys topics at QoS 1,
 * and two of them carry a payload. Response types keep the received MQTT message in Message and
 * fill their fields only when ParseMessagePayload runs. Most response types set Updated to true
 * after parsing. Multi-byte fields are read with the shared big-endian converter from
 * ArrayUtilities, whatever the sensor endianness setting.
 */
using MQTTnet;
using System.Buffers;
using MQTTnet.Protocol;
using System;
using System.Text;

namespace TelsaNo.Topics.System
{
    /// <summary>
    /// Decodes an error report made of three 16-bit ids, a one-byte sticky code and a 32-bit
    /// extended code, 11 bytes in all.
    /// </summary>
    public class SystemErrorMessage : INorleRioResponseTopic
    {
        public const string Topic = "norlerio/sys/error";

        public MqttApplicationMessage Message { get; set; }

        public ushort MessageId { get; set; }
        public ushort DynamicTopicId { get; set; }
        public ushort FixedTopicId { get; set; }
        public byte StickyErrorCode { get; set; }
        public uint ExtendedErrorCode { get; set; }

        /// <summary>
        /// Fields are assigned in order, so if a read fails partway, the earlier fields hold new
        /// values and the later ones keep their old ones.
        /// </summary>
        public void ParseMessagePayload()
        {
            var payload = Message.Payload.ToArray();

            try
            {
                MessageId = Utilities.ArrayUtilities.BigEndianConverter.ToUInt16(payload, 0);
                DynamicTopicId = Utilities.ArrayUtilities.BigEndianConverter.ToUInt16(payload, 2);
                FixedTopicId = Utilities.ArrayUtilities.BigEndianConverter.ToUInt16(payload, 4);
                StickyErrorCode = payload[6];
                // The extended code starts at offset 7, right after the single sticky byte at 6,
                // so it spans bytes 7 to 10.
                ExtendedErrorCode = Utilities.ArrayUtilities.BigEndianConverter.ToUInt32(payload, 7);
            }
            catch (ArgumentOutOfRangeException)
            {
                // Catches the case where we try to parse a nonstandard norlerio/sys/error response
            }
        }

        public SystemErrorMessage(MqttApplicationMessage msg)
        {
            this.Message = msg;
        }

    }



    public class SystemSendReboot : INorleRioOutputWithPayloadTopic
    {

        public string PublishTopic => "norlerio/sys/reboot";

        public string ResponseTopic { get; set; }

        public bool HasPayload => true;

        public MqttQualityOfServiceLevel QoS => MqttQualityOfServiceLevel.AtLeastOnce;

        /// <summary>
        /// The payload is the ASCII app name with no terminator.
        /// </summary>
        public byte[] PayloadBytes()
        {
            if (!String.IsNullOrEmpty(RebootAppName))
            {
                return Encoding.ASCII.GetBytes(RebootAppName);
            }
            // With no app name, the payload is a single zero byte, never an empty array, so a
            // payload is still sent as HasPayload states.
            return new byte[1];
        }

        public string RebootAppName { get; set; }

        /// <summary>
        /// A null or empty rebootApp is allowed; PayloadBytes then falls back to the one-byte
        /// payload.
        /// </summary>
        public SystemSendReboot(string rebootApp)
        {
            RebootAppName = rebootApp;
        }
    }

    public class SystemSetDateTime : INorleRioOutputWithPayloadTopic
    {
        public string PublishTopic => "norlerio/sys/unixtime/set";

        public string ResponseTopic { get; set; }

        public bool HasPayload => true;

        public MqttQualityOfServiceLevel QoS => MqttQualityOfServiceLevel.AtLeastOnce;

        public byte[] PayloadBytes()
        {
            // Sends whole seconds as 4 big-endian bytes; the cast drops the fraction. For example,
            // 100.7 seconds becomes 100, sent as 00 00 00 64.
            return Utilities.ArrayUtilities.BigEndianConverter.GetBytes((UInt32)TimeEpochToSet.TotalSeconds);
        }

        public TimeSpan TimeEpochToSet { get; set; }

        public SystemSetDateTime()
        {
            // The time is taken once, from local wall-clock time, when the object is built.
            // Reusing an old instance resends that same moment unless TimeEpochToSet is
            // reassigned.
            TimeEpochToSet = DateTime.Now.Subtract(DateTime.UnixEpoch);
        }

    }

    /// <summary>
    /// Sends no payload. Its matching response topic, norlerio/sys/compdatetime/rsp, is in
    /// ResponseTopics.
    /// </summary>
    public class SystemCompileTimeRequest : INorleRioOutputTopic
    {

        public string PublishTopic
        {
            get
            {
                return "norlerio/sys/compdatetime/req";
            }
        }

        public string ResponseTopic { get; set; }

        public bool HasPayload => false;
        public MqttQualityOfServiceLevel QoS => MqttQualityOfServiceLevel.AtLeastOnce;
    }



    public class SystemCompileTimeResponse : INorleRioResponseTopic
    {
        public const string Topic = "norlerio/sys/compdatetime/rsp";

        public string SystemCompileTimeString { get; private set; }

        public bool Updated { get; set; }

        public MqttApplicationMessage Message { get; set; }

        public void ParseMessagePayload()
        {
            // Decodes the whole payload as ASCII, with no length or terminator handling, so a
            // trailing zero byte, if one is sent, stays in the string.
            SystemCompileTimeString = Encoding.ASCII.GetString(Message.Payload);
            Updated = true;
        }

        /// <summary>
        /// This constructor leaves SystemCompileTimeString null until parsing, while the
        /// parameterless one sets it to empty.
        /// </summary>
        public SystemCompileTimeResponse(MqttApplicationMessage msg)
        {
            Message = msg;
            Updated = false;
        }

        public SystemCompileTimeResponse()
        {
            SystemCompileTimeString = String.Empty;
            Updated = false;
        }
    }



    public class SystemDeviceUuidRequest : INorleRioOutputTopic
    {
        public string PublishTopic
        {
            get
            {
                return "norlerio/sys/device/uuids/req";
            }
        }

        /// <summary>
        /// ResponseTopic is fixed to an empty string and has no setter, unlike the other requests
        /// here.
        /// </summary>
        public string ResponseTopic
        {
            get
            {
                return "";
            }
        }

        public bool HasPayload => false;
        public MqttQualityOfServiceLevel QoS => MqttQualityOfServiceLevel.AtLeastOnce;
    }



    public class SystemDeviceUuidResponse : INorleRioResponseTopic
    {
        public const string Topic = "norlerio/sys/device/uuids/rsp";

        public Guid DeviceClassUuid { get; set; }
        public Guid DeviceSpecificUuid { get; set; }

        public bool Updated { get; set; }

        public MqttApplicationMessage Message { get; set; }

        /// <summary>
        /// Needs at least 32 bytes: the first 16 are the class UUID and the next 16 the device
        /// UUID. A shorter payload makes SubArray's Array.Copy throw.
        /// </summary>
        public void ParseMessagePayload()
        {
            byte[] payload = Message.Payload.ToArray();

            byte[] classUuidByte = TelsaNo.Utilities.ArrayUtilities.SubArray<byte>(payload, 0, 16);
            byte[] specificUuidByte = TelsaNo.Utilities.ArrayUtilities.SubArray<byte>(payload, 16, 16);

            // new Guid(byte[]) reads the first three fields little-endian, so wire bytes 00 01 02
            // 03 04 05 06 07 … print as 03020100-0504-0706-….
            DeviceClassUuid = new Guid(classUuidByte);
            DeviceSpecificUuid = new Guid(specificUuidByte);

            Updated = true;
        }

        public SystemDeviceUuidResponse(MqttApplicationMessage msg)
        {
            this.Message = msg;
        }
        public SystemDeviceUuidResponse()
        {
            Updated = false;
        }
    }


    public class SystemStatusClear : INorleRioOutputTopic
    {
        public string PublishTopic
        {
            get
            {
                return "norlerio/sys/status/clr";
            }
        }

        public string ResponseTopic { get; set; }

        public bool HasPayload => false;
        public MqttQualityOfServiceLevel QoS => MqttQualityOfServiceLevel.AtLeastOnce;
    }

    public class SystemStatusRequest : INorleRioOutputTopic
    {
        public string PublishTopic
        {
            get
            {
                return "norlerio/sys/status/req";
            }
        }

        public string ResponseTopic { get; set; }

        public bool HasPayload => false;
        public MqttQualityOfServiceLevel QoS => MqttQualityOfServiceLevel.AtLeastOnce;
    }

    /// <summary>
    /// Sends no payload; the topic alone carries the command.
    /// </summary>
    public class SystemAllStop : INorleRioOutputTopic
    {
        public string PublishTopic
        {
            get
            {
                return "norlerio/sys/all/stop";
            }
        }

        public string ResponseTopic { get; set; }

        public bool HasPayload => false;
        public MqttQualityOfServiceLevel QoS => MqttQualityOfServiceLevel.AtLeastOnce;
    }

    public class SystemStatusResponse : INorleRioResponseTopic
    {
        public const string Topic = "norlerio/sys/status/rsp";

        /// <summary>
        /// Builds and parses in one step. With a null message, parsing returns at once, so every
        /// field keeps its default and Updated stays false.
        /// </summary>
        public static SystemStatusResponse FromMessage(MqttApplicationMessage msg)
        {
            SystemStatusResponse newStatus = new SystemStatusResponse(msg);

            newStatus.ParseMessagePayload();

            return newStatus;
        }


        public uint StorageBytesSaved { get; set; }
        public ushort CommProtocolRxPackets { get; set; }
        public ushort CommProtocolTxPackets { get; set; }

        public ushort FileSystemOverrunCount { get; set; }
        public ushort LiveOverrunCount { get; set; }

        public byte StickyErrNo { get; set; }

        public byte ErrorCounter { get; set; }

        // Derived values
        public bool AnyError { get; set; }

        public bool LiveStreamActive { get; set; }
        public bool LiveStreamOverrun { get; set; }

        public bool LiveStreamRecognitionActive { get; set; }

        public bool StorageCollectionOverrun { get; set; }

        public bool Updated { get; set; }

        public bool IsRecording { get; set; }

        public MqttApplicationMessage Message { get; set; }

        /// <summary>
        /// The payload layout, 18 bytes, is: 4 bytes bytes-saved, 4 bytes status bits, four 16-bit
        /// counters (rx, tx, live overrun, file-system overrun), then a sticky error byte and an
        /// error counter byte.
        /// </summary>
        public void ParseMessagePayload()
        {
            if (this.Message == null)
            {
                return;
            }
            // index holds the running byte offset, so each read starts where the previous field
            // ended.
            int index = 0;
            byte[] payload = this.Message.Payload.ToArray();

            StorageBytesSaved = Utilities.ArrayUtilities.BigEndianConverter.ToUInt32(payload, index);
            index += 4;

            uint status_bitfield;

            status_bitfield = Utilities.ArrayUtilities.BigEndianConverter.ToUInt32(payload, index);
            index += 4;

            // Only bits 0 to 2 are read: 0x01 recording, 0x02 live stream, 0x04 recognition. For
            // example, 0x05 sets IsRecording and LiveStreamRecognitionActive but not
            // LiveStreamActive. Higher bits are ignored.
            IsRecording = ((status_bitfield & 0x01) != 0);

            LiveStreamActive = ((status_bitfield & 0x02) != 0);

            LiveStreamRecognitionActive = ((status_bitfield & 0x04) != 0);

            CommProtocolRxPackets = Utilities.ArrayUtilities.BigEndianConverter.ToUInt16(payload, index);
            index += 2;

            CommProtocolTxPackets = Utilities.ArrayUtilities.BigEndianConverter.ToUInt16(payload, index);
            index += 2;

            // The live overrun count comes before the file-system overrun count on the wire, the
            // reverse of the order in which the properties are declared.
            LiveOverrunCount = Utilities.ArrayUtilities.BigEndianConverter.ToUInt16(payload, index);
            index += 2;

            FileSystemOverrunCount = Utilities.ArrayUtilities.BigEndianConverter.ToUInt16(payload, index);
            index += 2;

            // The post-increment reads the sticky byte at offset 16 and moves index to 17 for the
            // error counter.
            StickyErrNo = payload[index++];

            ErrorCounter = payload[index];

            // Derived flags are recomputed on every parse. AnyError looks only at ErrorCounter, so
            // a counter of 0 with StickyErrNo 5 still gives false.
            AnyError = ErrorCounter > 0;
            LiveStreamOverrun = (LiveOverrunCount > 0);
            StorageCollectionOverrun = (FileSystemOverrunCount > 0);

            Updated = true;
        }

        public SystemStatusResponse(MqttApplicationMessage msg)
        {
            this.Message = msg;
        }

        public SystemStatusResponse()
        {

        }
    }

    public class SystemVersionRequest : INorleRioOutputTopic
    {
        public string PublishTopic
        {
            get
            {
                return "norlerio/sys/version/req";
            }
        }

        public string ResponseTopic { get; set; }

        public bool HasPayload => false;
        public MqttQualityOfServiceLevel QoS => MqttQualityOfServiceLevel.AtLeastOnce;
    }

    public class SystemVersionResponse : INorleRioResponseTopic
    {

        public const string Topic = "norlerio/sys/version/rsp";

        public string SystemVersionString { get; private set; }

        public bool Updated { get; set; }

        public MqttApplicationMessage Message { get; set; }

        public void ParseMessagePayload()
        {
            // Decodes the whole payload as ASCII, the same way the compile-time response does.
            SystemVersionString = Encoding.ASCII.GetString(Message.Payload);
            Updated = true;
        }

        /// <summary>
        /// This constructor leaves SystemVersionString null until ParseMessagePayload runs.
        /// </summary>
        public SystemVersionResponse(MqttApplicationMessage msg)
        {
            this.Message = msg;
        }

        public SystemVersionResponse()
        {
            Updated = false;
            SystemVersionString = String.Empty;
        }
    }
}
