/*
 * Ushort-backed values 1 and 2 that name the two kinds of result data.
 */
namespace TelsaNo.Topics.Results
{
    public enum ResultDataType: ushort { 
        ResultsOnly = 0x0001, 
        ResultsWithFeatures = 0x0002
    }
}
