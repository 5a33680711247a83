/*
 * Wraps a list of capture GUIDs under the JSON key "capture_uuid_list" for Newtonsoft.Json.
 */
namespace DataStudio.DataAccess.Cloud
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json;

    #endregion

    public class CaptureUuidDao
    {
        [JsonProperty(PropertyName = "capture_uuid_list")]
        public List<Guid> CaptureUuidList { get; set; }
    }
}
