/*
 * Stores one labelled sample range of a capture as a local database row. The row holds the local
 * ids of its capture, label, label value and session rather than the objects themselves. A row is
 * built either from an in-memory CaptureLabelValue, whose LocalId becomes the row key, or from
 * bare ids followed by ConvertOfflineLabeLValue, which sets the range and queues the row as
 * ToBeAdded. SetCloudProperties refreshes the row from a CaptureLabelValueDao and clears
 * LocalStatus. ClearDependencies either stages deletion of a ToBeDeleted row or resets the row to
 * ToBeAdded on the caller's context, which the caller must save.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.Cloud;
using DataStudio.Support;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace DataStudio.DataAccess.Local
{
    public class CaptureLabelValueEntity
    {
        /// <summary>
        /// Local Id
        /// </summary>
        [Column("id")]
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        /// <summary>
        /// Uuid of CaptureLabelValue on the API
        /// </summary>
        [Column("uuid")]
        public Guid? Uuid { get; set; }

        [Column("capture_sample_sequence_start")]
        public int CaptureSampleSequenceStart { get; set; }

        [Column("capture_sample_sequence_end")]
        public int CaptureSampleSequenceEnd { get; set; }

        /// <summary>
        /// The status of the CaptureLabelValue
        /// </summary>
        [Column("local_status")]
        public LocalStatus? LocalStatus { get; set; }

        /// <summary>
        /// The date this CaptureLabelValue was created
        /// </summary>
        [Column("created_at")]
        public DateTime? CreatedAt { get; set; }

        /// <summary>
        /// The date this CaptureLabelValue was last modified
        /// </summary>
        [Column("last_modified")]
        public DateTime? LastModified { get; set; }

        /// <summary>
        /// Reference to containing project
        /// </summary>
        [Column("project")]
        public int Project { get; set; }

        [Column("capture")]
        public int Capture { get; set; }

        [Column("label")]
        public int Label { get; set; }

        [Column("label_value")]
        public int LabelValue { get; set; }

        /// <summary>
        /// The Session property is stored in the segmenter column.
        /// </summary>
        [Column("segmenter")]
        public int Session { get; set; }

        private CaptureLabelValueEntity() { }

        /// <summary>
        /// LocalId must hold a value, because .Value throws InvalidOperationException when it is
        /// null. The existing local id is reused as this row's key before Map copies the rest.
        /// </summary>
        public CaptureLabelValueEntity(int projectId, CaptureLabelValue captureLabelValue)
        {
            Project = projectId;
            Id = captureLabelValue.LocalId.Value;
            Map(captureLabelValue);
        }

        /// <summary>
        /// Only the links are set here; the sample range stays 0 to 0 and LocalStatus stays null
        /// until ConvertOfflineLabeLValue is called.
        /// </summary>
        public CaptureLabelValueEntity(int projectId, int captureId, int labelId, int labelValueId, int session)
        {
            Project = projectId;
            Capture = captureId;
            Label = labelId;
            LabelValue = labelValueId;
            Session = session;
        }

        /// <summary>
        /// Set the sample range of the captureLabelValueEntity and mark it to be added
        /// </summary>
        /// <param name="captureSampleSequenceStart">first sample of the range</param>
        /// <param name="captureSampleSequenceEnd">last sample of the range</param>
        public void ConvertOfflineLabeLValue(int captureSampleSequenceStart, int captureSampleSequenceEnd)
        {
            CaptureSampleSequenceStart = captureSampleSequenceStart;
            CaptureSampleSequenceEnd = captureSampleSequenceEnd;
            LocalStatus = Common.Utilities.Enumerations.LocalStatus.ToBeAdded;
        }

        /// <summary>
        /// Label, LabelValue, Capture and Session on the source must all be non-null, since each is
        /// dereferenced for its LocalId. Project, LocalStatus and the timestamps are left alone.
        /// </summary>
        public void Map(CaptureLabelValue captureLabelValue)
        {
            Uuid = captureLabelValue.Uuid;
            CaptureSampleSequenceStart = captureLabelValue.CaptureSampleSequenceStart;
            CaptureSampleSequenceEnd = captureLabelValue.CaptureSampleSequenceEnd;

            //Navigation properties
            Label = captureLabelValue.Label.LocalId;
            LabelValue = captureLabelValue.LabelValue.LocalId;
            Capture = captureLabelValue.Capture.LocalId;
            Session = captureLabelValue.Session.LocalId;
        }

        public void SetCloudProperties(CaptureLabelValueDao captureLabelValueDao)
        {
            // Clearing the status leaves no pending local action. The linked capture, label, label
            // value and session ids are not touched by this method.
            LocalStatus = null;

            Uuid = captureLabelValueDao.Uuid;
            CaptureSampleSequenceStart = captureLabelValueDao.CaptureSampleSequenceStart;
            CaptureSampleSequenceEnd = captureLabelValueDao.CaptureSampleSequenceEnd;
            CreatedAt = captureLabelValueDao.CreatedAt;
            LastModified = captureLabelValueDao.LastModified;
        }

        public void ClearDependencies(DatabaseContext databaseContext)
        {
            // A row queued for deletion is staged for removal instead of being re-added; nothing
            // is saved here.
            if (LocalStatus == Common.Utilities.Enumerations.LocalStatus.ToBeDeleted)
            {
                databaseContext.Remove(this);
                return;
            }
            // Removing the cloud Uuid and timestamps and setting ToBeAdded makes the row look
            // newly created, so it is uploaded again as a new record.
            Uuid = null;
            CreatedAt = null;
            LastModified = null;
            LocalStatus = Common.Utilities.Enumerations.LocalStatus.ToBeAdded;

            databaseContext.Update(this);
        }

        public DataAccessResults Add()
        {
            // Each persistence method opens and disposes its own context and returns the result of
            // DatabaseSupport.SaveChanges.
            using (var ctx = new DatabaseContext())
            {
                ctx.CaptureLabelValue.Add(this);
                return DatabaseSupport.SaveChanges(ctx);
            }
        }

        public DataAccessResults Update()
        {
            using (var ctx = new DatabaseContext())
            {
                ctx.Update(this);
                return DatabaseSupport.SaveChanges(ctx);
            }
        }

        public DataAccessResults Remove()
        {
            using (var ctx = new DatabaseContext())
            {
                ctx.Remove(this);
                return DatabaseSupport.SaveChanges(ctx);
            }
        }
    }
}
