using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.Cloud;
using DataStudio.DataAccess.DataTransferObjects;
using DataStudio.Support;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataStudio.DataAccess.Local
{
    /// <summary>
    /// Local row for a device capture configuration within a project.
    /// </summary>
    public class CaptureConfigurationEntity
    {
        [Column("id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        [Column("uuid")]
        public Guid? Uuid { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("project")]
        public int Project { get; set; }

        /// <summary>
        /// Stored as a complex value; the database context must supply its conversion to a column.
        /// </summary>
        [Column("configuration")]
        public DataTransferObjects.CaptureConfigurationInfo.CaptureDeviceInfo Configuration { get; set; }

        [Column("local_status")]
        public LocalStatus? LocalStatus { get; set; }

        [Column("created_at")]
        public DateTime? CreatedAt { get; set; }

        [Column("last_modified")]
        public DateTime? LastModified { get; set; }

        private CaptureConfigurationEntity() { }

        public CaptureConfigurationEntity(int projectId)
        {
            Project = projectId;
        }

        public DataAccessResults Add()
        {
            using (DatabaseContext databaseContext = new DatabaseContext())
            {
                databaseContext.CaptureConfiguration.Add(this);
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

        /// <summary>
        /// Copies only name, uuid and configuration; status and timestamps are left for the caller.
        /// </summary>
        public void Map(CaptureConfiguration dto)
        {
            Uuid = dto.Uuid;
            Name = dto.Name;
            Configuration = dto.SensorConfiguration;
        }

        /// <summary>
        /// Mirrors the cloud copy and clears LocalStatus to mark the row as in sync.
        /// </summary>
        public void SetCloudProperties(CaptureConfigurationDao cloudConfiguration)
        {
            Uuid = cloudConfiguration.Uuid;
            Name = cloudConfiguration.Name;
            Configuration = cloudConfiguration.Configuration;
            CreatedAt = cloudConfiguration.CreatedAt;
            LastModified = cloudConfiguration.LastModified;
            LocalStatus = null;
        }

        /// <summary>
        /// Rows marked for deletion are removed; all others lose their cloud uuid and timestamps
        /// and become ToBeAdded, so the next sync creates them fresh. Changes are queued on the
        /// caller's context only.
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
    }
}
