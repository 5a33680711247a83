/*
 * Edits the capture file-name template held in FileNameTemplateSupport.Model. The constructor
 * loads the project's stored template items and separator, or the default items when none are
 * stored. Done validates the model, writes it into the settings, saves the project settings and
 * reloads the template in CaptureDataSupport before closing. Cancel closes without writing
 * anything to the settings.
 */
using DataStudio.Common.Utilities;
using DataStudio.DataAccess.DataTransferObjects.Project;
using DataStudio.Support;
using System.Windows;
using System.Windows.Input;

namespace DataStudio.Views.Capture
{
    /// <summary>
    /// Interaction logic for FileNameTemplateWindow.xaml
    /// </summary>
    public partial class FileNameTemplateWindow : ChildWindowBase
    {
        public FileNameTemplateWindow(SettingsDto captureSettings)
        {
            var templateItemDtos = captureSettings.FileTemplateItems;
            // Both null and empty fall back to the default items. The separator is still taken
            // from the settings unchanged.
            if (templateItemDtos == null || templateItemDtos.Count == 0)
            {
                templateItemDtos = FileNameTemplateSupport.GetDefaultTemplateItems();
            }

            FileNameTemplateSupport.Model.LoadFileTemplateItems(templateItemDtos);
            FileNameTemplateSupport.Model.SelectedSeparator = captureSettings.FileTemplateSeparator;

            InitializeComponent();
        }

        private void ButtonDone_Click(object sender, RoutedEventArgs e)
        {
            // When validation fails, the window stays open and nothing is saved.
            var runRulesComplete = FileNameTemplateSupport.Model.RunValidationRules();
            if (!runRulesComplete)
            {
                return;
            }

            // The order matters: the settings are updated from the model and persisted, and only
            // then does CaptureDataSupport reload its template items.
            FileNameTemplateSupport.SetFileNameTemplateSettings();
            SettingsSupport.SaveProjectSettings();
            CaptureDataSupport.LoadFileTemplateItems();
            Close();
        }

        private void ButtonReset_Click(object sender, RoutedEventArgs e)
        {
            // Reset only reloads the defaults into the model. Nothing is saved until Done.
            FileNameTemplateSupport.Model.LoadDefaultFileTemplateOptions();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ListView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ObjectHelper.ScrollViewMousePreviewOffset(ScrollViewerSettings, e);
        }
    }
}
