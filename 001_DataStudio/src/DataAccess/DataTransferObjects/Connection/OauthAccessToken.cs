/*
 * Holds an OAuth token response read from or written to JSON: the access and refresh tokens, their
 * scope and type, the lifetime in expires_in, an expiry time and a user name.
 */
using System;
using Newtonsoft.Json;

namespace DataStudio.DataAccess.DataTransferObjects.Connection;

public class OauthAccessToken
{
    [JsonProperty(PropertyName = "access_token")]
    public string AccessToken { get; set; }

    /// <summary>
    /// How long until the access token expire
    /// </summary>
    [JsonProperty(PropertyName = "expires_in")]
    public int ExpiresIn { get; set; }

    [JsonProperty(PropertyName = "refresh_token")]
    public string RefreshToken { get; set; }

    [JsonProperty(PropertyName = "scope")]
    public string Scope { get; set; }

    [JsonProperty(PropertyName = "token_type")]
    public string TokenType { get; set; }

    /// <summary>
    /// Kept separately from ExpiresIn, since nothing in this class derives one from the other.
    /// </summary>
    [JsonProperty(PropertyName = "time_expired")]
    public DateTime TimeExpired { get; set; }

    [JsonProperty(PropertyName = "username")]
    public string UserName { get; set; }
}
