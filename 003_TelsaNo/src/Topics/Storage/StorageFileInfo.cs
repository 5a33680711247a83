/*
 * Holds storage totals, used and free kilobytes, and put and get sizes as plain settable values.
 */
using System;

namespace TelsaNo.Topics.Storage
{
    public class StorageFileInfo
    {
        public UInt32 TotalSize { get; set; }
        public UInt32 KBytesInUse { get; set; }
        public UInt32 FreeSpaceKbytes { get; set; }

        public UInt32 PutSize { get; set; }
        public UInt32 GetSize { get; set; }
    }
}
