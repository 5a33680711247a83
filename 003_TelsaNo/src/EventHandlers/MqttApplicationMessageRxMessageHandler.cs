using MQTTnet;
using System.Threading.Tasks;
using TelsaNo.Topics.LiveSensors;
using TelsaNo.Topics.Recognition;
using TelsaNo.Topics.Sensor;
using TelsaNo.Topics.Storage;
using TelsaNo.Topics.System;
using TelsaNo.Topics.Results;

namespace TelsaNo.EventHandlers
{
    class MqttApplicationMessageRxMessageHandler
    {
        private ParsedMessageHandler ApplicationParsedMessageHandler;

        /// <summary>
        /// The awaited handler must be set; a null delegate throws on the first matched topic.
        /// </summary>
        public async Task HandleApplicationMessageReceivedAsync(MqttApplicationMessageReceivedEventArgs arg)
        {
            string topic = arg.ApplicationMessage.Topic;

            Topics.INorleRioResponseTopic topicObject;
            // Topics are matched by exact string, so wildcard or unlisted topics fall through and
            // are dropped silently. Each case builds the response type, parses it, and only then
            // awaits the application handler, so the handler gets an already parsed object. A
            // parse exception propagates before the handler is called.
            switch (topic)
            {
                case "norlerio/sensor/list/rsp":
                    topicObject = new Topics.Sensor.SensorListResponse(arg.ApplicationMessage);
                    topicObject.ParseMessagePayload();
                    await ApplicationParsedMessageHandler(topic, topicObject);
                    break;
                case "norlerio/sys/version/rsp":
                    topicObject = new Topics.System.SystemVersionResponse(arg.ApplicationMessage);
                    topicObject.ParseMessagePayload();
                    await ApplicationParsedMessageHandler(topic, topicObject);
                    break;
                case "norlerio/sys/device/uuids/rsp": 
                    topicObject = new Topics.System.SystemDeviceUuidResponse(arg.ApplicationMessage);
                    topicObject.ParseMessagePayload();
                    await ApplicationParsedMessageHandler(topic, topicObject);
                    break;
                case "norlerio/sys/status/rsp":
                    topicObject = new Topics.System.SystemStatusResponse(arg.ApplicationMessage);
                    topicObject.ParseMessagePayload();
                    await ApplicationParsedMessageHandler(topic, topicObject);
                    break;
                case "norlerio/storage/space/rsp":
                    topicObject = new Topics.Storage.StorageSpaceResponse(arg.ApplicationMessage);
                    topicObject.ParseMessagePayload();
                    await ApplicationParsedMessageHandler(topic, topicObject);
                    break;
                case "norlerio/sys/error":
                    topicObject = new Topics.System.SystemErrorMessage(arg.ApplicationMessage);
                    topicObject.ParseMessagePayload();
                    await ApplicationParsedMessageHandler(topic, topicObject);
                    break;
                case "norlerio/sys/compdatetime/rsp":
                    topicObject = new Topics.System.SystemCompileTimeResponse(arg.ApplicationMessage);
                    topicObject.ParseMessagePayload();
                    await ApplicationParsedMessageHandler(topic, topicObject);
                    break;
                case "norlerio/live/raw/data":
                    topicObject = new LiveSensorDataIn(arg.ApplicationMessage);
                    topicObject.ParseMessagePayload();
                    await ApplicationParsedMessageHandler(topic, topicObject);
                    break;
                case "norlerio/live/set/rate/rsp":
                    topicObject = new LiveSensorSetRateResponse(arg.ApplicationMessage);
                    topicObject.ParseMessagePayload();
                    await ApplicationParsedMessageHandler(topic, topicObject);
                    break;
                case "norlerio/live/sensor/list/rsp":
                    topicObject = new LiveSensorListResponse(arg.ApplicationMessage);
                    topicObject.ParseMessagePayload();
                    await ApplicationParsedMessageHandler(topic, topicObject);
                    break;
                case "norlerio/recog/model/uuid/rsp":
                    topicObject = new RecognitionModelGuidResponse(arg.ApplicationMessage);
                    topicObject.ParseMessagePayload();
                    await ApplicationParsedMessageHandler(topic, topicObject);
                    break;
                case "norlerio/result/class/data":
                    topicObject = new ResultClassData(arg.ApplicationMessage);
                    topicObject.ParseMessagePayload();
                    await ApplicationParsedMessageHandler(topic, topicObject);
                    break;
                case "norlerio/storage/dir/rsp":
                    topicObject = new StorageDirResponse(arg.ApplicationMessage);
                    topicObject.ParseMessagePayload();
                    await ApplicationParsedMessageHandler(topic, topicObject);
                    break;
                case "norlerio/storage/get/data/rsp":
                    topicObject = new StorageGetDataResponse(arg.ApplicationMessage);
                    topicObject.ParseMessagePayload();
                    await ApplicationParsedMessageHandler(topic, topicObject);
                    break;
            }
        }

        /// <summary>
        /// The handler receives the raw topic string and the parsed object, and has to cast the
        /// object itself.
        /// </summary>
        public MqttApplicationMessageRxMessageHandler(ParsedMessageHandler applicationHandler)
        {
            ApplicationParsedMessageHandler = applicationHandler;
        }
    }
}
