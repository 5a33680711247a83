/*
 * Fetches the team name and its CPU and storage credit figures from the team-info/ endpoint into
 * this object. Get sends the request through the ConnectionDao passed to the constructor,
 * deserializes the body into a temporary TeamInfoDao and copies its five properties here. The
 * connection's result object is returned in every case, marked with ErrorResponse when parsing
 * fails.
 */
namespace DataStudio.DataAccess.Cloud
{
    #region Using Directives

    using System;
    using Common.Utilities;
    using DataTransferObjects;
    using Newtonsoft.Json;
    using Support;

    #endregion

    public class TeamInfoDao : ObservableContent
    {
        #region Private Fields

        private readonly ConnectionDao connection;

        #endregion

        #region Public Properties

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "cpu_usage_subscription")]
        public CreditDto CpuUsageSubscription { get; set; }

        [JsonProperty(PropertyName = "cpu_usage_purchased")]
        public CreditDto CpuUsagePurchased { get; set; }

        [JsonProperty(PropertyName = "storage_usage_subscription")]
        public CreditDto StorageUsageSubscription { get; set; }

        [JsonProperty(PropertyName = "storage_usage_purchased")]
        public CreditDto StorageUsagePurchased { get; set; }

        #endregion

        #region Constructors

        public TeamInfoDao(ConnectionDao connection)
        {
            this.connection = connection;
        }

        #endregion

        #region Public Methods

        public DataAccessResults Get()
        {
            var url = "team-info/";
            var dataAccessResults = connection.Get(url);

            // Properties change only on a successful request; a failed one leaves them as they
            // were.
            if (dataAccessResults.Success)
            {
                try
                {
                    // Json.NET builds the temporary through the only constructor, with a null
                    // connection. An empty body gives null, so reading it below throws into the
                    // catch.
                    var teamInfo = JsonConvert.DeserializeObject<TeamInfoDao>(dataAccessResults.ResponseContent);

                    Name = teamInfo.Name;
                    CpuUsageSubscription = teamInfo.CpuUsageSubscription;
                    CpuUsagePurchased = teamInfo.CpuUsagePurchased;
                    StorageUsageSubscription = teamInfo.StorageUsageSubscription;
                    StorageUsagePurchased = teamInfo.StorageUsagePurchased;
                }
                catch (Exception exception)
                {
                    dataAccessResults.ErrorResponse("Parse failed");
                    LogManager.ServerLog("TeamInfo Get", exception);
                }
            }

            return dataAccessResults;
        }

        #endregion
    }
}
