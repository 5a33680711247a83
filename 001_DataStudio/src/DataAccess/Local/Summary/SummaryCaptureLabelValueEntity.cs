/*
 * Maps the capture label value table onto properties through Column attributes, with Id as the
 * key; only uuid and local_status map to nullable properties.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using DataStudio.Common.Utilities.Enumerations;

namespace DataStudio.DataAccess.Local.Summary
{
    /// <summary>
    /// Read-only view of the CaptureLabelValue table (segments) for a project summary.
    /// </summary>
    public class SummaryCaptureLabelValueEntity
    {
        [Column("id")]
        [Key]
        public int Id { get; set; }

        [Column("uuid")]
        public Guid? Uuid { get; set; }

        [Column("local_status")]
        public LocalStatus? LocalStatus { get; set; }

        [Column("capture")]
        public int Capture { get; set; }

        [Column("label_value")]
        public int LabelValue { get; set; }

        /// <summary>
        /// The Session property is read from the segmenter column, so the property name and the
        /// column name differ.
        /// </summary>
        [Column("segmenter")]
        public int Session { get; set; }
    }
}
