/*
 * Stores one project as a local database row, with its capture sample schema, import settings,
 * track configuration, paired metadata and settings each held in a single column. Map copies from
 * the in-memory Project. SetCloudProperties copies only the identity, name, schema and timestamps
 * from a ProjectDao and clears LocalStatus. ClearDependencies removes a ToBeDeleted row or resets
 * any other row to an unsynced ToBeAdded state on the caller's context. Add, Update and Remove
 * each save through a context of their own.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.Cloud;
using DataStudio.DataAccess.DataTransferObjects.Project;
using DataStudio.Support;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataStudio.DataAccess.Local
{
    public class ProjectEntity
    {
        /// <summary>
        /// Local Id
        /// </summary>
        [Column("id")]
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        /// <summary>
        /// Uuid of project on the API
        /// </summary>
        [Column("uuid")]
        public Guid? Uuid { get; set; }

        /// <summary>
        /// Name of project
        /// </summary>
        [Column("name")]
        public string Name { get; set; }

        /// <summary>
        /// This is a nested map keyed by strings at both levels. Map and SetCloudProperties assign
        /// the source's dictionary reference here rather than building a new one.
        /// </summary>
        [Column("capture_sample_schema")]
        public Dictionary<string, Dictionary<string, string>> CaptureSampleSchema { get; set; }

        [Column("import_settings")]
        public ImportSettings ImportSettings { get; set; }

        [Column("track_configuration")]
        public List<TrackInfoDto> TrackConfiguration { get; set; }

        [Column("paired_capture_metadata")]
        public List<PairedMetadata> PairedCaptureMetadata { get; set; }

        /// <summary>
        /// This property is marked obsolete, and neither Map nor SetCloudProperties writes it, so
        /// only Settings receives new values.
        /// </summary>
        [Column("capture_settings")]
        [Obsolete("CaptureSettings has been deprecated in place of Settings")]
        public SettingsDto CaptureSettings { get; set; }

        [Column("settings")]
        public SettingsDto Settings { get; set; }

        /// <summary>
        /// The status of the project to deal with offline deletions
        /// </summary>
        [Column("local_status")]
        public LocalStatus? LocalStatus { get; set; }

        /// <summary>
        /// The date this project was created
        /// </summary>
        [Column("created_at")]
        public DateTime? CreatedAt { get; set; }

        /// <summary>
        /// The date this project was last modified
        /// </summary>
        [Column("last_modified")]
        public DateTime? LastModified { get; set; }

        /// <summary>
        /// The date this project was last accessed
        /// </summary>
        [Column("last_accessed")]
        public DateTime? LastAccessed { get; set; }

        /// <summary>
        /// Each persistence method uses and disposes its own context and returns the result of
        /// DatabaseSupport.SaveChanges.
        /// </summary>
        public DataAccessResults Add()
        {
            using (var ctx = new DatabaseContext())
            {
                ctx.Project.Add(this);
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

        /// <summary>
        /// Copies the locally edited fields, LastAccessed included; CreatedAt, LastModified and
        /// LocalStatus keep their current values.
        /// </summary>
        public void Map(Project dto)
        {
            Uuid = dto.Uuid;
            Name = dto.Name;
            CaptureSampleSchema = dto.CaptureSampleSchema;
            ImportSettings = dto.ImportSettings;
            TrackConfiguration = dto.TrackConfiguration;
            PairedCaptureMetadata = dto.PairedCaptureMetadata;
            Settings = dto.Settings;
            LastAccessed = dto.LastAccessed;
        }

        /// <summary>
        /// Import settings, track configuration, paired metadata and Settings are not taken from
        /// the cloud object and keep their local values.
        /// </summary>
        public void SetCloudProperties(ProjectDao project)
        {
            Uuid = project.Uuid;
            Name = project.Name;
            CaptureSampleSchema = project.CaptureSampleSchema;
            CreatedAt = project.CreatedAt;
            LastModified = project.LastModified;
            LocalStatus = null;
        }

        public void ClearDependencies(DatabaseContext databaseContext)
        {
            // A project queued for deletion is staged for removal on the given context; nothing is
            // saved here.
            if (LocalStatus == Common.Utilities.Enumerations.LocalStatus.ToBeDeleted)
            {
                databaseContext.Remove(this);
                return;
            }
            // Without its Uuid and timestamps, and marked ToBeAdded, the project is treated as new
            // on the next upload.
            Uuid = null;
            CreatedAt = null;
            LastModified = null;
            LocalStatus = Common.Utilities.Enumerations.LocalStatus.ToBeAdded;
            databaseContext.Update(this);
        }
    }
}
