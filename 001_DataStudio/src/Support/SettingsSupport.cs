using DataStudio.Models.Common;
using Microsoft.Win32;
using System.IO;

namespace DataStudio.Support
{
    /// <summary>
    /// Backs the settings window: user settings are kept in the application settings, project
    /// settings in the open project's database.
    /// </summary>
    public static class SettingsSupport
    {
        public static readonly SettingsModel Model = new SettingsModel();

        public static void SaveUserSettings()
        {
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Writes the settings of the open project to its database.
        /// </summary>
        public static void SaveProjectSettings()
        {
            var results = ProjectExplorerSupport.Model.CurrentProject.UpdateOfflineProperties();
            if (!results.Success)
            {
                results.PrintErrorToast("Could not save project settings");
            }
        }

        /// <summary>
        /// Lets the user pick the Python DLL; the path is checked when the settings are saved.
        /// </summary>
        public static void SelectPythonPathDialog()
        {
            var dialog = new OpenFileDialog
            {
                Multiselect = false,
                Filter = "Python DLL (python*.dll)|python*.dll|DLL files (*.dll)|*.dll",
                Title = "Select the Python DLL"
            };
            if (!string.IsNullOrEmpty(Model.PythonPath))
            {
                dialog.InitialDirectory = Path.GetDirectoryName(Model.PythonPath);
            }

            if (dialog.ShowDialog() == true)
            {
                Model.PythonPath = dialog.FileName;
            }
        }
    }
}
