/*
 * Credit totals read from the JSON keys credits and credits_used; either is null when the key is
 * missing or null.
 */
using Newtonsoft.Json;

namespace DataStudio.DataAccess.DataTransferObjects
{
    public class CreditDto
    {
        [JsonProperty(PropertyName = "credits")]
        public double? Credits { get; set; }

        [JsonProperty(PropertyName = "credits_used")]
        public double? CreditsUsed { get; set; }
    }
}
