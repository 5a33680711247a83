/*
 * Decodes one classification result. It reads a data type (2 bytes), a timestamp (8), a model
 * number (2) and a classification (2), each through BigEndianConverter. When the type is
 * ResultsWithFeatures, a count byte and the feature bytes follow.
 */
using System.Collections.Generic;
using System;
using MQTTnet;
using System.Buffers;
using static TelsaNo.Utilities.ArrayUtilities;
using System.Linq;

namespace TelsaNo.Topics.Results
{
    public class ResultClassData : INorleRioResponseTopic
    {
        public const string Topic = "norlerio/result/class/data";

        
        public UInt64 TimeStamp { get; set; }
        public UInt16 ModelNum { get; set; }
        public byte FeatureVectorCount { get; set; }
        public List<byte> FeatureVector { get; set; }

        public ResultDataType DataType { get; set; }
        public UInt16 Classification { get; set; }
        

        public ResultClassData(MqttApplicationMessage msg)
        {
            this.Message = msg;
        }

        public MqttApplicationMessage Message { get; set; }

        public void ParseMessagePayload()
        {
            var data = Message.Payload.ToArray();

            int index = 0;
            this.DataType = (ResultDataType)BigEndianConverter.ToUInt16(data, index);
            index += 2;
            this.TimeStamp = BigEndianConverter.ToUInt64(data, index);
            index += 8;
            this.ModelNum = BigEndianConverter.ToUInt16(data, index);
            index += 2;
            this.Classification = BigEndianConverter.ToUInt16(data, index);
            index += 2;
            // For any other type, FeatureVector stays null and FeatureVectorCount keeps its
            // default of 0.
            if(this.DataType == ResultDataType.ResultsWithFeatures)
            {
                // The header ends at offset 14, so the count byte sits at offset 14 and the
                // features start at offset 15.
                this.FeatureVectorCount = data[index++];
                this.FeatureVector = new List<byte>();                
                // Every byte after the count is taken, whatever FeatureVectorCount says, so a
                // 20-byte payload gives 5 feature bytes.
                this.FeatureVector.AddRange(data.Skip(index));
            }
            

        }
    }
}
