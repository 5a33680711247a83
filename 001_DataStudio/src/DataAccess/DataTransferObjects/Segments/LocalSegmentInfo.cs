/*
 * Wraps a list of DetectedSegment objects in a single object.
 */
using System.Collections.Generic;
using DataStudio.Models.LabelExplorer.Segments;

namespace DataStudio.DataAccess.DataTransferObjects.Segments;

public class LocalSegmentInfo
{
    public List<DetectedSegment> DetectedSegments { get; set; }
}
