/*
 * Holds the login form's values (user name, server address, remember-me flag and proxy settings)
 * as observable properties, and copies them to and from the application's stored settings.
 * RefreshUserSettings fills the form from the stored UserSettings object, and SaveUserSettings
 * writes the form back and saves; both handle the same eight values. ShowProxyCredentials is
 * derived from two flags, so the setter of each flag also announces it.
 */
using DataStudio.Common.Utilities;

namespace DataStudio.Models.Common
{
    public class LoginModel : ObservableContent
    {
        private string username;
        private string serverAddress;
        private bool rememberMe;
        private bool isProxyEnabled;
        private string httpProxy;
        private string httpsProxy;
        private bool proxyUsesCredentials;
        private string proxyUsername;

        #region Observables
        public string Username
        {
            get
            {
                return this.username;
            }
            set
            {
                this.username = value;
                this.OnPropertyChanged("Username");
            }
        }

        public string ServerAddress
        {
            get { return this.serverAddress; }
            set
            {
                this.serverAddress = value;
                this.OnPropertyChanged("ServerAddress");
            }
        }

        public bool RememberMe
        {
            get { return this.rememberMe; }
            set
            {
                this.rememberMe = value;
                this.OnPropertyChanged("RememberMe");
            }
        }

        public bool ShowProxyCredentials
        {
            // True only when a proxy is enabled and set to use credentials; either flag being
            // false hides the credential fields.
            get { return this.ProxyUsesCredentials && this.IsProxyEnabled; }
        }

        public bool IsProxyEnabled
        {
            get { return this.isProxyEnabled; }
            set
            {
                this.isProxyEnabled = value;
                this.OnPropertyChanged("IsProxyEnabled");
                // ShowProxyCredentials has no setter of its own, so the setters of both its input
                // flags must raise it or bound views keep its old value.
                this.OnPropertyChanged("ShowProxyCredentials");
            }
        }

        public string HttpProxy
        {
            get { return this.httpProxy; }
            set
            {
                this.httpProxy = value;
                this.OnPropertyChanged("HttpProxy");
            }
        }

        public string HttpsProxy
        {
            get { return this.httpsProxy; }
            set
            {
                this.httpsProxy = value;
                this.OnPropertyChanged("HttpsProxy");
            }
        }

        public bool ProxyUsesCredentials
        {
            get { return this.proxyUsesCredentials; }
            set
            {
                this.proxyUsesCredentials = value;
                this.OnPropertyChanged("ProxyUsesCredentials");
                // Same re-announcement as in IsProxyEnabled, for the second input flag.
                this.OnPropertyChanged("ShowProxyCredentials");
            }
        }

        public string ProxyUsername
        {
            get { return this.proxyUsername; }
            set
            {
                this.proxyUsername = value;
                this.OnPropertyChanged("ProxyUsername");
            }
        }
        #endregion Observables

        #region User Settings
        /// <summary>
        /// Assigns through the public setters rather than the fields, so every loaded value raises
        /// its change notification and bound controls update.
        /// </summary>
        public void RefreshUserSettings()
        {
            // Reads the shared default settings instance, so the values last stored there are what
            // the form shows.
            var userSettings = DataStudio.Properties.Settings.Default.UserSettings;
            Username = userSettings.UserName;
            RememberMe = userSettings.RememberMe;
            ServerAddress = userSettings.ServerAddress;
            IsProxyEnabled = userSettings.IsProxyEnabled;
            HttpProxy = userSettings.HttpProxy;
            HttpsProxy = userSettings.HttpsProxy;
            ProxyUsesCredentials = userSettings.ProxyUsesCredentials;
            ProxyUsername = userSettings.ProxyUsername;
        }

        /// <summary>
        /// Copies the current form values onto the stored settings object and then persists them;
        /// these are the same eight values RefreshUserSettings reads.
        /// </summary>
        public void SaveUserSettings()
        {
            var userSettings = DataStudio.Properties.Settings.Default.UserSettings;
            userSettings.UserName = this.Username;
            userSettings.RememberMe = this.RememberMe;
            userSettings.ServerAddress = this.ServerAddress;
            userSettings.IsProxyEnabled = this.IsProxyEnabled;
            userSettings.HttpProxy = this.HttpProxy;
            userSettings.HttpsProxy = this.HttpsProxy;
            userSettings.ProxyUsesCredentials = this.ProxyUsesCredentials;
            userSettings.ProxyUsername = this.ProxyUsername;
            // Without this call the copied values only change the in-memory settings object and
            // are not written to storage.
            DataStudio.Properties.Settings.Default.Save();
        }
        #endregion User Settings
    }
}
