/*
 * Stores one option value of a label, with its display colour, as a local database row tied to the
 * label by its local id. ConvertOfflineLabeLValue trims a value created offline and queues it as
 * ToBeAdded. Map copies from the in-memory LabelValue, and SetCloudProperties copies from a
 * LabelValueDao and clears LocalStatus. ClearDependencies removes or re-queues the row on a
 * caller-supplied context without saving it.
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
    public class LabelValueEntity
    {
        /// <summary>
        /// Local Id
        /// </summary>
        [Column("id")]
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        /// <summary>
        /// Uuid of labelValue from the API
        /// </summary>
        [Column("uuid")]
        public Guid? Uuid { get; set; }

        /// <summary>
        /// The value of this value option
        /// </summary>
        [Column("value")]
        public string Value { get; set; }

        /// <summary>
        /// The colour used to show annotations with this value option
        /// </summary>
        [Column("color")]
        public string Color { get; set; }

        /// <summary>
        /// The status of this label value
        /// </summary>
        [Column("local_status")]
        public LocalStatus? LocalStatus { get; set; }

        /// <summary>
        /// The date this label value was created
        /// </summary>
        [Column("created_at")]
        public DateTime? CreatedAt { get; set; }

        /// <summary>
        /// The date this label value was last modified
        /// </summary>
        [Column("last_modified")]
        public DateTime? LastModified { get; set; }

        [Column("label")]
        public int Label { get; set; }

        private LabelValueEntity() { }

        /// <summary>
        /// Only the parent label id is set here; the other fields wait for
        /// ConvertOfflineLabeLValue, Map or SetCloudProperties.
        /// </summary>
        public LabelValueEntity(int labelId)
        {
            Label = labelId;
        }

        /// <summary>
        /// Surrounding whitespace is trimmed, so " Walk " is stored as "Walk". A null value throws
        /// on Trim, and Color is left unchanged.
        /// </summary>
        public void ConvertOfflineLabeLValue(string value)
        {
            Value = value.Trim();
            LocalStatus = Common.Utilities.Enumerations.LocalStatus.ToBeAdded;
        }

        public void Map(LabelValue labelValue)
        {
            Uuid = labelValue.Uuid;
            Value = labelValue.Value;
            // This is null when the value has no annotation colour; otherwise it is the text from
            // the colour's ToString().
            Color = labelValue.AnnotationColor?.Color.ToString();

            //Navigation Properties
            Label = labelValue.Label.LocalId;
        }

        public void SetCloudProperties(LabelValueDao labelValueDao)
        {
            // The value and colour are taken as the cloud gives them, and the pending status is
            // cleared; the Label id is kept.
            LocalStatus = null;

            Uuid = labelValueDao.Uuid;
            Value = labelValueDao.Value;
            Color = labelValueDao.Color;
            CreatedAt = labelValueDao.CreatedAt;
            LastModified = labelValueDao.LastModified;
        }

        public void ClearDependencies(DatabaseContext databaseContext)
        {
            // A ToBeDeleted row is staged for removal. Any other row loses its cloud identity and
            // becomes ToBeAdded, and the caller's context must be saved afterwards.
            if (LocalStatus == Common.Utilities.Enumerations.LocalStatus.ToBeDeleted)
            {
                databaseContext.Remove(this);
                return;
            }
            Uuid = null;
            CreatedAt = null;
            LastModified = null;
            LocalStatus = Common.Utilities.Enumerations.LocalStatus.ToBeAdded;
            databaseContext.Update(this);
        }

        public DataAccessResults Add()
        {
            // A context is opened just for this save, and the result from
            // DatabaseSupport.SaveChanges is returned.
            using (var ctx = new DatabaseContext())
            {
                ctx.LabelValue.Add(this);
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
