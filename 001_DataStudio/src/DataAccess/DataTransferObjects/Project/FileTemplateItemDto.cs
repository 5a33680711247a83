/*
 * Describes one part of a file name template. Its position, kind and value go to JSON, and its
 * display name stays in memory only.
 */
using DataStudio.Common.Utilities.Enumerations;
using Newtonsoft.Json;

namespace DataStudio.DataAccess.DataTransferObjects.Project
{
    public class FileTemplateItemDto
    {
        /// <summary>
        /// There is no parameterless constructor, so Newtonsoft.Json builds objects through this
        /// one. DisplayName is ignored in JSON, so objects read from a file get no display name
        /// from it.
        /// </summary>
        public FileTemplateItemDto(int itemOrderNumber, FileTemplateItemType itemType, string itemValue, string displayName)
        {
            ItemOrderNumber = itemOrderNumber;
            ItemType = itemType;
            ItemValue = itemValue;
            DisplayName = displayName;
        }

        [JsonProperty(PropertyName = "item_order_number")]
        public int ItemOrderNumber { get; set; }

        [JsonProperty(PropertyName = "item_type")]
        public FileTemplateItemType ItemType { get; set; }

        [JsonProperty(PropertyName = "item_value")]
        public string ItemValue { get; set; }

        [JsonIgnore]
        public string DisplayName { get; set; }
    }
}
