using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.DataTransferObjects.DataAnnotationInterface;
using DataStudio.Models.Export;
using DataStudio.Properties;
using Newtonsoft.Json;

namespace DataStudio.Support
{
    /// <summary>
    /// Exports captures as a DAI file (the same JSON the DAI import reads: files, their metadata,
    /// the segments of one session and video paths), optionally with the sensor data files copied
    /// beside it.
    /// </summary>
    public static class ExportSupport
    {
        public static readonly ExportModel Model = new ExportModel();

        /// <summary>
        /// Fills the export options for the captures chosen; the session list is the project's
        /// sessions, and a session no longer in the project is unselected.
        /// </summary>
        public static void InitializeModelObjects(List<Capture> exportFileList)
        {
            Model.ExportWarningText = null;
            Model.SessionList = SessionSupport.Model.ProjectSessions.Select(s => s.Name).ToList();

            if (!Model.SessionList.Contains(Model.SelectedExportSession))
            {
                Model.SelectedExportSession = Model.SessionList.FirstOrDefault();
            }

            Model.ExportFileList = exportFileList;
        }

        public static bool ValidateFormat()
        {
            Model.ExportWarningText = null;

            if (Model.ExportFileList.Count == 0)
            {
                Model.ExportWarningText = "No files selected to export";
                return false;
            }

            if (!Model.ExportSegments && !Model.ExportMetadata && !Model.ExportVideoInformation && !Model.IncludeSensorData)
            {
                Model.ExportWarningText = "Select at least one item to export";
                return false;
            }

            return true;
        }

        /// <summary>
        /// The folder must exist, and the file name must be a valid DAI file name that is not taken
        /// in that folder.
        /// </summary>
        public static bool ValidateFileLocation()
        {
            Model.ExportWarningText = null;

            if (string.IsNullOrEmpty(Model.ExportFolderLocation) || !Directory.Exists(Model.ExportFolderLocation))
            {
                Model.ExportWarningText = "Export folder does not exist";
                return false;
            }

            Model.ExportFileName = Model.ExportFileName?.Trim();
            var error = ImportSupport.ValidateFileName(Model.ExportFileName);
            if (error == null && !Path.GetExtension(Model.ExportFileName).Equals(Resources.ExtensionDai, StringComparison.OrdinalIgnoreCase))
            {
                error = "'" + Model.ExportFileName + "' must be a " + Resources.ExtensionDai + " file";
            }

            if (error == null && File.Exists(Path.Combine(Model.ExportFolderLocation, Model.ExportFileName)))
            {
                error = "'" + Model.ExportFileName + "' already exists in the export folder";
            }

            Model.ExportWarningText = error;
            return error == null;
        }

