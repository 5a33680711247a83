using System.Windows;

namespace DataStudio
{
    /// <summary>
    /// The application: opens the ProjectWindow as its start window. Both work windows shut the
    /// application down themselves when they close, so the shutdown is explicit.
    /// </summary>
    public partial class App : Application
    {
    }
}
