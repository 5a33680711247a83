using System;
using System.Collections.Generic;
using System.Linq;
using DataStudio.BusinessAccess;
using DataStudio.DataAccess.DataTransferObjects.Project;
using DataStudio.DataAccess.Local;
using DataStudio.Models.LabelExplorer;
using DataStudio.Models.ProjectExplorer;

namespace DataStudio.Support {
    /// <summary>
    /// Support methods for the Project Explorer.
    /// </summary>
    public static partial class ProjectExplorerSupport {
        /// <summary>
        /// Loads the label distribution.
        /// </summary>
        /// <param name="isSecondary">Display primary- or secondary-Project segments</param>
        /// <param name="session">The Session being evaluated</param>
        /// <param name="capture">The CaptureFile whose distribution to load, null if loading for all CaptureFiles in project</param>
        public static void LoadLabelDistribution(
            bool isSecondary,
            Session session,
            Capture capture = null) {
            List<Capture> captureFileInfos = new List<Capture>();

            // A single capture limits both the captures that get updated and the entities read
            // from the session; the others keep their current distribution.
            if (capture != null) {
                captureFileInfos = new List<Capture> { capture };
            } else {
                captureFileInfos = Model.CaptureFileInfos.ToList();
            }

            // With no session, every capture in scope gets an empty distribution for the chosen
            // side, and the method returns before the loading flag is cleared.
            if (session == null) {
                if (isSecondary) {
                    foreach (Capture captureFileInfo in captureFileInfos) {
                        captureFileInfo.LabelDistributionSecondary = new List<LabelDistributionDto>();
                    }
                } else {
                    foreach (Capture captureFileInfo in captureFileInfos) {
                        captureFileInfo.LabelDistributionPrimary = new List<LabelDistributionDto>();
                    }
                }

                return;
            }

            // Get all LabelValues...
            List<LabelValue> labelValues = MainWindowSupport.Model.ProjectPropertiesModel.SegmentLabelValues;

            // Get all CaptureLabelValues in session, if a single capture is specified only retrieve those for that capture
            List<CaptureLabelValueEntity> captureLabelValueEntities = new List<CaptureLabelValueEntity>();

            if (capture != null) {
                captureLabelValueEntities = session.GetCaptureLabelValueEntities(capture).ToList();
            } else {
                captureLabelValueEntities = session.GetCaptureLabelValueEntities().ToList();
            }

            // Group CaptureLabelValues by Capture and LabelValue...
            var captureLabelValueGroupData = captureLabelValueEntities
                .Join(captureFileInfos, captureLabelValueEntity => captureLabelValueEntity.Capture, captureFileInfo => captureFileInfo.LocalId, (captureLabelValueEntity, captureFileInfo) => new { captureLabelValueEntity, captureFileInfo })
                .Join(labelValues, a => a.captureLabelValueEntity.LabelValue, labelValue => labelValue.LocalId, (a, labelValue) => new { a.captureFileInfo, labelValue });

            // Each capture's label values are grouped by the LabelValue instance and counted, so a
            // capture with segments labelled A, A, B yields A=2 and B=1. Only entries whose
            // Capture and LabelValue both matched in the inner joins above reach this point.
            var captureLabelValueGroup = captureLabelValueGroupData
                .GroupBy(c => c.captureFileInfo)
                .Select(group => new {
                    Capture = group.Key,
                    LabelValues = group
                        .Select(c => c.labelValue)
                        .GroupBy(c => c)
                        .Select(c => new { Value = c.Key, Count = c.Count() })
                        .ToList()
                })
                .ToList();

            // Group CaptureFileInfos by CaptureLabelValueGroup...
            var captureLabelValueGroups = captureFileInfos
                .GroupJoin(captureLabelValueGroup, captureFileInfo => captureFileInfo.LocalId, labelValueGroup => labelValueGroup.Capture.LocalId, (captureFileInfo, lv) => new { captureFileInfo, lv })
                .SelectMany(a => a.lv.DefaultIfEmpty(), (a, labelValueGroup) => new { a.captureFileInfo, labelValueGroup });

            // Calculate LabelDistribution for each segment and append to particular captureFileInfos
            // Add each particular captureFileInfos to the main list...
            foreach (var captureLabelValue in captureLabelValueGroups) {
                Capture captureFileInfo = captureLabelValue.captureFileInfo;

                List<LabelDistributionDto> labelDistribution = new List<LabelDistributionDto>();

                var group = captureLabelValue.labelValueGroup;

                if (group != null) {
                    // Default NumberOfSegments of 0...
                    int numberOfSegments = 0;

                    if (isSecondary) {
                        numberOfSegments = captureFileInfo.NumberOfSegmentsSecondary;
                    } else {
                        numberOfSegments = captureFileInfo.NumberOfSegmentsPrimary;
                    }

                    // LabelDistribution should be ordered by descending count, and then alphabetically...
                    foreach (var item in group.LabelValues.OrderByDescending(g => g.Count).ThenBy(g => g.Value.Value)) {
                        LabelDistributionDto labelDistributionDto = new LabelDistributionDto {
                            LabelValue = item.Value,
                            LabelDistributionCount = item.Count,
                            LabelDistributionPercent = (double)item.Count / (double)numberOfSegments
                        };

                        labelDistribution.Add(labelDistributionDto);
                    }
                }

                if (isSecondary) {
                    captureFileInfo.LabelDistributionSecondary = labelDistribution;
                } else {
                    captureFileInfo.LabelDistributionPrimary = labelDistribution;
                }
            }

            // This clears the labels-loading flag that the all-captures refresh raised. It also
            // runs on the single-capture path, where the flag was never set.
            Model.SetIsLoadingLabels(isSecondary, false);
        }

