/*
 * Builds a confusion matrix that compares the labelled segments of the primary session (rows) with
 * those of the secondary session (columns), limited to one label group and the active label-value
 * filter. CalculateConfusionMatrix runs under a cancellation token and walks each primary segment.
 * For each one, ComputeSegmentOverlap counts, per sample, how many secondary segments of each
 * label cover it, and FindKeyWithMaxValue condenses those counts. CalculateSegmentAnalysis (one
 * vote per segment) or CalculatePercentageAnalysis (shares of all samples in percent) then fills
 * the matrix. The result goes into the shared Model, and a dispatcher timer polls Model and
 * redraws the grids once loading ends. Every step reads the static Token through IsThreadCancelled
 * and returns early, often with null, once it is cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.Models.LabelExplorer;
using DataStudio.Properties;
using DataStudio.Views.LabelExplorer;
using Microsoft.Extensions.DependencyInjection;

namespace DataStudio.Support
{
    public static class ConfusionMatrixSupport
    {

        /// <summary>
        /// Row or column key for a segment that has no LabelValue. It is separate from the caller's
        /// emptyTag, which marks samples that no label covers.
        /// </summary>
        private const string LABEL_EMPTY = "<Empty>";
        /// <summary>
        /// Find confusion matrix list entry with maximum score
        /// </summary>
        /// <param name="labelArrayDictionary">Dictionary of prediction arrays</param>
        /// <param name="emptyTag">Tag applied in counting when there is no predicted label available</param>
        /// <returns>Prediction class string/label and count</returns>
        public static (List<string> labels, int count, Dictionary<string, int> labelKeyDictionary)? FindKeyWithMaxValue(Dictionary<string, int[]> labelArrayDictionary, string emptyTag, ConfusionMatrixMode mode)
        {
            // Winners are the keys covering the most samples; ties go to the larger summed count,
            // and full ties keep every tied key. Because maxLabelKey starts at 0, a key with no
            // coverage, such as the all-zero emptyTag entry, still wins when nothing covers the
            // segment.
            List<string> maxKeys = new List<string>();
            int maxLabeledCount = int.MinValue;
            int maxLabelKey = 0;
            // Per key, the number of samples it covers at least once; this map is returned in
            // SegmentAnalysis mode.
            Dictionary<string, int> labelKeyDictionary = new Dictionary<string, int>();
            // Per key, the sum of its positive per-sample counts; this map is returned in
            // PercentageAnalysis mode.
            Dictionary<string, int> labeledKeyDictionary = new Dictionary<string, int>();

            foreach (var kvp in labelArrayDictionary)
            {
                if (IsThreadCancelled)
                {
                    return null;
                }

                int labelSum = kvp.Value.Sum();
                int labelKeyCount = 0;
                labeledKeyDictionary[kvp.Key] = 0;

                for (int i = 0; i < kvp.Value.Length; i++)
                {
                    // Folds every key's counts into the emptyTag array, so after the loop a sample
                    // there is zero only if no key added to it. The caller's array is changed in
                    // place. emptyTag must already be a key, or the indexer throws
                    // KeyNotFoundException.
                    labelArrayDictionary[emptyTag][i] += kvp.Value[i];
                    // Only positive counts count as coverage. In percentage mode, samples inside
                    // primary segments hold negative values and are ignored here.
                    if (kvp.Value[i] > 0)
                    {
                        labelKeyCount++;
                        labeledKeyDictionary[kvp.Key] += kvp.Value[i];
                    }
                }

        labelKeyDictionary[kvp.Key] = labelKeyCount;
                // Example: A covers 6 samples with sum 8 and B covers 6 with sum 9, so B wins; if
                // B's sum were 8, both A and B would be returned.
                if (labelKeyCount > maxLabelKey)
                {
                    maxLabeledCount = labelSum;
                    maxKeys.Clear();
                    maxKeys.Add(kvp.Key);
                    maxLabelKey = labelKeyCount;
                }
                else if (labelKeyCount == maxLabelKey)
                {
                    if (labelSum > maxLabeledCount)
                    {
                        maxKeys.Clear();
                        maxKeys.Add(kvp.Key);
                        maxLabeledCount = labelSum;
                    }
                    else if (labelSum == maxLabeledCount)
                    {
                        maxKeys.Add(kvp.Key);
                    }
                }
            }

            // Counts samples that no key touched. In percentage mode, samples inside primary
            // segments start negative and only gain non-positive values, so this counts samples
            // outside every primary and every secondary segment.
            int emptyCount = 0;

            foreach (int num in labelArrayDictionary[emptyTag])
            {
                if (num == 0)
                {
                    emptyCount++;
                }
            }

            // Overwrites whatever emptyTag scored in the loop, so both maps report uncovered
            // samples under emptyTag.
            labelKeyDictionary[emptyTag] = emptyCount;
            labeledKeyDictionary[emptyTag] = emptyCount;

            // count is the winning label's sample coverage in both modes; only the per-key map
            // differs.
            switch (mode)
            {
                case ConfusionMatrixMode.SegmentAnalysis:
                    return (maxKeys, maxLabelKey, labelKeyDictionary);
                case ConfusionMatrixMode.PercentageAnalysis:
                    return (maxKeys, maxLabelKey, labeledKeyDictionary);
                default:
                    throw new Exception("Mode not supported");
            }
        }

        /// <summary>
        ///  Initialize labeled dictionary
        /// </summary>
        /// <param name="labelDictionary">Dictionary to initialize</param>
        /// <param name="key">New Dictionary Key</param>
        private static void InitializeLabeledDictionary(Dictionary<string, int[]> labelDictionary, string key, int length)
        {
            // An existing key keeps its array and counts, so a later call for a label already seen
            // on this segment adds nothing.
            if (!labelDictionary.ContainsKey(key))
            {
                int[] initialized = new int[length];
                for (int i = 0; i < initialized.Length; i++)
                {
                    // On cancel the fill stops early but the zeroed array is still added, so a later
                    // index into labelDictionary[key] stays valid; callers check IsThreadCancelled after.
                    if (IsThreadCancelled)
                    {
                        break;
                    }

                    initialized[i] = 0;
                }

                labelDictionary[key] = initialized;
            }
        }

        /// <summary>
        ///  Initialize unlabeled dictionary
        /// </summary>
        /// <param name="labelDictionary">Dictionary to initialize</param>
        /// <param name="key">New Dictionary Key</param>
        private static void InitializeUnlabeledDictionary(Dictionary<string, int[]> labelDictionary, string key, int length, int[] groundEmptyArr)
        {
            // Copies groundEmptyArr rather than sharing it, so each label starts from the baseline
            // (0 outside primary segments, negative inside). groundEmptyArr needs at least length
            // elements.
            if (!labelDictionary.ContainsKey(key))
            {
                int[] initialized = new int[length];
                for (int i = 0; i < initialized.Length; i++)
                {
                    if (IsThreadCancelled)
                    {
                        // Unlike the labeled variant, a cancel returns before storing, so the key
                        // stays absent; both callers check IsThreadCancelled right after the call,
                        // before indexing.
                        return;
                    }

                    initialized[i] = groundEmptyArr[i];
                }

                labelDictionary[key] = initialized;
            }
        }

        /// <summary>
        /// Compares the overlap of ground truth segments with predicted segments,
        /// mapping each overlapping predicted segment label to the corresponding ground truth segment.
        /// </summary>
        /// <param name="labelDictionary">Label dictionary to add evaluation to.</param>
        /// <param name="groundTruthSegment">Ground truth segment to compare.</param>
        /// <param name="predictedSegment">Predicted segment to cross-examine.</param>
        public static void ComputeSegmentOverlap(Dictionary<string, int[]> labelDictionary, CaptureLabelValue groundTruthSegment, CaptureLabelValue predictedSegment)
        {
            // Array offsets are relative to groundTruthStart: index 0 is the first sample of
            // groundTruthSegment, and the arrays are as long as its inclusive length.
            int groundTruthStart = groundTruthSegment.CaptureSampleSequenceStart;
            int groundTruthEnd = groundTruthSegment.CaptureSampleSequenceEnd;
            // Bounds are inclusive, so start 10 and end 19 give a length of 10.
            int groundTruthLength = groundTruthEnd - groundTruthStart + 1;

            int currentStart = predictedSegment.CaptureSampleSequenceStart;
            int currentEnd = predictedSegment.CaptureSampleSequenceEnd;
            string labelKey = predictedSegment.LabelValue?.Value ?? LABEL_EMPTY;

            // Case 1: Current interval is entirely within the secondary segment
            if (currentStart >= groundTruthStart && currentEnd <= groundTruthEnd)
            {
                InitializeLabeledDictionary(labelDictionary, labelKey, groundTruthLength);
                for (int i = currentStart - groundTruthStart; i <= currentEnd - groundTruthStart; i++)
                {
                    labelDictionary[labelKey][i]++;
                }
            }

            // Cancellation is checked between cases; returning keeps any counts already added.
            if (IsThreadCancelled)
            {
                return;
            }

            // Case 2: Current start is within the secondary segment, but current end is beyond
            if (currentStart >= groundTruthStart && currentStart <= groundTruthEnd && currentEnd > groundTruthEnd)
            {
                InitializeLabeledDictionary(labelDictionary, labelKey, groundTruthLength);
                for (int i = currentStart - groundTruthStart; i <= groundTruthEnd - groundTruthStart; i++)
                {
                    labelDictionary[labelKey][i]++;
                }
            }

            if (IsThreadCancelled)
            {
                return;
            }

            // Case 3: Current start is before the secondary segment, but current end is within it
            if (currentStart < groundTruthStart && currentEnd >= groundTruthStart && currentEnd <= groundTruthEnd)
            {
                InitializeLabeledDictionary(labelDictionary, labelKey, groundTruthLength);
                for (int i = 0; i <= currentEnd - groundTruthStart; i++)
                {
                    labelDictionary[labelKey][i]++;
                }
            }

            if (IsThreadCancelled)
            {
                return;
            }

            // Case 4: Current interval encompasses the entire secondary segment
            if (currentStart < groundTruthStart && currentEnd > groundTruthEnd)
            {
                InitializeLabeledDictionary(labelDictionary, labelKey, groundTruthLength);
                for (int i = 0; i <= groundTruthEnd - groundTruthStart; i++)
                {
                    labelDictionary[labelKey][i]++;
                }
            }
        }

        /// <summary>
        /// Calculates segment-specific confusion matrix where predicted labels 
        /// have been analyzed based on how much they cover for each ground truth segment.
        /// </summary>
        /// <param name="coverages">Predicted label datail after coverage analysis.</param>
        /// <param name="emptyTag">Tag assigned to empty label.</param>
        public static ConfusionMatrix CalculateSegmentAnalysis(
            List<(CaptureLabelValue primarySegment, (List<string> labels, int count, Dictionary<string, int> labelKeyDictionary))> coverages,
            string emptyTag,
            double coverageThreshold,
            List<CaptureLabelValue> groundTruthSessionSegments
        )
        {
            ConfusionMatrix matrixSegment = new ConfusionMatrix(emptyTag, ConfusionMatrixMode.SegmentAnalysis);

            int totalLabelledGroundLength = 0;
            foreach (CaptureLabelValue segmentGround in groundTruthSessionSegments)
            {
                int labelledGroundStart = segmentGround.CaptureSampleSequenceStart;
                int labelledGroundEnd = segmentGround.CaptureSampleSequenceEnd;
                totalLabelledGroundLength += labelledGroundEnd - labelledGroundStart + 1;
            }

            // Each coverage pairs a primary segment with the winners found for it, and each
            // segment adds a total weight of 1 to its row.
            foreach (var (segment, coverage) in coverages)
            {

                if (IsThreadCancelled)
                {
                    return null;
                }

                CaptureLabelValue segmentGround = segment;
                var (keys, count, _) = coverage;
                int start = segmentGround.CaptureSampleSequenceStart;
                int end = segmentGround.CaptureSampleSequenceEnd;
                string key = segmentGround.LabelValue?.Value ?? LABEL_EMPTY;

                int totalPredicted = end - start + 1;
                // Fraction of the segment covered by the winning label (0..1), so
                // coverageThreshold uses the same scale. Example: the winner covers 6 of samples
                // 0..9, giving 0.6; with a threshold of 0.7 the segment maps to emptyTag.
                float segmentCoverage = count / (float)totalPredicted;

                if (segmentCoverage < coverageThreshold)
                {
                    // Clears the list stored in the coverage tuple itself, so later readers of
                    // coverages see only emptyTag.
                    keys.Clear();
                    keys.Add(emptyTag);
                }

                // The row key is the primary segment's label, and a row is created on first use.
                if (!matrixSegment.ContainsKey(key))
                {
                    matrixSegment[key] = [];
                }

                // Ties split the vote: two winners get 0.5 each and three get a third each.
                float countWeight = 1f / keys.Count;
                foreach (var labelToMap in keys)
                {
                    DictionaryOperations.UpdateValueByKey(matrixSegment[key], labelToMap, countWeight);
                }
            }

            return matrixSegment;
        }

        /// <summary>
        /// Every sample in the range contributes its share of 100. Samples outside primary segments
        /// feed the emptyTag row, and each primary segment's samples feed its label's row, split
        /// across secondary labels in proportion to their counts.
        /// </summary>
        public static ConfusionMatrix CalculatePercentageAnalysis(List<(CaptureLabelValue primarySegment, (List<string> labels, int count, Dictionary<string, int> labelKeyDictionary))> coverages,
          string emptyTag,
          Dictionary<string, int[]> groundUnlabeledDictionary,
          List<CaptureLabelValue> groundTruthSessionSegments
      )
        {
            // Called here only for its per-label sums over samples outside primary segments; the
            // winners are ignored. The call also changes the emptyTag array of
            // groundUnlabeledDictionary.
            var promisingLabel = FindKeyWithMaxValue(groundUnlabeledDictionary, emptyTag, ConfusionMatrixMode.PercentageAnalysis);

            if (promisingLabel == null)
            {
                return null;
            }

            Dictionary<string, int> groundLabelKeyDictionary = promisingLabel.Value.labelKeyDictionary;

            // In every array of this map, samples outside all primary segments are >= 0 and the
            // rest are negative, so the first array alone gives the uncovered count, hence the
            // break.
            int totalUnlabelledGround = 0;
            foreach (var kvp in groundUnlabeledDictionary)
            {
                foreach (var value in kvp.Value)
                {
                    if (value >= 0)
                    {
                        totalUnlabelledGround += 1;
                    }
                }
                break;
            }

            // Sum of inclusive primary segment lengths plus the uncovered samples; for example, 80
            // labelled plus 20 uncovered gives 100.
            int totalLabelledGroundLength = 0;
            foreach (CaptureLabelValue segmentGround in groundTruthSessionSegments)
            {
                int labelledGroundStart = segmentGround.CaptureSampleSequenceStart;
                int labelledGroundEnd = segmentGround.CaptureSampleSequenceEnd;
                totalLabelledGroundLength += labelledGroundEnd - labelledGroundStart + 1;
            }

            totalLabelledGroundLength += totalUnlabelledGround;

            // Total weight of all secondary labels and emptyTag over the uncovered samples; it is
            // the divisor for the emptyTag row.
            int totalLabelledGroundKeys = 0;
            foreach (var key in groundLabelKeyDictionary)
            {
                totalLabelledGroundKeys += key.Value;
            }

            ConfusionMatrix matrixSegment = new ConfusionMatrix(emptyTag, ConfusionMatrixMode.PercentageAnalysis);
            matrixSegment[emptyTag] = [];
            // Example: 20 of 100 samples uncovered gives 20 percent; if A counts 15 and emptyTag 5
            // there, the emptyTag row gets A 15 and emptyTag 5.
            foreach (var key in groundLabelKeyDictionary)
            {
                float totalPredicted = totalUnlabelledGround * 100f / totalLabelledGroundLength;
                DictionaryOperations.UpdateValueByKey(matrixSegment[emptyTag], key.Key, (totalPredicted * key.Value) / totalLabelledGroundKeys);
            }

            foreach (var (segment, coverage) in coverages)
            {
                if (IsThreadCancelled)
                {
                    return null;
                }

                CaptureLabelValue segmentGround = segment;
                var (_, _, labelKeyDictionary) = coverage;

                int start = segmentGround.CaptureSampleSequenceStart;
                int end = segmentGround.CaptureSampleSequenceEnd;
                string key = segmentGround.LabelValue?.Value ?? LABEL_EMPTY;


                // The segment's length as a percent of all samples, so 30 of 100 gives 30; it
                // falls back to 1 when the total is zero.
                int totalPredicted = end - start + 1;
                float segmentCoverage = 1;
                if (totalLabelledGroundLength > 0)
                {
                    segmentCoverage = totalPredicted * 100f / totalLabelledGroundLength;
                }

                // Reused as this segment's divisor: the summed overlap counts of all secondary
                // labels plus its uncovered samples.
                totalLabelledGroundKeys = 0;
                foreach (var val in labelKeyDictionary)
                {
                    totalLabelledGroundKeys += val.Value;
                }

                if (!matrixSegment.ContainsKey(key))
                {
                    matrixSegment[key] = [];
                }

                // Example: a 30 percent segment where A counts 20 and emptyTag 10 puts A 20 and
                // emptyTag 10 in this row; segments with the same label feed the same row.
                foreach (var kvp in labelKeyDictionary)
                {
                    DictionaryOperations.UpdateValueByKey(matrixSegment[key], kvp.Key, (segmentCoverage * kvp.Value) / totalLabelledGroundKeys);
                }
            }

            return matrixSegment;
        }

        /// <summary>
        /// Keeps segments that have no Label or belong to labelGroup, then, when a label-value
        /// filter is active, only those whose LabelValue is in the filter.
        /// </summary>
        private static List<CaptureLabelValue> GetSegmentLabelFilters(
            SegmentExplorerModel segmentExplorerModel,
            Label labelGroup
        )
        {
            List<CaptureLabelValue> labelledSegments =
                segmentExplorerModel.CurrentSessionCaptureLabelValues
                .Where(s => s.Label == null || s.Label.LocalId == labelGroup?.LocalId)
                .ToList();

            if (segmentExplorerModel.FilteredLabelValues.Count > 0)
            {
                return labelledSegments
                    .Where(s => segmentExplorerModel.FilteredLabelValues.Contains(s.LabelValue))
                    .ToList();
            }

            return labelledSegments;
        }

        /// <summary>
        /// Shared state read by the UI: the finished matrix, the error message and the loading
        /// status.
        /// </summary>
        public static readonly ConfusionMatrixModel Model = new ConfusionMatrixModel();

        /// <summary>
        /// Bound to the dispatcher of the thread that first touches this class. It ticks every 100
        /// ms at background priority, and its handler stops it once loading ends.
        /// </summary>
        public static DispatcherTimer CheckConfusionMatrixThreadTimer { get; set; } = new DispatcherTimer(
            TimeSpan.FromMilliseconds(100), DispatcherPriority.Background,
            CheckLoadingSessionDetailsStatusEvent, System.Windows.Threading.Dispatcher.CurrentDispatcher
        );

        /// <summary>
        /// Replaced by each CalculateConfusionMatrix call, so IsThreadCancelled reflects the most
        /// recently started run.
        /// </summary>
        private static CancellationToken Token { get; set; }

        public static bool IsThreadCancelled
        {
            get { return Token.IsCancellationRequested; }
        }

        public static void CalculateConfusionMatrix(
          ConfusionMatrixMode mode,
          string emptyTag,
          double coverageThreshold,
          Label labelGroup,
          CancellationToken token
        )
        {
            // Must be set before any helper runs, because all of them poll IsThreadCancelled.
            Token = token;
            // groundTruthSegments come from the secondary session and predictedSegments from the
            // primary. The outer loop below walks the primary segments and passes each one to
            // ComputeSegmentOverlap as its ground truth.
            List<CaptureLabelValue> groundTruthSegments = GetSegmentLabelFilters(LabelExplorerSupport.ModelSecondarySession, labelGroup);
            List<CaptureLabelValue> predictedSegments = GetSegmentLabelFilters(LabelExplorerSupport.ModelPrimarySession, labelGroup);

            ConfusionMatrix matrix = null;

            try
            {
                // Inclusive count of extracted samples: first 0 and last 999 give 1000.
                int numValues = MainWindowSupport.Extractor.LastExtractedTimeValue + 1 - MainWindowSupport.Extractor.FirstExtractedTimeValue;
                // Per-sample baseline, indexed by absolute sample sequence: 0 where no primary
                // segment lies, and minus one for each primary segment covering the sample.
                int[] uniqueUnlabelledSamples = new int[numValues];
                for (int i = 0; i < uniqueUnlabelledSamples.Length; i++)
                {
                    if (IsThreadCancelled)
                    {
                        return;
                    }

                    uniqueUnlabelledSamples[i] = 0;
                }

                var groundTruthCoverages = new List<(CaptureLabelValue primarySegment, (List<string> labels, int count, Dictionary<string, int> labelKeyDictionary))>();

                foreach (CaptureLabelValue segmentGround in predictedSegments)
                {
                    if (IsThreadCancelled)
                    {
                        return;
                    }

                    int groundTruthStart = segmentGround.CaptureSampleSequenceStart;
                    int groundTruthEnd = segmentGround.CaptureSampleSequenceEnd;
                    int totalGroundTruthkLength = groundTruthEnd - groundTruthStart + 1;

                    for (int i = groundTruthStart; i <= groundTruthEnd; i++)
                    {
                        uniqueUnlabelledSamples[i] -= 1;
                    }

                    var segmentCoverage = new Dictionary<string, int[]>();
                    // Seeds a zero-filled emptyTag entry so that FindKeyWithMaxValue finds that
                    // key.
                    InitializeLabeledDictionary(segmentCoverage, emptyTag, totalGroundTruthkLength);

                    foreach (CaptureLabelValue segmentPrimary in groundTruthSegments)
                    {
                        if (IsThreadCancelled)
                        {
                            return;
                        }

                        // For each sample of this primary segment, counts every overlapping
                        // secondary segment under its label.
                        ComputeSegmentOverlap(segmentCoverage, segmentGround, segmentPrimary);
                    }

                    if (segmentCoverage.Count() > 0)
                    {
                        // Returns null only on cancellation.
                        var promisingLabel = FindKeyWithMaxValue(segmentCoverage, emptyTag, mode);

                        if (promisingLabel == null)
                        {
                            return;
                        }

                        groundTruthCoverages.Add((segmentGround, promisingLabel.Value));
                    }
                }

                switch (mode)
                {
                    case ConfusionMatrixMode.SegmentAnalysis:
                        matrix = CalculateSegmentAnalysis(groundTruthCoverages, emptyTag, coverageThreshold, predictedSegments);
                        break;
                    case ConfusionMatrixMode.PercentageAnalysis:
                        // For each secondary label, a copy of the baseline with +1 at each of its
                        // samples outside every primary segment. Samples inside primary segments
                        // stay negative and fail the >= 0 test.
                        Dictionary<string, int[]> totalUnLabeledInPrimary = new Dictionary<string, int[]>();
                        foreach (CaptureLabelValue seg in groundTruthSegments)
                        {
                            int start = seg.CaptureSampleSequenceStart;
                            int end = seg.CaptureSampleSequenceEnd;
                            string key = seg.LabelValue?.Value ?? LABEL_EMPTY;

                            InitializeUnlabeledDictionary(totalUnLabeledInPrimary, key, numValues, uniqueUnlabelledSamples);
                            if (IsThreadCancelled)
                            {
                                return;
                            }

                            for (int i = start; i <= end; i++)
                            {
                                if (totalUnLabeledInPrimary[key][i] >= 0)
                                {
                                    totalUnLabeledInPrimary[key][i]++;
                                }
                            }
                        }

                        // The emptyTag entry is a plain copy of the baseline, added after all
                        // labels.
                        InitializeUnlabeledDictionary(totalUnLabeledInPrimary, emptyTag, numValues, uniqueUnlabelledSamples);
                        if (IsThreadCancelled)
                        {
                            return;
                        }

                        matrix = CalculatePercentageAnalysis(groundTruthCoverages, emptyTag, totalUnLabeledInPrimary, predictedSegments);
                        break;
                    default:
                        throw new Exception("Mode not supported");
                }

                // Catches the null that both calculators return on cancellation, before metrics
                // are added.
                if (IsThreadCancelled)
                {
                    return;
                }

                matrix.AddEvaluationMetrics();
            }
            finally
            {
                // Runs on every exit, including early returns and exceptions. A cancelled run
                // publishes null; otherwise it publishes matrix, which is still null if an
                // exception came before it was built.
                if (IsThreadCancelled)
                {
                    Model.ConfusionMatrix = null;
                }
                else
                {
                    Model.ConfusionMatrix = matrix;
                }

                Model.ErrorMessage = null;
            }
        }

        /// <summary>
        /// Timer tick: it waits while loading continues, then resets the grids, fills the
        /// core-values grid from a non-null matrix, clears the start time and stops the timer.
        /// </summary>
        private static void CheckLoadingSessionDetailsStatusEvent(object source, EventArgs e)
        {
            Model.RefreshIsLoading();
            if (Model.IsLoadingConfusionMatrix)
            {
                return;
            }

            LabelExplorerSupport.Model.ResetGrids();
            if (Model.ConfusionMatrix != null)
            {
                LabelExplorerSupport.Model.GenerateCoreValuesGrid(Model.ConfusionMatrix);
            }

            Model.ThreadStartTime = null;
            CheckConfusionMatrixThreadTimer.Stop();
        }
    }
}
