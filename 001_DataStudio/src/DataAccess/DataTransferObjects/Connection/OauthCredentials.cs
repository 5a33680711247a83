/*
 * Groups the settings for an OAuth client: client ID and secret, endpoint, an optional web proxy,
 * and a flag for saving the token.
 */
using System;
using System.Net;

namespace DataStudio.DataAccess.DataTransferObjects.Connection;

public class OauthCredentials
{
    public string ClientID { get; set; } 
        = "YOUR_CLIENT_ID";

    public string ClientSecret { get; set; } 
        = "YOUR_CLIENT_SECRET";

    public Uri Endpoint { get; set; }

    public WebProxy Proxy { get; set; }

    public bool SaveToken { get; set; }
}
