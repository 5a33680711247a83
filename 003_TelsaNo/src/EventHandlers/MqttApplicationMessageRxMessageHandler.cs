/*
 * Turns received MQTT application messages into typed response objects and passes them on.
 * HandleApplicationMessageReceivedAsync reads the message topic and picks the response class
 * registered for it. It builds that class around the raw MqttApplicationMessage, calls
 * ParseMessagePayload, and then awaits the ParsedMessageHandler given to the constructor, passing
 * the topic and the parsed object. The delegate is the only state, and it is set once at
 * construction.
 */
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
        /// <summary>
        /// Receives every matched topic together with its parsed object. It must not be null,
        /// because each matched case invokes it directly and a null delegate throws
        /// NullReferenceException.
        /// </summary>
        private ParsedMessageHandler ApplicationParsedMessageHandler;

        /// <summary>
        /// A topic with no case here is dropped: it is not parsed and no callback runs. A new
        /// response type therefore needs both its class and a case in this switch. The returned
        /// task completes only after the callback's task does, so a slow callback delays this
        /// handler.
        /// </summary>
        public async Task HandleApplicationMessageReceivedAsync(MqttApplicationMessageReceivedEventArgs arg)
        {
            string topic = arg.ApplicationMessage.Topic;

            // Typed as the shared interface so that every case runs the same construct, parse and
            // notify steps; the callback receives the concrete object as its object argument.
            Topics.INorleRioResponseTopic topicObject;
            // Matching is by exact, case-sensitive string equality, so wildcard topics never
            // match. Each case label must be a compile-time constant Topic, and two classes with
            // the same Topic value would not compile.
            switch (topic)
            {
                case Topics.Sensor.SensorListResponse.Topic:
                    topicObject = new Topics.Sensor.SensorListResponse(arg.ApplicationMessage);
                    // Parsing runs before the callback so the handler gets a populated object. If
                    // ParseMessagePayload throws, the callback is skipped and the exception leaves
                    // this method.
                    topicObject.ParseMessagePayload();
                    await ApplicationParsedMessageHandler(topic, topicObject);
                    break;
                case Topics.System.SystemVersionResponse.Topic:
                    topicObject = new Topics.System.SystemVersionResponse(arg.ApplicationMessage);
                    topicObject.ParseMessagePayload();
                    await ApplicationParsedMessageHandler(topic, topicObject);
                    break;
                case Topics.System.SystemDeviceUuidResponse.Topic: 
                    topicObject = new Topics.System.SystemDeviceUuidResponse(arg.ApplicationMessage);
                    topicObject.ParseMessagePayload();
                    await ApplicationParsedMessageHandler(topic, topicObject);
                    break;
                case Topics.System.SystemStatusResponse.Topic:
                    topicObject = new Topics.System.SystemStatusResponse(arg.ApplicationMessage);
                    topicObject.ParseMessagePayload();
                    await ApplicationParsedMessageHandler(topic, topicObject);
                    break;
                case Topics.Storage.StorageSpaceResponse.Topic:
                    topicObject = new Topics.Storage.StorageSpaceResponse(arg.ApplicationMessage);
                    topicObject.ParseMessagePayload();
                    await ApplicationParsedMessageHandler(topic, topicObject);
                    break;
                case Topics.System.SystemErrorMessage.Topic:
                    topicObject = new Topics.System.SystemErrorMessage(arg.ApplicationMessage);
                    topicObject.ParseMessagePayload();
                    await ApplicationParsedMessageHandler(topic, topicObject);
                    break;
                case Topics.System.SystemCompileTimeResponse.Topic:
                    topicObject = new Topics.System.SystemCompileTimeResponse(arg.ApplicationMessage);
                    topicObject.ParseMessagePayload();
                    await ApplicationParsedMessageHandler(topic, topicObject);
                    break;
                case LiveSensorDataIn.Topic:
                    topicObject = new LiveSensorDataIn(arg.ApplicationMessage);
                    topicObject.ParseMessagePayload();
                    await ApplicationParsedMessageHandler(topic, topicObject);
                    break;
                case LiveSensorSetRateResponse.Topic:
                    topicObject = new LiveSensorSetRateResponse(arg.ApplicationMessage);
                    topicObject.ParseMessagePayload();
                    await ApplicationParsedMessageHandler(topic, topicObject);
                    break;
                case LiveSensorListResponse.Topic:
                    topicObject = new LiveSensorListResponse(arg.ApplicationMessage);
                    topicObject.ParseMessagePayload();
                    await ApplicationParsedMessageHandler(topic, topicObject);
                    break;
                case RecognitionModelGuidResponse.Topic:
                    topicObject = new RecognitionModelGuidResponse(arg.ApplicationMessage);
                    topicObject.ParseMessagePayload();
                    await ApplicationParsedMessageHandler(topic, topicObject);
                    break;
                case ResultClassData.Topic:
                    topicObject = new ResultClassData(arg.ApplicationMessage);
                    topicObject.ParseMessagePayload();
                    await ApplicationParsedMessageHandler(topic, topicObject);
                    break;
                case StorageDirResponse.Topic:
                    topicObject = new StorageDirResponse(arg.ApplicationMessage);
                    topicObject.ParseMessagePayload();
                    await ApplicationParsedMessageHandler(topic, topicObject);
                    break;
                case StorageGetDataResponse.Topic:
                    topicObject = new StorageGetDataResponse(arg.ApplicationMessage);
                    topicObject.ParseMessagePayload();
                    await ApplicationParsedMessageHandler(topic, topicObject);
                    break;
            }
        }

        public MqttApplicationMessageRxMessageHandler(ParsedMessageHandler applicationHandler)
        {
            ApplicationParsedMessageHandler = applicationHandler;
        }
    }
}
