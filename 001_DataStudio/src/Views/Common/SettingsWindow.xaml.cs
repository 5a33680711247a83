/*
 * Edits user settings, and project settings when a project is given, through the shared
 * SettingsSupport model. The constructor loads that model from the project, the stored user
 * settings and the requested tab before the XAML is built. Done validates and writes the user
 * settings. When a project is loaded it also writes project settings and reloads capture, label
 * and knowledge pack settings. It then runs the optional callback and closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Support;

namespace DataStudio.Views.Common
{
    using Project = DataStudio.BusinessAccess.Project;
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : ChildWindowBase
    {
        /// <summary>
        /// Optional callback run after a successful save; when null, nothing extra runs.
        /// </summary>
        private Action onSaveAction;

        public SettingsWindow(Project project, DataStudio.Common.Utilities.Enumerations.SettingsWindowTab settingsTabIndex, Action onSaveAction = null)
        {
            this.onSaveAction = onSaveAction;
            SettingsSupport.Model.LoadModel(project, Properties.Settings.Default.UserSettings, settingsTabIndex);
            InitializeComponent();
        }

        public void ButtonSelectPythonPath_Click(object sender, RoutedEventArgs e)
        {
            SettingsSupport.SelectPythonPathDialog();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            string messageCancelConfirm = Properties.Resources.MessageConfirmCancel;
            MessageBoxResult result = MessageBox.Show(messageCancelConfirm, Properties.Resources.TitleConfirmCancel, MessageBoxButton.YesNo, MessageBoxImage.Asterisk);

            if (result == MessageBoxResult.Yes)
            {
                Close();
            }
        }

        private void ButtonDone_Click(object sender, RoutedEventArgs e)
        {
            // A failed validation returns with the window still open and nothing saved, so the
            // user can correct the values.
            bool isValid = SettingsSupport.Model.RunValidationRules();

            if (!isValid)
            {
                return;
            }

            SettingsSupport.Model.SetUserSettings();
            SettingsSupport.SaveUserSettings();

            // The dependent reloads follow the project save, so those areas read the newly written
            // values.
            if (SettingsSupport.Model.IsProjectLoaded)
            {
                SettingsSupport.Model.SetProjectSettings();
                SettingsSupport.SaveProjectSettings();
                CaptureDataSupport.LoadCaptureModeProperties();
                LabelExplorerSupport.LoadLabelSettings();
                ProjectExplorerSupport.Model.LoadKnowledgePackModelSettings();
            }

            if (onSaveAction != null)
            {
                onSaveAction.Invoke();
            }

            Close();
        }

        private void ButtonReset_Click(object sender, RoutedEventArgs e)
        {
            SettingsSupport.Model.Reset();
        }
    }
}
