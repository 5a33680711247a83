using System.Windows;
using DataStudio.Support;

namespace DataStudio
{
    /// <summary>
    /// The application: opens the ProjectWindow as its start window. Both work windows shut the
    /// application down themselves when they close, so the shutdown is explicit.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Runs before the start window opens: builds the event log on this thread, whose
        /// dispatcher its queue timer needs, loads the client details every server log sends, and
        /// builds the device-plugin catalogue (reading it fills it) that capture mode checks.
        /// The sign-in and licence checks run when the ProjectWindow has loaded.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            _ = LogManager.Model;
            ConnectionSupport.LoadClientInformation();
            _ = DevicePluginSupport.Model.DevicePluginsLoaded;
        }
    }
}
