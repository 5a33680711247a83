/*
 * Carries label distribution counts two ways, per segment and per sample, with their totals. Both
 * lists start empty rather than null.
 */
using System.Collections.Generic;
using DataStudio.DataAccess.DataTransferObjects.Project;

namespace DataStudio.Models.ProjectExplorer
{
    public class LabelDistributionTotalDto
    {
        public List<LabelDistributionDto> LabelDistributionBySegment { get; set; } = new List<LabelDistributionDto>();
        public List<LabelDistributionDto> LabelDistributionBySample { get; set; } = new List<LabelDistributionDto>();

        public int TotalSegments { get; set; }
        public int TotalSamples { get; set; }
    }
}
