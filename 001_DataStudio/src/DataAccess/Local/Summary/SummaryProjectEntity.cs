/*
 * Maps the project table's id, uuid, name and three timestamp columns onto properties, with Id as
 * the key; every column except id maps to a nullable property.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataStudio.DataAccess.Local.Summary
{
    /// <summary>
    /// Read-only view of the Project table for a project summary.
    /// </summary>
    public class SummaryProjectEntity
    {
        [Column("id")]
        [Key]
        public int Id { get; set; }

        [Column("uuid")]
        public Guid? Uuid { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("created_at")]
        public DateTime? CreatedAt { get; set; }

        [Column("last_modified")]
        public DateTime? LastModified { get; set; }

        [Column("last_accessed")]
        public DateTime? LastAccessed { get; set; }
    }
}
