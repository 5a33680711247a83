/*
 * Prepares imported segments and metadata for the current project and writes them as batches.
 * AutoCreateImportSegmentDependencies flattens files, sessions and segments into tuples and makes
 * sure the labels, label values and sessions they need exist, returning null if any of those steps
 * fails. UpdateMetadata matches imported metadata to captures and label values by lowercase name,
 * then splits the matches into updates of existing metadata entities and new values, which it
 * passes to AddMetadata. AddCaptureLabelValues groups segment values by session and writes one
 * batch per session, reporting progress through the dialog controller. The write methods keep
 * going after a failed batch and report the failure only through their boolean result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.Cloud;
using DataStudio.DataAccess.DataTransferObjects.DataAnnotationInterface;
using DataStudio.DataAccess.Local;
using DataStudio.Properties;

namespace DataStudio.Support
{
    public partial class ImportSupport
    {
        /// <summary>
        /// Returns one tuple per imported segment, in file, session, segment order, or null if
        /// creating labels, label values or sessions fails; the three steps run in that order and a
        /// failure skips the ones after it.
        /// </summary>
        public static List<(ImportFile importFile, ImportSession importSession, ImportSegment importSegment)> AutoCreateImportSegmentDependencies(List<ImportFile> importFiles)
        {
            var segments = new List<(ImportFile importFile, ImportSession importSession, ImportSegment importSegment)>();

            foreach (var importFile in importFiles)
            {
                // Files without sessions and sessions without segments are skipped rather than
                // dereferenced, so they add no tuples.
                if (importFile.Sessions != null)
                {
                    foreach (var importSession in importFile.Sessions)
                    {
                        if (importSession.Segments != null)
                        {
                            foreach (var importSegment in importSession.Segments)
                            {
                                segments.Add((importFile, importSession, importSegment));
                            }
                        }
                    }
                }
            }

            // The segments values need to be added first since they are dependencies of the capture label values
            var labels = segments.Select(item => item.importSegment.Name).ToList();
            var labelsSuccess = AutoCreateMissingLabels(labels, false);

            if (!labelsSuccess)
            {
                return null;
            }

            // Each segment's name serves as the label name and its value as the label value, so a
            // segment named A with value B needs label A to exist before value B can be created
            // under it.
            var labelValues = segments.Select(item => (item.importSegment.Name, item.importSegment.Value)).ToList();
            var labelValuesSuccess = AutoCreateMissingLabelValues(labelValues);

            if (!labelValuesSuccess)
            {
                return null;
            }

            // Sessions are created from the whole file list only after all label work has
            // succeeded.
            var sessionsSuccess = AutoCreateSessions(importFiles);

            if (!sessionsSuccess)
            {
                return null;
            }

            return segments;
        }

        /// <summary>
        /// Writes segment values one session at a time and returns false if any batch failed; later
        /// sessions are still attempted after a failure. An empty list writes nothing and returns
        /// true.
        /// </summary>
        private static bool AddCaptureLabelValues(List<CaptureLabelValue> captureLabelValuesToAdd, CustomDialogController controller)
        {
            var successfulComplete = true;
            
            if (captureLabelValuesToAdd.Count > 0)
            {
                // GroupBy keeps groups in the order each session first appears, so batches follow
                // the order of the input list.
                var groupedCaptureLabelValuesToAdd = captureLabelValuesToAdd.GroupBy(item => item.Session).Select(group => new
                {
                    Session = group.Key,
                    CaptureLabelValues = group.ToList()
                }).ToList();

                var numberOfSessions = groupedCaptureLabelValuesToAdd.Count;
                var i = 0;

                // Using a batch solution here
                foreach (var captureLabelValueGroup in groupedCaptureLabelValuesToAdd)
                {
                    i++;
                    // The +1.0 makes the division floating point and keeps progress below 1; with
                    // 4 sessions it reads 0.2, 0.4, 0.6 and 0.8.
                    controller.SetProgress(i/(numberOfSessions + 1.0));
                    controller.SetMessage("Adding segments. Status: " + i + " of " + numberOfSessions);

                    var dataAccessResults = ProjectExplorerSupport.Model.CurrentProject.AddCaptureLabelValuesBatch(captureLabelValueGroup.CaptureLabelValues, captureLabelValueGroup.Session, true);

                    if (!dataAccessResults.Success)
                    {
                        dataAccessResults.PrintError(Resources.LogTagImport + " Could not add segments");
                        successfulComplete = false;
                    }
                    else
                    {
                        // Per-segment log lines are written only after their batch succeeds.
                        foreach (var captureLabelValue in captureLabelValueGroup.CaptureLabelValues)
                        {
                            LogManager.Info(Resources.LogTagImport + " Segment '" + captureLabelValue.Value + "' (" + captureLabelValue.CaptureSampleSequenceStart + " - " + captureLabelValue.CaptureSampleSequenceEnd + ") added to session '" + captureLabelValueGroup.Session.Name + "' in file '" + captureLabelValue.Capture.NameWithExtension + "'");
                        }

                        LogManager.Info(captureLabelValueGroup.CaptureLabelValues.Count.ToString("N0") + " segments added");
                    }
                }
            }

            return successfulComplete;
        }

        /// <summary>
        /// Saves all new metadata values in one batch and returns false if that batch fails; an
        /// empty list returns true without a call.
        /// </summary>
        private static bool AddMetadata(List<CaptureMetadataValue> captureMetadataValues)
        {
            var successfulComplete = true;
            
            if (captureMetadataValues.Count > 0)
            {
                var dataAccessResults = ProjectExplorerSupport.Model.CurrentProject.AddCaptureMetadataValuesBatch(captureMetadataValues, true);
                
                if (!dataAccessResults.Success)
                {
                    // The batch has a single result, so on failure every value in it is logged as
                    // not saved.
                    foreach (var captureMetadata in captureMetadataValues)
                    {
                        LogManager.Error(Resources.LogTagImport + " Could not save metadata (" + captureMetadata.Name + " - " + captureMetadata.Value + ") to file '" + captureMetadata.Capture.NameWithExtension +"'");
                    }

                    dataAccessResults.PrintError(Resources.LogTagImport + " Could not save metadata");
                    successfulComplete = false;
                }
                else
                {
                    foreach (var captureMetadata in captureMetadataValues)
                    {
                        LogManager.Info(Resources.LogTagImport + " " + captureMetadata.Value + " added to file '" + captureMetadata.Capture.NameWithExtension + "'");
                    }

                    LogManager.Info(captureMetadataValues.Count + " metadata values added");
                }
            }

            return successfulComplete;
        }

        /// <summary>
        /// Returns false at once if creating metadata dependencies fails; otherwise the result is
        /// true only when both the update batch and the add batch succeed.
        /// </summary>
        public static bool UpdateMetadata(List<ImportFile> importFiles, CustomDialogController controller)
        {
            controller.SetMessage("Loading metadata...");
            
            // A null result means dependency creation failed and nothing is written.
            var matchedMetadata = AutoCreateImportMetadataDependencies(importFiles);

            if (matchedMetadata == null)
            {
                return false;
            }

            var captureMetadataEntities = DatabaseSupport.GetCaptureMetadataValueEntities();

            // Inner joins drop import entries with no matching capture or label value; file names
            // compare without extension and case, so "Run1.CSV" matches a capture named "run1".
            // The final join is a left join on capture and label, leaving captureMetadataEntity
            // null when the capture has no metadata for that label yet.
            var metadataJoin =
                from metadataPair in matchedMetadata
                join captureModel in ProjectExplorerSupport.Model.CaptureFileInfos on Path.GetFileNameWithoutExtension(metadataPair.importFile.FileName).ToLower() equals captureModel.NameNoExtension.ToLower()
                join labelValueModel in MainWindowSupport.Model.ProjectPropertiesModel.LabelValues on new
                {
                    labelName = metadataPair.importMetadata.Name.ToLower(),
                    labelValue = metadataPair.importMetadata.Value.ToLower()
                } equals new
                {
                    labelName = labelValueModel.Label.Name.ToLower(),
                    labelValue = labelValueModel.Value.ToLower(),
                }
                join captureMetadataEntity in captureMetadataEntities on new
                {
                    capture = captureModel.LocalId,
                    label = labelValueModel.Label.LocalId
                } equals new
                {
                    capture = captureMetadataEntity.Capture,
                    label = captureMetadataEntity.Label
                }
                into metadataEntityMapping

                from captureMetadataEntity in metadataEntityMapping.DefaultIfEmpty()
                select new
                {
                    importObject = metadataPair,
                    captureMetadataEntity = captureMetadataEntity,
                    capture = captureModel,
                    labelValue = labelValueModel,
                };
            
            var successfulComplete = true;
            
            var metadataToAdd = new List<CaptureMetadataValue>();
            var metadataToUpdate = new List<CaptureMetadataValue>();
            
            foreach (var metadataPair in metadataJoin)
            {
                // Skips pairs whose existing entity already holds this label value and is not
                // marked ToBeDeleted, since nothing would change.
                if (metadataPair.captureMetadataEntity != null && (metadataPair.captureMetadataEntity.LabelValue == metadataPair.labelValue.LocalId && metadataPair.captureMetadataEntity.LocalStatus != LocalStatus.ToBeDeleted))
                {
                    continue;
                }

                // An existing entity with a different value, or one marked ToBeDeleted, is updated
                // through that entity; a pair with no entity becomes a new value.
                if (metadataPair.captureMetadataEntity != null)
                {
                    var newMetadata = new CaptureMetadataValue(metadataPair.capture, metadataPair.labelValue.Label, metadataPair.labelValue, metadataPair.captureMetadataEntity);
                    metadataToUpdate.Add(newMetadata);
                }
                else
                {
                    var newMetadata = new CaptureMetadataValue(metadataPair.capture, metadataPair.labelValue.Label, metadataPair.labelValue);
                    metadataToAdd.Add(newMetadata);
                }
            }
            
            // Updates run before adds, and a failed update batch does not stop the add step.
            if (metadataToUpdate.Count > 0)
            {
                var dataAccessResults = ProjectExplorerSupport.Model.CurrentProject.UpdateCaptureMetadataValuesBatch(metadataToUpdate, true);

                if (!dataAccessResults.Success)
                {
                    // As with adding, one failed batch result marks every value in it as not
                    // updated.
                    foreach (var captureMetadata in metadataToUpdate)
                    {
                        LogManager.Error(Resources.LogTagImport + " Could not update metadata (" + captureMetadata.Name + " - " + captureMetadata.Value + ") to file '" + captureMetadata.Capture.NameWithExtension + "'");
                    }

                    dataAccessResults.PrintError(Resources.LogTagImport + " Could not update metadata");
                    successfulComplete = false;
                }
                else
                {
                    foreach (var captureMetadata in metadataToUpdate)
                    {
                        LogManager.Info(Resources.LogTagImport + " " + captureMetadata.Name + " updated to " + captureMetadata.Value + " in file '" + captureMetadata.Capture.NameWithExtension + "'");
                    }

                    LogManager.Info(metadataToUpdate.Count + " metadata values updated");
                }
            }

            // AddMetadata returns true for an empty list, so a run with nothing to add does not
            // count as failed.
            var addMetadataSuccess = AddMetadata(metadataToAdd);
            
            if (!addMetadataSuccess)
            {
                successfulComplete = false;
            }
            
            return successfulComplete;
        }
    }
}
