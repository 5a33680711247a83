using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DataStudio.Common.Utilities;
using DataStudio.DataAccess;
using DataStudio.DataAccess.Cloud;
using DataStudio.DataAccess.Local;
using DataStudio.Support;
using DataStudio.DataAccess.DataTransferObjects.Project;
using Newtonsoft.Json;
using LocalStatus = DataStudio.Common.Utilities.Enumerations.LocalStatus;

namespace DataStudio.BusinessAccess
{
    public class Project : ObservableContent
    {
        #region Public Properties
        public int LocalId { get; set; }
        public Guid? Uuid { get; set; }
        public string Name { get; set; }
        public Dictionary<string, Dictionary<string, string>> CaptureSampleSchema { get; set; }
        public List<string> ProjectSchema
        {
            // The list is sorted by name and is rebuilt on each read. A null schema yields an
            // empty list.
            get { return CaptureSampleSchema?.Keys.ToList().OrderBy(s => s).ToList() ?? new List<string>(); }
        }
        public SettingsDto Settings { get; set; }
        public ImportSettings ImportSettings { get; set; }
        public List<TrackInfoDto> TrackConfiguration { get; set; }
        public List<PairedMetadata> PairedCaptureMetadata { get; set; } 
        public DateTime? LastAccessed { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Construct an empty Project
        /// </summary>
        public Project()
        {

        }

        /// <summary>
        /// Construct Project from local project entity
        /// </summary>
        /// <param name="projectEntity"></param>
        public Project(ProjectEntity projectEntity)
        {
            LocalId = projectEntity.Id;
            Uuid = projectEntity.Uuid;
            Name = projectEntity.Name;            
            CaptureSampleSchema = projectEntity.CaptureSampleSchema;
            ImportSettings = projectEntity.ImportSettings;
            TrackConfiguration = projectEntity.TrackConfiguration;
            PairedCaptureMetadata = projectEntity.PairedCaptureMetadata;
            Settings = projectEntity.Settings;
            LastAccessed = projectEntity.LastAccessed;

            // The legacy settings are converted only when the new Settings is null, so a project
            // that already has new settings is never overwritten.
            CheckForSettingsUpgrades(projectEntity);
        }

        /// <summary>
        /// Check if the project has old capture settings and if it does upgrade to new design
        /// </summary>
        /// <param name="projectEntity"></param>
        private void CheckForSettingsUpgrades(ProjectEntity projectEntity)
        {
            var captureSettings = projectEntity.CaptureSettings;
            if (Settings == null && captureSettings != null)
                Settings = captureSettings.UpgradeCaptureSettings();
        }

        #endregion

        #region Methods

        #region Upload, Add and Update

        /// <summary>
        /// Upload this project to the selected server, replacing all values except Uuid and 
        /// LocalId. Project must already have a valid Uuid in order to upload to server.
        /// </summary>
        /// <returns></returns>
        public DataAccessResults Upload()
        {
            // The existing local row is fetched first so its cloud properties can be stored after
            // the server accepts the project.
            var projectEntity = DatabaseSupport.GetProjectEntity(this);
            var projectDao = new ProjectDao();
            projectDao.Initialize(MainWindowSupport.Model.ConnectModel.Connection);
            projectDao.Map(this);
            var results = projectDao.Add();
            if (results.Success)
            {
                MainWindowSupport.Model.ConnectModel.ProjectList.Add(projectDao);
                // The local Uuid is taken from the server response. On failure the project keeps
                // its current Uuid and the local row is left untouched.
                Uuid = projectDao.Uuid;
                projectEntity.SetCloudProperties(projectDao);
                return projectEntity.Update();
            }
            else
                return results;
        }

        /// <summary>
        /// Add this project to the local database and if connected and project synchronization is
        /// enabled add this project to the server
        /// </summary>
        /// <returns></returns>
        public DataAccessResults Add()
        {
            var projectEntity = new ProjectEntity();
            projectEntity.Map(this);
            // Sync is attempted only while connected with project sync enabled. Otherwise the
            // project is stored locally and flagged for a later upload.
            if (MainWindowSupport.Model.ConnectModel.Connected && MainWindowSupport.Model.ConnectModel.IsProjectSyncEnabled)
            {
                var projectDao = new ProjectDao();
                projectDao.Initialize(MainWindowSupport.Model.ConnectModel.Connection);
                projectDao.Map(this);
                var results = projectDao.Add();                
                if (results.Success)
                {
                    MainWindowSupport.Model.ConnectModel.ProjectList.Add(projectDao);
                    Uuid = projectDao.Uuid;
                    // The server's schema replaces the local one before the row is saved, so the
                    // local row matches what the server stored.
                    CaptureSampleSchema = projectDao.CaptureSampleSchema;
                    projectEntity.SetCloudProperties(projectDao);
                    // The local row is written only after the server add succeeds, so a server
                    // failure leaves no local copy.
                    var offlineResults = projectEntity.Add();
                    if (offlineResults.Success)
                    {
                        LocalId = projectEntity.Id;
                    }
                    return offlineResults;
                }
                else
                    return results;
            }
            else
            {
                projectEntity.LocalStatus = LocalStatus.ToBeAdded;
                var offlineResults = projectEntity.Add();
                if (offlineResults.Success)
                {
                    LocalId = projectEntity.Id;
                }
                return offlineResults;
            }
        }

        /// <summary>
        /// Update any local values of this project in the database 
        /// </summary>
        /// <returns></returns>
        public DataAccessResults UpdateOfflineProperties()
        {
            var projectEntity = DatabaseSupport.GetProjectEntity(this);
            projectEntity.Map(this);
            return projectEntity.Update();
            
        }

        /// <summary>
        /// Update the video configuration only in the local database
        /// </summary>
        /// <param name="captures"></param>
        /// <returns></returns>
        public DataAccessResults UpdateCaptureVideos(List<Capture> captures)
        {
            var results = new DataAccessResults();

            var captureEntities = DatabaseSupport.GetCaptureEntities();
            // The Join matches entity Id to capture LocalId. Captures with no local row are
            // ignored, and only the matched entities are written.
            var map = captureEntities.Join(captures, captureEntity => captureEntity.Id, capture => capture.LocalId, (captureEntity, capture) => new {captureEntity, capture});
            foreach (var item in map)
            {
                item.captureEntity.VideoConfigurations = item.capture.VideoConfigurations;
            }
            // The deferred join is enumerated again here. This works only because the same entity
            // objects were modified above.
            var updateList = map.Select(c => c.captureEntity).ToList();
            return DatabaseSupport.BulkUpdateCaptureEntities(updateList);            
        }
        #endregion

        #region Capture Metadata Methods

        #region Upload

        /// <summary>
        /// Upload the given list of capture metadata values to the server and save them to the local database
        /// then update the local database entity values with the values from the server
        /// </summary>
        /// <param name="captureMetadataValues"></param>
        /// <returns></returns>
        public DataAccessResults UploadCaptureMetadataValuesBatch(List<CaptureMetadataValue> captureMetadataValues)
        {
            var results = new DataAccessResults();
            var batchStart = 0;
            var batchSize = 15000;
            // Values whose capture has no server Uuid cannot be referenced by the server, so they
            // are left out of the upload entirely.
            List<CaptureMetadataValue> serverUploadList = captureMetadataValues
                .Where(c => c.Capture.Uuid.HasValue)
                .ToList();
            if (serverUploadList.Count == 0)
            {
                results.SuccessResponse("No metadata to upload");
            }
            List<CaptureMetadataValue> sortedList = serverUploadList
                .OrderBy(c => c.Capture.LocalId)
                .ToList();
            // The loop is bounded by the filtered count, which is the same as the sorted list's
            // count. With 0 items no batch runs, and the success response set above is the one
            // returned.
            while (batchStart < serverUploadList.Count)
            {
                // Values are sorted by capture before slicing, so one capture's values tend to
                // fall in the same batch. Example: 40000 values at 15000 per batch give batches of
                // 15000, 15000 and 10000.
                var batch = sortedList.Skip(batchStart).Take(batchSize).ToList();
                results = UploadCaptureMetadataValues(batch);
                // Batches already sent stay committed on the server and locally. Only the
                // remaining batches are skipped.
                if (!results.Success)
                    // If a batch fails, stop uploading and return a failed response 
                    break;
                
                batchStart += batchSize;
            }
            // return last response
            return results;
        }

        /// <summary>
        /// Upload the given list of capture metadata values to the server along with their created at and
        /// last modified dates
        /// </summary>
        /// <param name="captureMetadataValues"></param>
        /// <returns></returns>
        public DataAccessResults UploadCaptureMetadataValues(List<CaptureMetadataValue> captureMetadataValues)
        {
            var metadataDaos = new List<CaptureMetadataValueDao>();

            foreach (var item in captureMetadataValues)
            {
                var dao = new CaptureMetadataValueDao();
                dao.Initialize(MainWindowSupport.Model.ConnectModel.Connection, MainWindowSupport.Model.ConnectModel.SelectedProject);
                dao.Map(item);
                metadataDaos.Add(dao);
            }

            var results =
                MainWindowSupport.Model.ConnectModel.SelectedProject.AddCaptureMetadataValues(metadataDaos);
            if (results.Success)
            {
                // Update version on each capture
                var capturesUsed = captureMetadataValues.Select(c => c.Capture).GroupBy(c => c.Uuid)
                    .Select(g => g.First()).ToList();
                foreach (var item in capturesUsed)
                {
                    item.Version += 1;
                }
                // Server-assigned Uuids are read from the response body, which must deserialize to
                // the same DAO type that was sent.
                var responseDaos = JsonConvert.DeserializeObject<List<CaptureMetadataValueDao>>(results.ResponseContent);

                // The response comes back in the same order as it is sent
                // Map the Uuid of response back to the business objects
                RemapCloudByConstraint(responseDaos, captureMetadataValues);

                // Create the mapping of entities based on business
                var captureMetadataValueEntities = DatabaseSupport.GetCaptureMetadataValueEntities(captureMetadataValues);

                // Fill out the Uuid list from the DAO
                RemapLocalByCloudBusinessId(responseDaos, captureMetadataValueEntities, captureMetadataValues);

                var entityResults =
                    DatabaseSupport.BulkUpdateCaptureMetadataValueEntities(captureMetadataValueEntities);

                return entityResults;
            }
            else
            {
                return results;
            }
        }

        #endregion

        #region Add

        /// <summary>
        /// Add the given list of capture metadata values to the local database and if they are valid for upload, then
        /// upload them to the server as well. Update Uuid properties on the entities and the business objects
        /// </summary>
        /// <param name="captureMetadataValues"></param>
        /// <param name="uploadToCloud"></param>
        /// <returns></returns>
        public DataAccessResults AddCaptureMetadataValuesBatch(List<CaptureMetadataValue> captureMetadataValues, bool uploadToCloud = true)
        {
            var results = new DataAccessResults();
            var batchStart = 0;
            var batchSize = 15000;
            // The cloud path runs in batches. The offline path below writes the whole list in one
            // local bulk add.
            if (uploadToCloud && MainWindowSupport.Model.ConnectModel.IsCloudProjectConnected)
            {
                if (captureMetadataValues.Count == 0)
                {
                    results.SuccessResponse("No metadata to update");
                }
                List<CaptureMetadataValue> sortedList = captureMetadataValues
                    .OrderBy(c => c.Capture.LocalId)
                    .ToList();
                while (batchStart < captureMetadataValues.Count)
                {
                    var batch = sortedList.Skip(batchStart).Take(batchSize).ToList();
                    results = AddCaptureMetadataValues(batch, uploadToCloud);
                    if (!results.Success)
                        // If any of the batches fails, stop uploading and return a failed response 
                        break;
                    // SaveStatus is cleared only for batches that succeeded. After a failure,
                    // later batches keep theirs, so they can be told apart as unsaved.
                    foreach (var captureMetadataValue in batch)
                    {
                        // No longer needed after upload
                        captureMetadataValue.SaveStatus = null;
                    }
                    batchStart += batchSize;
                }
            }
            else
            {
                results = AddCaptureMetadataValues(captureMetadataValues, uploadToCloud);
                if (results.Success)
                {
                    foreach (var captureMetadataValue in captureMetadataValues)
                    {
                        // No longer needed after upload
                        captureMetadataValue.SaveStatus = null;
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// This function takes the capture metadata values and either saves them in the database along with the
        /// time of upload, or saves them everything in the cloud/db and updates the time of upload for the cloud objects
        /// </summary>
        /// <param name="captureMetadataValues"></param>
        /// <returns></returns>
        private DataAccessResults AddCaptureMetadataValues(List<CaptureMetadataValue> captureMetadataValues, bool uploadToCloud)
        {
            // First partition the list of capture metadata values into two groups, ones that have Uuid and capture Uuids
            // and ones that don't
            List<CaptureMetadataValue> cloudValues = new List<CaptureMetadataValue>();
            List<CaptureMetadataValue> dbValues = new List<CaptureMetadataValue>();
            // Values whose capture lacks a server Uuid are saved locally as pending even when
            // connected, so they can be uploaded once the capture has one.
            if (uploadToCloud && MainWindowSupport.Model.ConnectModel.IsCloudProjectConnected)
            {
                cloudValues = captureMetadataValues
                    .Where(c => c.Capture.Uuid.HasValue)
                    .ToList();
                dbValues = captureMetadataValues
                    .Where(c => !c.Capture.Uuid.HasValue)
                    .ToList();
            }
            else
            {
                dbValues = captureMetadataValues;
            }
            if (cloudValues.Count > 0)
            {
                var metadataDaos = new List<CaptureMetadataValueDao>();

                foreach (var item in cloudValues)
                {
                    var dao = new CaptureMetadataValueDao();
                    dao.Initialize(MainWindowSupport.Model.ConnectModel.Connection, MainWindowSupport.Model.ConnectModel.SelectedProject);
                    dao.Map(item);
                    metadataDaos.Add(dao);
                }

                var results =
                    MainWindowSupport.Model.ConnectModel.SelectedProject.AddCaptureMetadataValues(metadataDaos);
                if (results.Success)
                {
                    // Update version on each capture
                    var capturesUsed = cloudValues.Select(c => c.Capture).GroupBy(c => c.Uuid)
                        .Select(g => g.First()).ToList();
                    foreach (var item in capturesUsed)
                    {
                        item.Version += 1;
                    }
                    var responseDaos = JsonConvert.DeserializeObject<List<CaptureMetadataValueDao>>(results.ResponseContent);

                    // The response comes back in the same order as it is sent
                    // Map the Uuid of response back to the business objects
                    RemapCloudByConstraint(responseDaos, cloudValues);

                    var captureMetadataValueEntities = new List<CaptureMetadataValueEntity>();
                    foreach (var item in cloudValues)
                    {
                        // Entities are created here rather than looked up, because added values do
                        // not yet exist in the local table.
                        var entity = new CaptureMetadataValueEntity(LocalId, item.Capture.LocalId, item.Label.LocalId, 
                            item.LabelValue.LocalId);
                        entity.Map(item);
                        captureMetadataValueEntities.Add(entity);
                    }

                    // Fill out the Uuid list from the DAO
                    // For update and delete, I can look up the uuid in entity table, for add I can't
                    // Do step two, create entities and add to database
                    RemapLocalByCloudUuid(responseDaos, captureMetadataValueEntities);
                    var entityResults =
                        DatabaseSupport.BulkAddCaptureMetadataValueEntities(captureMetadataValueEntities);

                    // Step Three, map with business objects using constraints
                    if (entityResults.Success)
                    {
                        // Local Ids are assigned only after the bulk add succeeds, since only then
                        // do the entities hold database Ids.
                        RemapLocalByConstraint(captureMetadataValueEntities, cloudValues);
                    }

                    // With a mixed list, the cloud result is dropped and the method returns the
                    // result of the local-only part below. A local failure in the cloud part is
                    // then not reported.
                    if (dbValues.Count == 0)
                    {
                        return entityResults;
                    }
                }
                else
                {
                    // If the server call fails, nothing is written locally, including the values
                    // meant only for the database.
                    return results;
                }
                
            }
            if (dbValues.Count > 0)
            {
                var captureMetadataValueEntities = new List<CaptureMetadataValueEntity>();
                foreach (var item in dbValues)
                {
                    var entity = new CaptureMetadataValueEntity(LocalId, item.Capture.LocalId, item.Label.LocalId,
                        item.LabelValue.LocalId);
                    entity.Map(item);
                    captureMetadataValueEntities.Add(entity);
                    
                    // Both the row and the in-memory object are marked ToBeAdded, so a later sync
                    // uploads them.
                    entity.LocalStatus = LocalStatus.ToBeAdded;
                    item.LocalStatus = LocalStatus.ToBeAdded;
                }
                var entityResults =
                    DatabaseSupport.BulkAddCaptureMetadataValueEntities(captureMetadataValueEntities);
                if (entityResults.Success)
                {
                    RemapLocalByConstraint(captureMetadataValueEntities, dbValues);
                }
                
                return entityResults;
            }

            // This is reached only when both partitions are empty, meaning an empty input list,
            // and it reports failure rather than success.
            var noChangeResults = new DataAccessResults();
            noChangeResults.ErrorResponse("No metadata updated");
            return noChangeResults;
        }
        
        #endregion

        #region Update

        /// <summary>
        /// Update the given list of capture metadata values to the local database and if they are valid for upload, then
        /// upload them to the server as well. Update Uuid properties on the entities and the business objects
        /// </summary>
        /// <param name="captureMetadataValues"></param>
        /// <param name="uploadToCloud"></param>
        /// <returns></returns>
        public DataAccessResults UpdateCaptureMetadataValuesBatch(List<CaptureMetadataValue> captureMetadataValues, bool uploadToCloud = true)
        {
            var results = new DataAccessResults();
            var batchStart = 0;
            // Update batches are smaller than add batches: 3000 here against 15000.
            var batchSize = 3000;
            if (uploadToCloud && MainWindowSupport.Model.ConnectModel.IsCloudProjectConnected)
            {
                if (captureMetadataValues.Count == 0)
                {
                    results.SuccessResponse("No metadata to update");
                }
                List<CaptureMetadataValue> sortedList = captureMetadataValues
                    .OrderBy(c => c.Capture.LocalId)
                    .ToList();
                while (batchStart < captureMetadataValues.Count)
                {
                    var batch = sortedList.Skip(batchStart).Take(batchSize).ToList();
                    results = UpdateCaptureMetadataValues(batch, uploadToCloud);
                    if (!results.Success)
                        // If any of the batches fails, stop uploading and return a failed response 
                        break;
                    foreach (var captureMetadataValue in batch)
                    {
                        // No longer needed after upload
                        captureMetadataValue.SaveStatus = null;
                    }

                    batchStart += batchSize;
                }
            }
            else
            {
                results = UpdateCaptureMetadataValues(captureMetadataValues, uploadToCloud);
                if (results.Success)
                {
                    foreach (var captureMetadataValue in captureMetadataValues)
                    {
                        // No longer needed after upload
                        captureMetadataValue.SaveStatus = null;
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// This function takes the capture metadata values and either saves them in the database along with the
        /// time of upload, or saves them everything in the cloud/db and updates the time of upload for the cloud objects
        /// </summary>
        /// <param name="captureMetadataValues"></param>
        /// <returns></returns>
        private DataAccessResults UpdateCaptureMetadataValues(List<CaptureMetadataValue> captureMetadataValues, bool uploadToCloud = true)
        {
            // First partition the list of capture metadata values into two groups, ones that have Uuid and capture Uuids
            // and ones that don't
            List<CaptureMetadataValue> cloudValues = new List<CaptureMetadataValue>();
            List<CaptureMetadataValue> dbValues = new List<CaptureMetadataValue>();
            if (uploadToCloud && MainWindowSupport.Model.ConnectModel.IsCloudProjectConnected)
            {
                // An update can be sent to the server only if the value itself already has a Uuid,
                // not just its capture.
                cloudValues = captureMetadataValues
                    .Where(c => c.Capture.Uuid.HasValue && c.Uuid.HasValue)
                    .ToList();
                dbValues = captureMetadataValues
                    .Where(c => !c.Capture.Uuid.HasValue||!c.Uuid.HasValue)
                    .ToList();
            }
            else
            {
                dbValues = captureMetadataValues;
            }
            if (cloudValues.Count > 0)
            {
                var metadataDaos = new List<CaptureMetadataValueDao>();

                foreach (var item in cloudValues)
                {
                    // The Uuid is set before Map, so the server can identify the row being
                    // updated. The Dao is not given a connection here, unlike on the add path.
                    var dao = new CaptureMetadataValueDao()
                    {
                        Uuid = item.Uuid
                    };
                    dao.Map(item);

                    metadataDaos.Add(dao);
                }

                var results =
                    MainWindowSupport.Model.ConnectModel.SelectedProject.UpdateCaptureMetadataValues(metadataDaos);
                if (results.Success)
                {
                    // Update version on each capture
                    var capturesUsed = cloudValues.Select(c => c.Capture).GroupBy(c => c.Uuid)
                        .Select(g => g.First()).ToList();
                    foreach (var item in capturesUsed)
                    {
                        item.Version += 1;
                    }
                    var responseDaos = JsonConvert.DeserializeObject<List<CaptureMetadataValueDao>>(results.ResponseContent);
                    // Existing rows are fetched by business object, so the values must already be
                    // stored locally.
                    var captureMetadataValueEntities = DatabaseSupport.GetCaptureMetadataValueEntities(cloudValues);
                    RemapCloudByUuid(responseDaos, captureMetadataValueEntities, cloudValues);
                    var entityResults =
                        DatabaseSupport.BulkUpdateCaptureMetadataValueEntities(captureMetadataValueEntities);
                    if (dbValues.Count == 0)
                    {
                        return entityResults;
                    }
                }
                else
                {
                    return results;
                }
                
            }
            if (dbValues.Count > 0)
            {
                // Entities for values that are not on the server are updated locally.
                // RemapLocalById marks those already uploaded as ToBeUpdated for a later sync.
                var captureMetadataValueEntities = DatabaseSupport.GetCaptureMetadataValueEntities(dbValues);
                RemapLocalById(captureMetadataValueEntities, dbValues);
                var entityResults =
                    DatabaseSupport.BulkUpdateCaptureMetadataValueEntities(captureMetadataValueEntities);
                return entityResults;
            }

            var noChangeResults = new DataAccessResults();
            noChangeResults.ErrorResponse("No metadata updated");
            return noChangeResults;
        }
        #endregion

        #region Remove

        /// <summary>
        /// Delete the given list of capture metadata values from the local database and if connected to server
        /// delete from server
        /// </summary>
        /// <param name="captureMetadataValues"></param>
        /// <returns></returns>
        public DataAccessResults RemoveCaptureMetadataValuesBatch(List<CaptureMetadataValue> captureMetadataValues)
        {
            var results = new DataAccessResults();
            var batchStart = 0;
            var batchSize = 5000;
            // Deletions go to the cloud only when this project has a server Uuid. Otherwise
            // everything follows the local path.
            if (Uuid.HasValue && MainWindowSupport.Model.ConnectModel.IsCloudProjectConnected)
            {
                if (captureMetadataValues.Count == 0)
                {
                    results.SuccessResponse("No metadata to delete");
                }
                List<CaptureMetadataValue> sortedList = captureMetadataValues
                    .OrderBy(c => c.Capture.LocalId)
                    .ToList();
                while (batchStart < captureMetadataValues.Count)
                {
                    var batch = sortedList.Skip(batchStart).Take(batchSize).ToList();
                    results = RemoveCaptureMetadataValues(batch);
                    if (!results.Success)
                        // If any of the batches fails, stop uploading and return a failed response 
                        break;

                    batchStart += batchSize;
                }
            }
            else
            {
                results = RemoveCaptureMetadataValues(captureMetadataValues);
            }
            return results;
        }

        /// <summary>
        /// Remove the given list of capture metadata values from the local database and if valid 
        /// from the cloud
        /// </summary>
        /// <param name="captureMetadataValues"></param>
        /// <returns></returns>
        private DataAccessResults RemoveCaptureMetadataValues(List<CaptureMetadataValue> captureMetadataValues)
        {
            // First partition the list of capture metadata values into two groups, ones that have Uuid and capture Uuids
            // and ones that don't
            List<CaptureMetadataValue> cloudValues = new List<CaptureMetadataValue>();
            List<CaptureMetadataValue> dbValues = new List<CaptureMetadataValue>();
            if (Uuid.HasValue && MainWindowSupport.Model.ConnectModel.IsCloudProjectConnected)
            {
                cloudValues = captureMetadataValues
                    .Where(c => c.Capture.Uuid.HasValue && c.Uuid.HasValue)
                    .ToList();
                dbValues = captureMetadataValues
                    .Where(c => !c.Capture.Uuid.HasValue || !c.Uuid.HasValue)
                    .ToList();
            }
            else
            {
                dbValues = captureMetadataValues;
            }
            if (cloudValues.Count > 0)
            {
                // Only Uuids are sent, so any value without one is routed to the local path.
                var uuidList = cloudValues.Select(s => s.Uuid.Value).ToList();

                var results =
                    MainWindowSupport.Model.ConnectModel.SelectedProject.RemoveCaptureMetadataValues(uuidList);
                if (results.Success)
                {
                    // Update version on each capture
                    var capturesUsed = cloudValues.Select(c => c.Capture).Where(c => c.Uuid.HasValue).GroupBy(c => c.Uuid)
                        .Select(g => g.First()).ToList();
                    foreach (var item in capturesUsed)
                    {
                        item.Version += 1;
                    }
                    // Map all daos to their corresponding local entities and soft delete them all
                    var captureMetadataValueEntities = DatabaseSupport.GetCaptureMetadataValueEntities(cloudValues);
                    var entityResults =
                        DatabaseSupport.BulkRemoveCaptureMetadataValueEntities(captureMetadataValueEntities);

                    if (dbValues.Count == 0)
                    {
                        return entityResults;
                    }
                }
                else
                {
                    return results;
                }

            }
            if (dbValues.Count > 0)
            {
                // First delete the values that have not been uploaded
                var createValues = dbValues
                    .Where(c => !c.Uuid.HasValue)
                    .ToList();
                var createEntities = DatabaseSupport.GetCaptureMetadataValueEntities(createValues);
                var createResults = DatabaseSupport.BulkRemoveCaptureMetadataValueEntities(createEntities);
                if (createResults.Success)
                {
                    // Mark updates as pending deletion 
                    var updateValues = dbValues
                        .Where(c => c.Uuid.HasValue)
                        .ToList();
                    var updateEntities = DatabaseSupport.GetCaptureMetadataValueEntities(updateValues);
                    foreach (var entity in updateEntities)
                    {
                        entity.LocalStatus = LocalStatus.ToBeDeleted;
                    }
                    return DatabaseSupport.BulkUpdateCaptureMetadataValueEntities(updateEntities);
                }
                // If the removal fails, no rows are marked for later deletion.
                return createResults;
            }

            var noChangeResults = new DataAccessResults();
            noChangeResults.ErrorResponse("No metadata deleted");
            return noChangeResults;
        }


        #endregion
        #endregion

        #region Capture Label Value Methods

        #region Upload

        /// <summary>
        /// Upload the given list of capture label values to the server and save them to the local database
        /// then update the local database entity values with the values from the server
        /// </summary>
        /// <param name="captureLabelValues"></param>
        /// <param name="session"></param>
        /// <returns></returns>
        public DataAccessResults UploadCaptureLabelValuesBatch(List<CaptureLabelValue> captureLabelValues, Session session)
        {
            var results = new DataAccessResults();
            var batchStart = 0;
            // Label values are ordered by capture, then by start sample, so consecutive segments
            // of a capture share batches where possible.
            var batchSize = 20000;

            List<CaptureLabelValue> serverUploadList = captureLabelValues
                .Where(c => c.Capture.Uuid.HasValue)
                .ToList();

            if (serverUploadList.Count == 0)
            {
                results.SuccessResponse("No segments to upload");
            }
            List<CaptureLabelValue> sortedList = serverUploadList
                .OrderBy(c => c.Capture.LocalId).ThenBy(c => c.CaptureSampleSequenceStart)
                .ToList();
            while (batchStart < serverUploadList.Count)
            {
                var batch = sortedList.Skip(batchStart).Take(batchSize).ToList();
                results = UploadCaptureLabelValues(batch, session);
                if (!results.Success)
                    // If a batch fails, stop uploading and return a failed response 
                    break;

                batchStart += batchSize;
            }
            // return last response
            return results;
        }

        /// <summary>
        /// Upload the given list of capture label values to the server along with their created at and
        /// last modified dates
        /// </summary>
        /// <param name="captureLabelValues"></param>
        /// <param name="session"></param>
        /// <returns></returns>
        public DataAccessResults UploadCaptureLabelValues(List<CaptureLabelValue> captureLabelValues, Session session)
        {
            var labelDaos = new List<CaptureLabelValueDao>();

            foreach (var item in captureLabelValues)
            {
                var dao = new CaptureLabelValueDao();
                dao.Initialize(MainWindowSupport.Model.ConnectModel.Connection, MainWindowSupport.Model.ConnectModel.SelectedProject);
                dao.Map(item);
                labelDaos.Add(dao);
            }

            var results =
                MainWindowSupport.Model.ConnectModel.SelectedProject.AddCaptureLabelValues(labelDaos, session.ServerId.Value);
            if (results.Success)
            {
                // Update version on each capture
                var capturesUsed = captureLabelValues.Select(c => c.Capture).GroupBy(c => c.Uuid)
                    .Select(g => g.First()).ToList();
                foreach (var item in capturesUsed)
                {
                    item.Version += 1;
                }
                // The response comes back in the same order as it is sent
                // Map the Uuid of response back to the business objects
                var responseDaos = JsonConvert.DeserializeObject<List<CaptureLabelValueDao>>(results.ResponseContent);
                RemapCloudByConstraint(responseDaos, captureLabelValues);

                // Create the mapping of entities based on business
                var captureLabelValueEntities = DatabaseSupport.GetCaptureLabelValueEntities(captureLabelValues);

                // Fill out the Uuid list from the DAO
                RemapLocalByCloudBusinessId(responseDaos, captureLabelValueEntities, captureLabelValues);

                var entityResults =
                    DatabaseSupport.BulkUpdateCaptureLabelValueEntities(captureLabelValueEntities);

                return entityResults;
            }
            else
            {
                return results;
            }
        }

        #endregion

        #region Add

        /// <summary>
        /// Add the given list of capture label values to the local database and the server if it is valid for upload
        /// </summary>
        /// <param name="captureLabelValues"></param>
        /// <param name="session"></param>
        /// <param name="uploadToCloud"></param>
        /// <returns></returns>
        public DataAccessResults AddCaptureLabelValuesBatch(List<CaptureLabelValue> captureLabelValues, Session session, bool uploadToCloud)
        {
            var results = new DataAccessResults();
            var batchStart = 0;
            var batchSize = 20000;
            // session.ServerId > 0 is false when ServerId is null, so sessions without a server id
            // always take the local path.
            if (uploadToCloud && session.ServerId > 0 && MainWindowSupport.Model.ConnectModel.IsCloudProjectConnected)
            {
                if (captureLabelValues.Count == 0)
                {
                    results.SuccessResponse("No segments to update");
                }
                List<CaptureLabelValue> sortedList = captureLabelValues
                    .OrderBy(c => c.Capture.LocalId).ThenBy(c => c.CaptureSampleSequenceStart)
                    .ToList();
                while (batchStart < captureLabelValues.Count)
                {
                    var batch = sortedList.Skip(batchStart).Take(batchSize).ToList();
                    results = AddCaptureLabelValues(batch, session, uploadToCloud);
                    if (!results.Success)
                        // If any of the batches fails, stop uploading and return a failed response 
                        break;
                    foreach (var captureLabelValue in batch)
                    {
                        // No longer needed after upload
                        captureLabelValue.SaveStatus = null;
                    }
                    batchStart += batchSize;
                }
            }
            else
            {
                results = AddCaptureLabelValues(captureLabelValues, session, uploadToCloud);
                if (results.Success)
                {
                    foreach (var captureLabelValue in captureLabelValues)
                    {
                        // No longer needed after upload
                        captureLabelValue.SaveStatus = null;
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// This function takes the capture label values and either saves them in the database along with the
        /// time of upload, or saves them in the cloud/db and updates the time of upload for the cloud objects
        /// </summary>
        /// <param name="captureLabelValues"></param>
        /// <param name="session"></param>
        /// <returns></returns>
        private DataAccessResults AddCaptureLabelValues(List<CaptureLabelValue> captureLabelValues, Session session, bool uploadToCloud)
        {
            // First partition the list of capture label values into two groups, ones that have Uuid and capture Uuids
            // and ones that don't
            List<CaptureLabelValue> cloudValues = new List<CaptureLabelValue>();
            List<CaptureLabelValue> dbValues = new List<CaptureLabelValue>();
            // Segments are uploaded only if the session has a positive server id and the capture
            // has a Uuid. The rest are stored locally as pending.
            if (uploadToCloud && session.ServerId > 0 && MainWindowSupport.Model.ConnectModel.IsCloudProjectConnected)
            {
                cloudValues = captureLabelValues
                    .Where(c => c.Capture.Uuid.HasValue)
                    .ToList();
                dbValues = captureLabelValues
                    .Where(c => !c.Capture.Uuid.HasValue)
                    .ToList();
            }
            else
            {
                dbValues = captureLabelValues;
            }
            if (cloudValues.Count > 0)
            {
                var labelDaos = new List<CaptureLabelValueDao>();

                foreach (var item in cloudValues)
                {
                    var dao = new CaptureLabelValueDao();
                    dao.Initialize(MainWindowSupport.Model.ConnectModel.Connection, MainWindowSupport.Model.ConnectModel.SelectedProject);
                    dao.Map(item);
                    labelDaos.Add(dao);
                }

                var results =
                    MainWindowSupport.Model.ConnectModel.SelectedProject.AddCaptureLabelValues(labelDaos, session.ServerId.Value);
                if (results.Success)
                {
                    // Update version on each capture
                    var capturesUsed = cloudValues.Select(c => c.Capture).GroupBy(c => c.Uuid)
                        .Select(g => g.First()).ToList();
                    foreach (var item in capturesUsed)
                    {
                        item.Version += 1;
                    }
                    var responseDaos = JsonConvert.DeserializeObject<List<CaptureLabelValueDao>>(results.ResponseContent);
                    // The response comes back in the same order as it is sent
                    // Map the Uuid of response back to the business objects
                    RemapCloudByConstraint(responseDaos, cloudValues);

                    var captureLabelValueEntities = new List<CaptureLabelValueEntity>();
                    foreach (var item in cloudValues)
                    {
                        // The session's local id is part of the entity key and is used later by
                        // RemapLocalByConstraint.
                        var entity = new CaptureLabelValueEntity(LocalId, item.Capture.LocalId, item.Label.LocalId, 
                            item.LabelValue.LocalId, item.Session.LocalId);
                        entity.Map(item);
                        captureLabelValueEntities.Add(entity);
                    }

                    // Fill out the Uuid list from the DAO
                    // For update and delete, I can look up the uuid in entity table, for add I can't
                    // Do step two, create entities and add to database
                    RemapLocalByCloudUuid(responseDaos, captureLabelValueEntities);
                    var entityResults =
                        DatabaseSupport.BulkAddCaptureLabelValueEntities(captureLabelValueEntities);

                    // Step Three, map with business objects using constraints
                    if (entityResults.Success)
                    {
                        RemapLocalByConstraint(captureLabelValueEntities, cloudValues);
                    }

                    // A mixed batch returns the local result below, which hides any failure in the
                    // local write above.
                    if (dbValues.Count == 0)
                    {
                        return entityResults;
                    }
                }
                else
                {
                    // A server failure leaves every value in the batch unsaved, including the
                    // local-only ones.
                    return results;
                }
            }
            if (dbValues.Count > 0)
            {
                var captureLabelValueEntities = new List<CaptureLabelValueEntity>();
                foreach (var item in dbValues)
                {
                    var entity = new CaptureLabelValueEntity(LocalId, item.Capture.LocalId, item.Label.LocalId,
                        item.LabelValue.LocalId, item.Session.LocalId);
                    entity.Map(item);
                    captureLabelValueEntities.Add(entity);
                    
                    // Both the entity and the object are marked ToBeAdded so that a later sync
                    // uploads them.
                    entity.LocalStatus = LocalStatus.ToBeAdded;
                    item.LocalStatus = LocalStatus.ToBeAdded;
                }
                var entityResults =
                    DatabaseSupport.BulkAddCaptureLabelValueEntities(captureLabelValueEntities);
                if (entityResults.Success)
                {
                    RemapLocalByConstraint(captureLabelValueEntities, dbValues);
                }
                return entityResults;
            }

            var noChangeResults = new DataAccessResults();
            noChangeResults.ErrorResponse("No segments updated");
            return noChangeResults;
        }
        #endregion

        #region Update
        /// <summary>
        /// Update the given list of capture label values in the local database and the server if valid
        /// </summary>
        /// <param name="captureLabelValues"></param>
        /// <param name="session"></param>
        /// <param name="uploadToCloud"></param>
        /// <returns></returns>
        public DataAccessResults UpdateCaptureLabelValuesBatch(List<CaptureLabelValue> captureLabelValues, Session session, bool uploadToCloud = true)
        {
            var results = new DataAccessResults();
            var batchStart = 0;
            // Segment updates use batches of 2000, against 20000 for adds.
            var batchSize = 2000;
            if (uploadToCloud && session.ServerId > 0 && MainWindowSupport.Model.ConnectModel.IsCloudProjectConnected)
            {
                if (captureLabelValues.Count == 0)
                {
                    results.SuccessResponse("No segments to update");
                }
                List<CaptureLabelValue> sortedList = captureLabelValues
                    .OrderBy(c => c.Capture.LocalId).ThenBy(c => c.CaptureSampleSequenceStart)
                    .ToList();
                while (batchStart < captureLabelValues.Count)
                {
                    var batch = sortedList.Skip(batchStart).Take(batchSize).ToList();
                    results = UpdateCaptureLabelValues(batch, session, uploadToCloud);
                    if (!results.Success)
                        // If any of the batches fails, stop uploading and return a failed response 
                        break;
                    foreach (var captureLabelValue in batch)
                    {
                        // No longer needed after upload
                        captureLabelValue.SaveStatus = null;
                    }

                    batchStart += batchSize;
                }
            }
            else
            {
                results = UpdateCaptureLabelValues(captureLabelValues, session, uploadToCloud);
                if (results.Success)
                {
                    foreach (var captureLabelValue in captureLabelValues)
                    {
                        // No longer needed after upload
                        captureLabelValue.SaveStatus = null;
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// This function takes the label values and either saves them in the database along with the
        /// time of upload, or saves them everything in the cloud/db and updates the time of upload for the cloud objects
        /// </summary>
        /// <param name="captureLabelValues"></param>
        /// <param name="session"></param>
        /// <returns></returns>
        private DataAccessResults UpdateCaptureLabelValues(List<CaptureLabelValue> captureLabelValues, Session session, bool uploadToCloud = true)
        {
            // First partition the list of label values into two groups, ones that have Uuid and capture Uuids
            // and ones that don't
            List<CaptureLabelValue> cloudValues = new List<CaptureLabelValue>();
            List<CaptureLabelValue> dbValues = new List<CaptureLabelValue>();
            if (uploadToCloud && session.ServerId > 0 && MainWindowSupport.Model.ConnectModel.IsCloudProjectConnected)
            {
                // A segment update needs both the capture's Uuid and its own.
                cloudValues = captureLabelValues
                    .Where(c => c.Capture.Uuid.HasValue && c.Uuid.HasValue)
                    .ToList();
                dbValues = captureLabelValues
                    .Where(c => !c.Capture.Uuid.HasValue || !c.Uuid.HasValue)
                    .ToList();
            }
            else
            {
                dbValues = captureLabelValues;
            }
            if (cloudValues.Count > 0)
            {
                var daos = new List<CaptureLabelValueDao>();

                foreach (var item in cloudValues)
                {
                    // The Uuid is set before Map so the server can identify the segment.
                    var dao = new CaptureLabelValueDao()
                    {
                        Uuid = item.Uuid
                    };
                    dao.Map(item);
                    daos.Add(dao);
                }

                var results =
                    MainWindowSupport.Model.ConnectModel.SelectedProject.UpdateCaptureLabelValues(daos, session.ServerId.Value);
                if (results.Success)
                {
                    // Update version on each capture
                    var capturesUsed = cloudValues.Select(c => c.Capture).GroupBy(c => c.Uuid)
                        .Select(g => g.First()).ToList();
                    foreach (var item in capturesUsed)
                    {
                        item.Version += 1;
                    }
                    var responseDaos = JsonConvert.DeserializeObject<List<CaptureLabelValueDao>>(results.ResponseContent);
                    var captureLabelValueEntities = DatabaseSupport.GetCaptureLabelValueEntities(cloudValues);
                    // Only LastModified is copied back to the business object. Other fields come
                    // from the local values.
                    RemapCloudByUuid(responseDaos, captureLabelValueEntities, cloudValues);
                    var entityResults =
                        DatabaseSupport.BulkUpdateCaptureLabelValueEntities(captureLabelValueEntities);
                    if (dbValues.Count == 0)
                    {
                        return entityResults;
                    }
                }
                else
                {
                    return results;
                }

            }
            if (dbValues.Count > 0)
            {
                var captureLabelValueEntities = DatabaseSupport.GetCaptureLabelValueEntities(dbValues);
                RemapLocalById(captureLabelValueEntities, dbValues);
                var entityResults =
                    DatabaseSupport.BulkUpdateCaptureLabelValueEntities(captureLabelValueEntities);
                return entityResults;
            }

            var noChangeResults = new DataAccessResults();
            noChangeResults.ErrorResponse("No segments updated");
            return noChangeResults;
        }
        #endregion

        #region Remove
        /// <summary>
        /// Remove the given list of capture label values from the local database and the server if valid
        /// </summary>
        /// <param name="captureLabelValues"></param>
        /// <param name="segmentDeleteSampleNumber"></param>
        /// <returns></returns>
        public DataAccessResults RemoveCaptureLabelValuesBatch(List<CaptureLabelValue> captureLabelValues, int segmentDeleteSampleNumber = 0)
        {
            var results = new DataAccessResults();
            var batchStart = 0;
            var batchSize = 5000;
            if (Uuid.HasValue && MainWindowSupport.Model.ConnectModel.IsCloudProjectConnected)
            {
                if (captureLabelValues.Count == 0)
                {
                    results.SuccessResponse("No segments to delete");
                }
                List<CaptureLabelValue> sortedList = captureLabelValues
                    .OrderBy(c => c.Capture.LocalId).ThenBy(c => c.CaptureSampleSequenceStart)
                    .ToList();
                while (batchStart < captureLabelValues.Count)
                {
                    var batch = sortedList.Skip(batchStart).Take(batchSize).ToList();
                    // Every batch receives the same starting segmentDeleteSampleNumber, so
                    // pending-deletion rows in different batches can be given the same negative
                    // sample numbers.
                    results = RemoveCaptureLabelValues(batch, segmentDeleteSampleNumber);
                    if (!results.Success)
                        // If any of the batches fails, stop uploading and return a failed response 
                        break;

                    batchStart += batchSize;
                }
            }
            else
            {
                results = RemoveCaptureLabelValues(captureLabelValues, segmentDeleteSampleNumber);
            }
            return results;
        }
        
        /// <summary>
        /// Remove the given list of capture label values in the local database and the server if valid
        /// </summary>
        /// <param name="captureLabelValues"></param>
        /// <param name="segmentDeleteSampleNumber"></param>
        /// <returns></returns>
        private DataAccessResults RemoveCaptureLabelValues(List<CaptureLabelValue> captureLabelValues, int segmentDeleteSampleNumber = 0)
        {
            // First partition the list of capture label values into two groups, ones that have Uuid and capture Uuids
            // and ones that don't
            List<CaptureLabelValue> cloudValues = new List<CaptureLabelValue>();
            List<CaptureLabelValue> dbValues = new List<CaptureLabelValue>();
            // Deleting from the server requires a project Uuid, a capture Uuid and the segment's
            // own Uuid.
            if (Uuid.HasValue && MainWindowSupport.Model.ConnectModel.IsCloudProjectConnected)
            {
                cloudValues = captureLabelValues
                    .Where(c => c.Capture.Uuid.HasValue && c.Uuid.HasValue)
                    .ToList();
                dbValues = captureLabelValues
                    .Where(c => !c.Capture.Uuid.HasValue || !c.Uuid.HasValue)
                    .ToList();
            }
            else
            {
                dbValues = captureLabelValues;
            }
            if (cloudValues.Count > 0)
            {
                var uuidList = cloudValues.Select(s => s.Uuid.Value).ToList();

                var results =
                    MainWindowSupport.Model.ConnectModel.SelectedProject.RemoveCaptureLabelValues(uuidList);
                if (results.Success)
                {
                    // Update version on each capture
                    var capturesUsed = cloudValues.Select(c => c.Capture).Where(c => c.Uuid.HasValue).GroupBy(c => c.Uuid)
                        .Select(g => g.First()).ToList();
                    foreach (var item in capturesUsed)
                    {
                        item.Version += 1;
                    }
                    // Map all daos to their corresponding local entities and soft delete them all
                    var captureLabelValueEntities = DatabaseSupport.GetCaptureLabelValueEntities(cloudValues);
                    var entityResults =
                        DatabaseSupport.BulkRemoveCaptureLabelValueEntities(captureLabelValueEntities);

                    if (dbValues.Count == 0)
                    {
                        return entityResults;
                    }
                }
                else
                {
                    return results;
                }

            }
            if (dbValues.Count > 0)
            {
                // First delete the segments that have not been uploaded
                var createValues = dbValues
                    .Where(c => !c.Uuid.HasValue)
                    .ToList();
                var createEntities = DatabaseSupport.GetCaptureLabelValueEntities(createValues);
                var createResults = DatabaseSupport.BulkRemoveCaptureLabelValueEntities(createEntities);
                if (createResults.Success)
                {
                    // Mark updates as pending deletion 
                    var updateValues = dbValues
                        .Where(c => c.Uuid.HasValue)
                        .ToList();
                    var updateEntities = DatabaseSupport.GetCaptureLabelValueEntities(updateValues);
                    foreach (var entity in updateEntities)
                    {
                        entity.LocalStatus = LocalStatus.ToBeDeleted;
                        // The set the start and end sample to a negative delete number so they don't get
                        // confused with real sample temporarily
                        entity.CaptureSampleSequenceStart = -segmentDeleteSampleNumber;
                        entity.CaptureSampleSequenceEnd = -segmentDeleteSampleNumber;
                        segmentDeleteSampleNumber++;
                    }
                    return DatabaseSupport.BulkUpdateCaptureLabelValueEntities(updateEntities);
                }
                return createResults;
            }

            var noChangeResults = new DataAccessResults();
            noChangeResults.ErrorResponse("No segments deleted");
            return noChangeResults;
        }
        #endregion
        #endregion

        #region Generic Helpers

        /// <summary>
        /// Map the primary key Uuid from the server dao to the surrogate local business objects based on constraint
        /// Follows the constraint (project, capture, label, label values, start, end) for capture label values
        /// </summary>
        /// <param name="daos"></param>
        /// <param name="businessObjects"></param>
        private void RemapCloudByConstraint(List<CaptureLabelValueDao> daos, List<CaptureLabelValue> businessObjects)
        {
            // Server rows are matched to local segments by the full key (session, capture, label,
            // label value, start, end), not by position. Two segments sharing that key would each
            // take both matches, and the last one applied wins.
            var map = businessObjects.Join(daos, 
                b => new {Session = b.Session.ServerId, Capture = b.Capture.Uuid, Label = b.Label.Uuid, LabelValue = b.LabelValue.Uuid, Start = b.CaptureSampleSequenceStart, End = b.CaptureSampleSequenceEnd }, 
                d => new {Session = d.Session, Capture = d.Capture, Label = d.Label, LabelValue = d.LabelValue, Start = d.CaptureSampleSequenceStart, End = d.CaptureSampleSequenceEnd }, 
                (b, d) => new {BusinessObject = b, Dao = d});

            foreach (var item in map)
            {
                item.BusinessObject.Uuid = item.Dao.Uuid;
                item.BusinessObject.CreatedAt = item.Dao.CreatedAt;
                item.BusinessObject.LastModified = item.Dao.LastModified;
            }
        }

        /// <summary>
        /// Map the primary key Uuid from the server dao to the surrogate local business objects based on constraint
        /// Follows the constraint (capture, label, label value) for capture metadata values
        /// </summary>
        /// <param name="daos"></param>
        /// <param name="businessObjects"></param>
        private void RemapCloudByConstraint(List<CaptureMetadataValueDao> daos, List<CaptureMetadataValue> businessObjects)
        {
            // Metadata is matched only on (capture, label, label value). The join pairs every
            // business object with every response having the same triple, and the last Uuid
            // applied wins.
            var map = businessObjects.Join(daos, 
                b => new {Capture = b.Capture.Uuid, Label = b.Label.Uuid, LabelValue = b.LabelValue.Uuid }, 
                d => new {Capture = d.Capture, Label = d.Label, LabelValue = d.LabelValue }, 
                (b, d) => new {BusinessObject = b, Dao = d});

            foreach (var item in map)
            {
                item.BusinessObject.Uuid = item.Dao.Uuid;
            }
        }

        /// <summary>
        /// Map the primary key Id field from a list of entities to a list of business objects based on constraints.
        /// Required after entities are saved in the database, so the business object will have the local Id set as well
        /// </summary>
        /// <param name="entities"></param>
        /// <param name="businessObjects"></param>
        public void RemapLocalByConstraint(List<CaptureLabelValueEntity> entities, List<CaptureLabelValue> businessObjects)
        {
            // Freshly inserted entities carry no link back to their business objects, so the local
            // Id is recovered through the same six-part key the database row holds. Sessions are
            // compared here by LocalId, while the cloud remap uses ServerId.
            var map = businessObjects.Join(entities, 
                b => new {Session = b.Session.LocalId, Capture = b.Capture.LocalId, Label = b.Label.LocalId, LabelValue = b.LabelValue.LocalId, Start = b.CaptureSampleSequenceStart, End = b.CaptureSampleSequenceEnd}, 
                e => new {Session = e.Session, Capture = e.Capture, Label = e.Label, LabelValue = e.LabelValue, Start = e.CaptureSampleSequenceStart, End = e.CaptureSampleSequenceEnd}, 
                (b, e) => new {BusinessObject = b, Entity = e});

            foreach (var item in map)
            {
                item.BusinessObject.LocalId = item.Entity.Id;
            }
        }

        /// <summary>
        /// Map the primary key Id field from a list of entities to a list of business objects based on constraints.
        /// Required after entities are saved in the database, so the business object will have the local Id set as well
        /// </summary>
        /// <param name="entities"></param>
        /// <param name="businessObjects"></param>
        public void RemapLocalByConstraint(List<CaptureMetadataValueEntity> entities, List<CaptureMetadataValue> businessObjects)
        {
            // The new local Id is joined back through (capture, label, label value) local ids,
            // which must be unique within the list for each object to receive its own Id.
            var map = businessObjects.Join(entities, 
                b => new {Capture = b.Capture.LocalId, Label = b.Label.LocalId, LabelValue = b.LabelValue.LocalId}, 
                e => new {Capture = e.Capture, Label = e.Label, LabelValue = e.LabelValue}, 
                (b, e) => new {BusinessObject = b, Entity = e});

            foreach (var item in map)
            {
                item.BusinessObject.LocalId = item.Entity.Id;
            }
        }

        /// <summary>
        /// Map the cloud values from a list of daos to a list of entities via the Uuid value. Required after
        /// new entities are saved in the local database as well as when entities are updated on the server
        /// </summary>
        /// <param name="daos"></param>
        /// <param name="entities"></param>
        public void RemapLocalByCloudUuid(List<CaptureLabelValueDao> daos, List<CaptureLabelValueEntity> entities)
        {
            // Entities built for an add already hold the Uuid copied from the business object by
            // RemapCloudByConstraint, so they can be paired with response rows by Uuid before they
            // have a local Id. Entities whose Uuid is null never match.
            var map = entities.Join(daos,
                e => e.Uuid,
                d => d.Uuid,
                (e, d) => new {Dao = d, Entity = e});

            foreach (var item in map)
            {
                item.Entity.SetCloudProperties(item.Dao);
            }
        }

        /// <summary>
        /// Map the cloud values from a list of daos to a list of entities via the Uuid value. Required after
        /// new entities are saved in the local database as well as when entities are updated on the server
        /// </summary>
        /// <param name="daos"></param>
        /// <param name="entities"></param>
        public void RemapLocalByCloudUuid(List<CaptureMetadataValueDao> daos, List<CaptureMetadataValueEntity> entities)
        {
            var map = entities.Join(daos,
                e => e.Uuid,
                d => d.Uuid,
                (e, d) => new {Dao = d, Entity = e});

            foreach (var item in map)
            {
                item.Entity.SetCloudProperties(item.Dao);
            }
        }

        /// <summary>
        /// Map the Uuid value of a list of entities to a list of dao via a business object. Required when a 
        /// set of dao are retrieved from the cloud and an update done on the cloud
        /// </summary>
        /// <param name="daos"></param>
        /// <param name="entities"></param>
        /// <param name="businessObjects"></param>
        public void RemapLocalByCloudBusinessId(List<CaptureLabelValueDao> daos, List<CaptureLabelValueEntity> entities, List<CaptureLabelValue> businessObjects)
        {
            // First map the business objects to the dao based on uuid
            // Second map the business objects to the entities based on local id
            // Third map the new uuids to the entities
            var map = businessObjects.Join(daos,
                b => b.Uuid,
                d => d.Uuid,
                (b, d) => new {BusinessObject = b, Dao = d})
                .Join(entities, 
                a => a.BusinessObject.LocalId.Value,
                e => e.Id,
                (a, e) => new {a.Dao, Entity = e});

            foreach (var item in map)
            {
                item.Entity.SetCloudProperties(item.Dao);
            }
        }

        /// <summary>
        /// Map the Uuid value of a list of entities to a list of dao via a business object. Required when a 
        /// set of dao are retrieved from the cloud and an update done on the cloud
        /// </summary>
        /// <param name="daos"></param>
        /// <param name="entities"></param>
        /// <param name="businessObjects"></param>
        public void RemapLocalByCloudBusinessId(List<CaptureMetadataValueDao> daos, List<CaptureMetadataValueEntity> entities, List<CaptureMetadataValue> businessObjects)
        {
            // First map the business objects to the dao based on uuid
            // Second map the business objects to the entities based on local id
            // Third map the new uuids to the entities
            var map = businessObjects.Join(daos,
                b => b.Uuid,
                d => d.Uuid,
                (b, d) => new {BusinessObject = b, Dao = d})
                .Join(entities, 
                a => a.BusinessObject.LocalId.Value,
                e => e.Id,
                (a, e) => new {a.Dao, Entity = e});

            foreach (var item in map)
            {
                item.Entity.SetCloudProperties(item.Dao);
            }
        }

        /// <summary>
        /// Map the server dao values to a list of entities and the business objects via the Uuid property
        /// </summary>
        /// <param name="daos"></param>
        /// <param name="entities"></param>
        /// <param name="businessObjects"></param>
        public void RemapCloudByUuid(List<CaptureLabelValueDao> daos, List<CaptureLabelValueEntity> entities, List<CaptureLabelValue> businessObjects)
        {
            // Both joins are on Uuid. An object missing from the response or from the loaded
            // entities is silently skipped, and its entity keeps its old values.
            var map = businessObjects.Join(daos,
                b => b.Uuid,
                d => d.Uuid,
                (b, d) => new {BusinessObject = b, Dao = d})
                .Join(entities, 
                a => a.BusinessObject.Uuid,
                e => e.Uuid,
                (a, e) => new {a.Dao, a.BusinessObject, Entity = e});

            foreach (var item in map)
            {
                // The business values are copied into the entity first and the server properties
                // second, so server fields take precedence wherever both set the same member.
                item.Entity.Map(item.BusinessObject);
                item.Entity.SetCloudProperties(item.Dao);
                item.BusinessObject.LastModified = item.Dao.LastModified;
            }
        }

        /// <summary>
        /// Map the server dao values to a list of entities and the business objects via the Uuid property
        /// </summary>
        /// <param name="daos"></param>
        /// <param name="entities"></param>
        /// <param name="businessObjects"></param>
        public void RemapCloudByUuid(List<CaptureMetadataValueDao> daos, List<CaptureMetadataValueEntity> entities, List<CaptureMetadataValue> businessObjects)
        {
            // Both joins are on Uuid. An object missing from the response or from the loaded
            // entities is silently skipped, and its entity keeps its old values.
            var map = businessObjects.Join(daos,
                b => b.Uuid,
                d => d.Uuid,
                (b, d) => new {BusinessObject = b, Dao = d})
                .Join(entities, 
                a => a.BusinessObject.Uuid,
                e => e.Uuid,
                (a, e) => new {a.Dao, a.BusinessObject, Entity = e});

            foreach (var item in map)
            {
                item.Entity.Map(item.BusinessObject);
                item.Entity.SetCloudProperties(item.Dao);
            }
        }

        /// <summary>
        /// Update the entities using the local Id of the business object to find them.
        /// </summary>
        /// <param name="entities"></param>
        /// <param name="businessObjects"></param>
        public void RemapLocalById(List<CaptureLabelValueEntity> entities, List<CaptureLabelValue> businessObjects)
        {
            // b.LocalId.Value throws for any object that was never saved locally, so every value
            // sent down the offline update path must already have a local Id.
            var map = businessObjects.Join(entities,
                b => b.LocalId.Value,
                e => e.Id,
                (b, e) => new {BusinessObject = b, Entity = e});

            foreach (var item in map)
            {
                // Only rows that already exist on the server are flagged ToBeUpdated. Rows never
                // uploaded keep their status, such as ToBeAdded, so a later sync still inserts
                // them instead of updating them.
                if (item.Entity.Uuid.HasValue)
                {
                    item.BusinessObject.LocalStatus = LocalStatus.ToBeUpdated;
                    item.Entity.LocalStatus = LocalStatus.ToBeUpdated;
                }
                item.Entity.Map(item.BusinessObject);

            }
        }

        /// <summary>
        /// Update the entities using the local Id of the business object to find them.
        /// </summary>
        /// <param name="entities"></param>
        /// <param name="businessObjects"></param>
        public void RemapLocalById(List<CaptureMetadataValueEntity> entities, List<CaptureMetadataValue> businessObjects)
        {
            // b.LocalId.Value throws for any object that was never saved locally, so every value
            // sent down the offline update path must already have a local Id.
            var map = businessObjects.Join(entities,
                b => b.LocalId.Value,
                e => e.Id,
                (b, e) => new {BusinessObject = b, Entity = e});

            foreach (var item in map)
            {
                // Only rows that already exist on the server are flagged ToBeUpdated. Rows never
                // uploaded keep their status, so a later sync still adds them.
                if (item.Entity.Uuid.HasValue)
                {
                    item.BusinessObject.LocalStatus = LocalStatus.ToBeUpdated;
                    item.Entity.LocalStatus = LocalStatus.ToBeUpdated;
                }
                item.Entity.Map(item.BusinessObject);
            }
        }
        #endregion

        #endregion
    }
}
