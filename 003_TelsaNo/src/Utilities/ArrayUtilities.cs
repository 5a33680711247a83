/*
 * Provides shared endian converters, a sub-array copy and a global switch that picks which
 * converter reads sensor data. The big-endian and little-endian converters are fetched on first
 * access and cached in static fields. The SensorsLittleEndian setter keeps SensorBitConverter in
 * step with its flag. MqttClientConnection.SetSensorsEndian writes that flag, while the message
 * classes read the big-endian converter directly.
 */
using System;

namespace TelsaNo.Utilities
{
    public static class ArrayUtilities
    {
        private static BitConverter.EndianBitConverter bigEndianConverter;
        private static BitConverter.EndianBitConverter littleEndianConverter;

        public static BitConverter.EndianBitConverter BigEndianConverter
        {
            // The converter is fetched on first access and then reused from the field.
            get { return (bigEndianConverter != null) ? bigEndianConverter : bigEndianConverter = BitConverter.EndianBitConverter.BigEndian; }
        }

        public static BitConverter.EndianBitConverter LittleEndianConverter
        {
            get { return (littleEndianConverter != null) ? littleEndianConverter : littleEndianConverter = BitConverter.EndianBitConverter.LittleEndian; }
        }


        /// <summary>
        /// Copies length elements starting at index into a new array. For example, index 16 and
        /// length 16 need at least 32 elements, or Array.Copy throws.
        /// </summary>
        public static T[] SubArray<T>(T[] data, int index, int length)
        {
            T[] result = new T[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }

        /// <summary>
        /// The default is little-endian, and SensorBitConverter starts as the little-endian converter.
        /// </summary>
        private static bool sensorsLittleEndian = true;

        public static bool SensorsLittleEndian
        {
            get
            {
                return sensorsLittleEndian;
            }
            set
            {
                sensorsLittleEndian = value;
                // The setter does not compare against the old value, so every assignment rebinds
                // the converter.
                SensorBitConverter = value ? LittleEndianConverter : BigEndianConverter;


            }
        }

        /// <summary>
        /// Starts as the little-endian converter, matching the default flag; after that, only the
        /// SensorsLittleEndian setter changes it.
        /// </summary>
        public static BitConverter.EndianBitConverter SensorBitConverter
        {
            get;
            private set;
        } = LittleEndianConverter;

    }
}
