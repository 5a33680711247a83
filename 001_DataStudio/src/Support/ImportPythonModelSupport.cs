/*
 * Imports a Python model file as a new knowledge pack in the project, using one shared import
 * Model. OpenImportModelWindow checks the subscription, lets the user pick a file and opens the
 * import window. SaveKnowledgePack then validates, copies the file into the new directory,
 * registers the pack and opens the parameter editor, undoing earlier steps when a later one fails.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.Models.Import;
using DataStudio.Properties;
using DataStudio.Views.ProjectExplorer;
using Microsoft.Win32;
using Point = System.Windows.Point;
using MahApps.Metro.SimpleChildWindow;

namespace DataStudio.Support
{
    public static class ImportPythonModelSupport
    {
        public static readonly ImportKnowledgePackModel Model = new ImportKnowledgePackModel(ModuleType.Python);

        public static async Task<bool> SaveKnowledgePack()
        {
            bool success = Model.RunValidationRules();
            if (!success)
            {
                return false;
            }

            success = MoveKnowledgePack();
            if (!success)
            {
                LogManager.ErrorToast("Could not copy model files to project. See event log for details");
                return false;
            }

            // When registration fails, the copied directory is deleted again.
            KnowledgePack model = Model.AddKnowledgePack();
            if (model == null)
            {
                bool deleteSuccess = FileOperations.DeleteDirectory(Model.NewDirectoryPath);
                if (!deleteSuccess)
                {
                    LogManager.ErrorToast("Could not cleanup directory. See event log for details");
                }
                return false;
            }

            // If the parameter editor cannot load, the newly registered pack is found by Uuid and
            // deleted; the method still returns true in that case.
            bool editSuccess = await EditParametersSupport.LoadEditParametersWindow(model, true);
            if (!editSuccess)
            {
                KnowledgePack tempModel = KnowledgePackSupport.ModelGraph.KnowledgePackList.FirstOrDefault(t => t.Uuid == model.Uuid);
                KnowledgePackSupport.DeleteKnowledgePack(tempModel);
            }

            return true;
        }

        public static bool MoveKnowledgePack()
        {
            bool success = FileOperations.CreateDirectory(Model.NewDirectoryPath);
            if (!success)
            {
                return false;
            }

            // The copy takes the fixed file name from resources, whatever the source file was
            // called.
            string newModelPath = Path.Combine(Model.NewDirectoryPath, Resources.FileNamePythonModel);
            success = FileOperations.CopyFile(Model.LocalFilePath, newModelPath);
            if (!success)
            {
                return false;
            }

            return true;
        }

        public static async void OpenImportModelWindow()
        {
            if (!MainWindowSupport.Model.ConnectModel.IsAccountSubscribed)
            {
                LogManager.InfoToast("Must have an active subscription to import Python models");
                return;
            }

            OpenFileDialog fd = new OpenFileDialog
            {
                Multiselect = false,
                Filter = Resources.FilterPythonFile,
                Title = "Select a Python File"
            };

            // ShowDialog returns bool?, so only an explicit true counts as a chosen file.
            if (fd.ShowDialog() == true)
            {
                await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(new ImportModelWindow(fd.FileName), ChildWindowManager.OverlayFillBehavior.FullWindow);
            }

        }

    }
}
