/*
 * Copies label values from a chosen session onto segments being edited wherever their sample
 * ranges overlap enough. Initialize opens the session picker and stores the segments, default
 * label and optional bulk result model on the shared static model, and MakeUpdates then runs with
 * the picked session. In bulk mode it groups segments per capture and adds new rows to the result
 * model; otherwise it works on the file open in the label explorer and flags it for saving when
 * anything changed. FindOverlappingLabels matches one capture and adds to totals that MakeUpdates
 * resets and reports.
 */
using System;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.Models.LabelExplorer;
using System.Collections.Generic;
using System.Linq;

namespace DataStudio.Support
{
    public static class ApplyLabelsFromSessionSupport
    {
        /// <summary>
        /// Static state lives for the whole process, so the last used session and selected label
        /// group carry over to the next opening.
        /// </summary>
        public static readonly ApplyLabelsFromSessionModel Model = new ApplyLabelsFromSessionModel();

        public static void Initialize(List<CaptureLabelValue> captureLabelValues, 
            ChildWindowBase childWindowBase, bool showTotalSegments,
            Session? disabledSession = null,
            CaptureLabelValueResultModel bulkUpdateModel = null) {
            
            // Preselects the last used session unless it is the disabled one, compared by LocalId;
            // when both are null, null is passed either way.
            SessionSelectSupport.Initialize(Model.LastUsedSession?.LocalId == disabledSession?.LocalId 
                ? null
                : Model.LastUsedSession, WindowOrigin.ApplyLabelsFromSession, childWindowBase, showTotalSegments,
                disabledSession);

            // Keeps a label group chosen earlier; on the first opening it falls back to the first
            // segment label, or null if there are none.
            if (Model.SelectedLabelGroup == null)
                Model.SelectedLabelGroup = Model.SegmentLabels.FirstOrDefault();

            Model.CaptureLabelValues = captureLabelValues;
            // A non-null bulk model sends MakeUpdates down the bulk path; null sends it down the
            // explorer path.
            Model.CaptureLabelValueResultModel = bulkUpdateModel;
        }

