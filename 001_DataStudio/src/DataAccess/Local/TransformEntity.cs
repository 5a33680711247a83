/*
 * Local database row for a transform: its cloud uuid, name, module type, function name and uuid,
 * source and timestamps. Map copies a business-layer Transform, and ClearDependencies refreshes
 * the timestamps on a caller-owned context. Add, Update and Remove save through their own
 * DatabaseContext. Unlike the other local entities here, it has no sync status column.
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
    public class TransformEntity
    {
        [Column("id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        [Column("uuid")]
        public Guid? Uuid { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("active")]
        public Boolean Active { get; set; }

        [Column("module_type")]
        public ModuleType ModuleType { get; set; }

        [Column("function_name")]
        public string FunctionName { get; set; }

        [Column("function_uuid")]
        public Guid? FunctionUuid { get; set; }

        [Column("type")]
        public string Type { get; set; }

        [Column("subtype")]
        public string Subtype { get; set; }

        [Column("description")]
        public string Description { get; set; }

        [Column("transform_source")]
        public TransformSource? Source { get; set; }

        [Column("created_at")]
        public DateTime? CreatedAt { get; set; }

        [Column("last_modified")]
        public DateTime? LastModified { get; set; }

        [Column("project")]
        public int Project { get; set; }

        private TransformEntity() { }

        public TransformEntity(int projectId)
        {
            Project = projectId;
        }

        /// <summary>
        /// Copies identity and function fields and stamps LastModified with the current UTC time;
        /// Active, Type, Subtype, Description, CreatedAt and Project are left as they were.
        /// </summary>
        public void Map(Transform transform)
        {
            Uuid = transform.Uuid;
            Name = transform.Name;
            FunctionName = transform.FunctionName;
            Source = transform.Source;
            ModuleType = transform.ModuleType;
            FunctionUuid = transform.FunctionUuid;
            LastModified = DateTime.UtcNow;
        }

        /// <summary>
        /// Keeps the row and its uuid in every case, only resetting both timestamps to now and
        /// staging an update on the caller's context, which must still save it.
        /// </summary>
        public void ClearDependencies(DatabaseContext databaseContext)
        {
            CreatedAt = DateTime.UtcNow;
            LastModified = DateTime.UtcNow;
            databaseContext.Update(this);
        }

        public DataAccessResults Add()
        {
            using (DatabaseContext databaseContext = new DatabaseContext())
            {
                databaseContext.Transform.Add(this);
                return DatabaseSupport.SaveChanges(databaseContext);
            }
        }

        /// <summary>
        /// Update marks every column modified, so fields Map never sets are written back with
        /// whatever value this instance holds.
        /// </summary>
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
