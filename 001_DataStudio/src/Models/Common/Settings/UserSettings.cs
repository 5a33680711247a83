/*
 * Per-user preferences, stored in the application settings and edited through SettingsModel. The
 * constructor applies the three Reset methods for defaults, turns proxy use off, turns RememberMe
 * on, leaves RecentProjects null and starts both DTO lists empty. SettingsModel.Reset calls the
 * same Reset methods to restore one tab.
 */
namespace DataStudio.Models.Common.Settings
{
    #region Using Directives

    using System;
    using System.Collections.Generic;

    using DataStudio.DataAccess.DataTransferObjects;

    using Newtonsoft.Json;

    using Properties;
    #endregion

    [Serializable]
    public class UserSettings
    {
        #region Public Properties

        public bool EnableMqttSnImport { get; set; }

        public string ServerAddress { get; set; }

        public string UserName { get; set; }

        public Guid? TeamMemberUuid { get; set; }

        public bool RememberMe { get; set; }

        public bool IsProxyEnabled { get; set; }

        public string HttpProxy { get; set; }

        public string HttpsProxy { get; set; }

        public bool ProxyUsesCredentials { get; set; }

        public string ProxyUsername { get; set; }

        // DEPRECATED
        public List<RecentProject> RecentProjects { get; set; }

        public List<RecentProjectDto> RecentProjectDtos { get; set; }

        public List<BaseProjectDirectoryDto> BaseProjectDirectoryDtos { get; set; }

        public bool IsCloudSyncDisabled { get; set; }

        public string PythonPath { get; set; }

        #endregion


        #region Constructors

        public UserSettings()
        {
            ResetGeneralSettings();
            ResetCaptureSettings();
            ResetNetworkSettings();

            IsProxyEnabled = false;

            ProxyUsesCredentials = false;

            RememberMe = true;

            RecentProjects = null;

            RecentProjectDtos = new List<RecentProjectDto>();
            BaseProjectDirectoryDtos = new List<BaseProjectDirectoryDto>();
        }

        #endregion

        #region Public Methods

        public void ResetGeneralSettings()
        {
            // General defaults cover only the Python path. An empty string means no Python DLL is
            // set, which SettingsModel's general rule accepts.
            PythonPath = "";
        }

        public void ResetCaptureSettings()
        {
            EnableMqttSnImport = false;
        }

        public void ResetNetworkSettings()
        {
            // The default address comes from the application resources, so restoring the Network
            // tab brings it back.
            ServerAddress = Resources.UrlNorleRioCloud;
        }

        #endregion
    }
}
