using System;

namespace DataStudio.Models.Capture.PluginHelpers.DeviceCommandProtocol
{
    public static class DeviceCommandValues
    {
        /// <summary>
        /// Packs four chars big-endian-style into one id. For example, 'I','M','U','A' gives
        /// 0x494D5541. Chars above 0xFF overflow into higher bytes.
        /// </summary>
        public static UInt32 Make32BitSensorId(char a, char b, char c, char d)
        {
            return ((UInt32)a << 24) + ((UInt32)b << 16) + ((UInt32)c << 8) + d;
        }

        public static UInt32 Make32BitSensor(char a, char b, char c, byte d)
        {
            return ((UInt32)a << 24) + ((UInt32)b << 16) + ((UInt32)c << 8) + d;
        }

        /// <summary>
        /// Bits 14 and up hold channels minus 1 and the low bits hold rate/100. For example, 16000
        /// Hz mono gives 0x41550000 + 160.
        /// </summary>
        public static UInt32 MakeAudioSensorId(short rate, short numChannels)
        {
            return (UInt32)(('A' << 24) + (('U' << 16)) + ((numChannels - 1) << 14) + (rate / 100));
        }

        public static UInt32 SensorEngValueAccel = Make32BitSensorId('I', 'M', 'U', 'A');
        public static UInt32 SensorEngValueGyro = Make32BitSensorId('I', 'M', 'U', 'G');
        public static UInt32 SensorEngValueMagnetometer = Make32BitSensorId('I', 'M', 'U', 'M');
        public static UInt32 SensorAd7476 = (UInt32)(('A' << 24) + ('D' << 16) + 7476);

        /// <summary>
        /// The low byte is left zero so the Agm bit flags below can be added to choose accel, gyro
        /// or mag.
        /// </summary>
        public static UInt32 SensorEngValueImuBase = Make32BitSensor('I', 'M', 'U', (byte)0);
        public static byte SensorEngValueImuAgmAccelBit = 0x01;
        public static byte SensorEngValueImuAgmGyroBit = 0x02;
        public static byte SensorEngValueImuAgmMagBit = 0x04;

        public static UInt32 SensorAudio = Make32BitSensorId('A', 'U', 'D', 'O');
        public static UInt32 SensorAdcTorveroLtc1859A = Make32BitSensorId('L', 'T', (char)0, '\u489E');
        public static UInt32 SensorAdcLtc1859B = Make32BitSensorId('L', 'T', (char)0, '\u489F');
        /// <summary>
        /// The LTC1859 on the Mayhew board: the part code of the LTC1859A above under the board's
        /// own two letters.
        /// </summary>
        public static UInt32 SensorAdcMayhewLtc1859A = Make32BitSensorId('M', 'H', (char)0, '\u489E');

        /// <summary>
        /// Default rates of the motion and audio sources, in Hz, and the audio format values sent
        /// as sensor parameters.
        /// </summary>
        public const UInt32 SensorEngSampleRate104Hz = 104;
        public const UInt32 SensorEngSampleRate16000Hz = 16000;
        public const UInt64 SensorBitsPerSample16bit = 16;
        public const UInt64 SensorChannelOne = 1;
    }
}
