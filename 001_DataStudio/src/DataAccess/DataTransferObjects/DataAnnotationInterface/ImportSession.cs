/*
 * Describes one labelled session exchanged as JSON with the data annotation tool: a name, optional
 * parameter and preprocessing strings, an optional verification id, and its segments.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DataStudio.DataAccess.DataTransferObjects.DataAnnotationInterface;

public class ImportSession
{
    [JsonProperty(PropertyName = "session_name")]
    public string SessionName { get; set; }

    /// <summary>
    /// With NullValueHandling.Ignore, this key and the two below are left out of the output when
    /// null, rather than written as null.
    /// </summary>
    [JsonProperty(PropertyName = "session_parameters", NullValueHandling = NullValueHandling.Ignore)]
    public string SessionParameters { get; set; }

    [JsonProperty(PropertyName = "preprocess", NullValueHandling = NullValueHandling.Ignore)]
    public string Preprocess { get; set; }

    /// <summary>
    /// If this session has been tampered with or not.
    /// </summary>
    [JsonProperty(PropertyName = "verification_id", NullValueHandling = NullValueHandling.Ignore)]
    public Guid? VerificationId { get; set; } = null;

    /// <summary>
    /// The segments.
    /// </summary>
    [JsonProperty(PropertyName = "segments")]
    public List<ImportSegment> Segments { get; set; }
}
