/*
 * Carries one contract option's name, mapped to and from the JSON key "name" by Newtonsoft.Json.
 */
namespace DataStudio.DataAccess.Cloud
{
    #region Using Directives

    using Newtonsoft.Json;

    #endregion

    public class ContractOptionDao
    {
        #region Public Properties

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        #endregion
    }
}
