/*
 * Works out how the samples and segments of a set of captures are spread over the project's
 * segment label values. The primary and the optional secondary session are computed on two
 * separate background threads, and each thread stores its result and clears its loading flag in
 * the shared Model. RunCalculation keeps only the session's label values that belong to the given
 * captures, then left-joins them onto every project label value, so unused values still appear
 * with zero. It builds one list ranked by summed sample length and one ranked by segment count.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.DataAccess.DataTransferObjects.Project;
using DataStudio.Models.ProjectExplorer;
using System.Collections.Generic;
using System.Linq;

namespace DataStudio.Support
{
    public static class LabelDistributionSupport
    {
        public static readonly LabelDistributionModel Model = new LabelDistributionModel();

        public static void Initialize(List<Capture> captures, Session primarySession, Session secondarySession)
        {
            // Both flags are raised before either thread starts, so each stays true until its own
            // thread finishes. The two threads may finish in either order.
            Model.IsLoadingPrimarySession = true;
            Model.IsLoadingSecondarySession = true;
            Model.IsSecondarySessionSelected = secondarySession != null;

            ObjectHelper.RunBackgroundThread(() =>
            {
                var distribution = RunCalculation(captures, primarySession);
                Model.PrimarySessionlabelDistribution = distribution;
                Model.IsLoadingPrimarySession = false;
            });
            // This thread runs even when there is no secondary session; RunCalculation then
            // returns every label value with zero counts.
            ObjectHelper.RunBackgroundThread(() =>
            {
                var distribution = RunCalculation(captures, secondarySession);
                Model.SecondarySessionLabelDistribution = distribution;
                Model.IsLoadingSecondarySession = false;
            });
        }

        private static LabelDistributionTotalDto RunCalculation(List<Capture> captures, Session session)
        {
            var captureLabelValues = new List<CaptureLabelValue>();
            // A null session leaves an empty list, so every count, total and percent comes out
            // zero.
            if (session is not null)
            {
                captureLabelValues = session.CaptureLabelValues;
            }

            var labelValues = MainWindowSupport.Model.ProjectPropertiesModel.SegmentLabelValues;

            // An inner join on capture LocalId drops label values whose capture is not in the
            // given list.
            var captureLabelValuesOfCaptures = captureLabelValues.Join(captures,
                captureLabelValue => captureLabelValue.Capture.LocalId,
                capture => capture.LocalId,
                (captureLabelValue, capture) => captureLabelValue);

            // GroupJoin followed by SelectMany with DefaultIfEmpty is a left outer join: a label
            // value with no segments yields one row with a null captureLabelValue and length 0.
            // The length counts both ends, so a segment spanning samples 10 to 19 has 10 samples.
            var orderedLabelCaptureGroups = labelValues.GroupJoin(captureLabelValuesOfCaptures,
                labelValue => labelValue.LocalId,
                captureLabelValue => captureLabelValue.LabelValue.LocalId,
                (labelValue, clve) => new
                {
                    labelValue = labelValue,
                    clve = clve
                })
                .SelectMany(
                a => a.clve.DefaultIfEmpty(),
                (a, captureLabelValue) => new
                {
                    labelValue = a.labelValue,
                    captureLabelValue = captureLabelValue,
                    length = captureLabelValue != null ? captureLabelValue.CaptureSampleSequenceEnd + 1 - captureLabelValue.CaptureSampleSequenceStart : 0
                });

            // Groups by the label value object and sums the segment lengths, giving samples per
            // value.
            var groupedLabelCounts = orderedLabelCaptureGroups
                .GroupBy(c => c.labelValue)
                .Select(group => new
                {
                    Value = group.Key,
                    Length = group.Sum(c => c.length)
                }).ToList();

            var totalSamples = groupedLabelCounts.Sum(s => s.Length);

            var dto = new LabelDistributionTotalDto();
            dto.TotalSamples = totalSamples;

            var samplesByLabel = new List<LabelDistributionDto>();
            // Ranks by sample count, largest first; ties are ordered by the label value's Value.
            foreach (var group in groupedLabelCounts.OrderByDescending(s => s.Length).ThenBy(s => s.Value.Value))
            {
                var distribution = new LabelDistributionDto()
                {
                    LabelValue = group.Value,
                    LabelDistributionCount = group.Length,
                    LabelDistributionPercent = totalSamples == 0 ? 0 : (double)group.Length / totalSamples
                };
                samplesByLabel.Add(distribution);
            }

            dto.LabelDistributionBySample = samplesByLabel;

            var groupedSegmentCounts = orderedLabelCaptureGroups
                .GroupBy(c => c.labelValue)
                .Select(group => new
                {
                    Value = group.Key,
                    Count = group.Count(c => c.captureLabelValue is not null)
                })
                .ToList();

            var totalSegments = orderedLabelCaptureGroups.Count(c => c.captureLabelValue is not null);
            dto.TotalSegments = totalSegments;

            var segmentsByLabel = new List<LabelDistributionDto>();
            foreach (var group in groupedSegmentCounts.OrderByDescending(s => s.Count).ThenBy(s => s.Value.Value))
            {
                var distribution = new LabelDistributionDto()
                {
                    LabelValue = group.Value,
                    LabelDistributionCount = group.Count,
                    LabelDistributionPercent = totalSegments == 0 ? 0 : (double)group.Count / totalSegments
                };
                segmentsByLabel.Add(distribution);
            }

            dto.LabelDistributionBySegment = segmentsByLabel;

            return dto;
        }
    }
}
