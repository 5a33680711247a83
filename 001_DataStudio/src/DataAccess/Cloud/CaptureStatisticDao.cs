/*
 * Holds one capture's name, identifier and total event count as mapped from JSON; it has no
 * behaviour of its own.
 */
using System;
using Newtonsoft.Json;

namespace DataStudio.DataAccess.Cloud;

public class CaptureStatisticDao
{
    [JsonProperty(PropertyName = "capture_name")]
    public string CaptureName { get; set; }

    [JsonProperty(PropertyName = "capture_uuid")]
    public Guid CaptureUuid { get; set; }

    [JsonProperty(PropertyName = "total_event_count")]
    public int TotalEventCount { get; set; }
}
