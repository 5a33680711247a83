namespace DataStudio.Models.Common
{
    #region Using Directives

    using System;
    using System.Reflection;

    using DataStudio.Common.Utilities;
    using DataStudio.Properties;

    #endregion

    public class AboutModel : ObservableContent
    {
        #region Public Properties

        public AboutModel()
        {
            try
            {
                var assembly = Assembly.GetEntryAssembly();

                // GetEntryAssembly returns null when called from unmanaged code. In that case, as
                // after any exception below, both strings stay null.
                if (assembly != null)
                {
                    AboutBuildVersion = "Build Version: " + assembly.GetName().Version;
                    AboutCopyrightString = $"{Resources.copyrightIntro} {DateTime.Now.Year} {Resources.CompanyName}";
                }
            }
            catch
            {

            }
        }
        
        public string AboutBuildVersion { get; }

        public string AboutCopyrightString { get; }
        #endregion

        public string AboutAppName
        {
            get
            {
                return "About " + Resources.AppTitle;
            }
        }
    }
}
