/*
 * Maps four columns onto properties by their column names, with id as the key that identifies each
 * row.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using DataStudio.Common.Utilities.Enumerations;

namespace DataStudio.DataAccess.Local.Summary
{
    /// <summary>
    /// Read-only view of the KnowledgePack table for a project summary.
    /// </summary>
    public class SummaryKnowledgePackEntity
    {
        [Column("id")]
        [Key]
        public int Id { get; set; }

        [Column("uuid")]
        public Guid? Uuid { get; set; }

        [Column("name")]
        public string Name { get; set; }

        /// <summary>
        /// Nullable, so a row with no stored local status reads as null instead of the enum's
        /// default value.
        /// </summary>
        [Column("local_status")]
        public LocalStatus? LocalStatus { get; set; }
    }
}
