/*
 * Serializable recent-project entry: local path, cloud name and an optional last access time.
 */
using System;

namespace DataStudio.DataAccess.DataTransferObjects
{
    [Serializable]
    public class RecentProject
    {
        public string LocalProjectPath { get; set; }
        public string CloudProjectName { get; set; }
        public DateTime? LastAccessDate { get; set; }
    }
}
