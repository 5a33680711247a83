using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataStudio.DataAccess.Local.Summary
{
    /// <summary>
    /// The Project table reduced to the time the project was last opened.
    /// </summary>
    public class SummaryProjectLastAccessedEntity
    {
        [Column("id")]
        [Key]
        public int Id { get; set; }

        [Column("last_accessed")]
        public DateTime? LastAccessed { get; set; }
    }
}
