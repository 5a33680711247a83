/*
 * Holds shared project explorer state (grouping, sort column and direction, last sync time) and
 * loads capture configurations and captures into the shared Model. LoadCaptureConfigurations gets
 * configurations from GetCaptureConfigurations, attaches device plugin details, replaces
 * Model.CaptureConfigurations and then restores the previous selection on
 * CaptureDataSupport.Model. LoadCaptures passes Model.CaptureConfigurations and
 * Model.CaptureFileDirectory to GetCaptures and merges the result into Model.CaptureFileInfos in
 * place. Captures only receive a configuration object when it is already in
 * Model.CaptureConfigurations, so configurations need to be loaded before captures.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common.Exceptions;
using DataStudio.Common.Utilities;
using DataStudio.DataAccess.Cloud;
using DataStudio.DataAccess.DataTransferObjects.DevicePlugin;
using DataStudio.DataAccess.DataTransferObjects.Project;
using DataStudio.DataAccess.Local;
using DataStudio.Models.ProjectExplorer;
using DataStudio.Properties;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using DataStudio.Common.Utilities.Enumerations;

namespace DataStudio.Support
{
    public static partial class ProjectExplorerSupport
    {
        public const string SECONDARY_SEGMENTS_COLUMN_HEADER = "NumberOfSegmentsSecondary";
        public const string SECONDARY_DISTRIBUTION_COLUMN_HEADER = "LabelDistributionSecondaryString";

        /// <summary>
        /// While this is null, NeedsToBeSynced reports false.
        /// </summary>
        public static DateTime? LastSyncTime { get; set; }

        /// <summary>
        ///     LabelModeFileGridView
        /// </summary>
        public static GridView LabelModeFileGridView
        {
            get;
            set;
        } = null;


        /// <summary>
        ///     is the column by which we are grouping
        /// </summary>
        public static string GroupColumnName
        {
            get;
            set;
        }

        /// <summary>
        ///     GroupLabelId
        /// </summary>
        public static int? GroupLabelId
        {
            get;
            set;
        } = null;

        /// <summary>
        /// These three members keep the sort state of the list view between calls, so a later sort
        /// can tell which header and direction were used last.
        /// </summary>
        public static SortAdorner ListViewSortAdorner { get; set; } = null;
        public static GridViewColumnHeader LastHeaderSortColumn { get; set; } = null;
        public static ListSortDirection LastSortDirection { get; set; } = ListSortDirection.Ascending;

        /// <summary>
        /// Malformed JSON is logged and turned into a null result instead of an exception, so
        /// callers must check for null.
        /// </summary>
        public static LocalProjectInfo LoadLocalProjectInfo(string fileString)
        {
            try
            {
                return JsonConvert.DeserializeObject<LocalProjectInfo>(fileString);
            }
            catch (Exception e)
            {
                LogManager.Error(e.Message);
                return null;
            }
        }

        /// <summary>
        /// Example: with LastSyncTime at 10:00 and minutes = 15, this returns true only once the
        /// clock passes 10:15.
        /// </summary>
        public static bool NeedsToBeSynced(int minutes)
        {
            // A project that has never synced is not reported as due.
            if (!LastSyncTime.HasValue)
            {
                return false;
            }

            return LastSyncTime.Value.AddMinutes(minutes) < DateTime.Now;
        }

        /// <summary>
        /// Returns every wav file in the directory plus each csv file that has no wav file with the
        /// same base name. Example: a.wav, a.csv and b.csv give [b.csv, a.wav]. A null, empty or
        /// missing directory gives an empty list.
        /// </summary>
        public static List<string> GetFilesInCaptureDirectory(string captureFileDirectory)
        {
            if (string.IsNullOrEmpty(captureFileDirectory) || !Directory.Exists(captureFileDirectory))
            {
                return new List<string>();
            }

            List<string> filesInDirectory = Directory.GetFiles(captureFileDirectory).ToList();

            // Extensions are compared without regard to case, so .CSV and .csv both match.
            var csvFiles = filesInDirectory
                .Where(filenames => Path.GetExtension(filenames).Equals(Properties.Resources.ExtensionCsv, StringComparison.OrdinalIgnoreCase)).ToList();

            var wavFiles = filesInDirectory
                .Where(filenames => Path.GetExtension(filenames).Equals(Properties.Resources.ExtensionWav, StringComparison.OrdinalIgnoreCase)).ToList();


            var result = new List<string>();

            if (wavFiles.Count > 0 && csvFiles.Count > 0)
            {
                foreach (var wavFile in wavFiles)
                {
                    // Base names are compared with the default ordinal, case-sensitive Equals, so
                    // "A.wav" does not hide "a.csv". Only the first matching csv is removed for
                    // each wav.
                    var index = csvFiles.FindIndex(csvFile => Path.GetFileNameWithoutExtension(csvFile).Equals(Path.GetFileNameWithoutExtension(wavFile)));
                    if (index >= 0)
                    {
                        csvFiles.RemoveAt(index);
                    }
                }
                // csv files come first in the result, followed by all wav files.
                result = csvFiles;
                result.AddRange(wavFiles);
            }
            else if (wavFiles.Count > 0)
            {
                result = wavFiles;
            }
            else if (csvFiles.Count > 0)
            {
                result = csvFiles;
            }

            return result;
        }

        /// <summary>
        /// Skips entities marked ToBeDeleted and returns the rest sorted by Name.
        /// </summary>
        public static List<CaptureConfiguration> GetCaptureConfigurations()
        {
            List<DataStudio.BusinessAccess.CaptureConfiguration> captureConfigurations = new List<DataStudio.BusinessAccess.CaptureConfiguration>();

            var captureConfigurationEntities = DatabaseSupport.GetCaptureConfigurationEntities()
                .Where(c => c.LocalStatus != LocalStatus.ToBeDeleted)
                .ToList();

            foreach (var captureConfigurationEntity in captureConfigurationEntities.OrderBy(c => c.Name))
            {
                // An entity with no Configuration is treated as current, so only a version
                // explicitly below REQUIRED_VERSION fails.
                int version = captureConfigurationEntity.Configuration?.Version ?? SensorConfigurationSupport.REQUIRED_VERSION;

                if (version < SensorConfigurationSupport.REQUIRED_VERSION)
                {
                    LogManager.Error($"Sensor configuration '{captureConfigurationEntity.Name}' is out of date. Sign in and sync your project with the cloud in order to use this configuration");
                    // The first outdated configuration aborts the whole call, and no
                    // configurations are returned.
                    throw new SyncException(DatabaseSupport.CAPTURE_CONFIGURATION_NAME);
                }
                CaptureConfiguration c = new CaptureConfiguration(captureConfigurationEntity);

                captureConfigurations.Add(c);
            }

            return captureConfigurations;
        }

        public static void LoadCaptureConfigurations()
        {
            // Get the current capture configuration and collection method so we can refresh the app back to the same configuration and collection method
            var previousCaptureConfigurationId = CaptureDataSupport.Model.CurrentCaptureConfiguration?.LocalId;
            var previousCollectionMethod = CaptureDataSupport.Model.SelectedCollectionMethod;

            // The collection is emptied before GetCaptureConfigurations runs. If that call throws
            // SyncException, the model is left with no configurations.
            Model.CaptureConfigurations.Clear();

            bool foundNonStandardPlugin = false;

            var captureConfigurations = GetCaptureConfigurations();
            foreach (var captureConfiguration in captureConfigurations)
            {
                // A configuration with empty settings still stays in the list assigned below; only
                // its plugin lookup is skipped.
                if (captureConfiguration.SensorConfiguration == null)
                {
                    LogManager.Error($"The settings for sensor configuration '{captureConfiguration.Name}' are empty");
                    continue;
                }

                var plugin = DevicePluginSupport.GetPlugin(captureConfiguration.SensorConfiguration);

                // A missing plugin is reported only for sensor configurations of version 3 or
                // later. LoadPluginDetails is still called, even when plugin is null.
                if (plugin == null && captureConfiguration.SensorConfiguration.Version >= 3)
                {
                    LogManager.Error($"The plugin for sensor configuration '{captureConfiguration.Name}' could not be found");
                    LogManager.Error($"Plugin: '{captureConfiguration.SensorConfiguration.Name}' - UUID: '{captureConfiguration.SensorConfiguration.PluginUuid}'");
                    foundNonStandardPlugin = true;
                }
                SensorConfigurationSupport.LoadPluginDetails(captureConfiguration, plugin);
            }

            Model.CaptureConfigurations = captureConfigurations;

            // The toast is shown once, however many plugins are missing; the details are in the
            // log lines written above.
            if (foundNonStandardPlugin)
            {
                LogManager.Error("One or more of the sensor configurations in the current project were saved using an external device plugin. Visit https://docs.vendor.example/documentation/data-studio/adding-custom-device-firmware.html for how to import external device plugins");
                LogManager.ErrorToast("One or more device plugins could not be found. See event log for details");
            }

            // The previous selection is found again by LocalId in DataCollectionConfigurations. If
            // it is not found, the first entry is used, or null when that collection is empty.
            var selectedConfiguration = CaptureDataSupport.Model.DataCollectionConfigurations.FirstOrDefault(c => c.LocalId == previousCaptureConfigurationId);

            if (selectedConfiguration != null)
            {
                CaptureDataSupport.Model.CurrentCaptureConfiguration = selectedConfiguration;

                // The collection method is matched by Name rather than by reference, and is left
                // unchanged when no method of that name exists.
                var collectionMethod = CaptureDataSupport.Model.CollectionMethods?.FirstOrDefault(c => c.Name.Equals(previousCollectionMethod.Name));
                if (collectionMethod != null)
                {
                    CaptureDataSupport.Model.SelectedCollectionMethod = collectionMethod;
                }
            }
            else
            {
                CaptureDataSupport.Model.CurrentCaptureConfiguration = CaptureDataSupport.Model.DataCollectionConfigurations.FirstOrDefault();
            }
        }

        /// <summary>
        /// Left-joins each capture entity not marked ToBeDeleted to its configuration and to a file
        /// on disk. A capture whose configuration id matches nothing gets a null configuration. A
        /// capture whose file is missing gets a null LocalFilePath.
        /// </summary>
        public static List<Capture> GetCaptures(string directory, List<CaptureConfiguration> captureConfigurations)
        {
            var files = new List<string>();
            // When the directory does not exist, the file list stays empty, so every capture ends
            // up with a null LocalFilePath.
            if (Directory.Exists(directory))
            {
                files = Directory.GetFiles(directory).ToList();
            }

            var captureEntities = DatabaseSupport.GetCaptureEntities()
                .Where(c => c.LocalStatus != LocalStatusCapture.ToBeDeleted)
                .ToList();

            // Group join will join captureEntities to captureConfiguration based on IDs and join that result 
            // to files based on values (can be null)
            var query = from capture in captureEntities
                        join config in captureConfigurations on capture.CaptureConfiguration equals config.LocalId 
                            into configJoin
                        from configuration in configJoin.DefaultIfEmpty()
                        join localFile in files on Path.Combine(directory, capture.Name) equals localFile 
                            into fileJoin
                        from file in fileJoin.DefaultIfEmpty()
                        select new Capture(capture, configuration)
                        {
                            // The file match is an exact string comparison between
                            // Path.Combine(directory, capture.Name) and the paths returned by
                            // Directory.GetFiles.
                            LocalFilePath = file,
                            HasDroppedPackets =
                                capture.LocalStatus == LocalStatusCapture.HasDroppedPackets
                        };
            // Results are ordered by name without extension.
            return query.OrderBy(c => c.NameNoExtension).ToList();
        }

        /// <summary>
        /// Merges freshly loaded captures into Model.CaptureFileInfos by LocalId. Existing objects
        /// are reloaded in place, new ones are added, and ones no longer present are removed, so
        /// existing Capture instances keep their identity.
        /// </summary>
        public static void LoadCaptures()
        {
            DateTime captureLoadTime = DateTime.Now;

            // GetCaptures uses the configurations already in the model, so
            // LoadCaptureConfigurations must have run for captures to get their configuration
            // objects.
            var captureFileInfos = GetCaptures(Model.CaptureFileDirectory, Model.CaptureConfigurations);

            var captureMatches = from capture in captureFileInfos
                                join modelCaptures in Model.CaptureFileInfos on capture.LocalId equals modelCaptures.LocalId into allCapture
                                from modelCapture in allCapture.DefaultIfEmpty()
                                select new { LoadedCapture = capture, ModelCapture = modelCapture };

            foreach (var file in captureMatches)
            {
                if (file.ModelCapture != null)
                {
                    file.ModelCapture.Reload(file.LoadedCapture);
                }
                else
                {
                    Model.CaptureFileInfos.Add(file.LoadedCapture);
                }
            }

            var modelIds = Model.CaptureFileInfos.Select(c => c.LocalId);
            var loadedIds = captureFileInfos.Select(c => c.LocalId);
            // Remove captures that are no longer in the project
            var missingCaptures = modelIds.Except(loadedIds).ToList();

            var missingModelCaptures = from missingCaptureId in missingCaptures
                        join modelCapture in Model.CaptureFileInfos on missingCaptureId equals modelCapture.LocalId
                        select modelCapture;

            foreach (Capture c in missingModelCaptures)
            {
                Model.CaptureFileInfos.Remove(c);
            }

            // Status refresh runs after the merge, so it reflects added and removed captures. The
            // timer starts only while the upload status list is shown.
            Model.RefreshUploadStatus();
            if (Model.ShowUploadStatusList)
            {
                StartUploadStatusTimer();
            }

            Model.RefreshSelectedCaptureFiles();
            Model.CheckVideoColumnVisibility();

            // One toast covers all captures whose video is missing.
            if (Model.CaptureFileInfos.Any(c => c.VideoStatus == VideoStatus.Missing))
            {
                LogManager.ErrorToast("One or more videos could be not be located in your project");
            }

            // Logs the time elapsed since captureLoadTime, taken at the start of this method.
            ProjectSelectSupport.LogElapsedTime(captureLoadTime, "load_captures", "Load Captures");
        }
    }
}
