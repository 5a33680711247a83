/*
 * Maps one row of the Segmenter table, with column names set by the Column attributes. Add, Update
 * and Remove each open a new DatabaseContext on the default database file and save through
 * DatabaseSupport.SaveChanges, returning its result. Map copies the editable fields from a
 * business Session, and SetCloudProperties copies a cloud SessionDao, including its timestamps.
 * ClearDependencies works on a context the caller owns and leaves saving to that caller.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.Cloud;
using DataStudio.Support;

namespace DataStudio.DataAccess.Local
{
    public class SessionEntity
    {
        /// <summary>
        /// The database generates the key on insert, so a new entity keeps the default 0 until it
        /// is added and saved.
        /// </summary>
        [Column("id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        [Column("server_id")]
        public int? ServerId { get; set; }

        [Column("name")]
        public String Name { get; set; }

        [Column("parameters")]
        public String Parameters { get; set; }

        [Column("custom")]
        public Boolean Custom { get; set; }

        [Column("is_locked")]
        public Boolean IsLocked { get; set; }

        [Column("preprocess")]
        public String PreProcess { get; set; }

        /// <summary>
        /// A null value means the row carries no pending local change; SetCloudProperties clears it
        /// to null after copying server state.
        /// </summary>
        [Column("local_status")]
        public LocalStatus? LocalStatus { get; set; }

        [Column("created_at")]
        public DateTime? CreatedAt { get; set; }

        [Column("last_modified")]
        public DateTime? LastModified { get; set; }

        [Column("project")]
        public int Project { get; set; }

        [Column("parent")]
        public int? Parent { get; set; }

        /// <summary>
        /// Lets EF create instances when reading rows, while the public constructor keeps
        /// application code from creating a session without a project id.
        /// </summary>
        private SessionEntity()
        {
        }

        public SessionEntity(int projectId)
        {
            Project = projectId;
        }

        #region Local Database

        public DataAccessResults Add()
        {
            using (DatabaseContext databaseContext = new DatabaseContext())
            {
                // The context is disposed when this method returns, so the entity is no longer
                // tracked once the save completes.
                databaseContext.Segmenter.Add(this);
                return DatabaseSupport.SaveChanges(databaseContext);
            }
        }

        public DataAccessResults Update()
        {
            using (DatabaseContext databaseContext = new DatabaseContext())
            {
                // Attaches this instance to a new context as modified, so every mapped column is
                // written from the current property values; Id must already match an existing row.
                databaseContext.Update(this);
                return DatabaseSupport.SaveChanges(databaseContext);
            }
        }

        public DataAccessResults Remove()
        {
            using (DatabaseContext databaseContext = new DatabaseContext())
            {
                // Deletes by key, so this works on a detached instance as long as its Id matches a
                // stored row.
                databaseContext.Remove(this);
                return DatabaseSupport.SaveChanges(databaseContext);
            }
        }

        #endregion


        /// <summary>
        /// Leaves Id, Project, LocalStatus and the timestamps untouched, so it updates the
        /// session's content without changing its identity or sync state.
        /// </summary>
        public void Map(Session dto)
        {
            ServerId = dto.ServerId;
            Name = dto.Name;
            Custom = dto.Custom;
            PreProcess = dto.Preprocess;
            Parent = dto.Parent;
            Parameters = dto.Parameters;
            IsLocked = dto.IsLocked;
        }

        /// <summary>
        /// Sets LocalStatus to null after copying the cloud values, which marks the local row as
        /// matching the server copy.
        /// </summary>
        public void SetCloudProperties(SessionDao session)
        {
            ServerId = session.ServerId;
            Name = session.Name;
            Custom = session.Custom;
            Parameters = session.Parameters;
            PreProcess = session.Preprocess;
            Parent = session.Parent;
            IsLocked = session.IsLocked;
            CreatedAt = session.CreatedAt;
            LastModified = session.LastModified;
            LocalStatus = null;
        }

        public void ClearDependencies(DatabaseContext databaseContext)
        {
            // A row already flagged ToBeDeleted is removed from the caller's context, not kept.
            if (LocalStatus == Common.Utilities.Enumerations.LocalStatus.ToBeDeleted)
            {
                databaseContext.Remove(this);
            }
            else
            {
                // Any other row loses its server id and timestamps and is flagged ToBeAdded, which
                // makes it a new local record; nothing is saved until the caller calls SaveChanges
                // on the context.
                ServerId = null;
                CreatedAt = null;
                LastModified = null;
                LocalStatus = Common.Utilities.Enumerations.LocalStatus.ToBeAdded;
                databaseContext.Update(this);
            }
        }
    }
}
