/*
 * Holds the process-wide connection state for the cloud server: details about this installation,
 * the base address, OAuth credentials and an optional proxy. LoadClientInformation builds
 * ClientInformation and a JSON copy of it from the registry, the entry assembly, the current
 * culture and saved user settings. UpdateTeamMemberUuid keeps both copies and the saved settings
 * in step. SetupProxy turns the user's proxy settings into a WebProxy that can be passed to
 * SetupRestClient. That method normalizes the address with BuildBaseServerUrl, replaces
 * BaseAddress and OauthCredentials, and returns a new RestClient. Everything is static, so each
 * call overwrites what earlier calls set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using DataStudio.Common.Utilities;
using DataStudio.DataAccess.DataTransferObjects.Connection;
using DataStudio.Properties;
using Microsoft.Win32;
using Newtonsoft.Json;
using RestSharp;

namespace DataStudio.Support
{
    public static class ConnectionSupport
    {
        /// <summary>
        /// Milliseconds; used for both the overall timeout and the read/write timeout of the client
        /// built by SetupRestClient.
        /// </summary>
        public const int TIMEOUT_LENGTH = 30000;
        public const string API_KEY = "YOUR_API_KEY";

        /// <summary>
        /// Its decimal string is the argument to Encryption.GetUserHashGuid that produces
        /// ClientInformation.Identifier, so the identifier depends on this value.
        /// </summary>
        private const int identifierEntropy = 117971960;

        /// <summary>
        /// Set together with ClientInformationSerialized by LoadClientInformation; stays null (and
        /// the JSON stays empty) until a load succeeds.
        /// </summary>
        public static ClientInformation ClientInformation { get; private set; }
        public static string ClientInformationSerialized { get; private set; } = "";

        /// <summary>
        /// Replaced on every SetupRestClient call, pointing at that client's token endpoint and
        /// proxy.
        /// </summary>
        public static OauthCredentials OauthCredentials { get; set; }

        /// <summary>
        /// Available subscription UUIDs for the cloud service. Please note: this is subject to change.
        /// </summary>
        public static readonly List<Guid> SupportedSubscriptionUuids = new List<Guid>
        {
            new Guid("2a2c03b0-4974-45b5-8351-99e30232dd2e"),
            new Guid("058f76b9-edf4-4a83-930a-069783650500"),
            new Guid("56eada75-e049-47bc-bf73-535b8666c91d"),
            new Guid("6f3db5ae-752c-4c99-a773-054cd3ad8ce0"),
            new Guid("7456b33b-c110-4294-b328-7f617ba3e873"),
            new Guid("aa840c53-0bc7-4eb6-acee-f39f625a89b6"),
            new Guid("21932119-7e0a-4dff-9c62-d96d543760cb"),
            new Guid("0903d79e-9846-46b4-8d1f-c529907da72d"),
        };

        /// <summary>
        /// Normalized server address ending in a slash, set by SetupRestClient.
        /// </summary>
        public static string BaseAddress { get; private set; } = "";

        public static void LoadClientInformation()
        {
            // Both start empty, so a failed registry read still leaves usable strings for the
            // object built below.
            var windowsVersionValue = "";
            var windowsBuildNumberValue = "";
            try
            {
                // Registry.GetValue returns null when the key itself is missing, and the ToString
                // call then throws; the catch logs it and the build goes on. A missing value name
                // yields the empty-string default instead.
                windowsVersionValue = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ReleaseId", "").ToString();
                windowsBuildNumberValue = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentBuildNumber", "").ToString();
            }
            catch (Exception e)
            {
                LogManager.ServerLog("WindowsRegistry", e);
            }

            // A separate try: the properties are replaced only when the whole object is built, so
            // a failure keeps any earlier ClientInformation and its JSON.
            try
            {
                var newClientInformation = new ClientInformation
                {
                    ApplicationVersion = Assembly.GetEntryAssembly()?.GetName()?.Version?.ToString(),
                    WindowsVersion = windowsVersionValue,
                    WindowsBuildNumber = windowsBuildNumberValue,
                    Identifier = Encryption.GetUserHashGuid(identifierEntropy.ToString()),
                    LocaleName = CultureInfo.CurrentCulture?.Name,
                    LocalDisplayName = CultureInfo.CurrentCulture?.NativeName,
                    TeamMemberUuid = Settings.Default.UserSettings?.TeamMemberUuid,
                };
                ClientInformation = newClientInformation;
                // Every later change to ClientInformation must refresh this copy too, as
                // UpdateTeamMemberUuid does.
                ClientInformationSerialized = JsonConvert.SerializeObject(newClientInformation);

            }
            catch (Exception e)
            {
                LogManager.ServerLog("ClientInformation", e);
            }
        }

        public static void UpdateTeamMemberUuid(Guid? teamMemberUuid)
        {
            // Does nothing, not even saving settings, until LoadClientInformation has succeeded.
            if (ClientInformation == null) { return; }
            ClientInformation.TeamMemberUuid = teamMemberUuid;

            ClientInformationSerialized = JsonConvert.SerializeObject(ClientInformation);
            // Persisted so the next LoadClientInformation reads the same value back from settings.
            Settings.Default.UserSettings.TeamMemberUuid = teamMemberUuid;
            Settings.Default.Save();
        }

        public static RestClient SetupRestClient(string serverAddress, WebProxy proxy = null)
        {
            // These ServicePointManager settings are process-wide and apply to all later
            // connections, not only this client: TLS 1.2 only, and a certificate is accepted only
            // when the platform reported no policy errors.
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            ServicePointManager.ServerCertificateValidationCallback = delegate (
                object sender,
                X509Certificate cert,
                X509Chain chain,
                SslPolicyErrors sslPolicyErrors) { return sslPolicyErrors == SslPolicyErrors.None; };
            BaseAddress = BuildBaseServerUrl(serverAddress);
            var newRestClient = new RestClient(BaseAddress)
            {
                Proxy = proxy,
                Timeout = TIMEOUT_LENGTH,
                ReadWriteTimeout = TIMEOUT_LENGTH
            };

            var saveToken = false;
            if (Settings.Default.UserSettings != null)
            {
                // The token is saved only when Remember me is on and the proxy needs no
                // credentials; with no user settings it is not saved.
                saveToken = Settings.Default.UserSettings.RememberMe && !Settings.Default.UserSettings.ProxyUsesCredentials;
            }

            // new Uri throws for an empty or relative BaseAddress, so the server address must be
            // absolute by this point.
            OauthCredentials = new OauthCredentials
            {
                Endpoint = new Uri(new Uri(BaseAddress), Resources.OAuthTokenPath),
                Proxy = proxy,
                SaveToken = saveToken
            };

            return newRestClient;
        }

        public static string BuildBaseServerUrl(string serverAddress)
        {
            serverAddress = serverAddress?.Trim();
            if (!string.IsNullOrEmpty(serverAddress) && !serverAddress.EndsWith("/"))
            {
                serverAddress += "/";
            }

            return serverAddress;
        }

        /// <summary>
        /// Returns null, meaning no proxy, when there are no user settings or the proxy is
        /// disabled.
        /// </summary>
        public static WebProxy SetupProxy(string proxyPass = "")
        {
            WebProxy proxy = null;
            var userSettings = Settings.Default.UserSettings;
            if (userSettings == null)
            {
                return proxy;
            }

            if (userSettings.IsProxyEnabled)
            {
                // The proxy is chosen by the server's scheme: an address starting with "https" in
                // any letter case uses HttpsProxy, anything else uses HttpProxy.
                var serverUsesHttps = userSettings.ServerAddress.StartsWith("https", StringComparison.OrdinalIgnoreCase);
                var proxyCredentialsRequired = userSettings.ProxyUsesCredentials;

                // Credentials pair the saved user name with the password passed in, and are set
                // only when the settings require them; local addresses skip the proxy.
                proxy = new WebProxy
                {
                    Address = serverUsesHttps ? new Uri(userSettings.HttpsProxy) : new Uri(userSettings.HttpProxy),
                    Credentials = proxyCredentialsRequired ? new NetworkCredential(userSettings.ProxyUsername, proxyPass) : null,
                    BypassProxyOnLocal = true,
                };
            }

            return proxy;
        }
    }
}
