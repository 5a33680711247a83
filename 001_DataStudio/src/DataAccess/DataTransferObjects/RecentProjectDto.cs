/*
 * Serializable recent-project entry holding only a local path and an optional last access time.
 */
using System;

namespace DataStudio.DataAccess.DataTransferObjects
{
    [Serializable]
    public class RecentProjectDto
    {
        public string LocalProjectPath { get; set; }
        public DateTime? LastAccessDate { get; set; }
    }
}
