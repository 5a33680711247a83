using System;
using System.Text;
using DataStudio.Common.Utilities;
using DataStudio.DataAccess.DataTransferObjects.Connection;
using DataStudio.Properties;
using DataStudio.Support;
using Newtonsoft.Json;
using RestSharp;

namespace DataStudio.DataAccess.Cloud;

/// <summary>
/// Authenticated REST connection to the cloud. Connect builds the client through
/// ConnectionSupport and obtains an OAuth token; every other call sends that token and returns
/// the checked reply.
/// </summary>
public class ConnectionDao
{
    /// <summary>
    /// Name under which the token is stored protected for the current user; ProjectWindow reads it
    /// back at start.
    /// </summary>
    private const string TOKEN_FILE_NAME = "jv.phx";

    private RestClient restClient;

    public OauthAccessToken AccessToken { get; private set; }

    /// <summary>
    /// True once a token was obtained and until Disconnect.
    /// </summary>
    public bool IsConnected => AccessToken != null;

    /// <summary>
    /// False once the token lifetime has passed; the next call then refreshes it.
    /// </summary>
    public bool IsTokenValid => AccessToken != null && AccessToken.TimeExpired > DateTime.UtcNow;

    /// <summary>
    /// Signs in with user name and password (OAuth password grant). The proxy password is only
    /// used when the proxy settings require credentials.
    /// </summary>
    public DataAccessResults Connect(string serverAddress, string username, string password, string proxyPass = "")
    {
        restClient = ConnectionSupport.SetupRestClient(serverAddress, ConnectionSupport.SetupProxy(proxyPass));

        var request = CreateTokenRequest("password");
        request.AddParameter("username", username);
        request.AddParameter("password", password);

        var results = RequestAccessToken(request, username);
        if (results.Success)
        {
            AfterSignIn();
        }

        return results;
    }

    /// <summary>
    /// Signs in with a saved token; an expired token is exchanged through its refresh token.
    /// </summary>
    public DataAccessResults Connect(string serverAddress, OauthAccessToken accessToken)
    {
        restClient = ConnectionSupport.SetupRestClient(serverAddress, ConnectionSupport.SetupProxy());
        AccessToken = accessToken;

        var results = new DataAccessResults();
        if (IsTokenValid)
        {
            results.SuccessResponse("Signed in with saved token");
        }
        else
        {
            results = RefreshAccessToken();
        }

        if (results.Success)
        {
            AfterSignIn();
        }

        return results;
    }

    /// <summary>
    /// Drops the token and the saved copy, so the next start asks for credentials again.
    /// </summary>
    public void Disconnect()
    {
        AccessToken = null;
        Encryption.Delete(TOKEN_FILE_NAME);
    }

    /// <summary>
    /// Builds the client from the saved server address when none exists yet, so calls that need
    /// no sign-in (server logs) can be sent.
    /// </summary>
    public void PrepareClient()
    {
        var serverAddress = Settings.Default.UserSettings?.ServerAddress;
        if (restClient != null || string.IsNullOrEmpty(serverAddress))
        {
            return;
        }

        try
        {
            restClient = ConnectionSupport.SetupRestClient(serverAddress, ConnectionSupport.SetupProxy());
        }
        catch (UriFormatException)
        {
            restClient = null;
        }
    }

    public bool IsConnectionReady()
    {
        return restClient != null;
    }

    /// <summary>
    /// Sets the request and read/write timeout in milliseconds for the following calls.
    /// </summary>
    public void SetTimeOutLength(int timeOutLength)
    {
        if (restClient == null)
        {
            return;
        }

        restClient.Timeout = timeOutLength;
        restClient.ReadWriteTimeout = timeOutLength;
    }

    public DataAccessResults Get(string endPoint)
    {
        return Execute(new RestRequest(endPoint, Method.GET));
    }

    public DataAccessResults Post(IRestRequest request)
    {
        return Execute(request);
    }

    public DataAccessResults Post(string endPoint, object body)
    {
        return Execute(CreateRequest(endPoint, Method.POST, body));
    }

    public DataAccessResults Put(string endPoint, object body)
    {
        return Execute(CreateRequest(endPoint, Method.PUT, body));
    }

    public DataAccessResults Patch(string endPoint, object body)
    {
        return Execute(CreateRequest(endPoint, Method.PATCH, body));
    }

    public DataAccessResults Delete(string endPoint, object body)
    {
        return Execute(CreateRequest(endPoint, Method.DELETE, body));
    }

