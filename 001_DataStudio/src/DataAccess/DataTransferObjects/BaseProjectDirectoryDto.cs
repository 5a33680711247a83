/*
 * Serializable pairing of a team identifier with a project directory path.
 */
using System;

namespace DataStudio.DataAccess.DataTransferObjects
{
    [Serializable]
    public class BaseProjectDirectoryDto
    {
        public Guid TeamUuid { get; set; }
        public string ProjectDirectoryPath { get; set; }
    }
}