        /// <summary>
        /// Loads all segment totals associated with the particular session.
        /// </summary>
        /// <param name="session">The current Session</param>
        /// <param name="capture">The current Capture</param>
        public static void LoadSegmentTotals(Session session, Capture capture = null) {
            // Update the sub info text block...
            SessionSupport.Model.ProjectSessions.ToList().UpdateCurrentFileSessionTotals();

            // Only the model that matches the session's role is refreshed. A null session takes
            // neither branch and then returns below, after the session totals have been updated.
            if (session?.IsPrimary == true) {
                RefreshProjectExplorerSegmentTotals(LabelExplorerSupport.ModelPrimarySession, capture);
            } else if (session?.IsSecondary == true) {
                RefreshProjectExplorerSegmentTotals(LabelExplorerSupport.ModelSecondarySession, capture);
            }

            if (session == null) return;

            // Update session...
            if (capture != null) {
                List<CaptureLabelValue> captureLabelValues = LabelExplorerSupport.Model.CaptureLabelValueList;
                session.UpdateSessionCaptureLabelValues(capture, captureLabelValues);
            } else {
                new List<Session> { session }.RefreshSessionSegmentTotals();
            }
        }

        /// <summary>
        /// Refreshes the segment totals in the Project Explorer.
        /// </summary>
        public static void RefreshProjectExplorerSegmentTotals() {
            // Primary runs before secondary, and each one starts its own label-distribution task
            // on its model.
            RefreshProjectExplorerSegmentTotals(LabelExplorerSupport.ModelPrimarySession);
            RefreshProjectExplorerSegmentTotals(LabelExplorerSupport.ModelSecondarySession);
        }

