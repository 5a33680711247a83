/*
 * Loads the current team's subscription from the v2 team-subscription endpoint into this instance.
 * Get copies the team, identifier, subscription, active flag and expiry from the reply, then
 * passes the updated object to the main model to update the base project directory.
 */
using System;
using DataStudio.Common.Utilities;
using DataStudio.DataAccess.DataTransferObjects;
using DataStudio.Support;
using Newtonsoft.Json;

namespace DataStudio.DataAccess.Cloud;

public class TeamSubscriptionDao : ObservableContent
{
    private ConnectionDao connection;

    [JsonProperty(PropertyName = "team_uuid")]
    public Guid TeamUuid { get; set; }

    [JsonProperty(PropertyName = "team")]
    public string Team { get; set; }

    [JsonProperty(PropertyName = "subscription")]
    public SubscriptionDto SubscriptionDto { get; set; }

    /// <summary>
    /// A public field rather than a property, but its JsonProperty attribute still maps it to the
    /// "active" key.
    /// </summary>
    [JsonProperty(PropertyName = "active")]
    public bool Active;

    [JsonProperty(PropertyName = "expires")]
    public DateTime? Expires { get; set; }

    public TeamSubscriptionDao(ConnectionDao connection)
    {
        this.connection = connection;
    }

    public DataAccessResults Get()
    {
        var endPoint = "v2/team-subscription/";
        var results = connection.Get(endPoint);
        if (results.Success)
        {
            // An exception thrown by the parse or by the directory update is logged and turns the
            // successful result into an error. Any fields already copied keep their new values.
            try
            {
                var team = JsonConvert.DeserializeObject<TeamSubscriptionDao>(results.ResponseContent);
                Team = team.Team;
                TeamUuid = team.TeamUuid;
                SubscriptionDto = team.SubscriptionDto;
                Active = team.Active;
                Expires = team.Expires;
                DataStudio.Support.MainWindowSupport.Model.UpdateBaseProjectDirectory(this);
            }
            catch (Exception e)
            {
                results.ErrorResponse("Parse failed");
                LogManager.ServerLog("TeamSubscription Get", e);
            }
        }

        return results;
    }
}
