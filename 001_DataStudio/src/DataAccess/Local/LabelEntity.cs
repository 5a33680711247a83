using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.Cloud;
using DataStudio.Support;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataStudio.DataAccess.Local
{
    /// <summary>
    /// Local record of a label defined in a project, with the value options it offers.
    /// </summary>
    public class LabelEntity
    {
        /// <summary>
        /// Local Id
        /// </summary>
        [Column("id")]
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        /// <summary>
        /// Uuid of label on the API
        /// </summary>
        [Column("uuid")]
        public Guid? Uuid { get; set; }

        /// <summary>
        /// Name of label
        /// </summary>
        [Column("name")]
        public string Name { get; set; }

        /// <summary>
        /// Type of label
        /// </summary>
        [Column("type")]
        public string Type { get; set; }

        /// <summary>
        /// This label will be a Metadata label
        /// </summary>   
        [Column("metadata")]
        public bool IsMetadata { get; set; }

        /// <summary>
        /// This label will be a dropdown
        /// </summary>
        [Column("is_dropdown")]
        public bool IsDropdown { get; set; }

        /// <summary>
        /// The status of the label to deal with offline deletions
        /// </summary>
        [Column("local_status")]
        public LocalStatus? LocalStatus { get; set; }

        /// <summary>
        /// The date this label was created
        /// </summary>
        [Column("created_at")]
        public DateTime? CreatedAt { get; set; }

        /// <summary>
        /// The date this label was last modified
        /// </summary>
        [Column("last_modified")]
        public DateTime? LastModified { get; set; }

        /// <summary>
        /// Reference to containing project
        /// </summary>
        [Column("project")]
        public int Project { get; set; }

        /// <summary>
        /// List of value options available to use with this label.
        /// </summary> 
        [NotMapped]
        public List<LabelValueEntity> LabelValues { get; set; } = new List<LabelValueEntity>();

        /// <summary>
        /// Parameterless constructor kept for Entity Framework materialisation.
        /// </summary>
        private LabelEntity() { }

        public LabelEntity(int projectId)
        {
            Project = projectId;
        }

        /// <summary>
        /// Offline-created labels always get type "string" and are queued for upload. The name is
        /// trimmed, and a null name throws.
        /// </summary>
        public void ConvertOfflineLabel(string name, bool isMetadata, bool isDropdown)
        {
            Name = name.Trim();
            Type = "string";
            IsMetadata = isMetadata;
            IsDropdown = isDropdown;
            LocalStatus = Common.Utilities.Enumerations.LocalStatus.ToBeAdded;
        }

        /// <summary>
        /// Does not touch LocalStatus, timestamps or Project, so the pending state of an edited
        /// label is left as it was.
        /// </summary>
        public void Map(Label dto)
        {
            Uuid = dto.Uuid;
            Name = dto.Name;
            Type = dto.Type;
            IsDropdown = dto.IsDropdown;
            IsMetadata = dto.IsMetadata;
        }

        /// <summary>
        /// Unlike the other entities, LocalStatus is cleared last. Order has no effect, since no
        /// step here reads it.
        /// </summary>
        public void SetCloudProperties(LabelDao labelDao)
        {
            Uuid = labelDao.Uuid;
            Name = labelDao.Name;
            Type = labelDao.Type;
            IsDropdown = labelDao.IsDropdown;
            IsMetadata = labelDao.IsMetadata;
            CreatedAt = labelDao.CreatedAt;
            LastModified = labelDao.LastModified;
            LocalStatus = null;
        }

        /// <summary>
        /// Deleted labels are dropped locally. Others are stripped of cloud identity and queued for
        /// upload again. The caller saves the context.
        /// </summary>
        public void ClearDependencies(DatabaseContext databaseContext)
        {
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
            // Opens a separate context for each call, and the result reports the outcome of the
            // save.
            using (var ctx = new DatabaseContext())
            {
                ctx.Label.Add(this);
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
