/*
 * One classified segment. Its properties carry no JSON attributes, so they bind to JSON keys that
 * match their own names.
 */
namespace DataStudio.DataAccess.Cloud;

public class RecognizeSignalSegmentDao
{
    public int SegmentID { get; set; }

    public int Classification { get; set; }
    public string ClassificationName { get; set; }
    public string Capture { get; set; }
    public int SegmentStart { get; set; }
    public int SegmentEnd { get; set; }
}
