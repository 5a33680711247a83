namespace DataStudio.Properties
{
    #region Using Directives

    using System;
    using System.IO;

    using DataStudio.Models.Common.Settings;

    using Newtonsoft.Json;

    #endregion

    /// <summary>
    /// Per-user application settings, kept as JSON in the user's application-data folder. Default
    /// is read from that file on first use; Save writes it back.
    /// </summary>
    public class Settings
    {
        private static readonly object SaveLock = new object();

        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace };

        public static string FilePath { get; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Resources.CompanyName, Resources.AppTitle, "settings.json");

        public static Settings Default { get; } = Load();

        public UserSettings UserSettings { get; set; } = new UserSettings();

        /// <summary>
        /// JSON of the imported device plugins.
        /// </summary>
        public string DevicePlugins { get; set; } = "";

        /// <summary>
        /// Documents\&lt;company name&gt;\Projects until a sign-in sets the team's directory or
        /// the user picks another.
        /// </summary>
        public string BaseProjectDirectory { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Resources.CompanyName, "Projects");

        public string ExportFolderLocation { get; set; } = "";

        public void Save()
        {
            lock (SaveLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(this, Formatting.Indented, JsonSettings));
            }
        }

        /// <summary>
        /// With no file yet every setting has its default.
        /// </summary>
        private static Settings Load()
        {
            if (!File.Exists(FilePath))
            {
                return new Settings();
            }
            return JsonConvert.DeserializeObject<Settings>(File.ReadAllText(FilePath), JsonSettings) ?? new Settings();
        }
    }
}