        /// <summary>
        /// Takes the picked session as the source of label values. Totals are reset here because
        /// each FindOverlappingLabels call only adds to them.
        /// </summary>
        public static void MakeUpdates(Session session) {
            Label label = Model.SelectedLabelGroup;
            double overlapPercent = Model.OverlapPercent;
            bool noMatchEmpty = Model.IsSetNonOverlappingLabelsToEmpty;
            List<CaptureLabelValue> captureLabelValues = Model.CaptureLabelValues;
            // Tuple has value equality, so Distinct leaves one entry per start/end pair; values at
            // 0-99, 0-99 and 100-199 give two pairs.
            IEnumerable<Tuple<int, int>> distinctLocations =
                captureLabelValues.Select(s => new Tuple<int, int>(s.CaptureSampleSequenceStart, s.CaptureSampleSequenceEnd)).Distinct();

            Model.LastUsedSession = session;
            Model.TotalMatches = 0;
            Model.TotalNonMatches = 0;
            
            //If doing a bulk update...
            if (Model.CaptureLabelValueResultModel != null) {
                //Perform that update on the result set, but do not save to database.
                Session firstSession = session;
                // The picked session supplies the ground truth; new rows are created in the result
                // model's selected session.
                Session secondSession = Model.CaptureLabelValueResultModel.SelectedSession;

                List<CaptureLabelValue> secondCaptureLabelValues = captureLabelValues;
                
                //If the ground truth has multiple segment label columns...
                if (MainWindowSupport.Model.ProjectPropertiesModel.HasMultipleSegmentLabels) {
                    //...update all segments that align with the distinct segments in the ground truth.
                    secondCaptureLabelValues = distinctLocations.Join(Model.CaptureLabelValueResultModel.CaptureLabelValueResults,
                        distinctLocation => new { distinctLocation.Item1, distinctLocation.Item2 },
                        result => new { Item1 = result.CaptureSampleSequenceStart, Item2 = result.CaptureSampleSequenceEnd },
                        (distinctLocation, result) => result).ToList();
                }

                List<Capture> allCaptures = secondCaptureLabelValues.Select(c => c.Capture).Distinct().ToList();

                // Pairs each capture with the picked session's values on the same capture LocalId
                // and groups them per capture, forming the ground truth side.
                var matchingSessionSegments = allCaptures.Join(firstSession.CaptureLabelValues, 
                        capture => capture.LocalId, 
                        captureLabelValue => captureLabelValue.Capture.LocalId, 
                        (capture, captureLabelValue) => new { capture, captureLabelValue })
                    .GroupBy(c => c.capture);

                // Groups the segments being edited by capture; these are the current-segment side
                // passed to FindOverlappingLabels.
                var currentSegmentGroundTruth = secondCaptureLabelValues.GroupBy(c => c.Capture);

                // Left outer join on the capture: DefaultIfEmpty yields a null group where the
                // picked session has no values, which becomes an empty ground truth list, so those
                // spans count as non-matches rather than the capture being dropped.
                List<(Capture Capture, List<CaptureLabelValue> CurrentSegments, List<CaptureLabelValue> GroundTruthSegments)> fileSegments =
                    currentSegmentGroundTruth.GroupJoin(matchingSessionSegments,
                            currentSegment => currentSegment.Key,
                            groundTruthSegment => groundTruthSegment.Key,
                            (currentSegment, gts) => new { currentSegment, gts })
                        .SelectMany(a => a.gts.DefaultIfEmpty(), (a, groundTruthSegment) =>
                            (a.currentSegment.Key, a.currentSegment.ToList(), 
                                groundTruthSegment == null ? new List<CaptureLabelValue>() : groundTruthSegment.Select(c => c.captureLabelValue).ToList())).ToList();

                foreach ((Capture Capture, List<CaptureLabelValue> CurrentSegments, List<CaptureLabelValue> GroundTruthSegments) currentSegment in fileSegments) {
                    Capture capture = currentSegment.Capture;
                    List<CaptureLabelValue> currentSegments = currentSegment.CurrentSegments;
                    List<CaptureLabelValue> groundTruthSegments = currentSegment.GroundTruthSegments;

                    List<CaptureLabelValue> newCaptureLabelValues = FindOverlappingLabels(label, secondSession, capture, currentSegments,
                        groundTruthSegments, overlapPercent, noMatchEmpty, true);
                    
                    //Add Label Value results to CaptureLabelValueResults
                    Model.CaptureLabelValueResultModel.CaptureLabelValueResults.AddRange(newCaptureLabelValues);

                    //Update CaptureLabelValueResults to include new Label Values added.
                    Model.CaptureLabelValueResultModel.CaptureLabelValueResults = Model.CaptureLabelValueResultModel.CaptureLabelValueResults.ToList();
                    
                    Model.CaptureLabelValueResultModel.RunBusinessRules(false);
                }
            } else {
                // Explorer path: edited segments come from the explorer's selected session, and
                // only the file open in the label explorer is processed.
                SegmentExplorerModel explorer = LabelExplorerSupport.Model.SelectedSessionModel;
                List<CaptureLabelValue> secondCaptureLabelValues = captureLabelValues;
                
                //If the ground truth has multiple segment label columns...
                if (MainWindowSupport.Model.ProjectPropertiesModel.HasMultipleSegmentLabels) {
                    //...update all segments that align with the distinct segments in the ground truth.
                    secondCaptureLabelValues = distinctLocations.Join(explorer.CurrentSessionCaptureLabelValues,
                        distinctLocation => new { distinctLocation.Item1, distinctLocation.Item2 },
                        result => new { Item1 = result.CaptureSampleSequenceStart, Item2 = result.CaptureSampleSequenceEnd },
                        (distinctLocation, result) => result).ToList();
                }
                Capture capture = LabelExplorerSupport.Model.CurrentFileInfo;
                List<CaptureLabelValue> currentSegments = session.CaptureLabelValues.Where(s => s.Capture.LocalId == capture.LocalId).Select(s => s).ToList();
                // The chosen session's segments at the open file are the ground truth for the
                // segments being edited, and new rows belong to the session being edited.
                List<CaptureLabelValue> newCaptureLabelValues = FindOverlappingLabels(label, explorer.CurrentSession, capture, secondCaptureLabelValues,
                    currentSegments, overlapPercent, noMatchEmpty, false);
                
                //Add Label Value results to CaptureLabelValueResults
                foreach (CaptureLabelValue captureLabelValue in newCaptureLabelValues) {
                    // New rows go into both lists to keep them in step; existing segments were
                    // updated in place and need no adding.
                    explorer.CurrentSessionCaptureLabelValues.Add(captureLabelValue);
                    LabelExplorerSupport.Model.CaptureLabelValueList.Add(captureLabelValue);
                }

                explorer.ReloadSegments();
            }
            
            // Totals cover every capture processed in this call, since they were reset at its
            // start.
            LogManager.SuccessToast.Invoke($"Total Matched: {Model.TotalMatches}\nTotal Not Matched: {Model.TotalNonMatches}");
        }

