/*
 * Zero-based bit indexes, 0 through 2, that name three status flags.
 */
namespace TelsaNo.Topics.System
{
    enum StatusBitIndexes: int {
        StorageCollectionActive = 0,
        LiveStreamActive = 1,
        LiveRecognitionActive = 2,
    }
}
