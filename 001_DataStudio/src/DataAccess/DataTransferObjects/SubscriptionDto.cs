/*
 * A subscription read from JSON: uuid, display name, read-only and offline-edit flags, and an
 * optional segment limit per project. It derives from ObservableContent, yet its auto-properties
 * raise no change notifications themselves.
 */
using DataStudio.Common.Utilities;
using Newtonsoft.Json;
using System;

namespace DataStudio.DataAccess.DataTransferObjects
{
    public class SubscriptionDto : ObservableContent
    {
        [JsonProperty(PropertyName = "uuid")]
        public Guid Uuid { get; set; }

        [JsonProperty(PropertyName = "display_name")]
        public string DisplayName { get; set; }

        [JsonProperty(PropertyName = "is_read_only")]
        public bool IsReadOnly { get; set; }

        [JsonProperty(PropertyName = "can_edit_offline")]
        public bool CanEditOffline { get; set; }

        /// <summary>
        /// Null when the key is missing or null in the JSON.
        /// </summary>
        [JsonProperty(PropertyName = "max_project_segments")]
        public int? MaxProjectSegments { get; set; }
    }
}
