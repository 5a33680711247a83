/*
 * Imports a Python file as a project transform. Both Open methods require a subscribed account and
 * then show ImportTransformWindow, either for a file chosen in a dialog or for a prefilled
 * transform. SaveTransform validates the model, copies the file into Model.NewDirectoryPath
 * through MoveTransform, registers the transform and opens the parameter editor. A transform whose
 * parameters are not saved is deleted again, and a failed registration removes the copied
 * directory.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.Models.Import;
using DataStudio.Properties;
using DataStudio.Views.ProjectExplorer;
using MahApps.Metro.SimpleChildWindow;
using Microsoft.Win32;
using System;
using System.IO;
using System.Threading.Tasks;

namespace DataStudio.Support
{
    #region Public Static Classes

    public static class ImportTransformSupport
    {
        public static readonly ImportTransformModel Model = new ImportTransformModel();

        /// <summary>
        /// Save the transform properties to the database
        /// </summary>
        public static async Task<bool> SaveTransform()
        {
            // A validation failure returns false before anything touches the file system.
            bool validated = Model.RunValidationRules();

            if (!validated)
            {
                //do nothing
                return false;
            }

            // Copying comes before AddTransform, so a failed copy means nothing is registered.
            bool transformFilesCopied = MoveTransform();

            if (!transformFilesCopied)
            {
                LogManager.ErrorToast("Could not copy transform files to project. See event log for details");

                return false;
            }

            Transform newUserTransform = Model.AddTransform();

            if (newUserTransform != null)
            {
                bool savedProperties = await EditParametersSupport.LoadEditParametersWindow(newUserTransform, true);

                // When the user does not save the parameters, the new transform is deleted, yet
                // SaveTransform still returns true.
                if (!savedProperties)
                {
                    //oops, lets only add a transform if the user saves the properties

                    TransformSupport.DeleteTransform(newUserTransform);
                }
            }
            else
            {
                // AddTransform returned null, so the directory made by MoveTransform is removed; a
                // failed cleanup is only reported, and false is returned either way.
                bool deleteTransform = FileOperations.DeleteDirectory(Model.NewDirectoryPath);

                if (!deleteTransform)
                {
                    LogManager.ErrorToast("Could not cleanup directory. See event log for details");
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Move the transform to the project directory
        /// </summary>
        public static bool MoveTransform()
        {
            // The directory is created first for every module type, and if that fails the method
            // returns false before any copy.
            bool directoryCreated = FileOperations.CreateDirectory(Model.NewDirectoryPath);

            string pythonTransformDestinationPath = Path.Combine(Model.NewDirectoryPath, Resources.FileNameTransformPython);

            if (!directoryCreated)
            {
                //abort, copy failed.
                return false;
            }

            switch (Model.ModuleType)
            {
                // The source is the resource's path when the import came from a resource,
                // otherwise the local file; the copy always lands under the fixed Python file
                // name, and its result is returned.
                case ModuleType.Python:
                    string sourceFile = "";
                    if (Model.IsResource)
                    {
                        sourceFile = Model.Resource.ResourcePath;
                    }
                    else
                    {
                        sourceFile = Model.LocalFilePath;
                    }
                    return FileOperations.CopyFile(sourceFile, pythonTransformDestinationPath);
                // Other module types need no file copy, so a created directory alone counts as
                // success.
                default:
                    break;
            }

            return true;
        }

        /// <summary>
        /// Open the transform import window
        /// </summary>
        public static async void OpenImportTransformWindow()
        {
            if (!MainWindowSupport.Model.ConnectModel.IsAccountSubscribed)
            {
                LogManager.InfoToast("Must have an active subscription to import Python models");
                return;
            }

            OpenFileDialog openFileDialog = new OpenFileDialog()
            {
                Multiselect = false,
                Filter = Resources.FilterPythonFile,
                Title = "Select a Python File"
            };

            // ShowDialog returns a nullable bool, so comparing with true treats both cancel and
            // null as no selection.
            if (openFileDialog.ShowDialog() == true)
            {
                await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new ImportTransformWindow(openFileDialog.FileName, ModuleType.Python), ChildWindowManager.OverlayFillBehavior.FullWindow);
            }
        }

        /// <summary>
        /// Open the transform import window with a prefilled transform
        /// </summary>
        public static async void OpenImportTransformWindow(DataAccess.DataTransferObjects.TransformDto transform)
        {
            if (!MainWindowSupport.Model.ConnectModel.IsAccountSubscribed)
            {
                LogManager.InfoToast("Must have an active subscription to import Python models");
                return;
            }

            // The window is built from the given transform, so no file dialog is shown.
            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new ImportTransformWindow(transform), ChildWindowManager.OverlayFillBehavior.FullWindow);
        }
    }
    
    #endregion
}