        /// <summary>
        /// Segments are exported from one session, which must be chosen and still exist.
        /// </summary>
        public static bool ValidateSession()
        {
            if (Model.ExportSegments && GetExportSession() == null)
            {
                Model.ExportWarningText = "Select a session to export segments from";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Downloads data files that are only in the cloud when sensor data is included and the
        /// cloud is connected, then writes the export behind a progress dialog.
        /// </summary>
        public static async Task ExportFiles()
        {
            if (Model.IsMissingDataFiles && Model.CanDownloadDataFiles)
            {
                await ProjectExplorerSupport.Download(Model.MissingDataFiles);
            }

            var controller = await ObjectHelper.LoadProgressDialogController("Please Wait", "Exporting files...");
            var success = false;
            try
            {
                success = await Task.Run(() => WriteExportFiles());
            }
            finally
            {
                await controller.CloseAsync();
            }

            if (success)
            {
                LogManager.SuccessToast("Export complete");
            }
            else
            {
                LogManager.ErrorToast("One or more files had errors exporting. See event log for details");
            }
        }

        /// <summary>
        /// Writes the DAI file into the export folder and, with sensor data included, copies each
        /// capture's data file beside it. A capture whose data file is not on this computer is
        /// still described in the DAI file. Returns false if anything could not be written.
        /// </summary>
        public static bool WriteExportFiles()
        {
            var isErrors = false;
            var daiFilePath = Path.Combine(Model.ExportFolderLocation, Model.ExportFileName);
            var session = GetExportSession();
            var segments = new List<CaptureLabelValue>();

            if (Model.ExportSegments && session != null)
            {
                segments = DatabaseSupport.GetCaptureLabelValues(Model.ExportFileList, session, MainWindowSupport.Model.ProjectPropertiesModel.SegmentLabelValues);
            }

            var exportFiles = new List<ImportFile>();
            foreach (var capture in Model.ExportFileList)
            {
                var exportFile = new ImportFile { FileName = capture.NameWithExtension };

                if (Model.ExportMetadata)
                {
                    exportFile.Metadata = capture.FileMetadata
                        .Where(m => m.LabelValue != null)
                        .Select(m => new ImportMetadata { Name = m.Label.Name, Value = m.LabelValue.Value })
                        .ToList();
                }

                if (Model.ExportSegments && session != null)
                {
                    exportFile.Sessions = new List<ImportSession>
                    {
                        new ImportSession
                        {
                            SessionName = session.Name,
                            // An auto session carries its segmenter setup, which the import checks
                            // against the session of the same name.
                            SessionParameters = session.Custom ? null : session.Parameters,
                            Preprocess = session.Custom ? null : session.Preprocess,
                            Segments = segments
                                .Where(s => s.Capture == capture)
                                .OrderBy(s => s.CaptureSampleSequenceStart)
                                .Select(s => new ImportSegment { Name = s.Label.Name, Value = s.LabelValue.Value, Start = s.CaptureSampleSequenceStart, End = s.CaptureSampleSequenceEnd })
                                .ToList()
                        }
                    };
                }

                if (Model.ExportVideoInformation && capture.VideoConfigurations != null && capture.VideoConfigurations.Count > 0)
                {
                    exportFile.Videos = capture.VideoConfigurations
                        .Select(v => new ImportVideo { VideoPath = GetExportVideoPath(v.AbsoluteFilePath, daiFilePath) })
                        .ToList();
                }

                if (Model.IncludeSensorData)
                {
                    try
                    {
                        if (File.Exists(capture.LocalFilePath))
                        {
                            File.Copy(capture.LocalFilePath, Path.Combine(Model.ExportFolderLocation, capture.NameWithExtension), true);
                        }
                        else
                        {
                            LogManager.Error($"'{capture.NameWithExtension}' is not on this computer and was not exported");
                            isErrors = true;
                        }
                    }
                    catch (Exception e)
                    {
                        LogManager.Error($"'{capture.NameWithExtension}' could not be exported. {e.Message}");
                        isErrors = true;
                    }
                }

                exportFiles.Add(exportFile);
            }

            try
            {
                File.WriteAllText(daiFilePath, JsonConvert.SerializeObject(exportFiles, Formatting.Indented));
                LogManager.Info($"Exported {exportFiles.Count:N0} files to '{daiFilePath}'");
            }
            catch (Exception e)
            {
                LogManager.Error($"'{daiFilePath}' could not be written. {e.Message}");
                isErrors = true;
            }

            return !isErrors;
        }

        private static Session GetExportSession()
        {
            return SessionSupport.Model.ProjectSessions.FirstOrDefault(s => s.Name == Model.SelectedExportSession);
        }

        /// <summary>
        /// The video path in the form chosen: absolute, or relative to the project file or to the
        /// DAI file, which is how the DAI import resolves it again.
        /// </summary>
        private static string GetExportVideoPath(string absoluteFilePath, string daiFilePath)
        {
            switch (Model.VideoPathType)
            {
                case VideoPathType.RelativeToProject:
                    return ObjectHelper.MakeRelativePath(ProjectExplorerSupport.Model.CurrentProjectFilePath, absoluteFilePath);
                case VideoPathType.RelativeToDai:
                    return ObjectHelper.MakeRelativePath(daiFilePath, absoluteFilePath);
                default:
                    return absoluteFilePath;
            }
        }
    }
}
