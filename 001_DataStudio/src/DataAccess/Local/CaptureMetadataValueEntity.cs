/*
 * Local database row linking one capture to a label and a label value by their local integer ids,
 * plus a cloud uuid, timestamps and a sync status. It can be built from raw ids or from a
 * CaptureMetadataValue object. Map and SetCloudProperties fill the local and cloud sides
 * separately, and ClearDependencies resets or drops the row on a caller-owned context. Add, Update
 * and Remove save it through a context of their own.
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
    public class CaptureMetadataValueEntity
    {
        [Column("id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        [Column("uuid")]
        public Guid? Uuid { get; set; }

        [Column("local_status")]
        public LocalStatus? LocalStatus { get; set; }

        [Column("created_at")]
        public DateTime? CreatedAt { get; set; }

        [Column("last_modified")]
        public DateTime? LastModified { get; set; }

        [Column("project")]
        public int Project { get; set; }

        [Column("capture")]
        public int Capture { get; set; }

        [Column("label")]
        public int Label { get; set; }

        [Column("label_value")]
        public int LabelValue { get; set; }
        private CaptureMetadataValueEntity() { }

        public CaptureMetadataValueEntity(int projectId, int captureId, int labelId, int labelValueId)
        {
            Project = projectId;
            Capture = captureId;
            Label = labelId;
            LabelValue = labelValueId;
        }

        /// <summary>
        /// Reads LocalId.Value, so the source needs a local id; carrying Id over lets Update and
        /// Remove address the existing row.
        /// </summary>
        public CaptureMetadataValueEntity(int projectId, CaptureMetadataValue captureMetadataValue)
        {
            Project = projectId;
            Id = captureMetadataValue.LocalId.Value;
            Map(captureMetadataValue);
        }

        /// <summary>
        /// Only sets the status; uuid and timestamps are kept as they are.
        /// </summary>
        public void ConvertOfflineCaptureMetadataValueEntity()
        {
            LocalStatus = Common.Utilities.Enumerations.LocalStatus.ToBeAdded;
        }

        /// <summary>
        /// Label, LabelValue and Capture receive the LocalId of each referenced object, so all
        /// three objects must be non-null; Project and the sync fields are not touched.
        /// </summary>
        public void Map(CaptureMetadataValue metadataLabelValue)
        {
            Uuid = metadataLabelValue.Uuid;
            Label = metadataLabelValue.Label.LocalId;
            LabelValue = metadataLabelValue.LabelValue.LocalId;
            Capture = metadataLabelValue.Capture.LocalId;
        }

        /// <summary>
        /// Copies only cloud identity and timestamps; the link ids keep their local values.
        /// </summary>
        public void SetCloudProperties(CaptureMetadataValueDao captureMetadataValueDao)
        {
            LocalStatus = null;
            Uuid = captureMetadataValueDao.Uuid;
            CreatedAt = captureMetadataValueDao.CreatedAt;
            LastModified = captureMetadataValueDao.LastModified;
        }

        /// <summary>
        /// Stages changes on the caller's context without saving: a ToBeDeleted row is removed, and
        /// any other is stripped of uuid and timestamps and marked ToBeAdded.
        /// </summary>
        public void ClearDependencies(DatabaseContext databaseContext)
        {
            if (LocalStatus == Common.Utilities.Enumerations.LocalStatus.ToBeDeleted)
            {
                databaseContext.Remove(this);
            }
            else
            {
                Uuid = null;
                CreatedAt = null;
                LastModified = null;
                LocalStatus = Common.Utilities.Enumerations.LocalStatus.ToBeAdded;
                databaseContext.Update(this);
            }
        }
        public DataAccessResults Add()
        {
            using (DatabaseContext databaseContext = new DatabaseContext())
            {
                databaseContext.CaptureMetadataValue.Add(this);
                return DatabaseSupport.SaveChanges(databaseContext);
            }
        }

        public DataAccessResults Update()
        {
            using (DatabaseContext databaseContext = new DatabaseContext())
            {
                databaseContext.Update(this);
                return DatabaseSupport.SaveChanges(databaseContext);
            }
        }

        public DataAccessResults Remove()
        {
            using (DatabaseContext databaseContext = new DatabaseContext())
            {
                databaseContext.Remove(this);
                return DatabaseSupport.SaveChanges(databaseContext);
            }
        }
    }
}