        /// <summary>
        /// For each distinct span of the edited segments, finds the ground truth value of the given
        /// label covering the largest share of it. A matched span gets that value on its existing
        /// segment or a new row; an unmatched one is cleared or given an empty row only when
        /// isNonOverlapEmpty is set. Only new rows are returned.
        /// </summary>
        private static List<CaptureLabelValue> FindOverlappingLabels(Label label, Session session, Capture capture,
            List<CaptureLabelValue> currentSegments, List<CaptureLabelValue> groundTruthSegments, double requiredOverlapPercent,
            bool isNonOverlapEmpty, bool isBulkUpdate) {
            bool hasChanged = false;
            int totalNonMatches = 0;
            int matchCount = 0;
            List<CaptureLabelValue> newCaptureLabelValues = new List<CaptureLabelValue>();
            IEnumerable<Tuple<int, int>>
                usedLocations = currentSegments.OrderBy(s => s.CaptureSampleSequenceStart)
                    .Select(s => new Tuple<int, int>(s.CaptureSampleSequenceStart, s.CaptureSampleSequenceEnd)).Distinct();

            foreach ((int startLocation, int endLocation) in usedLocations.ToList()) {
                double overlapPercent = 0;
                LabelValue? matchingLabelValue = null;

                // Sorted by start, so the scan stops at the first segment starting after the span
                // ends; no later one can overlap.
                foreach (CaptureLabelValue segment in groundTruthSegments.Where(s => s.Label.LocalId == label.LocalId)
                             .OrderBy(s => s.CaptureSampleSequenceStart)) {
                    if (segment.CaptureSampleSequenceStart > endLocation)
                        break;
                    // Start is at most endLocation here, so an end at or after startLocation means
                    // the inclusive ranges share at least one sample.
                    if (segment.CaptureSampleSequenceEnd >= startLocation) {
                        double percent = CalculateOverlapPercent(segment, startLocation, endLocation);
                        // Keeps the best overlap meeting the threshold; strict > keeps the earlier
                        // segment on a tie. E.g. threshold 50, span 0-99, A at 0-59 (60) and B at
                        // 60-99 (40): A wins.
                        if (percent >= requiredOverlapPercent && percent > overlapPercent) {
                            matchingLabelValue = segment.LabelValue;
                            overlapPercent = percent;
                        }
                    }
                }
                
                // The existing segment at exactly this span carrying this label or no label yet;
                // segments of other labels at the same span are left alone.
                CaptureLabelValue? currentSegment = currentSegments.FirstOrDefault(s => (s.CaptureSampleSequenceStart == startLocation && s.CaptureSampleSequenceEnd == endLocation
                    && (s.Label?.LocalId == label.LocalId || s.Label == null)));

                //This is the Matching Category label
                if (matchingLabelValue != null) {
                    matchCount++;
                    
                    //See if a matching label exists.
                    if (currentSegment != null) {
                        // Compared by LocalId, so an equal value held in a different object is not
                        // rewritten.
                        if (currentSegment.LabelValue?.LocalId != matchingLabelValue?.LocalId) {
                            LogManager.Info.Invoke("Found overlap at (" + startLocation.ToString("N0") + " - " + endLocation.ToString("N0") + "). Updating label from '" +
                                            currentSegment.Value + "' to '" + matchingLabelValue.Value + "'");
                            currentSegment.UpdateLabelValue(matchingLabelValue, isBulkUpdate);
                            hasChanged = true;
                        }
                        else
                            LogManager.Info.Invoke("Found overlap at (" + startLocation.ToString("N0") + " - " + endLocation.ToString("N0") + "). Label '" +
                                            matchingLabelValue.Value + "' already matches");
                    } 
                    else {
                        LogManager.Info.Invoke("Found overlap at (" + startLocation.ToString("N0") + " - " + endLocation.ToString("N0") + "). Updating label to '" +
                                            matchingLabelValue.Value + "'");
                        // The new row belongs to the session passed in, the target session rather
                        // than the ground truth one.
                        CaptureLabelValue newCaptureLabelValue = new CaptureLabelValue(capture, session, label, matchingLabelValue, null) {
                            CaptureSampleSequenceStart = startLocation,
                            CaptureSampleSequenceEnd = endLocation,
                            ClassificationName = matchingLabelValue.Value
                        };
                        newCaptureLabelValue.SetSaveStatus(SaveStatus.UpdateCheck);
                        newCaptureLabelValues.Add(newCaptureLabelValue);
                        hasChanged = true;
                    }
                }
                else {
                    LogManager.Info.Invoke("No matching label found in location (" + startLocation.ToString("N0") + " - " + endLocation.ToString("N0") + ")");
                    totalNonMatches++;
                    // Without this option an unmatched span is only counted and logged, and its
                    // segment keeps its value.
                    if (isNonOverlapEmpty) {
                        if (currentSegment != null) {
                            currentSegment.UpdateLabelValue(null, isBulkUpdate);
                            currentSegment.Label = label;
                            hasChanged = true;
                        } else {
                            CaptureLabelValue newCaptureLabelValue = new CaptureLabelValue(capture, session, label, null,
                                null) {
                                CaptureSampleSequenceStart = startLocation,
                                CaptureSampleSequenceEnd = endLocation,
                                ClassificationName = null
                            };
                            newCaptureLabelValue.SetSaveStatus(SaveStatus.UpdateCheck);
                            newCaptureLabelValues.Add(newCaptureLabelValue);
                            hasChanged = true;
                        }
                    }
                }
            }

            // Bulk updates leave the explorer's save flag alone, since their rows go to the result
            // model.
            if (hasChanged && isBulkUpdate == false)
                LabelExplorerSupport.Model.CaptureNeedSaving = hasChanged;
            Model.TotalMatches += matchCount;
            Model.TotalNonMatches += totalNonMatches;
            
            LogManager.Info.Invoke($"File: '{capture.NameWithExtension}' - Total Matched: {matchCount:N0}, Total Not Matched: {totalNonMatches:N0}");
            
            return newCaptureLabelValues;
        }

        /// <summary>
        /// Share of the edited span, not of the ground truth segment, covered by both inclusive
        /// ranges. E.g. ground truth 100-199, span 150-249: min(199, 249) - max(100, 150) + 1 = 50
        /// of 100 samples, so 50. A short span inside a long ground truth segment scores 100.
        /// </summary>
        private static double CalculateOverlapPercent(CaptureLabelValue groundTruthSegment, int startLocation, int endLocation) {
            int intersectionLength = Math.Min(groundTruthSegment.CaptureSampleSequenceEnd, endLocation) - 
                                     Math.Max(groundTruthSegment.CaptureSampleSequenceStart, startLocation) + 1;

            int segmentLength = endLocation - startLocation + 1;

            double percentOverlapped = ((double)intersectionLength / segmentLength) * 100;

            return percentOverlapped;
        }
    }
}
