/*
 * Requests the team subscription from v2/team-subscription/ through the ConnectionDao given to the
 * constructor and returns the connection's results as they are. Get does no parsing, so it never
 * sets TeamMemberUuid, which is mapped from "teammember_uuid".
 */
namespace DataStudio.DataAccess.Cloud
{
    #region Using Directives

    using System;
    using Common.Utilities;
    using Newtonsoft.Json;

    #endregion

    public class UserInfoDao : ObservableContent
    {
        #region Private Fields

        private readonly ConnectionDao connection;

        #endregion

        #region Public Properties

        [JsonProperty(PropertyName = "teammember_uuid")]
        public Guid? TeamMemberUuid { get; set; }

        #endregion

        #region Constructors

        public UserInfoDao(ConnectionDao connection)
        {
            this.connection = connection;
        }

        #endregion

        #region Public Methods

        public DataAccessResults Get()
        {
            var url = "v2/team-subscription/";
            return connection.Get(url);
        }

        #endregion
    }
}
