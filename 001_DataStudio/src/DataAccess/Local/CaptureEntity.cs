/*
 * Stores one capture as a local database row and fills it from three sources: the in-memory
 * Capture model through Map, a cloud CaptureDao through SetCloudProperties, and a LocalLabelInfo
 * through SetLabelInfoProperties. SetCloudProperties clears LocalStatus to null after taking cloud
 * values. ClearDependencies either deletes a row already marked ToBeDeleted or turns the row back
 * into an unsynced local one. Add, Update and Remove each open their own DatabaseContext and save
 * at once. ClearDependencies only stages changes on the caller's context, so the caller must save
 * that context afterwards.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.Cloud;
using DataStudio.DataAccess.DataTransferObjects.Metadata;
using DataStudio.Support;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataStudio.DataAccess.Local
{
    public class CaptureEntity
    {
        /// <summary>
        /// Local Id
        /// </summary>
        [Column("id")]
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        /// <summary>
        /// Uuid of capture on the API
        /// </summary>
        [Column("uuid")]
        public Guid? Uuid { get; set; }

        /// <summary>
        /// Name of capture
        /// </summary>
        [Column("name")]
        public string Name { get; set; }

        [Column("set_sample_rate")]
        public int? SetSampleRate { get; set; }

        [Column("calculated_sample_rate")]
        public double? CalculatedSampleRate { get; set; }

        /// <summary>
        /// Size of the csv file 
        /// </summary>
        [Column("file_size")]
        public int? FileSize { get; set; }

        /// <summary>
        /// Number of samples of the csv file
        /// </summary>
        [Column("number_samples")]
        public int? NumberSamples { get; set; }

        [Column("trim_sensor_start")]
        public double? TrimSensorStart { get; set; }

        [Column("trim_sensor_end")]
        public double? TrimSensorEnd { get; set; }

        /// <summary>
        /// List of video configurations for each video associated with this capture.
        /// </summary>
        [Column("video_configurations")]
        public List<VideoInfo> VideoConfigurations { get; set; }

        /// <summary>
        /// The status of the capture to deal with offline deletions
        /// </summary>
        [Column("local_status")]
        public LocalStatusCapture? LocalStatus { get; set; }

        /// <summary>
        /// Report the version of the capture and whether it needs updating.
        /// </summary>
        [Column("version")]
        public int Version { get; set; }

        /// <summary>
        /// The date this capture was created
        /// </summary>
        [Column("created_at")]
        public DateTime? CreatedAt { get; set; }

        /// <summary>
        /// The date this capture was last modified
        /// </summary>
        [Column("last_modified")]
        public DateTime? LastModified { get; set; }

        /// <summary>
        /// Reference to containing project
        /// </summary>
        [Column("project")]
        public int Project { get; set; }

        [Column("capture_configuration")]
        public int? CaptureConfiguration { get; set; }

        /// <summary>
        /// This constructor is private, so code outside this class has to use the constructor that
        /// takes a project id.
        /// </summary>
        private CaptureEntity() { }

        /// <summary>
        /// Only the owning project and the optional configuration are set here. Uuid, LocalStatus
        /// and the sample fields keep their defaults until Map or SetCloudProperties fills them.
        /// </summary>
        public CaptureEntity(int projectId, int? configurationId = null)
        {
            Project = projectId;
            CaptureConfiguration = configurationId;
        }

        public void SetCloudProperties(CaptureDao cloudCapture, bool updateLastModified = true)
        {
            // Clearing the status leaves the row with no pending local action once it holds the
            // cloud values.
            LocalStatus = null;

            Name = cloudCapture.Name;
            Uuid = cloudCapture.Uuid;

            SetSampleRate = cloudCapture.SetSampleRate;
            CalculatedSampleRate = cloudCapture.CalculatedSampleRate;
            FileSize = cloudCapture.FileSize;

            // A missing or non-positive count from the cloud is ignored, so the local count
            // survives; for example, a cloud value of 0 leaves a stored 1200 unchanged.
            if (cloudCapture.NumberSamples != null && cloudCapture.NumberSamples > 0)
                NumberSamples = cloudCapture.NumberSamples;

            CreatedAt = cloudCapture.CreatedAt;
            Version = cloudCapture.Version;

            // With false, the stored LastModified is kept while every other cloud field above is
            // still copied.
            if (updateLastModified)
                LastModified = cloudCapture.LastModified;
        }

        public void Map(Capture capture)
        {
            //Save the name with the extenstion in the db
            Name = capture.NameWithExtension;
            Uuid = capture.Uuid;
            SetSampleRate = capture.SetSampleRate;
            CalculatedSampleRate = capture.CalculatedSampleRate;
            FileSize = capture.FileSize;
            NumberSamples = capture.NumberSamples;
            TrimSensorStart = capture.TrimSensorStart;
            TrimSensorEnd = capture.TrimSensorEnd;
            VideoConfigurations = capture.VideoConfigurations;

            // Stores the configuration's LocalId, or null when the capture has no configuration.
            // Map leaves LocalStatus, Version and the timestamps unchanged.
            CaptureConfiguration = capture.CaptureConfiguration?.LocalId;
        }

        public void ClearDependencies(DatabaseContext databaseContext)
        {
            // A row already marked for deletion is not re-queued; instead it is staged for removal
            // on the given context, and nothing is saved here.
            if (LocalStatus == Common.Utilities.Enumerations.LocalStatusCapture.ToBeDeleted)
            {
                databaseContext.Remove(this);
                return;
            }

            // Every surviving row becomes ToBeAdded, except that a HasDroppedPackets status is
            // kept as it is.
            LocalStatusCapture status = LocalStatusCapture.ToBeAdded;

            if (LocalStatus == Common.Utilities.Enumerations.LocalStatusCapture.HasDroppedPackets)
                status = Common.Utilities.Enumerations.LocalStatusCapture.HasDroppedPackets;

            // Dropping the cloud Uuid and timestamps detaches the row from its cloud copy, so a
            // later upload treats it as a new capture.
            Uuid = null;
            CreatedAt = null;
            LastModified = null;
            LocalStatus = status;
            Version = 0; // Reset version so the capture is version 0 when it gets re-uploaded
            // The change is only staged on the caller's context; the caller has to save it.
            databaseContext.Update(this);
        }

        public void SetLabelInfoProperties(LocalLabelInfo labelInfo, string projectFilePath)
        {
            // A null or empty list leaves the current VideoConfigurations untouched.
            if (labelInfo.VideoConfigurations != null && labelInfo.VideoConfigurations.Count > 0)
            {
                foreach (var item in labelInfo.VideoConfigurations)  // Loop through List 
                {
                    // Each FilePath is rewritten in place relative to the project file path, so
                    // the caller's labelInfo objects change too, and that same list is then stored
                    // on this entity.
                    item.FilePath = ObjectHelper.MakeRelativePath(projectFilePath, item.FilePath);
                }

                VideoConfigurations = labelInfo.VideoConfigurations;
            }

            // Both trim values are copied only when the end is positive; an end of 0.0 keeps the
            // existing start and end.
            if (labelInfo.TrimSensorEnd > 0.0)
            {
                TrimSensorStart = labelInfo.TrimSensorStart;
                TrimSensorEnd = labelInfo.TrimSensorEnd;
            }
        }

        public DataAccessResults Add()
        {
            // Add, Update and Remove each use a fresh context that is disposed after the save, and
            // each returns the DataAccessResults from DatabaseSupport.SaveChanges.
            using (var ctx = new DatabaseContext())
            {
                ctx.Capture.Add(this);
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
