/*
 * Imports a single capture file into the project's capture directory, and prepares the labels,
 * label values and sessions that a batch of import files refers to. AddImportFile parses the
 * source into its new location and fills in sample rate, metadata entries and videos. It then adds
 * the capture, uploading it unless packets were dropped, and appends it to the explorer
 * collection. AutoCreateImportMetadataDependencies must create missing labels before label values,
 * because the value step looks each label up by name. AutoCreateSessions creates sessions missing
 * by name, then verifies every non-custom session against each file that references it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using DataStudio.Common.Utilities;
using DataStudio.Models.Import;
using DataStudio.DataAccess.DataTransferObjects.DataAnnotationInterface;
using DataStudio.Models.ProjectExplorer;
using DataStudio.BusinessAccess;
using DataStudio.DataAccess.Cloud;
using DataStudio.Properties;

namespace DataStudio.Support
{
    public partial class ImportSupport
    {
        #region Core Functions

        public static async Task<ImportResult> AddImportFile(ImportFile importFile)
        {
            var importResult = new ImportResult();
            var captureDirectory = ProjectExplorerSupport.Model.CaptureFileDirectory;
            var fileName = importFile.FileName;

            // The destination keeps the imported file's own name inside the project's capture
            // directory.
            var newLocation = Path.Combine(captureDirectory, fileName);
            // Only CSV files are touched: a name such as "Walk.CSV" has its extension rewritten to
            // the resource's exact form, while any other extension is kept as is.
            if (Path.GetExtension(fileName).Equals(Resources.ExtensionCsv, StringComparison.OrdinalIgnoreCase))
            {
                newLocation = Path.ChangeExtension(newLocation, Resources.ExtensionCsv);
            }

            // The new capture is built from the shared import configuration, the same one whose
            // first capture source supplies the sample rate below.
            var captureToAdd = new Capture(ImportModel.ImportCaptureConfiguration);
            // On a parse failure only IsErrors is set; Capture stays unset and nothing is added or
            // cleaned up.
            if (!await ParseCaptureFile(importFile.FilePath, newLocation, captureToAdd))
            {
                importResult.IsErrors = true;
            }
            else
            {
                // Only the first configured capture source is consulted; with no sources the
                // sample rate is left as the constructor set it.
                var firstCaptureSource = ImportModel.ImportCaptureConfiguration.SensorConfiguration.CaptureSources.FirstOrDefault();
                if (firstCaptureSource != null)
                {
                    captureToAdd.SetSampleRate = firstCaptureSource.SampleRate;
                }

                // Each project metadata label gets one entry carrying just the label, so the
                // capture has a slot for every metadata field.
                foreach (var importLabel in MainWindowSupport.Model.ProjectPropertiesModel.MetadataLabels)
                {
                    captureToAdd.FileMetadata.Add(new CaptureFileMetadata() { Label = importLabel });
                }

                // insert video information
                if (ImportModel.ImportVideoInformation && importFile.Videos != null && importFile.Videos.Count > 0)
                {
                    // update the video path
                    var videoPathsValid = ProcessVideoPaths(importFile, captureToAdd);
                    // Bad video paths flag the result as an error, but the capture is still added.
                    if (!videoPathsValid)
                    {
                        importResult.IsErrors = true;
                    }
                }

                // upload to server
                bool upload = ImportModel.AutoUpload;

                // A capture with dropped packets is kept local even when auto upload is on.
                if (captureToAdd.HasDroppedPackets)
                {
                    upload = false;
                }
                // The upload flag decided above is passed in; the schema refresh below runs only
                // when it is still true.
                var addResults = captureToAdd.Add(upload);
                if (addResults.Success)
                {
                    importResult.Capture = captureToAdd;
                    // The count runs before this capture joins CaptureFileInfos, so it reflects
                    // the project's state prior to this import.
                    if (upload && MainWindowSupport.Model.ConnectModel.SelectedProject != null)
                    {
                        // count the captures already synced with the server
                        int syncedCaptureCount = ProjectExplorerSupport.Model.CaptureFileInfos.Where(c => c.ServerState != Common.Utilities.Enumerations.ServerState.LocalOnly).Count();
                        // When no capture is synced yet, because every one is LocalOnly, the
                        // project schema is refreshed before the first upload is recorded.
                        if (syncedCaptureCount == 0)
                        {
                            var refreshResult = MainWindowSupport.Model.ConnectModel.SelectedProject.Refresh();
                            if (!refreshResult.Success)
                            {
                                refreshResult.PrintError("Could not refresh project schema");
                                importResult.IsErrors = true;
                                // This early return leaves Capture set on the result, but the
                                // capture is never added to the explorer collection.
                                return importResult;
                            }
                        }
                    }
                    // add to explorer collection
                    ObjectHelper.ThreadInvoke(() => ProjectExplorerSupport.Model.CaptureFileInfos.Add(captureToAdd));
                }
                else
                {
                    addResults.PrintError("Could not import file");
                    importResult.IsErrors = true;
                    // The parsed copy is deleted only when it is a different path from the source,
                    // so a file already in the capture directory is not removed.
                    if (!importFile.FilePath.Equals(newLocation, StringComparison.OrdinalIgnoreCase))
                    {
                        LogManager.Info("Cleaning up file " + importFile.FileName + "...");
                        FileOperations.DeleteFile(newLocation);
                    }

                    return importResult;
                }
            }
            return importResult;
        }

        /// <summary>
        /// Returns true when every missing label was created, and true for an empty list. Later
        /// names are still attempted after a creation fails.
        /// </summary>
        public static bool AutoCreateMissingLabels(List<string> labels, bool isMetadata)
        {
            var allCreated = true;
            // Distinct is case-sensitive, so "Subject" and "subject" both go on to the match
            // below.
            var distinctLabels = labels.Distinct();
            // find the difference
            var nonexistentLabels = distinctLabels
                .GroupJoin(MainWindowSupport.Model.ProjectPropertiesModel.Labels,
                    distinctLabel => new { name = distinctLabel.ToLower(), meta = isMetadata },
                    label => new { name = label.Name.ToLower(), meta = label.IsMetadata},
                    (distinctLabel, l) => new { distinctLabel, l })
                .SelectMany(a => a.l.DefaultIfEmpty(),
                    (a, label) => new { a, label })
                .Where(a => a.label == null)
                .Select(a => a.a.distinctLabel);
            foreach (var newLabel in nonexistentLabels)
            {
                var newLabelObject = ProjectPropertiesSupport.CreateLabel(newLabel, isMetadata);
                if (newLabelObject == null)
                {
                    allCreated = false;
                }
            }

            return allCreated;
        }

        /// <summary>
        /// Every name must already be an existing label, because the lookup below throws when no
        /// label matches; callers create the labels first.
        /// </summary>
        public static bool AutoCreateMissingLabelValues(List<(string Name, string Value)> labelValues)
        {
            var allCreated = true;
            // Create groups based on the first item in the ValueTuple, i.e. Label
            var groupedByName = labelValues.GroupBy(item => item.Name.ToLower());
            // for each label in import value find the difference between the import and existing values
            var flattenedList = groupedByName.Select(group => new
            {
                Name = group.Key,
                LabelValues = group.Select(s => s.Value).Distinct().ToList()
            }).ToList();
            foreach (var item in flattenedList)
            {
                // The label is found by name alone, ignoring its metadata flag.
                var labelObject = MainWindowSupport.Model.ProjectPropertiesModel.Labels.First(l => l.Name.Equals(item.Name, StringComparison.OrdinalIgnoreCase));
                // This anti-join keeps the import values whose lower-cased text matches no
                // existing value of the label.
                var newLabelValues = item.LabelValues
                    .GroupJoin(labelObject.LabelValues,
                        importObject => importObject.ToLower(),
                        labelValue => labelValue.Value.ToLower(),
                        (importObject, lv) => new { importObject, lv })
                    .SelectMany(a => a.lv.DefaultIfEmpty(),
                        (a, labelValue) => new { a, labelValue })
                    .Where(a => a.labelValue == null)
                    .Select(a => a.a.importObject);
                foreach (var newLabelValue in newLabelValues)
                {
                    var valueObject = ProjectPropertiesSupport.CreateLabelValue(labelObject, newLabelValue);
                    if (valueObject == null)
                    {
                        allCreated = false;
                    }
                }
            }

            return allCreated;
        }

        /// <summary>
        /// A session without parameters stays custom. A session with parameters must pass
        /// verification before it is added, and is then stored locked together with its parameters
        /// and preprocess.
        /// </summary>
        private static bool CreateSession(ImportSession importSession)
        {
            var newSession = new Session()
            {
                Name = importSession.SessionName,
                Custom = true
            };

            if (!String.IsNullOrEmpty(importSession.SessionParameters))
            {
                newSession.Custom = false;
                // Verification is called with true here, while checks of existing sessions below
                // pass false.
                var result = VerifyAutoSession(newSession, importSession, true);
                if (!result)
                {
                    return false;
                }
            }

            if (!newSession.Custom)
            {
                newSession.Parameters = importSession.SessionParameters;
                newSession.Preprocess = importSession.Preprocess;
                newSession.IsLocked = true;
            }

            var addResults = newSession.Add();
            if (!addResults.Success)
            {
                addResults.PrintError(Resources.LogTagAutoCreate + " Could not add session '" + newSession.Name + "'");
                return false;
            }
            
            LogManager.Info(Resources.LogTagAutoCreate + " Session '" + newSession.Name + "' created");

            // The session joins ProjectSessions only after a successful add.
            ObjectHelper.ThreadInvoke(() => SessionSupport.Model.ProjectSessions.Add(newSession));
            return true;
        }

        public static bool AutoCreateSessions(List<ImportFile> importFiles)
        {
            // Every (session, file) pair is kept for verification, while uniqueSessionsMetadata
            // keeps only the first session seen for each case-insensitive name.
            var importSessions = new List<(ImportSession, ImportFile)>();
            var uniqueSessionsMetadata = new List<ImportSession>();

            // get all unique sessions
            foreach (var importFile in importFiles)
            {
                if (importFile.Sessions != null)
                {
                    foreach (var session in importFile.Sessions)
                    {
                        importSessions.Add((session, importFile));
                        if (!uniqueSessionsMetadata.Any(s => s.SessionName.Equals(session.SessionName, StringComparison.OrdinalIgnoreCase)))
                        {
                            uniqueSessionsMetadata.Add(session);
                        }
                    }
                }
            }

            // create the unique non-existent sessions
            foreach (var importSession in uniqueSessionsMetadata)
            {
                // Names are compared case-insensitively, so an existing "Walk" prevents creating
                // "walk".
                var existingSession = SessionSupport.Model.ProjectSessions.FirstOrDefault(s => s.Name.Equals(importSession.SessionName, StringComparison.OrdinalIgnoreCase));
                if (existingSession == null)
                {
                    CreateSession(importSession);
                }
            }

            // This inner join drops pairs whose session does not exist in the project and pairs
            // whose session is custom, leaving only parameterised sessions to verify.
            var importSessionTuples = importSessions
                .Join(SessionSupport.Model.ProjectSessions,
                    importSession => importSession.Item1.SessionName.ToLower(),
                    session => session.Name.ToLower(),
                    (importSession, session) => new { importSession, session })
                .Where(a => !a.session.Custom)
                .Select(a => new { a.importSession, a.session });

            bool importSessionsSuccess = true;
            foreach (var importSessionTuple in importSessionTuples)
            {
                var session = importSessionTuple.session;
                var importSession = importSessionTuple.importSession.Item1;
                var importFile = importSessionTuple.importSession.Item2;
                // Any non-custom session needs a server connection, and the whole call fails at
                // the first such pair while disconnected.
                if (!MainWindowSupport.Model.ConnectModel.Connected)
                {
                    LogManager.Error(Resources.LogTagImport + " The session '" + importSession.SessionName + "' uses a segmenter algorithm which requires a server connection to import");
                    return false;
                }

                // A failed verification does not stop the loop, so every pair is checked before
                // false is returned.
                var verified = VerifyAutoSession(session, importSession, false);
                if (!verified)
                {
                    importSessionsSuccess = false;
                }
            }
            if (!importSessionsSuccess)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns every (file, metadata) pair, or null when label or value creation fails. Files
        /// with null Metadata contribute nothing, and no files yields an empty list.
        /// </summary>
        public static List<(ImportFile importFile, ImportMetadata importMetadata)> AutoCreateImportMetadataDependencies(List<ImportFile> importFiles)
        {
            var metaDependencies = new List<(ImportFile importFile, ImportMetadata importMetadata)>();

            // get all unique labels, label values
            foreach (var importFile in importFiles)
            {
                if (importFile.Metadata != null)
                {
                    foreach (var metadata in importFile.Metadata)
                    {
                        metaDependencies.Add((importFile, metadata));
                    }
                }
            }

            #region Labels
            // Metadata names are passed as metadata labels; this step must succeed before values
            // are created, because value creation needs each label to exist.
            var metadataLabelNames = metaDependencies.Select(l => l.Item2.Name).ToList();
            var labelsCreated = AutoCreateMissingLabels(metadataLabelNames, true);
            if (!labelsCreated)
            {
                return null;
            }
            #endregion


            #region Label Values
            // Each pair contributes its name and value, so AutoCreateMissingLabelValues can group
            // the values under their labels.
            var labelValues = metaDependencies.Select(l => (Name: l.Item2.Name, Value: l.Item2.Value)).ToList();
            var labelValuesCreated = AutoCreateMissingLabelValues(labelValues);
            if (!labelValuesCreated)
            {
                return null;
            }
            #endregion

            return metaDependencies;
        }
        #endregion
    }
}
