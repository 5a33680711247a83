/*
 * Builds one log entry and posts it to the server's log endpoint. Application is fixed, StackTrace
 * and ClientInformation default to empty strings, and Add sends the entry through the main
 * window's shared connection.
 */
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.Support;
using Newtonsoft.Json;

namespace DataStudio.DataAccess.Cloud;

public class LogDao
{
    [JsonProperty(PropertyName = "loglevel")]
    public LogLevel LogLevel { get; set; }

    [JsonProperty(PropertyName = "application")]
    public string Application => "Data Studio - Windows";

    [JsonProperty(PropertyName = "message")]
    public string Message { get; set; }

    [JsonProperty(PropertyName = "stacktrace")]
    public string StackTrace { get; set; } = "";

    [JsonProperty(PropertyName = "username")]
    public string UserName { get; set; }

    [JsonProperty(PropertyName = "tag")]
    public LogTag Tag { get; set; }

    [JsonProperty(PropertyName = "client_information")]
    public string ClientInformation { get; set; } = "";

    [JsonProperty(PropertyName = "browser")]
    public string Browser { get; set; }

    /// <summary>
    /// Does nothing if the connection is not ready after PrepareClient. When a post is made, its
    /// result is discarded.
    /// </summary>
    public void Add()
    {
        // string.Format with no arguments simply yields "log/".
        var endPoint = string.Format("log/");
        var connection = DataStudio.Support.MainWindowSupport.Model.ConnectModel.Connection;
        connection.PrepareClient();
        if (connection.IsConnectionReady())
        {
            // Set timeout to short (4 seconds)
            connection.SetTimeOutLength(4000);
            connection.PostWithApiAuthorization(endPoint, this);
            // Reset back to 30 seconds
            connection.SetTimeOutLength(ConnectionSupport.TIMEOUT_LENGTH);
        }
    }
}