        /// <summary>
        /// Refreshes the segment totals in the Project Explorer.
        /// </summary>
        /// <param name="segmentExplorerModel">The SegmentExplorerModel containing the segments to refresh</param>
        /// <param name="capture">The Capture whose totals to refresh</param>
        public static void RefreshProjectExplorerSegmentTotals(
            SegmentExplorerModel segmentExplorerModel,
            Capture capture = null) {
            // Which side gets written, primary or secondary, depends on which model is passed in,
            // not on the session's own flags.
            bool isSecondary = LabelExplorerSupport.GetIsSecondarySessionModel(segmentExplorerModel);
            Session session = segmentExplorerModel.CurrentSession;

            // The counts and the distribution are both computed inside the model's task, so the
            // distribution is loaded after the NumberOfSegments values it divides by.
            segmentExplorerModel.StartLabelDistributionTask(() => {
                if (session != null) {
                    if (capture != null) {
                        // Load the current capture's segment totals...
                        // Get all CaptureLabelValues in session for current capture...
                        List<CaptureLabelValueEntity> captureLabelValueEntities = session.GetCaptureLabelValueEntities(capture).ToList();

                        // Re-calculate current capture's NumberOfSegments value...
                        var captureLabelValueGroup = (from c in captureLabelValueEntities
                                                      group c by c.Capture
                                                          into g
                                                      select new {
                                                          Capture = g.Key,
                                                          Count = g.Count()
                                                      }).ToList();

                        // The entities are already limited to this capture, so there is at most
                        // one group; when there is none the count falls back to 0.
                        var data = captureLabelValueGroup.FirstOrDefault(g => g.Capture.Equals(capture.LocalId));

                        // Default NumberOfSegments of 0...
                        int numberOfSegments = data?.Count ?? 0;

                        if (isSecondary) {
                            capture.NumberOfSegmentsSecondary = numberOfSegments;
                        } else {
                            capture.NumberOfSegmentsPrimary = numberOfSegments;
                        }
                    } else {
                        // Load all session's captures segment totals...
                        Model.SetIsLoadingSegments(isSecondary, true);
                        Model.SetIsLoadingLabels(isSecondary, true);

                        // Get all CaptureLabelValues in session...
                        List<CaptureLabelValueEntity> captureLabelValueEntities = session.GetCaptureLabelValueEntities().ToList();

                        // Re-calculate each capture's NumberOfSegments value...
                        var captureLabelValueGroups = (from c in captureLabelValueEntities
                                                       group c by c.Capture
                                                           into g
                                                       select new {
                                                           Capture = g.Key,
                                                           Count = g.Count()
                                                       }).ToList();

                        // Set each Project's CaptureFileInfos' NumberOfSegments...
                        var segmentCountsByCapture = Model.CaptureFileInfos
                           .GroupJoin(captureLabelValueGroups, captureFileInfo => captureFileInfo.LocalId, captureLabelValueGroup => captureLabelValueGroup.Capture, (captureFileInfo, clvg) => new { captureFileInfo, clvg })
                           .SelectMany(a => a.clvg.DefaultIfEmpty(), (a, labelValueGroup) => new { CaptureFileInfo = a.captureFileInfo, NumberOfSegments = labelValueGroup?.Count ?? 0 });

                        if (isSecondary) {
                            foreach (var item in segmentCountsByCapture) {
                                item.CaptureFileInfo.NumberOfSegmentsSecondary = item.NumberOfSegments;
                            }
                        } else {
                            foreach (var item in segmentCountsByCapture) {
                                item.CaptureFileInfo.NumberOfSegmentsPrimary = item.NumberOfSegments;
                            }
                        }

                        Model.SetIsLoadingSegments(isSecondary, false);
                    }
                } else {
                    // With no session, every capture's count for that side is reset to 0;
                    // LoadLabelDistribution then empties their distributions.
                    if (isSecondary) {
                        foreach (Capture item in Model.CaptureFileInfos) {
                            item.NumberOfSegmentsSecondary = 0;
                        }
                    } else {
                        foreach (Capture item in Model.CaptureFileInfos) {
                            item.NumberOfSegmentsPrimary = 0;
                        }
                    }
                }

                // Load label distribution...
                LoadLabelDistribution(isSecondary, session, capture);
            });
        }

        /// <summary>
        /// Loads the LabelValues from the Database into the given labels.
        /// </summary>
        /// <param name="labels">List of Labels associated with a particular Session or the current project</param>
        public static void LoadLabelValues(List<Label> labels) {
            // Get all non-to_be_deleted LabelValues...
            List<LabelValueEntity> filteredLabelValueEntities = DatabaseSupport.GetLabelValueEntities().Where(c => c.LocalStatus != Common.Utilities.Enumerations.LocalStatus.ToBeDeleted).ToList();

            foreach (Label label in labels) {
                // Get all LabelValues per Label...
                List<LabelValueEntity> labelValueEntitiesOfLabel =
                    filteredLabelValueEntities.Where(l => l.Label == label.LocalId).ToList();

                // Values are added in order of their Value. They are appended to whatever each
                // label already holds, so calling this twice on the same labels adds them twice.
                foreach (LabelValueEntity labelValueEntity in labelValueEntitiesOfLabel.OrderBy(c => c.Value)) {
                    LabelValue labelValue = new LabelValue(labelValueEntity, label);
                    label.LabelValues.Add(labelValue);
                }
            }

            // Update Label's with their colors...
            EditLabelValueColorSupport.UpdateLabelsWithoutColor();

            // Populate the filter collections with all LabelValues...
            LabelExplorerSupport.LoadFilters(labels);
        }

        /// <summary>
        /// Loads LabelValues from the Database.
        /// </summary>
        public static void LoadLabelValues() {
            LoadLabelValues(MainWindowSupport.Model.ProjectPropertiesModel.Labels);
            // The bindings are refreshed after the values are loaded, so the UI picks up the new
            // collections.
            MainWindowSupport.Model.ProjectPropertiesModel.RefreshLabelBindings();
        }

        /// <summary>
        /// Gets all Labels from the Database.
        /// </summary>
        /// <returns>A list of Labels</returns>
        public static List<Label> GetLabels() {
            List<Label> labels = new List<Label>();

            // Get all non-to_be_deleted Labels...
            List<LabelEntity> filteredLabelEntities =
                DatabaseSupport.GetLabelEntities().Where(c => c.LocalStatus != Common.Utilities.Enumerations.LocalStatus.ToBeDeleted).ToList();

            // Get all Labels...
            foreach (LabelEntity labelEntity in filteredLabelEntities.OrderBy(c => c.Name)) {
                Label label = new Label(labelEntity);
                labels.Add(label);
            }

            return labels;
        }
    }
}
