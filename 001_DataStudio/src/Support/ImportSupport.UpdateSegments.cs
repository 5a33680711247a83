/*
 * Imports segments from parsed import files into the current project, adding new capture label
 * values and updating existing ones whose value differs. UpdateSegments gets import objects from
 * AutoCreateImportSegmentDependencies. It matches each one to a project capture file, session and
 * label value by case-insensitive name. It then looks for a stored capture label over the same
 * sample range. Each match is validated, then skipped, queued for update or queued for addition.
 * Updates are saved in one batch per session, and additions are saved after a segment-count check,
 * with progress and status sent to the controller.
 */
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.DataTransferObjects.DataAnnotationInterface;
using DataStudio.DataAccess.Local;
using DataStudio.DataAccess.Cloud;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;
using DataStudio.Models;
using DataStudio.BusinessAccess;
using FluentMigrator.Model;
using static DataStudio.Properties.Resources;

namespace DataStudio.Support
{
    public partial class ImportSupport
    {
         /// <summary>
         /// Returns false straight away if dependency creation, the segment-count check or the add
         /// step fails. Otherwise it returns true only when every segment location was valid and
         /// every update batch succeeded.
         /// </summary>
         public static bool UpdateSegments(List<ImportFile> importFiles, CustomDialogController controller)
        {
            controller.SetMessage("Loading session data...");
            // A null result stops the import before any lookup or save happens.
            var importObjects = AutoCreateImportSegmentDependencies(importFiles);
            if (importObjects == null)
            {
                return false;
            }

            controller.SetMessage("Loading segment labels...");
            // Find segments that already exist
            var captureLabels = DatabaseSupport.GetCaptureLabelValueEntities();
            // The first three joins are inner joins, so an import object whose file, session or
            // label value has no project match is silently left out. Both sides are lowercased, so
            // "Walk" matches "walk". The last join uses into with DefaultIfEmpty, which makes it a
            // left join: captureLabelValue is null when no stored label has the same capture,
            // session, label and exact start and end. The query is deferred and runs when the loop
            // below enumerates it.
            var allSegmentValues =
                from importObject in importObjects
                join capture in ProjectExplorerSupport.Model.CaptureFileInfos
                    on Path.GetFileNameWithoutExtension(importObject.Item1.FileName).ToLower() equals capture.NameNoExtension.ToLower()
                join session in SessionSupport.Model.ProjectSessions
                    on importObject.Item2.SessionName.ToLower() equals session.Name.ToLower()
                join labelValue in MainWindowSupport.Model.ProjectPropertiesModel.LabelValues
                    on new
                    {
                        SegmentName = importObject.Item3.Name.ToLower(),
                        Value = importObject.Item3.Value.ToLower()
                    } equals new
                    {
                        SegmentName = labelValue.Label.Name.ToLower(),
                        Value = labelValue.Value.ToLower()
                    }

                join captureLabel in captureLabels
                    on new
                    {
                        // The key uses the label and not its value, so a stored segment over the
                        // same range with a different value is still found and handled as an
                        // update.
                        Capture = capture.LocalId,
                        Session = session.LocalId,
                        Label = labelValue.Label.LocalId,
                        CaptureSampleSequenceStart = importObject.Item3.Start,
                        CaptureSampleSequenceEnd = importObject.Item3.End
                    } equals new
                    {
                        Capture = captureLabel.Capture,
                        Session = captureLabel.Session,
                        Label = captureLabel.Label,
                        CaptureSampleSequenceStart = captureLabel.CaptureSampleSequenceStart,
                        CaptureSampleSequenceEnd = captureLabel.CaptureSampleSequenceEnd
                    } into clv
                from captureLabelValue in clv.DefaultIfEmpty()
                select new
                {
                    importObject,
                    captureLabelValue,
                    capture,
                    session,
                    labelValue
                };

            bool success = true;
            List<CaptureLabelValue> segmentsToAdd = new List<CaptureLabelValue>();
            List<CaptureLabelValue> segmentsToUpdate = new List<CaptureLabelValue>();
            foreach (var item in allSegmentValues)
            {

                // An invalid location marks the whole import as failed, but the loop goes on with
                // the other items. The invalid item is neither added nor updated.
                bool importSegmentLocationIsValid = ValidateImportSegmentLocation(item.importObject.Item3, item.importObject.Item1);
                if (!importSegmentLocationIsValid)
                {
                    success = false;
                }
                else if (item.captureLabelValue != null)
                {
                    // Identical segment already exists
                    if (item.captureLabelValue.LabelValue == item.labelValue.LocalId &&
                        item.captureLabelValue.LocalStatus != LocalStatus.ToBeDeleted)
                    {
                        // The segment is skipped only when the value matches and the row is not
                        // pending deletion. A same-value row marked ToBeDeleted falls through and
                        // is saved again as an update.
                        continue;
                    }
                    // Segment exists but differs
                    CaptureLabelValue captureSegmentToSave = new CaptureLabelValue(item.capture, item.session, item.labelValue.Label, item.labelValue, item.captureLabelValue);
                    // Unlike the add branch, start and end are not assigned here, because the join
                    // already required them to equal the stored row's.
                    segmentsToUpdate.Add(captureSegmentToSave);
                }
                else
                {
                    // No segment defined matching information
                    CaptureLabelValue captureSegmentToSave = new CaptureLabelValue(
                        item.capture, item.session, item.labelValue.Label, item.labelValue, null)
                    {
                        CaptureSampleSequenceStart = item.importObject.Item3.Start,
                        CaptureSampleSequenceEnd = item.importObject.Item3.End
                    };
                    // New segments carry the import range explicitly and pass null in place of an
                    // existing entity.
                    segmentsToAdd.Add(captureSegmentToSave);
                }
            }

            // Update segments
            if (segmentsToUpdate.Count > 0)
            {
                // Grouping by the Session object gives one batch call per distinct session.
                var results = (from item in segmentsToUpdate
                               group item by item.Session
                          into group1
                               select new
                               {
                                   Session = group1.Key,
                                   CaptureLabelValues = group1.ToList()
                               }).ToList();


                // Create session batches and then update segments
                int total = results.Count;
                int progressCount = 0;
                foreach (var result in results)
                {
                    progressCount++;
                    // Dividing by total + 1 keeps progress below 1, which leaves room for the add
                    // step. For example, 3 sessions give 0.25, 0.5 and 0.75.
                    controller.SetProgress((double)progressCount / (total + 1));
                    controller.SetMessage($"Updating segments. Status: {progressCount} of {total}");

                    DataAccessResults accessResults = 
                        ProjectExplorerSupport.Model.CurrentProject.UpdateCaptureLabelValuesBatch(result.CaptureLabelValues, result.Session, false);

                    // When a batch fails, each segment in it is logged and success is set to
                    // false, but later batches and the additions still run.
                    if (!accessResults.Success)
                    {
                        foreach (CaptureLabelValue captureLabelValue in result.CaptureLabelValues)
                        {
                            LogManager.Error(string.Format("{0} Could not update segment '{1}' ({2} - {3}) in file '{4}' session '{5}'", Properties.Resources.LogTagImport, captureLabelValue.Value, captureLabelValue.CaptureSampleSequenceStart, captureLabelValue.CaptureSampleSequenceEnd, captureLabelValue.Capture.NameWithExtension, result.Session.Name));
                        }
                        accessResults.PrintError(Properties.Resources.LogTagImport + " Could not update segments");
                        success = false;
                    }
                    else
                    {
                        foreach (CaptureLabelValue captureLabelValue in result.CaptureLabelValues)
                        {
                            LogManager.Info(string.Format("{0} Segment '{1}' ({2} - {3}) updated in file '{4}' session '{5}'", Properties.Resources.LogTagImport, captureLabelValue.Value, captureLabelValue.CaptureSampleSequenceStart, captureLabelValue.CaptureSampleSequenceEnd, captureLabelValue.Capture.NameWithExtension, result.Session.Name));
                        }
                        LogManager.Info($"{result.CaptureLabelValues.Count} segments updated");
                    }
                }
            }

            // The limit is checked only against the number of segments to add, and only after the
            // updates are already saved. On failure those updates stay saved and nothing is added.
            bool maxSegmentsValid = MainWindowSupport.Model.ConnectModel.CheckMaxSegments(segmentsToAdd.Count);
            if(!maxSegmentsValid)
            {
                return false;
            }

            // A failed add returns false no matter how the validation and update steps went.
            bool addResult = AddCaptureLabelValues(segmentsToAdd, controller);
            if (!addResult)
            {
                return false;
            }
            
            // Reached only when the additions succeeded. It is still false if any segment location
            // was invalid or any update batch failed.
            return success;
        }
    }
}
