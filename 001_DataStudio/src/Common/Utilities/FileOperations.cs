using DataStudio.Properties;
using DataStudio.Support;
using Microsoft.Win32;
using Python.Runtime;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;

namespace DataStudio.Common.Utilities
{
    /// <summary>
    /// File and folder operations that log what failed and report success as a bool, so callers
    /// decide how to go on.
    /// </summary>
    public static class FileOperations
    {
        /// <summary>
        /// Creates the folder and any missing parents; an existing folder counts as created.
        /// </summary>
        public static bool CreateDirectory(string path)
        {
            return Run($"Could not create directory '{path}'", () => Directory.CreateDirectory(path));
        }

        /// <summary>
        /// Copies the folder with everything in it to a new folder.
        /// </summary>
        public static bool CopyDirectory(string sourcePath, string destinationPath)
        {
            return Run($"Could not copy directory '{sourcePath}' to '{destinationPath}'", () => CopyDirectoryContents(sourcePath, destinationPath));
        }

        /// <summary>
        /// Moves the folder to the new path; a change of case only is a rename too.
        /// </summary>
        public static bool RenameDirectory(string oldPath, string newPath)
        {
            return Run($"Could not rename directory '{oldPath}' to '{newPath}'", () => Directory.Move(oldPath, newPath));
        }

        /// <summary>
        /// Deletes the folder with everything in it; a folder that is not there counts as deleted.
        /// </summary>
        public static bool DeleteDirectory(string path)
        {
            return Run($"Could not delete directory '{path}'", () =>
            {
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
            });
        }

        /// <summary>
        /// Copies the file, replacing one already at the destination.
        /// </summary>
        public static bool CopyFile(string sourcePath, string destinationPath)
        {
            return Run($"Could not copy file '{sourcePath}' to '{destinationPath}'", () => File.Copy(sourcePath, destinationPath, true));
        }

        public static bool RenameFile(string oldPath, string newPath)
        {
            return Run($"Could not rename file '{oldPath}' to '{newPath}'", () => File.Move(oldPath, newPath));
        }

        /// <summary>
        /// Deletes the file; a file that is not there counts as deleted.
        /// </summary>
        public static bool DeleteFile(string path)
        {
            return Run($"Could not delete file '{path}'", () => File.Delete(path));
        }

        public static bool WriteToFile(string path, byte[] data)
        {
            return Run($"Could not write file '{path}'", () => File.WriteAllBytes(path, data));
        }

        public static bool WriteToFile(string path, string text)
        {
            return Run($"Could not write file '{path}'", () => File.WriteAllText(path, text));
        }

        /// <summary>
        /// Unpacks the zip file into the folder, replacing files of the same name.
        /// </summary>
        public static bool ExtractToDirectory(string zipFilePath, string directoryPath)
        {
            return Run($"Could not extract '{zipFilePath}'", () => ZipFile.ExtractToDirectory(zipFilePath, directoryPath, true));
        }

        /// <summary>
        /// Asks where to save the lines as a CSV file, offering the given name, and writes them
        /// there.
        /// </summary>
        public static void ExportToCsv(string fileName, List<string> lines)
        {
            var saveFileDialog = new SaveFileDialog
            {
                FileName = fileName,
                AddExtension = true,
                DefaultExt = Resources.ExtensionCsv,
                Filter = Resources.FilterCsvFile
            };

            if (saveFileDialog.ShowDialog() == true && Run($"Could not write file '{saveFileDialog.FileName}'", () => File.WriteAllLines(saveFileDialog.FileName, lines)))
            {
                LogManager.SuccessToast($"CSV file saved '{saveFileDialog.FileName}'");
            }
        }

        /// <summary>
        /// Opens Explorer on the folder, or on a file's folder with the file selected.
        /// </summary>
        public static void OpenInExplorer(string path)
        {
            if (File.Exists(path))
            {
                Process.Start("explorer.exe", $"/select,\"{path}\"");
            }
            else if (Directory.Exists(path))
            {
                Process.Start("explorer.exe", $"\"{path}\"");
            }
            else
            {
                LogManager.ErrorToast($"'{path}' could not be found");
            }
        }

        /// <summary>
        /// Starts the Python engine from the Python DLL set in the user settings, unless it runs
        /// already, and lets every thread take the GIL. purpose names what needs Python ("Transform",
        /// "Model") in the error shown when it cannot start.
        /// </summary>
        public static bool InitializePythonInstance(string purpose)
        {
            if (PythonEngine.IsInitialized)
            {
                return true;
            }

            var pythonPath = Settings.Default.UserSettings?.PythonPath;
            if (string.IsNullOrEmpty(pythonPath))
            {
                LogManager.ErrorToast($"Set the Python DLL in Settings to run a Python {purpose}");
                return false;
            }

            try
            {
                Environment.SetEnvironmentVariable("PYTHONNET_PYDLL", pythonPath);
                PythonEngine.Initialize();
                PythonEngine.BeginAllowThreads();
                return true;
            }
            catch (Exception e)
            {
                LogManager.ErrorToast($"Python could not be started for the {purpose}. {e.Message}");
                return false;
            }
        }

        private static void CopyDirectoryContents(string sourcePath, string destinationPath)
        {
            Directory.CreateDirectory(destinationPath);
            foreach (var file in Directory.GetFiles(sourcePath))
            {
                File.Copy(file, Path.Combine(destinationPath, Path.GetFileName(file)), true);
            }
            foreach (var directory in Directory.GetDirectories(sourcePath))
            {
                CopyDirectoryContents(directory, Path.Combine(destinationPath, Path.GetFileName(directory)));
            }
        }

        private static bool Run(string errorMessage, Action operation)
        {
            try
            {
                operation();
                return true;
            }
            catch (Exception e)
            {
                LogManager.Error($"{errorMessage}. {e.Message}");
                return false;
            }
        }
    }
}