    /// <summary>
    /// Posts with the application API key instead of the user token; used for server logs, which
    /// are also sent before anyone signs in.
    /// </summary>
    public DataAccessResults PostWithApiAuthorization(string endPoint, object body)
    {
        var request = CreateRequest(endPoint, Method.POST, body);
        request.AddHeader("Authorization", $"Api-Key {ConnectionSupport.API_KEY}");
        return Send(request);
    }

    /// <summary>
    /// Exchanges the refresh token for a new access token.
    /// </summary>
    public DataAccessResults RefreshAccessToken()
    {
        var request = CreateTokenRequest("refresh_token");
        request.AddParameter("refresh_token", AccessToken?.RefreshToken);

        return RequestAccessToken(request, AccessToken?.UserName);
    }

    private static RestRequest CreateRequest(string endPoint, Method method, object body)
    {
        var request = new RestRequest(endPoint, method);
        if (body != null)
        {
            request.AddParameter("application/json", JsonConvert.SerializeObject(body, Formatting.None), ParameterType.RequestBody);
        }

        return request;
    }

    /// <summary>
    /// Form post to the token endpoint ConnectionSupport set up, carrying the client credentials.
    /// </summary>
    private static RestRequest CreateTokenRequest(string grantType)
    {
        var credentials = ConnectionSupport.OauthCredentials;
        var request = new RestRequest(credentials.Endpoint.AbsoluteUri, Method.POST);
        request.AddParameter("grant_type", grantType);
        request.AddParameter("client_id", credentials.ClientID);
        request.AddParameter("client_secret", credentials.ClientSecret);

        return request;
    }

    /// <summary>
    /// On success keeps the token (with its expiry moment and user name) and saves it when the
    /// settings allow; on failure the token is dropped and the server's OAuth error is reported.
    /// </summary>
    private DataAccessResults RequestAccessToken(IRestRequest request, string username)
    {
        var response = restClient.Execute(request);
        var results = new DataAccessResults();

        if (RestClientSupport.CheckResponseCode(response.StatusCode))
        {
            var accessToken = JsonConvert.DeserializeObject<OauthAccessToken>(response.Content);
            accessToken.TimeExpired = DateTime.UtcNow.AddSeconds(accessToken.ExpiresIn);
            accessToken.UserName = username;
            AccessToken = accessToken;

            if (ConnectionSupport.OauthCredentials.SaveToken)
            {
                Encryption.Protect(Encoding.ASCII.GetBytes(JsonConvert.SerializeObject(accessToken)), TOKEN_FILE_NAME);
            }

            results.SuccessResponse(response);
            return results;
        }

        AccessToken = null;
        ServerLoginErrorDao loginError = null;
        try
        {
            loginError = JsonConvert.DeserializeObject<ServerLoginErrorDao>(response.Content);
        }
        catch (JsonException)
        {
            // Not an OAuth error body; the general check below reads it
        }

        if (!string.IsNullOrEmpty(loginError?.ErrorDescription))
        {
            results.ErrorResponse(loginError.ErrorDescription, response.StatusCode);
            return results;
        }

        return RestClientSupport.VerifyResponse(response);
    }

    /// <summary>
    /// Loads the client details sent with server logs and the team member they belong to.
    /// </summary>
    private void AfterSignIn()
    {
        ConnectionSupport.LoadClientInformation();

        var userInfoResults = new UserInfoDao(this).Get();
        if (userInfoResults.Success)
        {
            var userInfo = JsonConvert.DeserializeObject<UserInfoDao>(userInfoResults.ResponseContent);
            ConnectionSupport.UpdateTeamMemberUuid(userInfo?.TeamMemberUuid);
        }
    }

    /// <summary>
    /// Refreshes an expired token first, then sends the request with the user token.
    /// </summary>
    private DataAccessResults Execute(IRestRequest request)
    {
        if (AccessToken != null && !IsTokenValid && !string.IsNullOrEmpty(AccessToken.RefreshToken))
        {
            var refreshResults = RefreshAccessToken();
            if (!refreshResults.Success)
            {
                return refreshResults;
            }
        }

        if (AccessToken != null)
        {
            request.AddHeader("Authorization", $"Bearer {AccessToken.AccessToken}");
        }

        return Send(request);
    }

    private DataAccessResults Send(IRestRequest request)
    {
        var results = new DataAccessResults();
        if (restClient == null)
        {
            results.ErrorResponse("Not connected to the server");
            return results;
        }

        request.AddHeader("Accept", "application/json, text/plain, */*");
        var response = restClient.Execute(request);

        return RestClientSupport.VerifyResponse(response);
    }
}
