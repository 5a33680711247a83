/*
 * Describes the client application and its host: application version, locale, Windows version and
 * build, and identifiers. Newtonsoft.Json writes each value under a snake_case key.
 */
using System;
using Newtonsoft.Json;

namespace DataStudio.DataAccess.DataTransferObjects.Connection;

public class ClientInformation
{
    /// <summary>
    /// using a string because version doesn't matter
    /// 1.0.0.0 == 1.0.0
    /// 1.0.0.1 != 1.0.0
    /// So we store simple a complete version string
    /// 1.0.0.0
    /// </summary>
    [JsonProperty(PropertyName = "application_version")]
    public string ApplicationVersion { get; set; }

    [JsonProperty(PropertyName = "locale_name")]
    public string LocaleName { get; set; }

    /// <summary>
    /// The property is named LocalDisplayName but serializes as locale_display_name, so renaming
    /// the property does not change the JSON key.
    /// </summary>
    [JsonProperty(PropertyName = "locale_display_name")]
    public string LocalDisplayName { get; set; }

    [JsonProperty(PropertyName = "windows_version")]
    public string WindowsVersion { get; set; }

    [JsonProperty(PropertyName = "windows_build_number")]
    public string WindowsBuildNumber { get; set; }

    [JsonProperty(PropertyName = "identifier")]
    public Guid Identifier { get; set; }

    /// <summary>
    /// Nullable, so a missing teammember_uuid key leaves this null.
    /// </summary>
    [JsonProperty(PropertyName = "teammember_uuid")]
    public Guid? TeamMemberUuid { get; set; }
}
