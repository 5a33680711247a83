/*
 * Lets the user rename a capture configuration in a child window. The constructor stores the
 * configuration and fills the text box with its current name, and both the Done button and the
 * Enter key handler run the same validate-then-save path in MakeUpdates. The trimmed name is
 * checked first; a failed check or a failed update shows an error toast and keeps the window open,
 * while success closes it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DataStudio.DataAccess.Cloud;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Support;

namespace DataStudio.Views.CaptureConfiguration
{
    public partial class RenameCaptureConfigurationWindow : ChildWindowBase
    {
        DataStudio.BusinessAccess.CaptureConfiguration captureConfiguration;

        public RenameCaptureConfigurationWindow(DataStudio.BusinessAccess.CaptureConfiguration captureConfiguraiton)
        {
            captureConfiguration = captureConfiguraiton;

            InitializeComponent();
            TextBoxCaptureConfigurationName.Text = captureConfiguraiton.Name;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e) => Close();

        private void ButtonDone_Click(object sender, RoutedEventArgs e) => MakeUpdates();

        private void ChildWindowBase_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only Enter is acted on, and e.Handled is not set, so every key still reaches the
            // window's controls.
            switch (e.Key)
            {
                case Key.Enter:
                    MakeUpdates();
                    break;
            }
        }

        private void MakeUpdates()
        {
            string name = TextBoxCaptureConfigurationName.Text.Trim();

            // A null result means the name passed; any other value is the error message to show.
            string checkResult = SensorConfigurationSupport.CheckConfigurationName(name, captureConfiguration);

            if (checkResult != null)
            {
                LogManager.ErrorToast.Invoke(checkResult);
                return;
            }

            // Name is assigned before Update so the saved record carries it; if Update fails, the
            // object still holds the new name.
            captureConfiguration.Name = name;
            DataAccessResults dataAccessResults = captureConfiguration.Update();

            if (dataAccessResults.Success == false)
            {
                dataAccessResults.PrintErrorToast("Could not rename sensor configuration");
                return;
            }

            Close();
        }
    }
}
