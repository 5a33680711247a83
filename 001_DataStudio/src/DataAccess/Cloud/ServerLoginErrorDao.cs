/*
 * Holds a login failure body from the server: the "error" code and "error_description" text,
 * mapped by Newtonsoft.Json.
 */
namespace DataStudio.DataAccess.Cloud
{
    #region Using Directives

    using Newtonsoft.Json;

    #endregion

    public class ServerLoginErrorDao
    {
        #region Public Properties

        [JsonProperty(PropertyName = "error")]
        public string Error { get; set; }

        [JsonProperty(PropertyName = "error_description")]
        public string ErrorDescription { get; set; }

        #endregion
    }
}
