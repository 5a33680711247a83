/*
 * Builds an import summary for the server log, imports metadata paired inside qlsm files, and
 * checks an imported automatic session against the session already in the app. LogImportInfo only
 * reads the shared ImportModel lists and flags and logs one JSON record. ImportPairedMetadata
 * matches import files to project captures by file name and links each capture to paired metadata
 * through the StartGuid in its qlsm header. It then sends all collected values to AddMetadata in
 * one call. VerifyAutoSession runs its checks in a fixed order, and several failures hand the
 * final decision to SessionSupport.CheckSessionLocked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using NAudio.Wave;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.BusinessAccess;
using DataStudio.DataAccess.DataTransferObjects;
using DataStudio.Models;
using DataStudio.Models.Import;
using DataStudio.Models.Import.QlsmParser;
using DataStudio.DataAccess.Local;
using DataStudio.DataAccess.DataTransferObjects.Project;
using DataStudio.DataAccess.Cloud;
using DataStudio.DataAccess.Cloud.StepManagement;
using Newtonsoft.Json;
using DataStudio.DataAccess.DataTransferObjects.DataAnnotationInterface;
using DataStudio.Models.Capture.PluginHelpers.EmptyDevice;

namespace DataStudio.Support
{
    public partial class ImportSupport
    {
        /// <summary>
        /// Logs the import information to the log manager.
        /// </summary>
        /// <param name="timeStartLoading">Time at the start of the load</param>
        private static void LogImportInfo(DateTime timeStartLoading)
        {
            // Every count and string below is built inside the try, so a failure anywhere is
            // logged under "LogImportInfo" instead of interrupting the import that called this
            // method.
            try
            {
                var totalNewFiles = ImportModel.FilesToBeAdded.Count;
                var totalUpdatedFiles = ImportModel.FilesToBeUpdated.Count;
                var totalFiles = totalUpdatedFiles + totalNewFiles;
                // Samples are summed over new files only. Files being updated add to the file
                // count but not to the sample total or the duration.
                var totalSamples = ImportModel.FilesToBeAdded.Sum(f => f.FileLength);
                var totalSamplesString = $"{totalSamples:N0}";
                // SampleRate is nullable here. The `> 0` test below is false for null as well as
                // for zero, so the duration then stays 0 and its string stays empty.
                var sampleRate = ImportModel.ImportCaptureConfiguration?.SampleRate;
                double totalSeconds = 0;
                var fileLengthTime = "";
                if (sampleRate > 0)
                {
                    // Example: 48,000 samples at 16,000 hz gives 3.0 seconds, which formats as
                    // "00:00:03:000".
                    totalSeconds = totalSamples / (double)sampleRate;
                    fileLengthTime = TimeSpan.FromSeconds(totalSeconds).ToString("hh\\:mm\\:ss\\:fff");
                }
                var totalSegments = 0;

                var totalNewSegments = 0;
                var totalUpdatedSegments = 0;

                // When segments are not being imported, all three segment counts stay 0 instead of
                // counting segments that will not be written.
                if (ImportModel.ImportSegments)
                {
                    // Files with null Sessions are skipped, not counted as zero, so a file
                    // with no segment list cannot throw here.
                    totalNewSegments = ImportModel.FilesToBeAdded.Where(f => f.Sessions != null).Sum(f => f.Sessions.Sum(s => s.Segments?.Count ?? 0));
                    totalSegments += totalNewSegments;

                    totalUpdatedSegments = ImportModel.FilesToBeUpdated.Where(f => f.Sessions != null).Sum(f => f.Sessions.Sum(s => s.Segments?.Count ?? 0));
                    totalSegments += totalUpdatedSegments;
                }
                var totalSegmentsString = $"{totalSegments:N0}";

                var totalNewMetadata = 0;
                var totalUpdatedMetadata = 0;
                var totalMetadata = 0;
                if (ImportModel.ImportMetadata)
                {
                    // As with segments, files with a null Metadata list are filtered out before
                    // summing, and both counts stay 0 when metadata import is off.
                    totalNewMetadata = ImportModel.FilesToBeAdded.Where(f => f.Metadata != null).Sum(f => f.Metadata.Count);
                    totalMetadata += totalNewMetadata;

                    totalUpdatedMetadata = ImportModel.FilesToBeUpdated.Where(f => f.Metadata != null).Sum(f => f.Metadata.Count);
                    totalMetadata += totalUpdatedMetadata;
                }
                var totalMetadataString = $"{totalMetadata:N0}";

                var totalVideos = 0;
                if (ImportModel.ImportVideoInformation)
                {
                    // Videos are counted only for the JSON record below. They do not appear in the
                    // summary text.
                    totalVideos += ImportModel.FilesToBeAdded.Where(f => f.Videos != null).Sum(f => f.Videos.Count);
                    totalVideos += ImportModel.FilesToBeUpdated.Where(f => f.Videos != null).Sum(f => f.Videos.Count);
                }

                var deviceInfo = ImportModel.ImportCaptureConfiguration?.DevicePlugin;
                var deviceName = "None";
                // A missing plugin and the empty placeholder plugin are both reported as "None".
                // Only a real device gets a manufacturer and name.
                if (deviceInfo != null && deviceInfo.Uuid != EmptyDevicePluginHelper.UUID)
                {
                    deviceName = deviceInfo.DeviceManufacturer + " " + deviceInfo.DeviceName;
                }
                TimeSpan ts = DateTime.Now - timeStartLoading;
                var secondsElapsed = ts.TotalSeconds;
                // The en-US culture keeps a period as the decimal separator whatever the machine's
                // culture, so the logged seconds read the same everywhere.
                var secondsElapsedString = secondsElapsed.ToString("0.0000", CultureInfo.CreateSpecificCulture("en-US"));
                var summary = $"{totalFiles} files " +
                    "| " + totalSegmentsString + " segments | " +
                    totalSamplesString + " samples " +
                    $"| {sampleRate} hz " +
                    "| " + fileLengthTime + " " +
                    "| " + totalMetadataString + " metadata " +
                    "| " + deviceName + " " +
                    "| " + secondsElapsedString + " seconds elapsed";

                // log as json so we can easily query it on the back-end
                var logData = new Dictionary<string, object>
                {
                    {"summary", summary }, // summary text is duplicated but makes the json easier to read
                    {"project_uuid", ProjectExplorerSupport.Model.CurrentProject?.Uuid },
                    {"time_elapsed", secondsElapsed },
                    {"total_files", totalFiles },
                    {"total_samples", totalSamples },
                    {"sample_rate", sampleRate },
                    {"file_length_time", fileLengthTime },
                    {"total_seconds", totalSeconds },
                    {"total_new_files", totalNewFiles },
                    {"total_updated_files", totalUpdatedFiles },
                    {"total_segments", totalSegments },
                    {"total_new_segments", totalNewSegments },
                    {"total_updated_segments", totalUpdatedSegments },
                    {"total_metadata", totalMetadata },
                    {"total_new_metadata", totalNewMetadata },
                    {"total_updated_metadata", totalUpdatedMetadata },
                    {"total_videos", totalVideos },
                    {"device_plugin", deviceName },
                    {"device_plugin_uuid", deviceInfo?.Uuid },
                    {"device_plugin_protocol", deviceInfo?.CaptureProtocolText },
                    {"device_plugin_protocol_uuid", deviceInfo?.ProtocolUuid },
                    {"is_plugin_imported", deviceInfo?.IsCustom },
                    {"is_sensor_data_included", ImportModel.ImportSensorData }
                };

                // The dictionary is serialized as one JSON string. Null values, such as a missing
                // project or plugin, are written as JSON nulls.
                LogManager.ServerLog(LogLevel.INFO, "import_files", LogTag.None, JsonConvert.SerializeObject(logData));
            }
            catch (Exception e)
            {
                LogManager.ServerLog("LogImportInfo", e);
            }
                                   
        }

        /// <summary>
        /// Imports the metadata that is paired inside the qlsm metadata file. This requires that the app is already connected to the cloud project
        /// </summary>
        /// <param name="importFiles">Import files to update the metadata on</param>
        /// <returns>True if any errors occurred during the import</returns>
        private static bool ImportPairedMetadata( List<ImportFile> importFiles )
        {   
            // Stays false unless a label or label value cannot be created or AddMetadata reports
            // failure. It is returned as the error flag, not as a success flag.
            var errored = false;
            var pairedMetadata = LoadPairedMetadata();
            // This is an inner join on the file name without extension, lowercased on both sides.
            // Import files with no matching capture are dropped. A name matching several captures
            // yields one pair per capture. Example: "Walk01.qlsm" pairs with a capture named
            // "walk01".
            var matchedFiles = importFiles.Join( ProjectExplorerSupport.Model.CaptureFileInfos, importFile => Path.GetFileNameWithoutExtension( importFile.FileName ).ToLower(),
                                                                              capture => capture.NameNoExtension.ToLower(),
                                                                            ( importFile, capture ) => new { importFile, capture } );
            var captureMetadataValues = new List<CaptureMetadataValue>();
            foreach( var pair in matchedFiles )
            {
                // Each matched file's qlsm header is read from disk. Files without a header or
                // without a StartGuid are skipped silently and do not set the error flag.
                var qlsmFile = new QlsmDataFile( pair.importFile.FilePath );
                if (qlsmFile == null || qlsmFile.FileHeader == null || qlsmFile.FileHeader.FileHeaderData == null || String.IsNullOrEmpty( qlsmFile.FileHeader.FileHeaderData.StartGuid ) )
                {
                    continue;
                }
                // Guid.Parse requires a well-formed GUID string. An exception it throws is not
                // handled in this method.
                var recordId = Guid.Parse( qlsmFile.FileHeader.FileHeaderData.StartGuid );
                // The StartGuid is the key into the paired metadata. If several entries share that
                // Uuid, only the first is used, and a file with no entry is skipped.
                var existingMetadata = pairedMetadata.FirstOrDefault( ( m ) => m.Uuid == recordId );
                if( existingMetadata == null )
                {
                    continue;
                }
                LogManager.Info( Properties.Resources.LogTagImport + " Importing metadata for " + pair.capture.NameNoExtension + "..." );
                foreach( var metadata in existingMetadata.MetadataInfo )
                {
                    // CreateLabel and CreateLabelValue return null on failure. Either failure
                    // marks the import as errored but only skips that one name/value pair, so the
                    // remaining metadata for the file is still collected.
                    var label = ProjectPropertiesSupport.CreateLabel( metadata.Name, true );
                    if( label == null )
                    {
                        errored = true;
                        continue;
                    }
                    var labelValue = ProjectPropertiesSupport.CreateLabelValue( label, metadata.Value );
                    if( labelValue == null )
                    {
                        errored = true;
                        continue;
                    }

                    var metadataValue = new CaptureMetadataValue( pair.capture, label, labelValue, null );
                    captureMetadataValues.Add( metadataValue );
                }
            }

            // AddMetadata is called once with every value gathered across all files, even when the
            // list is empty.
            var success = AddMetadata( captureMetadataValues );
            if( !success )
            {
                errored = true;
            }

            return errored;
        }

        /// <summary>
        /// Validates the session parameters verification code with the existing session parameters
        /// </summary>
        /// <param name="existingSession">Existing session that is already in the app</param>
        /// <param name="importSession">Session being tested on</param>
        /// <param name="checkStreamColumns">Do we check the streaming columns are available</param>
        /// <returns>True if the sessions match. Otherwise False</returns>
        private static bool VerifyAutoSession(Session existingSession, ImportSession importSession, bool checkStreamColumns = false)
        {
            // With no session_parameters, none of the later checks can run. The result depends
            // entirely on CheckSessionLocked, and the preprocess, column and verification_id
            // checks are all skipped.
            if (string.IsNullOrEmpty(importSession.SessionParameters))
            {
                var emptyParametersMessage = $"The 'session_parameters' property was empty in session '{existingSession.Name}'. " +
                    $"The {Properties.Resources.AppTitle} uses 'session_parameters' to validate the session matches during import.";
                LogManager.Error(emptyParametersMessage);
                var continueWithoutParameters = SessionSupport.CheckSessionLocked(existingSession, SessionLockType.Dai, emptyParametersMessage);
                if (!continueWithoutParameters)
                {
                    return false;
                }
                return true;
            }

            // check project schema's columns
            var projectSchemaColumns = ProjectExplorerSupport.GetProjectSchema();

            // preprocessor check if the preprocessor columns were added
            if (!string.IsNullOrEmpty(importSession.Preprocess))
            {
                Dictionary<int, PreprocessStep> preProcessSteps;
                try
                {
                    // A preprocess string that cannot be parsed fails verification outright,
                    // without the CheckSessionLocked choice that other failures get.
                    preProcessSteps = JsonConvert.DeserializeObject<Dictionary<int, PreprocessStep>>(importSession.Preprocess);
                }
                catch (Exception)
                {
                    LogManager.Error(Properties.Resources.LogTagImport + " Could not parse preprocess parameters");
                    return false;
                }
                if (checkStreamColumns && projectSchemaColumns.Count > 0)
                {
                    foreach (KeyValuePair<int, PreprocessStep> item in preProcessSteps)
                    {
                        var preProcessStep = item.Value;
                        var preProcessStepSelectedColumns = new List<string>();
                        // Null column entries become "" so they can be compared. Except also
                        // removes duplicates from the missing list. Example: inputs
                        // ["ax","ay","ay"] against schema ["ax"] report just "ay".
                        foreach (var col in preProcessStep.Params.Inputs.InputColumns)
                        {
                            preProcessStepSelectedColumns.Add(col?.ToString() ?? "");
                        }
                        var missingColumns = preProcessStepSelectedColumns.Except(projectSchemaColumns).ToList();
                        if (missingColumns.Count() > 0)
                        {
                            LogManager.Error(Properties.Resources.LogTagImport + $" The session '{importSession.SessionName}' uses columns that do not exist in the current project." +
                                                $"\nColumns missing from project: '{string.Join(", ", missingColumns)}'");
                            return false;
                        }
                    }
                }
            }

            // Segmenter algorithm check
            SegmenterInputDao algorithmParameters = null;
            try
            {
                // session_parameters must deserialize as segmenter input. If it does not,
                // verification fails immediately and the user is offered no choice.
                algorithmParameters = JsonConvert.DeserializeObject<SegmenterInputDao>(importSession.SessionParameters);
            }
            catch (Exception ex)
            {
                LogManager.Error(ex.Message);
                return false;
            }
            if (checkStreamColumns && projectSchemaColumns.Count > 0)
            {
                // The stored algorithm Uuid is matched against the algorithms the server lists. If
                // none matches, the stream column check cannot run, and the session is rejected.
                var segmenterAlgorithm = SessionSupport.Model.SegmenterAlgorithmsOnServer.FirstOrDefault(p => p.Uuid == algorithmParameters.Uuid);
                if (segmenterAlgorithm == null)
                {
                    LogManager.Error(Properties.Resources.LogTagImport + $" Could not find '{importSession.SessionName}' segmenter algorithm on server");
                    return false;
                }
                // Only inputs marked as streams name data columns, so only those are checked
                // against the schema. Other parameters are left to the checks further down.
                foreach (var input in segmenterAlgorithm.InputContracts.Where(i => i.Streams))
                {
                    var inputValueObj = algorithmParameters.Inputs[input.Name];
                    if (input.Type.Equals("list")) // check each column name on list 
                    {
                        // A list input whose value is not an enumerable of objects is treated as
                        // an empty list, so it passes this check.
                        var list = inputValueObj as IEnumerable<object>;
                        var columnNames = new List<string>();

                        foreach (var k in list ?? new List<object>())
                        {
                            // Column names containing "Magnitude_ST_" are exempt from the schema
                            // check, both here and in the single-value branch below.
                            if (!(k?.ToString() ?? "").Contains("Magnitude_ST_"))
                            {
                                columnNames.Add(k?.ToString() ?? "");
                            }
                        }

                        var missingColumns = columnNames.Except(projectSchemaColumns).ToList();
                        if (missingColumns.Count() > 0)
                        {
                            LogManager.Error(Properties.Resources.LogTagImport + $" The session '{importSession.SessionName}' uses columns that do not exist in the current project." +
                                                $"\nColumns missing from project: '{string.Join(", ", missingColumns)}'");
                            return false;
                        }
                    }
                    else // check each column name
                    {
                        var param = inputValueObj?.ToString() ?? "";
                        if (!projectSchemaColumns.Contains(param) && !param.Contains("Magnitude_ST_"))
                        {
                            LogManager.Error(Properties.Resources.LogTagImport + $" The session '{importSession.SessionName}' uses columns that do not exist in the current project." +
                                                $"\nColumns missing from project: '{param}'");
                            return false;
                        }
                    }
                }
            }
            try
            {
                // Verifies the algorithm's parameters match the session parameters parameters of the imported session.
                var sessionsMatch = VerifySessionParameters(importSession, existingSession);
                if (!sessionsMatch)
                {
                    var errorMessage = $"The 'session_parameters' property saved in session '{existingSession.Name}' does not match the imported 'session_paramters'.";
                    LogManager.Error(errorMessage);
                    var continueImport = SessionSupport.CheckSessionLocked(existingSession, SessionLockType.Dai, errorMessage);

                    if (!continueImport) return false;
                    return true;
                }

            }
            catch (Exception e)
            {
                LogManager.Error(e.ToString());
                var errorMessage = $"The 'session_parameters' property could not be validated in '{existingSession.Name}'.";
                var continueValidation = SessionSupport.CheckSessionLocked(existingSession, SessionLockType.Dai, errorMessage);
                if (!continueValidation) return false;
                return true;

            }
            // if verification code (VerificationId) is empty log an error and ask user whether to stop the import
            if (importSession.VerificationId == Guid.Empty)
            {
                var errorMessage = $"The 'verification_id' property was empty in session '{existingSession.Name}'. " +
                    $"'verification_id' is a code generated by the {Properties.Resources.AppTitle} to verify segment locations were generated by " +
                    $"the segmenter algorithm. Segment locations cannot be validated without a 'verification_id'.";
                LogManager.Error(errorMessage);

                // let the user continue the import or not
                var continueImport = SessionSupport.CheckSessionLocked(existingSession, SessionLockType.Dai, errorMessage);

                if (!continueImport)
                {
                    return false;
                }
            }

            // verify segmenter algorithm ran correctly and generated the segment location by getting the 'VerificationId'.
            // if the segmenter algorithm doesn't match what generated the verification code, then ask the user if they want to continue the import
            var verificationSource = algorithmParameters.Uuid.ToString();
            // The algorithm Uuid, the sum of every input that parses as a float, and each
            // segment's Start+End are joined with no separators. Non-numeric inputs are skipped.
            // Both the parsing and ToString use the current culture.
            var algorithimSum = 0f;
            foreach (var input in algorithmParameters.Inputs)
            {
                var floatParse = float.TryParse(input.Value?.ToString(), out float converted);
                if (floatParse)
                    algorithimSum += converted;

            }
            verificationSource += algorithimSum.ToString();

            // Segments are sorted by Start, so their order in the file does not change the hash.
            // Example: segments (10,20) and (0,5) append "5" then "30".
            foreach (var segment in importSession.Segments.OrderBy(s => s.Start))
            {
                verificationSource += (segment.Start + segment.End).ToString();
            }
            // The concatenated text is hashed into a GUID and compared with the stored
            // verification_id. Any change to an input value, the algorithm, or a segment boundary
            // gives a different GUID.
            var verificationId = Encryption.GetGenericHashGuid(verificationSource);

            if (importSession.VerificationId != verificationId)
            {
                var errorMessage = $"The 'verification_id' property was not valid for session '{existingSession.Name}'. " +
                $"'verification_id' is a code generated by the {Properties.Resources.AppTitle} to verify segment locations were generated by " +
                $"the segmenter algorithm. Segment locations cannot be validated without a 'verification_id'.";

                LogManager.Error(errorMessage);

                // let the user continue the import or not
                var continueImport = SessionSupport.CheckSessionLocked(existingSession, SessionLockType.Dai, errorMessage);

                if (!continueImport)
                {
                    return false;
                }
            }
            // Reaching here means every check passed or CheckSessionLocked allowed each failure.
            return true;
        }
    }
}
