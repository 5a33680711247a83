/*
 * Maps part of the capture table onto properties through Column attributes, with Id as the key;
 * uuid, file_size and local_status map to nullable properties.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using DataStudio.Common.Utilities.Enumerations;

namespace DataStudio.DataAccess.Local.Summary
{
    /// <summary>
    /// Read-only view of the Capture table for a project summary.
    /// </summary>
    public class SummaryCaptureEntity
    {
        [Column("id")]
        [Key]
        public int Id { get; set; }

        [Column("uuid")]
        public Guid? Uuid { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("file_size")]
        public int? FileSize { get; set; }

        /// <summary>
        /// LocalStatus uses the LocalStatusCapture enumeration, not the LocalStatus enumeration
        /// used by the label value entity.
        /// </summary>
        [Column("local_status")]
        public LocalStatusCapture? LocalStatus { get; set; }

        [Column("project")]
        public int Project { get; set; }
    }
}
