/*
 * Lists the exact topic names that MqttClientConnection subscribes to after a successful connect,
 * turning each one into its own topic filter.
 */
using System.Collections.Generic;

namespace TelsaNo.Topics
{
    public static class ResponseTopics
    {
        /// <summary>
        /// The names contain no wildcards, so each filter matches only that one topic. Being
        /// readonly fixes only the list reference; entries can still be added or removed at run
        /// time.
        /// </summary>
        public static readonly List<string> SupportedResponseTopics = new List<string>()
        {
            // System Responses
            "norlerio/sys/device/uuids/rsp",
            "norlerio/sys/version/rsp",
            "norlerio/sys/compdatetime/rsp",
            "norlerio/sys/status/rsp",
            "norlerio/sys/error",

            // sensor topics
            "norlerio/sensor/list/rsp",

            // live topics
            "norlerio/live/sensor/list/rsp",
            "norlerio/live/raw/data",
            "norlerio/live/set/rate/rsp",
            "norlerio/result/class/data",

            // recognition engine topics
            "norlerio/recog/model/uuid/rsp",

            // storage
            "norlerio/storage/dir/rsp",
            "norlerio/storage/space/rsp",

            "norlerio/storage/get/data/rsp",
            "norlerio/storage/space/rsp",

        };


    }
}
