/*
 * Imports a knowledge pack DLL and its model JSON into the project. OpenImportKnowledgePackWindow
 * lets a subscribed user pick a DLL and opens the import window. SetupFilePaths records that DLL's
 * path and looks for the JSON next to it. SaveKnowledgePack validates the shared static Model,
 * copies both files into Model.NewDirectoryPath through MoveKnowledgePack, then registers the
 * pack. All state passes through Model, so the file paths exist only after SetupFilePaths has run.
 */
using System.IO;
using Microsoft.Win32;
using MahApps.Metro.SimpleChildWindow;
using System.Windows;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Models.Import;
using DataStudio.Views.Import;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.Properties;
using System;

namespace DataStudio.Support
{
    /// <summary>
    /// Main support logic for the <see cref="ImportKnowledgePackModel"/>.
    /// </summary>
    public static class ImportKnowledgePackSupport
    {
        /// <summary>
        /// The main model for importing a dll model into the project.
        /// </summary>
        public static readonly ImportKnowledgePackModel Model = new ImportKnowledgePackModel(ModuleType.Dll);

        /// <summary>
        /// The main business logic for saving knowledge packs to the project.
        /// </summary>
        public static bool SaveKnowledgePack()
        {
            // A failed validation returns before any directory or file is created, so there is
            // nothing to undo.
            bool dataIsValid = Model.RunValidationRules();
            if (!dataIsValid)
            {
                return false;
            }

            // Move knowledge pack to project
            bool knowledgePackMovedToProject = MoveKnowledgePack();
            // A false result here covers a failed directory creation or either of the two copies.
            if (!knowledgePackMovedToProject)
            {
                LogManager.ErrorToast("Could not copy model files to project. See event log for details");
                return false;
            }

            KnowledgePack knowledgePack = Model.AddKnowledgePack();
            // A null pack means registration failed after the files were copied, so the new
            // directory is deleted. A failed delete is only reported, and the method returns false
            // either way.
            if (knowledgePack is null)
            {
                bool deletedDirectory = FileOperations.DeleteDirectory(Model.NewDirectoryPath);
                if (!deletedDirectory)
                {
                    LogManager.ErrorToast("Could not cleanup directory. See event log for details");
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Move the knowledge pack to the project directory.
        /// </summary>
        public static bool MoveKnowledgePack()
        {
            // The steps run in a fixed order, directory then DLL then model JSON, and the method
            // stops at the first one that fails.
            bool directoryCreated = FileOperations.CreateDirectory(Model.NewDirectoryPath);
            if (!directoryCreated)
            {
                return false;
            }

            // The copies get fixed names from Resources, so the source file names do not matter.
            string destinationDllFilePath = Path.Combine(Model.NewDirectoryPath, Resources.FileNameKnowledgePackDll);
            bool modelFileCopied = FileOperations.CopyFile(Model.LocalFilePath, destinationDllFilePath);
            if (!modelFileCopied)
            {
                return false;
            }

            string destinationModelJsonPath = Path.Combine(Model.NewDirectoryPath, Resources.FileNameKnowledgePackModelJson);
            bool jsonModelFileCopied = FileOperations.CopyFile(Model.ModelJsonFileLocation, destinationModelJsonPath);
            if (!jsonModelFileCopied)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Setup the filepaths in the model before adding the knowledge pack.
        /// </summary>
        /// <param name="dllPath">the filepath of the dll</param>
        public static void SetupFilePaths(string dllPath)
        {
            Model.LocalFilePath = dllPath;
            string modelDirectory = Path.GetDirectoryName(dllPath);
            string modelJsonFromDllDirectory = Path.Combine(modelDirectory, Resources.FileNameKnowledgePackModelJson);
            // The fallback looks two directory levels above the DLL. For a DLL in out\bin\Release
            // it checks out for the JSON file.
            string modelJsonFromOutputDirectory = Path.GetFullPath(Path.Combine(modelDirectory, "..", "..", Resources.FileNameKnowledgePackModelJson));

            // The DLL's own directory is checked first. If neither location has the file,
            // ModelJsonFileLocation keeps whatever value it had before and only an info message is
            // logged.
            if (File.Exists(modelJsonFromDllDirectory))
            {
                Model.ModelJsonFileLocation = modelJsonFromDllDirectory;
            }
            else if (File.Exists(modelJsonFromOutputDirectory))
            {
                Model.ModelJsonFileLocation = modelJsonFromOutputDirectory;
            }
            else
            {
                LogManager.Info($"'{Resources.FileNameKnowledgePackModelJson}' file not found in '{modelDirectory}'");
            }
        }


        public static async void OpenImportKnowledgePackWindow()
        {
            if (MainWindowSupport.Model.ConnectModel.IsAccountSubscribed)
            {
                OpenFileDialog fileDialog = new OpenFileDialog
                {
                    Multiselect = false,
                    Filter = Resources.FilterDllFile,
                    Title = "Select a DLL File"
                };
                bool? fileSelected = fileDialog.ShowDialog();
                // ShowDialog returns a nullable bool, so comparing with true treats a cancel
                // (false) and null alike.
                if (fileSelected == true)
                {
                    // The chosen DLL path goes to the import window's constructor rather than into
                    // Model.
                    await MahApps.Metro.SimpleChildWindow.ChildWindowManager.ShowChildWindowAsync(
                        MainWindowSupport.CurrentWindow,
                        new ImportKnowledgePackWindow(fileDialog.FileName),
                        MahApps.Metro.SimpleChildWindow.ChildWindowManager.OverlayFillBehavior.FullWindow);
                }
            }
            else
            {
                LogManager.InfoToast("Must have an active subscription to import DLL models");
            }
            
        }

    }
}
