/*
 * Keeps the open project's SQLite database and syncs it with the cloud project.
 * CreateProjectDatabase selects a file and migrates it with FluentMigrator. The getters each open
 * and dispose their own context, so their rows come back untracked and later changes need Update,
 * Add or Remove in another context. SaveChanges returns a failed write as DataAccessResults, while
 * the sync methods throw SyncException on a failed cloud call or save. Each sync runs down then
 * up: down matches cloud and local rows by Uuid, deleting, updating newer copies and adding; up
 * sends local rows by LocalStatus.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FluentMigrator.Runner;
using FluentMigrator.Runner.Initialization;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

using DataStudio.BusinessAccess;
using DataStudio.Common.Exceptions;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.Cloud;
using DataStudio.DataAccess.DataTransferObjects.Project;
using DataStudio.DataAccess.Local;
using DataStudio.DataAccess.Local.Migrations;
using DataStudio.Properties;

namespace DataStudio.Support
{
    public static partial class DatabaseSupport
    {
        /// <summary>
        /// Plural names for each kind of data, passed to SyncException so a failure says which part
        /// of the sync stopped.
        /// </summary>
        public const string CAPTURE_CONFIGURATION_NAME = "sensor configurations";
        public const string SESSION_NAME = "sessions";
        public const string KNOWLEDGE_PACK_NAME = "Knowledge Packs";
        public const string CAPTURE_NAME = "files";
        public const string LABEL_NAME = "labels";
        public const string CAPTURE_LABEL_VALUE_NAME = "segments";
        public const string CAPTURE_METADATA_VALUE_NAME = "metadata";

        /// <summary>
        /// The SQLite file of the open project; every DatabaseContext made without a connection
        /// string opens it.
        /// </summary>
        public static string DatabaseFileLocation { get; set; }

        #region Database File

        /// <summary>
        /// Makes the file the current project database, creating it when missing, and brings its
        /// schema up to the latest migration. Migrations already applied are skipped, so an older
        /// project file is only upgraded.
        /// </summary>
        public static void CreateProjectDatabase(string projectFilePath)
        {
            // The location is stored before migrating, so every context opened afterwards uses
            // this file.
            DatabaseFileLocation = projectFilePath;

            // Builds a service provider just for this migration. The SQLite runner reaches the
            // file through the connection string, and the migrations come from ProjectMigrations
            // rather than an assembly scan. The false argument turns off scope validation.
            var serviceProvider = new ServiceCollection()
                .AddFluentMigratorCore()
                .ConfigureRunner(runner => runner
                    .AddSQLite()
                    .WithGlobalConnectionString($"Data Source={projectFilePath}"))
                .AddSingleton<IMigrationSourceItem>(new ProjectMigrations())
                .BuildServiceProvider(false);

            // The scope and provider are disposed as soon as the run ends, releasing the runner.
            using (serviceProvider)
            using (var scope = serviceProvider.CreateScope())
            {
                // MigrateUp applies, in version order, every listed migration not yet recorded in
                // the database's version table. A new file gets all of them; an older one gets
                // only the missing ones.
                scope.ServiceProvider.GetRequiredService<IMigrationRunner>().MigrateUp();
            }
        }

        /// <summary>
        /// The migrations of a project database, named one by one rather than found by scanning
        /// every type of the program.
        /// </summary>
        private class ProjectMigrations : IMigrationSourceItem
        {
            /// <summary>
            /// A new migration runs only once its type is added to this list. The list order does
            /// not decide the run order, which follows each migration's version number.
            /// </summary>
            public IEnumerable<Type> MigrationTypeCandidates => new[]
            {
                typeof(M0001_InitialMigration), typeof(M0002_CreateTable_KnowledgePack),
                typeof(M0003_AddColumn_Project_CaptureSettings), typeof(M0004_AddColumn_LabelValue_Color),
                typeof(M0005_AddColumn_Settings), typeof(M0006_AddColumn_LastAccessed),
                typeof(M0007_Session_AddColumn_IsLocked), typeof(M0008_CreateTransformTable)
            };
        }

        /// <summary>
        /// Writes the context's changes; a failure is returned, not thrown.
        /// </summary>
        public static DataAccessResults SaveChanges(DatabaseContext databaseContext)
        {
            var results = new DataAccessResults();
            try
            {
                databaseContext.SaveChanges();
                results.SuccessResponse("Saved");
            }
            catch (Exception e)
            {
                // The caller gets the inner exception's message when there is one, otherwise the
                // exception's own. The whole exception goes to the server log under "SaveChanges".
                results.ErrorResponse(e.InnerException?.Message ?? e.Message);
                LogManager.ServerLog("SaveChanges", e);
            }

            return results;
        }

        /// <summary>
        /// Makes one change (a bulk add, update or remove) in a context of its own and saves it.
        /// </summary>
        private static DataAccessResults SaveInNewContext(Action<DatabaseContext> change)
        {
            // The context lives only for this change and its save, and is disposed even if the
            // change throws, so nothing stays tracked for later calls.
            using (var databaseContext = new DatabaseContext())
            {
                change(databaseContext);
                return SaveChanges(databaseContext);
            }
        }

        /// <summary>
        /// Cuts every row of the project loose from the cloud so the project can be uploaded as new.
        /// Children are handled before the tables they belong to, so a cascade delete never removes
        /// a row that is still to be written.
        /// </summary>
        public static bool ClearDependencies()
        {
            // One context collects the changes of every step, while each getter reads its rows in
            // a context of its own. Each entity's ClearDependencies is handed the shared context.
            using (var databaseContext = new DatabaseContext())
            {
                // Steps run in this order: segments and file metadata, label values, labels,
                // captures, sessions, sensor configurations, Knowledge Packs, transforms, and the
                // project last.
                var steps = new List<Action>
                {
                    () => GetCaptureLabelValueEntities().ForEach(c => c.ClearDependencies(databaseContext)),
                    () => GetCaptureMetadataValueEntities().ForEach(c => c.ClearDependencies(databaseContext)),
                    () => GetLabelValueEntities().ForEach(c => c.ClearDependencies(databaseContext)),
                    () => GetLabelEntities().ForEach(c => c.ClearDependencies(databaseContext)),
                    () => GetCaptureEntities().ForEach(c => c.ClearDependencies(databaseContext)),
                    () => GetSessionEntities().ForEach(c => c.ClearDependencies(databaseContext)),
                    () => GetCaptureConfigurationEntities().ForEach(c => c.ClearDependencies(databaseContext)),
                    () => GetKnowledgePackEntities().ForEach(c => c.ClearDependencies(databaseContext)),
                    () => GetTransformEntities().ForEach(c => c.ClearDependencies(databaseContext)),
                    () => GetProjectEntities().ForEach(c => c.ClearDependencies(databaseContext)),
                };

                foreach (var step in steps)
                {
                    step();
                    // Each step is saved before the next one runs. A failed save shows a toast and
                    // returns false; steps saved earlier stay written.
                    var results = SaveChanges(databaseContext);
                    if (!results.Success)
                    {
                        results.PrintErrorToast("Could not clear the cloud data of the project");
                        return false;
                    }
                }
            }

            return true;
        }

        #endregion

        #region Entity Getters

        public static List<ProjectEntity> GetProjectEntities()
        {
            // Like every getter below, the query runs in its own context that is disposed on
            // return. The rows are no longer tracked, so changes to them are stored only through
            // Update or Remove in another context.
            using (var databaseContext = new DatabaseContext())
                return databaseContext.Project.ToList();
        }

        public static ProjectEntity GetProjectEntity(Project project)
        {
            // Returns the stored row whose Id equals the object's LocalId, or null when there is
            // none. The other single-row getters work the same way.
            using (var databaseContext = new DatabaseContext())
                return databaseContext.Project.FirstOrDefault(c => c.Id == project.LocalId);
        }

        public static List<CaptureEntity> GetCaptureEntities()
        {
            using (var databaseContext = new DatabaseContext())
                return databaseContext.Capture.ToList();
        }

        public static List<CaptureConfigurationEntity> GetCaptureConfigurationEntities()
        {
            using (var databaseContext = new DatabaseContext())
                return databaseContext.CaptureConfiguration.ToList();
        }

        public static CaptureConfigurationEntity GetCaptureConfigurationEntity(CaptureConfiguration captureConfiguration)
        {
            using (var databaseContext = new DatabaseContext())
                return databaseContext.CaptureConfiguration.FirstOrDefault(c => c.Id == captureConfiguration.LocalId);
        }

        public static List<SessionEntity> GetSessionEntities()
        {
            // Sessions are stored in the Segmenter set.
            using (var databaseContext = new DatabaseContext())
                return databaseContext.Segmenter.ToList();
        }

        public static SessionEntity GetSessionEntity(Session session)
        {
            using (var databaseContext = new DatabaseContext())
                return databaseContext.Segmenter.FirstOrDefault(c => c.Id == session.LocalId);
        }

        public static List<LabelEntity> GetLabelEntities()
        {
            using (var databaseContext = new DatabaseContext())
                return databaseContext.Label.ToList();
        }

        public static LabelEntity GetLabelEntity(Label label)
        {
            using (var databaseContext = new DatabaseContext())
                return databaseContext.Label.FirstOrDefault(c => c.Id == label.LocalId);
        }

        public static List<LabelValueEntity> GetLabelValueEntities()
        {
            using (var databaseContext = new DatabaseContext())
                return databaseContext.LabelValue.ToList();
        }

        public static LabelValueEntity GetLabelValueEntity(LabelValue labelValue)
        {
            using (var databaseContext = new DatabaseContext())
                return databaseContext.LabelValue.FirstOrDefault(c => c.Id == labelValue.LocalId);
        }

        public static List<KnowledgePackEntity> GetKnowledgePackEntities()
        {
            using (var databaseContext = new DatabaseContext())
                return databaseContext.KnowledgePack.ToList();
        }

        public static KnowledgePackEntity GetKnowledgePackEntity(KnowledgePack knowledgePack)
        {
            using (var databaseContext = new DatabaseContext())
                return databaseContext.KnowledgePack.FirstOrDefault(c => c.Id == knowledgePack.LocalId);
        }

        public static List<TransformEntity> GetTransformEntities()
        {
            using (var databaseContext = new DatabaseContext())
                return databaseContext.Transform.ToList();
        }

        public static TransformEntity GetTransformEntity(Transform transform)
        {
            using (var databaseContext = new DatabaseContext())
                return databaseContext.Transform.FirstOrDefault(c => c.Id == transform.LocalId);
        }

        #endregion

        #region Capture Label Values

        public static List<CaptureLabelValueEntity> GetCaptureLabelValueEntities()
        {
            using (var databaseContext = new DatabaseContext())
                return databaseContext.CaptureLabelValue.ToList();
        }

        public static List<CaptureLabelValueEntity> GetCaptureLabelValueEntities(Capture capture)
        {
            using (var databaseContext = new DatabaseContext())
                return databaseContext.CaptureLabelValue.Where(c => c.Capture == capture.LocalId).ToList();
        }

        public static List<CaptureLabelValueEntity> GetCaptureLabelValueEntities(IEnumerable<Capture> captures)
        {
            // Only the ids go into the query, so the database compares plain values against the
            // list. An empty list returns no rows.
            var captureIds = captures.Select(c => c.LocalId).ToList();
            using (var databaseContext = new DatabaseContext())
                return databaseContext.CaptureLabelValue.Where(c => captureIds.Contains(c.Capture)).ToList();
        }

        public static List<CaptureLabelValueEntity> GetCaptureLabelValueEntities(Session session)
        {
            using (var databaseContext = new DatabaseContext())
                return databaseContext.CaptureLabelValue.Where(c => c.Session == session.LocalId).ToList();
        }

        public static List<CaptureLabelValueEntity> GetCaptureLabelValueEntities(Label label)
        {
            using (var databaseContext = new DatabaseContext())
                return databaseContext.CaptureLabelValue.Where(c => c.Label == label.LocalId).ToList();
        }

        public static List<CaptureLabelValueEntity> GetCaptureLabelValueEntities(LabelValue labelValue)
        {
            using (var databaseContext = new DatabaseContext())
                return databaseContext.CaptureLabelValue.Where(c => c.LabelValue == labelValue.LocalId).ToList();
        }

        /// <summary>
        /// The stored rows of the given segments, matched by LocalId; segments never stored are
        /// left out.
        /// </summary>
        public static List<CaptureLabelValueEntity> GetCaptureLabelValueEntities(IEnumerable<CaptureLabelValue> captureLabelValues)
        {
            // Segments without a LocalId have no row and are dropped before the query; when none
            // are left, the result is empty.
            var ids = captureLabelValues.Where(c => c.LocalId.HasValue).Select(c => c.LocalId.Value).ToList();
            using (var databaseContext = new DatabaseContext())
                return databaseContext.CaptureLabelValue.Where(c => ids.Contains(c.Id)).ToList();
        }

        public static CaptureLabelValueEntity GetCaptureLabelValueEntity(CaptureLabelValue captureLabelValue)
        {
            using (var databaseContext = new DatabaseContext())
                return databaseContext.CaptureLabelValue.FirstOrDefault(c => c.Id == captureLabelValue.LocalId);
        }

        public static CaptureLabelValueEntity GetCaptureLabelValueEntity(Guid uuid)
        {
            // Looks a segment up by its cloud Uuid rather than its local Id; returns null when no
            // row carries that Uuid.
            using (var databaseContext = new DatabaseContext())
                return databaseContext.CaptureLabelValue.FirstOrDefault(c => c.Uuid == uuid);
        }

        /// <summary>
        /// The segments of the captures in one session whose value is in the list; segments marked
        /// for deletion are left out.
        /// </summary>
        public static List<CaptureLabelValue> GetCaptureLabelValues(IEnumerable<Capture> captures, Session session, List<LabelValue> labelValues)
        {
            // The captures are listed once because they serve both the query and the join.
            var captureList = captures.ToList();
            var entities = GetCaptureLabelValueEntities(captureList)
                .Where(c => c.Session == session.LocalId && c.LocalStatus != LocalStatus.ToBeDeleted);

            // Inner joins keep a row only when its capture is in the list and its value is in
            // labelValues. With "walk" and "run" given, a row holding "jump" in the same session
            // is dropped. Each segment takes its label from its value.
            return (from entity in entities
                    join capture in captureList on entity.Capture equals capture.LocalId
                    join labelValue in labelValues on entity.LabelValue equals labelValue.LocalId
                    select new CaptureLabelValue(capture, session, labelValue.Label, labelValue, entity)).ToList();
        }

        /// <summary>
        /// Builds segments from rows; a row whose session, capture, label or value is not in the
        /// lists is left out.
        /// </summary>
        public static List<CaptureLabelValue> GetCaptureLabelValues(List<CaptureLabelValueEntity> captureLabelValueEntities, List<Session> sessions, List<Capture> captures, List<Label> labels)
        {
            // Flattens the values of all given labels, so a row's value can be found whichever
            // label owns it.
            var labelValues = labels.SelectMany(l => l.LabelValues).ToList();

            // Every join is inner, so a row needs a matching session, capture, label and value. A
            // row whose session is missing from sessions, for example, yields nothing.
            return (from entity in captureLabelValueEntities
                    join session in sessions on entity.Session equals session.LocalId
                    join capture in captures on entity.Capture equals capture.LocalId
                    join label in labels on entity.Label equals label.LocalId
                    join labelValue in labelValues on entity.LabelValue equals labelValue.LocalId
                    select new CaptureLabelValue(capture, session, label, labelValue, entity)).ToList();
        }

        public static DataAccessResults BulkAddCaptureLabelValueEntities(List<CaptureLabelValueEntity> captureLabelValueEntities)
        {
            // Add, update and remove each use a new context and return the save result instead of
            // throwing. UpdateRange marks every given row as modified, so all of its columns are
            // written.
            return SaveInNewContext(databaseContext => databaseContext.CaptureLabelValue.AddRange(captureLabelValueEntities));
        }

        public static DataAccessResults BulkUpdateCaptureLabelValueEntities(List<CaptureLabelValueEntity> captureLabelValueEntities)
        {
            return SaveInNewContext(databaseContext => databaseContext.UpdateRange(captureLabelValueEntities));
        }

        public static DataAccessResults BulkRemoveCaptureLabelValueEntities(List<CaptureLabelValueEntity> captureLabelValueEntities)
        {
            // RemoveRange deletes rows by key, so the given entities need the Id of a stored row
            // to match it.
            return SaveInNewContext(databaseContext => databaseContext.RemoveRange(captureLabelValueEntities));
        }

        #endregion

        #region Capture Metadata Values

        public static List<CaptureMetadataValueEntity> GetCaptureMetadataValueEntities()
        {
            using (var databaseContext = new DatabaseContext())
                return databaseContext.CaptureMetadataValue.ToList();
        }

        public static List<CaptureMetadataValueEntity> GetCaptureMetadataValueEntities(Capture capture)
        {
            using (var databaseContext = new DatabaseContext())
                return databaseContext.CaptureMetadataValue.Where(c => c.Capture == capture.LocalId).ToList();
        }

        public static List<CaptureMetadataValueEntity> GetCaptureMetadataValueEntities(IEnumerable<Capture> captures)
        {
            var captureIds = captures.Select(c => c.LocalId).ToList();
            using (var databaseContext = new DatabaseContext())
                return databaseContext.CaptureMetadataValue.Where(c => captureIds.Contains(c.Capture)).ToList();
        }

        public static List<CaptureMetadataValueEntity> GetCaptureMetadataValueEntities(IEnumerable<CaptureMetadataValue> captureMetadataValues)
        {
            var ids = captureMetadataValues.Where(c => c.LocalId.HasValue).Select(c => c.LocalId.Value).ToList();
            using (var databaseContext = new DatabaseContext())
                return databaseContext.CaptureMetadataValue.Where(c => ids.Contains(c.Id)).ToList();
        }

        public static CaptureMetadataValueEntity GetCaptureMetadataValueEntity(CaptureMetadataValue captureMetadataValue)
        {
            using (var databaseContext = new DatabaseContext())
                return databaseContext.CaptureMetadataValue.FirstOrDefault(c => c.Id == captureMetadataValue.LocalId);
        }

        /// <summary>
        /// Every file's row holding this metadata value.
        /// </summary>
        public static List<CaptureMetadataValueEntity> GetCaptureMetadataValueEntities(LabelValue labelValue)
        {
            using (var databaseContext = new DatabaseContext())
                return databaseContext.CaptureMetadataValue.Where(c => c.LabelValue == labelValue.LocalId).ToList();
        }

        /// <summary>
        /// Every file's row holding a value of this metadata label.
        /// </summary>
        public static List<CaptureMetadataValueEntity> GetCaptureMetadataValueEntities(Label label)
        {
            using (var databaseContext = new DatabaseContext())
                return databaseContext.CaptureMetadataValue.Where(c => c.Label == label.LocalId).ToList();
        }

        /// <summary>
        /// Builds metadata values from rows; a row whose capture, label or value is not in the lists
        /// is left out.
        /// </summary>
        public static List<CaptureMetadataValue> GetCaptureMetadataValues(List<CaptureMetadataValueEntity> captureMetadataValueEntities, List<Capture> captures, List<Label> labels)
        {
            var labelValues = labels.SelectMany(l => l.LabelValues).ToList();

            return (from entity in captureMetadataValueEntities
                    join capture in captures on entity.Capture equals capture.LocalId
                    join label in labels on entity.Label equals label.LocalId
                    join labelValue in labelValues on entity.LabelValue equals labelValue.LocalId
                    select new CaptureMetadataValue(capture, label, labelValue, entity)).ToList();
        }

        public static DataAccessResults BulkAddCaptureMetadataValueEntities(List<CaptureMetadataValueEntity> captureMetadataValueEntities)
        {
            return SaveInNewContext(databaseContext => databaseContext.CaptureMetadataValue.AddRange(captureMetadataValueEntities));
        }

        public static DataAccessResults BulkUpdateCaptureMetadataValueEntities(List<CaptureMetadataValueEntity> captureMetadataValueEntities)
        {
            return SaveInNewContext(databaseContext => databaseContext.UpdateRange(captureMetadataValueEntities));
        }

        public static DataAccessResults BulkRemoveCaptureMetadataValueEntities(List<CaptureMetadataValueEntity> captureMetadataValueEntities)
        {
            return SaveInNewContext(databaseContext => databaseContext.RemoveRange(captureMetadataValueEntities));
        }

        public static DataAccessResults BulkUpdateCaptureEntities(List<CaptureEntity> captureEntities)
        {
            return SaveInNewContext(databaseContext => databaseContext.UpdateRange(captureEntities));
        }

        #endregion

        #region Session Details

        /// <summary>
        /// Fills each session's segments from the database; stops between sessions once the token
        /// is cancelled.
        /// </summary>
        public static async Task LoadCaptureLabelValues(List<Session> sessions, CancellationToken token)
        {
            // The whole load runs on a worker thread. The task completes when every session is
            // filled or when the token stops it.
            await Task.Run(() =>
            {
                // Reads every segment row of the project once, not once per session, and splits
                // the rows in memory; rows marked for deletion are left out.
                var entities = GetCaptureLabelValueEntities().Where(c => c.LocalStatus != LocalStatus.ToBeDeleted).ToList();
                var captureLabelValues = GetCaptureLabelValues(entities, sessions,
                    ProjectExplorerSupport.Model.CaptureFileInfos.ToList(), MainWindowSupport.Model.ProjectPropertiesModel.Labels);

                foreach (var session in sessions)
                {
                    // Checked once per session, so sessions after a cancel keep the segments they
                    // had before.
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }

                    // Segments are matched to a session by LocalId. A session with none gets an
                    // empty list, replacing what it held before.
                    session.CaptureLabelValues = captureLabelValues.Where(c => c.Session.LocalId == session.LocalId).ToList();
                }
            });
        }

        /// <summary>
        /// Counts segments and files of each session and its label distribution, ordered by
        /// descending count and then by value.
        /// </summary>
        public static void UpdateSessionTotals(List<Session> sessions)
        {
            foreach (var session in sessions)
            {
                // This count is the divisor of every percentage. A session with no segments forms
                // no groups, so no division by zero happens.
                var numberOfSegments = session.CaptureLabelValues.Count;
                session.NumberOfSegments = numberOfSegments;
                // Each file is counted once however many segments it holds: 3 segments in file A
                // and 2 in file B give 5 segments and 2 files.
                session.NumberOfFiles = session.CaptureLabelValues.Select(c => c.Capture.LocalId).Distinct().Count();
                // Example: 3 "walk" and 1 "run" out of 4 segments give walk with 3 and 0.75 first,
                // then run with 1 and 0.25. Equal counts are ordered by value text. The percent is
                // a fraction of 1, not of 100.
                session.LabelDistribution = session.CaptureLabelValues
                    .GroupBy(c => c.LabelValue)
                    .OrderByDescending(g => g.Count()).ThenBy(g => g.Key?.Value)
                    .Select(g => new LabelDistributionDto
                    {
                        LabelValue = g.Key,
                        LabelDistributionCount = g.Count(),
                        LabelDistributionPercent = (double)g.Count() / numberOfSegments
                    }).ToList();
            }
        }

        #endregion

        #region Sync

        /// <summary>
        /// Returns quietly without a connected cloud project. The list is reloaded from the cloud
        /// first, as for sessions; download runs before upload.
        /// </summary>
        public static void SyncCaptureConfigurations()
        {
            if (!MainWindowSupport.Model.ConnectModel.IsCloudProjectConnected)
                return;
            LogManager.Info("Syncing sensor configurations");
            // The cloud list is reloaded before comparing, so the download sees the current cloud
            // rows. A failed reload throws SyncException with the results before any local change.
            var results = MainWindowSupport.Model.ConnectModel.LoadCaptureConfigurationList();
            if (!results.Success)
                throw new SyncException(CAPTURE_CONFIGURATION_NAME, results);
            SyncDownCaptureConfigurations();
            SyncUpCaptureConfigurations();
        }

        /// <summary>
        /// Reloads the project's Knowledge Packs from the cloud, then syncs down and up. Without a
        /// connected cloud project the local list stays as it is.
        /// </summary>
        public static void SyncKnowledgePacks()
        {
            if (!MainWindowSupport.Model.ConnectModel.IsCloudProjectConnected)
                return;
            LogManager.Info("Syncing Knowledge Packs");
            var project = MainWindowSupport.Model.ConnectModel.SelectedProject;
            var results = project.GetKnowledgePacks();
            if (!results.Success)
                throw new SyncException(KNOWLEDGE_PACK_NAME, results);

            // The reply is read as a JSON array. Each item gets the connection and project before
            // use.
            var knowledgePackDaos = JsonConvert.DeserializeObject<List<KnowledgePackDao>>(results.ResponseContent);
            knowledgePackDaos.ForEach(c => c.Initialize(MainWindowSupport.Model.ConnectModel.Connection, project));
            // The shared list is cleared and refilled in place, so code holding a reference to it
            // sees the new Knowledge Packs.
            MainWindowSupport.Model.ConnectModel.KnowledgePacks.Clear();
            MainWindowSupport.Model.ConnectModel.KnowledgePacks.AddRange(knowledgePackDaos);

            SyncDownKnowledgePacks();
            SyncUpKnowledgePacks();
        }

        /// <summary>
        /// Downloads labels and their values: rows gone from the cloud are deleted, rows with a
        /// newer cloud copy updated, and cloud rows not stored yet added. Labels are saved before
        /// their values so new values can point at the new label rows.
        /// </summary>
        private static void SyncDownLabels()
        {
            // Uses the label list as ConnectModel holds it; it is not reloaded here.
            var labelDaos = MainWindowSupport.Model.ConnectModel.LabelList;
            var labelEntities = GetLabelEntities();
            // A Uuid only in local rows marks a label deleted at the cloud, and a Uuid only in the
            // cloud marks a label to add. Uuids in both are candidates for update.
            var cloudUuids = labelDaos.Select(c => c.Uuid).ToList();
            // Labels without a Uuid were never uploaded and take no part in the comparison.
            var localUuids = labelEntities.Where(c => c.Uuid.HasValue).Select(c => c.Uuid).ToList();

            using (var databaseContext = new DatabaseContext())
            {
                //Step 1. Delete labels not at cloud
                foreach (var uuid in localUuids.Except(cloudUuids).ToList())
                {
                    // Dropping the row from labelEntities keeps the update step from touching a
                    // label that is already removed.
                    var labelEntity = labelEntities.First(c => c.Uuid.Equals(uuid));
                    databaseContext.Remove(labelEntity);
                    labelEntities.Remove(labelEntity);
                    LogManager.Info(string.Concat(Resources.LogTagSync, " Deleting label - ", labelEntity.Name));
                }
                // Deletions are saved before anything else, so later steps start from a database
                // without them.
                var r = SaveChanges(databaseContext);
                if (!r.Success)
                    throw new SyncException(LABEL_NAME, r);

                //Step 2. Update local labels with a newer cloud copy
                var toBeUpdatedLabels = new List<LabelEntity>();
                foreach (var labelEntity in labelEntities)
                {
                    var labelDao = labelDaos.FirstOrDefault(c => c.Uuid.Equals(labelEntity.Uuid));
                    if (labelDao == null) continue;
                    // Only a strictly newer cloud copy wins. An equal or older one leaves the
                    // local row for SyncUpLabels to send.
                    if (labelDao.LastModified > labelEntity.LastModified)
                    {
                        // The check gets the shared context, so whatever it changes there is
                        // written by the next save, before the updated and new labels are
                        // attached.
                        CheckLabelConstraint(labelDao, labelDaos, labelEntities, databaseContext);
                        labelEntity.SetCloudProperties(labelDao);
                        toBeUpdatedLabels.Add(labelEntity);
                    }
                }

                //Step 3. Add cloud labels not at device
                var toBeAddedLabels = new List<LabelEntity>();
                // Every cloud Uuid with no stored row becomes a new label, after the same
                // constraint check as updates.
                foreach (var uuid in cloudUuids.Except(localUuids).ToList())
                {
                    var labelDao = labelDaos.First(c => c.Uuid.Equals(uuid));
                    CheckLabelConstraint(labelDao, labelDaos, labelEntities, databaseContext);
                    // A new row belongs to the open project; its other properties come from the
                    // cloud copy.
                    var labelEntity = new LabelEntity(ProjectExplorerSupport.Model.CurrentProject.LocalId);
                    labelEntity.SetCloudProperties(labelDao);
                    toBeAddedLabels.Add(labelEntity);
                }
                // This save writes only the changes the constraint checks made. The updated and
                // new labels are attached afterwards and written by a third save.
                r = SaveChanges(databaseContext);
                if (!r.Success)
                    throw new SyncException(LABEL_NAME, r);

                // Updated rows are attached with Update and new rows with Add, into the same
                // context, and both are written by the save below.
                foreach (var labelEntity in toBeUpdatedLabels)
                    databaseContext.Update(labelEntity);
                foreach (var labelEntity in toBeAddedLabels)
                    databaseContext.Add(labelEntity);
                r = SaveChanges(databaseContext);
                if (!r.Success)
                    throw new SyncException(LABEL_NAME, r);
            }

            // Values are synced only after the labels are stored, so a new label already has the
            // Id its values point at.
            SyncDownLabelValues(labelDaos);
        }

        /// <summary>
        /// Same three steps for the values of every cloud label, matched by Uuid under the stored
        /// label.
        /// </summary>
        private static void SyncDownLabelValues(List<LabelDao> labelDaos)
        {
            // The labels are read again so that those just added are found with their Ids.
            var labelEntities = GetLabelEntities();
            var labelValueEntities = GetLabelValueEntities();

            using (var databaseContext = new DatabaseContext())
            {
                foreach (var labelDao in labelDaos)
                {
                    var labelEntity = labelEntities.FirstOrDefault(c => c.Uuid.Equals(labelDao.Uuid));
                    // A cloud label with no stored row is skipped, and so are its values.
                    if (labelEntity == null) continue;
                    var localValues = labelValueEntities.Where(c => c.Label == labelEntity.Id).ToList();
                    var cloudUuids = labelDao.LabelValues.Select(c => c.Uuid).ToList();
                    // As for labels, values without a Uuid were never uploaded and take no part in
                    // the comparison.
                    var localUuids = localValues.Where(c => c.Uuid.HasValue).Select(c => c.Uuid).ToList();

                    foreach (var uuid in localUuids.Except(cloudUuids).ToList())
                    {
                        var labelValueEntity = localValues.First(c => c.Uuid.Equals(uuid));
                        databaseContext.Remove(labelValueEntity);
                        LogManager.Info(string.Concat(Resources.LogTagSync, " Deleting label value - ", labelValueEntity.Value));
                    }

                    foreach (var labelValueEntity in localValues.Where(c => c.Uuid.HasValue))
                    {
                        var labelValueDao = labelDao.LabelValues.FirstOrDefault(c => c.Uuid.Equals(labelValueEntity.Uuid));
                        // Only a cloud copy strictly newer than the local row is taken.
                        if (labelValueDao != null && labelValueDao.LastModified > labelValueEntity.LastModified)
                        {
                            labelValueEntity.SetCloudProperties(labelValueDao);
                            databaseContext.Update(labelValueEntity);
                        }
                    }

                    foreach (var uuid in cloudUuids.Except(localUuids).ToList())
                    {
                        var labelValueDao = labelDao.LabelValues.First(c => c.Uuid.Equals(uuid));
                        LogManager.Info(string.Concat(Resources.LogTagSync, " Downloading label value - ", labelValueDao.Value));
                        // A downloaded value belongs to the stored label it was found under.
                        var labelValueEntity = new LabelValueEntity(labelEntity.Id);
                        labelValueEntity.SetCloudProperties(labelValueDao);
                        databaseContext.Add(labelValueEntity);
                    }
                }

                // The changes to every label's values go out in one save.
                var r = SaveChanges(databaseContext);
                if (!r.Success)
                    throw new SyncException(LABEL_NAME, r);
            }
        }

        /// <summary>
        /// Uploads labels, then their values, by LocalStatus. A failed cloud call throws before the
        /// local save.
        /// </summary>
        private static void SyncUpLabels()
        {
            var connectModel = MainWindowSupport.Model.ConnectModel;
            var labelEntities = GetLabelEntities();
            using (var databaseContext = new DatabaseContext())
            {
                foreach (var labelEntity in labelEntities)
                {
                    // The cloud copy is found by Uuid; a label never uploaded has none. Rows whose
                    // LocalStatus matches none of the three branches, such as null, are left as
                    // they are.
                    var labelDao = connectModel.LabelList.FirstOrDefault(c => c.Uuid.Equals(labelEntity.Uuid));
                    if (labelEntity.LocalStatus == LocalStatus.ToBeDeleted)
                    {
                        LogManager.Info(string.Concat(Resources.LogTagSync, " Removing label - ", labelDao.Name));
                        // The cloud removal comes first and throws on failure. The local row then
                        // keeps its status, and the removal is tried again at the next sync.
                        var results = labelDao.Remove();
                        if (!results.Success)
                            throw new SyncException(LABEL_NAME, results);
                        connectModel.LabelList.Remove(labelDao);
                        databaseContext.Remove(labelEntity);
                    }
                    else if (labelEntity.LocalStatus == LocalStatus.ToBeAdded)
                    {
                        LogManager.Info(string.Concat(Resources.LogTagSync, " Adding label - ", labelEntity.Name));
                        // A new cloud copy is connected to the selected project and filled from a
                        // Label built from the row.
                        labelDao = new LabelDao();
                        labelDao.Initialize(connectModel.Connection, connectModel.SelectedProject);
                        labelDao.Map(new Label(labelEntity));
                        var results = labelDao.Add();
                        if (!results.Success)
                            throw new SyncException(LABEL_NAME, results);
                        // The shared list gains the new copy, so SyncUpLabelValues, which looks
                        // labels up in that list, can find it.
                        connectModel.LabelList.Add(labelDao);
                        labelEntity.SetCloudProperties(labelDao);
                        databaseContext.Update(labelEntity);
                    }
                    else if (labelEntity.LocalStatus == LocalStatus.ToBeUpdated)
                    {
                        LogManager.Info(string.Concat(Resources.LogTagSync, " Updating label - ", labelEntity.Name));
                        labelDao.Map(new Label(labelEntity));
                        var results = labelDao.Update();
                        if (!results.Success)
                            throw new SyncException(LABEL_NAME, results);
                        labelEntity.SetCloudProperties(labelDao);
                        databaseContext.Update(labelEntity);
                    }
                }

                // The local changes for all labels are saved once, after every cloud call has
                // succeeded.
                var r = SaveChanges(databaseContext);
                if (!r.Success)
                    throw new SyncException(LABEL_NAME, r);
            }

            // Values go up after their labels, so a new value's label already has a cloud copy.
            SyncUpLabelValues();
        }

        private static void SyncUpLabelValues()
        {
            var connectModel = MainWindowSupport.Model.ConnectModel;
            var labelEntities = GetLabelEntities();
            using (var databaseContext = new DatabaseContext())
            {
                // A null LocalStatus means the value is in sync, so it is skipped.
                foreach (var labelValueEntity in GetLabelValueEntities().Where(c => c.LocalStatus != null))
                {
                    // The owning label is rebuilt from its row, and its cloud copy is found by
                    // Uuid. The value's own cloud copy may be missing when the value is new.
                    var label = new Label(labelEntities.First(c => c.Id == labelValueEntity.Label));
                    var labelDao = connectModel.LabelList.First(c => c.Uuid.Equals(label.Uuid));
                    var labelValueDao = labelDao.LabelValues.FirstOrDefault(c => c.Uuid.Equals(labelValueEntity.Uuid));
                    DataAccessResults results;
                    if (labelValueEntity.LocalStatus == LocalStatus.ToBeDeleted)
                    {
                        LogManager.Info(string.Concat(Resources.LogTagSync, " Removing label value - ", labelValueDao.Value));
                        results = labelValueDao.Remove();
                        if (!results.Success)
                            throw new SyncException(LABEL_NAME, results);
                        labelDao.LabelValues.Remove(labelValueDao);
                        databaseContext.Remove(labelValueEntity);
                        continue;
                    }

                    if (labelValueEntity.LocalStatus == LocalStatus.ToBeAdded)
                    {
                        LogManager.Info(string.Concat(Resources.LogTagSync, " Adding label value - ", labelValueEntity.Value));
                        // The new cloud copy is told whether its label is metadata and which label
                        // Uuid it belongs to. It joins the label's value list only when the add
                        // succeeds.
                        labelValueDao = new LabelValueDao(label.IsMetadata, label.Uuid);
                        labelValueDao.Initialize(connectModel.Connection, connectModel.SelectedProject);
                        labelValueDao.Map(new LabelValue(labelValueEntity, label));
                        results = labelValueDao.Add();
                        if (results.Success)
                            labelDao.LabelValues.Add(labelValueDao);
                    }
                    else
                    {
                        // Any status other than deleted or added is sent as an update.
                        LogManager.Info(string.Concat(Resources.LogTagSync, " Updating label value - ", labelValueEntity.Value));
                        labelValueDao.Map(new LabelValue(labelValueEntity, label));
                        results = labelValueDao.Update();
                    }
                    // One failure check covers both add and update. On success, the row takes the
                    // cloud copy's properties.
                    if (!results.Success)
                        throw new SyncException(LABEL_NAME, results);
                    labelValueEntity.SetCloudProperties(labelValueDao);
                    databaseContext.Update(labelValueEntity);
                }

                var r = SaveChanges(databaseContext);
                if (!r.Success)
                    throw new SyncException(LABEL_NAME, r);
            }
        }

        /// <summary>
        /// Downloads the capture list: rows gone from the cloud are deleted (their files stay on
        /// disk), rows with a newer cloud copy are updated and cloud files not stored yet added.
        /// A local file holding the name of an incoming cloud file is renamed first, on disk after
        /// the save.
        /// </summary>
        private static void SyncDownCaptures()
        {
            var captureDaos = MainWindowSupport.Model.ConnectModel.CaptureList;
            var captureEntities = GetCaptureEntities();
            var captureConfigurationEntities = GetCaptureConfigurationEntities();
            var captureDirectory = ProjectExplorerSupport.Model.CaptureFileDirectory;
            // Renames are gathered as pairs of old and new paths in the capture folder and are
            // carried out only after the database is saved.
            var capturesToRename = new List<Tuple<string, string>>();
            var cloudUuids = captureDaos.Select(c => c.Uuid).ToList();
            // Captures without a Uuid were never uploaded and are left out of the comparison.
            var localUuids = captureEntities.Where(c => c.Uuid.HasValue).Select(c => c.Uuid).ToList();

            using (var databaseContext = new DatabaseContext())
            {
                //Step 1. Delete captures not at cloud
                foreach (var uuid in localUuids.Except(cloudUuids).ToList())
                {
                    var captureEntity = captureEntities.First(c => c.Uuid.Equals(uuid));
                    databaseContext.Remove(captureEntity);
                    // Removing the row from the list means the update step and the name-conflict
                    // checks no longer see it.
                    captureEntities.Remove(captureEntity);
                    LogManager.Info(Resources.LogTagSync + " Deleting file '" + captureEntity.Name + "'");
                }
                // Deletions are saved first, as for labels.
                var r = SaveChanges(databaseContext);
                if (!r.Success)
                    throw new SyncException(CAPTURE_NAME, r);

                //Step 2. Update local captures with a newer cloud copy
                var toBeUpdatedCaptures = new List<CaptureEntity>();
                // Captures without a Uuid cannot have a cloud copy, so they are not checked for
                // updates.
                foreach (var captureEntity in captureEntities.Where(c => c.Uuid.HasValue).ToList())
                {
                    var captureDao = captureDaos.FirstOrDefault(c => c.Uuid.Equals(captureEntity.Uuid));
                    if (captureDao == null || !(captureDao.LastModified > captureEntity.LastModified)) continue;
                    // A new cloud name first moves any other local capture with that name out of
                    // the way. It then schedules this file's own rename, say from "a.csv" to
                    // "b.csv", when the old file exists on disk.
                    if (captureDao.Name != captureEntity.Name)
                    {
                        CheckCaptureNameConflict(captureDao, captureEntity, captureEntities, captureDaos, capturesToRename, databaseContext);
                        var localFilePath = Path.Combine(captureDirectory, captureEntity.Name);
                        if (File.Exists(localFilePath))
                            capturesToRename.Add(new Tuple<string, string>(localFilePath, Path.Combine(captureDirectory, captureDao.Name)));
                    }
                    captureEntity.SetCloudProperties(captureDao);
                    toBeUpdatedCaptures.Add(captureEntity);
                }

                //Step 3. Add cloud captures not at device
                var toBeAddedCaptures = new List<CaptureEntity>();
                foreach (var uuid in cloudUuids.Except(localUuids).ToList())
                {
                    var captureDao = captureDaos.First(c => c.Uuid.Equals(uuid));
                    // A null entity excludes no capture, so any local capture holding the incoming
                    // name counts as a conflict.
                    CheckCaptureNameConflict(captureDao, null, captureEntities, captureDaos, capturesToRename, databaseContext);
                    // The sensor configuration is found by cloud Uuid. When none is stored, the
                    // capture is added without one.
                    var configurationId = captureConfigurationEntities.FirstOrDefault(c => c.Uuid.HasValue && c.Uuid.Equals(captureDao.CaptureConfiguration))?.Id;
                    var captureEntity = new CaptureEntity(ProjectExplorerSupport.Model.CurrentProject.LocalId, configurationId);
                    captureEntity.SetCloudProperties(captureDao);
                    toBeAddedCaptures.Add(captureEntity);
                }
                // This save writes what the conflict checks changed, before the updated and new
                // captures are attached.
                r = SaveChanges(databaseContext);
                if (!r.Success)
                    throw new SyncException(CAPTURE_NAME, r);

                // As for labels, the updated and new rows are attached after the conflict save and
                // written by a third save.
                foreach (var captureEntity in toBeUpdatedCaptures)
                    databaseContext.Update(captureEntity);
                foreach (var captureEntity in toBeAddedCaptures)
                    databaseContext.Add(captureEntity);
                r = SaveChanges(databaseContext);
                if (!r.Success)
                    throw new SyncException(CAPTURE_NAME, r);
            }

            // Files are renamed only once the new names are stored.
            foreach (var capture in capturesToRename)
            {
                try
                {
                    // File.Move fails when the source is missing or the target already exists. The
                    // error is logged, and the remaining renames still run.
                    File.Move(capture.Item1, capture.Item2);
                }
                catch (Exception e)
                {
                    LogManager.Error("Could not rename '" + capture.Item1 + "' to '" + capture.Item2 + "': " + e.Message);
                }
            }
        }

        /// <summary>
        /// Renames another local capture that already holds the incoming cloud name.
        /// </summary>
        private static void CheckCaptureNameConflict(CaptureDao captureDao, CaptureEntity captureEntity, List<CaptureEntity> captureEntities, List<CaptureDao> captureDaos, List<Tuple<string, string>> capturesToRename, DatabaseContext databaseContext)
        {
            // Names are compared without case, so "Walk.csv" conflicts with "walk.csv". The
            // capture being updated is not counted against itself.
            var conflictedCaptureEntity = captureEntities.FirstOrDefault(c => c != captureEntity && c.Name.Equals(captureDao.Name, StringComparison.OrdinalIgnoreCase));
            if (conflictedCaptureEntity == null)
                return;

            // The conflicting capture's path is passed only when its file exists on disk, null
            // otherwise. The lists and the context go along with it for the check to use.
            var originalFilePath = Path.Combine(ProjectExplorerSupport.Model.CaptureFileDirectory, conflictedCaptureEntity.Name);
            CheckCaptureConstraints(captureDao, conflictedCaptureEntity, File.Exists(originalFilePath) ? originalFilePath : null, captureEntities, captureDaos, capturesToRename, databaseContext);
        }

        /// <summary>
        /// Deletes at the cloud the captures removed offline. Uploading a local file is a job of
        /// its own (Upload in the Project Explorer), so ToBeAdded captures are left as they are.
        /// </summary>
        private static void SyncUpCaptures()
        {
            var captureDaos = MainWindowSupport.Model.ConnectModel.CaptureList;
            using (var databaseContext = new DatabaseContext())
            {
                foreach (var captureEntity in GetCaptureEntities().Where(c => c.LocalStatus == LocalStatusCapture.ToBeDeleted))
                {
                    var captureDao = captureDaos.FirstOrDefault(c => c.Uuid.Equals(captureEntity.Uuid));
                    // A capture with no cloud copy only loses its local row.
                    if (captureDao != null)
                    {
                        LogManager.Info(Resources.LogTagSync + " Removing file '" + captureDao.Name + "'");
                        var results = captureDao.Remove();
                        if (!results.Success)
                            throw new SyncException(CAPTURE_NAME, results);
                        // The shared list drops the removed copy, so later steps no longer see it.
                        captureDaos.Remove(captureDao);
                    }
                    // The local row is removed whether or not a cloud copy existed; all removals
                    // are saved after the loop.
                    databaseContext.Remove(captureEntity);
                }

                var r = SaveChanges(databaseContext);
                if (!r.Success)
                    throw new SyncException(CAPTURE_NAME, r);
            }
        }

        /// <summary>
        /// Syncs the segments of one uploaded capture with the cloud, down then up, and keeps the
        /// cloud segments of that capture in ConnectModel.CaptureLabelValueList.
        /// </summary>
        public static void SyncCaptureLabelValues(Capture capture)
        {
            var connectModel = MainWindowSupport.Model.ConnectModel;
            // Returns quietly when no cloud project is connected, when the capture was never
            // uploaded, or when it has no cloud copy.
            if (!connectModel.IsCloudProjectConnected || !capture.Uuid.HasValue || capture.Dao == null)
                return;

            var results = capture.Dao.GetCaptureLabelValues();
            if (!results.Success)
                throw new SyncException(CAPTURE_LABEL_VALUE_NAME, results);
            // The reply is read as a JSON array of segments, and each one gets the connection and
            // project.
            var daos = JsonConvert.DeserializeObject<List<CaptureLabelValueDao>>(results.ResponseContent);
            daos.ForEach(c => c.Initialize(connectModel.Connection, connectModel.SelectedProject));
            // Only this capture's entries in the shared list are replaced; segments of other
            // captures stay.
            connectModel.CaptureLabelValueList.RemoveAll(c => c.Capture == capture.Uuid);
            connectModel.CaptureLabelValueList.AddRange(daos);

            var labelEntities = GetLabelEntities();
            var labelValueEntities = GetLabelValueEntities();
            var sessionEntities = GetSessionEntities();
            // Only this capture's stored segments are compared, including those marked for
            // deletion.
            var entities = GetCaptureLabelValueEntities(capture);

            using (var databaseContext = new DatabaseContext())
            {
                var cloudUuids = daos.Select(c => c.Uuid).ToList();
                // Local segments whose Uuid is gone from the cloud are removed. Segments without a
                // Uuid were never uploaded and are kept.
                foreach (var entity in entities.Where(c => c.Uuid.HasValue && !cloudUuids.Contains(c.Uuid)))
                    databaseContext.Remove(entity);

                foreach (var dao in daos)
                {
                    // Cloud references are turned into local ids: label and value by Uuid, session
                    // by ServerId, where a session row keeps its cloud key.
                    var labelId = labelEntities.FirstOrDefault(c => c.Uuid.HasValue && c.Uuid.Equals(dao.Label))?.Id;
                    var labelValueId = labelValueEntities.FirstOrDefault(c => c.Uuid.HasValue && c.Uuid.Equals(dao.LabelValue))?.Id;
                    var sessionId = sessionEntities.FirstOrDefault(c => c.ServerId.HasValue && c.ServerId.Equals(dao.Session))?.Id;
                    // A segment whose label, value or session is not stored is logged and skipped.
                    // Such a segment is taken in only once its label and session are stored.
                    if (labelId == null || labelValueId == null || sessionId == null)
                    {
                        LogManager.Error($"Segment {dao.Uuid} refers to a label or session that is not in the project");
                        continue;
                    }

                    // A segment stored without a Uuid but with the same key is the same segment.
                    var entity = entities.FirstOrDefault(c => c.Uuid.HasValue && c.Uuid.Equals(dao.Uuid)) ??
                                 entities.FirstOrDefault(c => !c.Uuid.HasValue && c.Session == sessionId && c.Label == labelId && c.LabelValue == labelValueId &&
                                                              c.CaptureSampleSequenceStart == dao.CaptureSampleSequenceStart && c.CaptureSampleSequenceEnd == dao.CaptureSampleSequenceEnd);
                    if (entity == null)
                    {
                        // A new row belongs to the open project and this capture.
                        entity = new CaptureLabelValueEntity(ProjectExplorerSupport.Model.CurrentProject.LocalId, capture.LocalId, labelId.Value, labelValueId.Value, sessionId.Value);
                        entity.SetCloudProperties(dao);
                        databaseContext.Add(entity);
                    }
                    else if (!entity.Uuid.HasValue || dao.LastModified > entity.LastModified)
                    {
                        // Reached for a match without a Uuid, whatever its date, and for a Uuid
                        // match whose cloud copy is newer. The row takes the cloud's label, value,
                        // session and properties.
                        entity.Label = labelId.Value;
                        entity.LabelValue = labelValueId.Value;
                        entity.Session = sessionId.Value;
                        entity.SetCloudProperties(dao);
                        databaseContext.Update(entity);
                    }
                }

                var r = SaveChanges(databaseContext);
                if (!r.Success)
                    throw new SyncException(CAPTURE_LABEL_VALUE_NAME, r);
            }

            // The upload runs after the download is saved, so it works on the merged rows.
            SyncUpCaptureLabelValues(capture);
        }

        private static void SyncUpCaptureLabelValues(Capture capture)
        {
            var connectModel = MainWindowSupport.Model.ConnectModel;
            // Only rows with a LocalStatus need sending.
            var entities = GetCaptureLabelValueEntities(capture).Where(c => c.LocalStatus != null).ToList();
            // Built against every project session, this capture and the project labels. A row
            // whose session, label or value cannot be resolved is dropped here and stays pending.
            var captureLabelValues = GetCaptureLabelValues(entities, SessionSupport.Model.ProjectSessions.ToList(),
                new List<Capture> { capture }, MainWindowSupport.Model.ProjectPropertiesModel.Labels);

            using (var databaseContext = new DatabaseContext())
            {
                foreach (var captureLabelValue in captureLabelValues)
                {
                    // Every built segment comes from one of these rows, so the match by LocalId
                    // always succeeds.
                    var entity = entities.First(c => c.Id == captureLabelValue.LocalId);
                    // The cloud copy is found by Uuid in the shared list the download just
                    // reloaded; a row never uploaded has none.
                    var dao = connectModel.CaptureLabelValueList.FirstOrDefault(c => c.Uuid.HasValue && c.Uuid.Equals(entity.Uuid));
                    DataAccessResults results;
                    if (entity.LocalStatus == LocalStatus.ToBeDeleted)
                    {
                        // A deleted segment with no cloud copy only loses its local row.
                        if (dao != null)
                        {
                            results = dao.Remove();
                            if (!results.Success)
                                throw new SyncException(CAPTURE_LABEL_VALUE_NAME, results);
                            connectModel.CaptureLabelValueList.Remove(dao);
                        }
                        databaseContext.Remove(entity);
                        continue;
                    }

                    // A segment of a session not yet in the cloud waits for the session sync.
                    if (!captureLabelValue.Session.ServerId.HasValue)
                        continue;

                    // Without a cloud copy, the segment is added and joins the shared list only on
                    // success. Otherwise the existing copy is mapped again and updated.
                    if (dao == null)
                    {
                        dao = new CaptureLabelValueDao();
                        dao.Initialize(connectModel.Connection, connectModel.SelectedProject);
                        dao.Map(captureLabelValue);
                        results = dao.Add();
                        if (results.Success)
                            connectModel.CaptureLabelValueList.Add(dao);
                    }
                    else
                    {
                        dao.Map(captureLabelValue);
                        results = dao.Update();
                    }
                    // A failed add or update throws before any local change for this capture is
                    // saved.
                    if (!results.Success)
                        throw new SyncException(CAPTURE_LABEL_VALUE_NAME, results);
                    // The row takes the cloud copy's properties and is saved with the rest after
                    // the loop.
                    entity.SetCloudProperties(dao);
                    databaseContext.Update(entity);
                }

                var r = SaveChanges(databaseContext);
                if (!r.Success)
                    throw new SyncException(CAPTURE_LABEL_VALUE_NAME, r);
            }
        }

        /// <summary>
        /// Syncs the metadata of one uploaded capture with the cloud, down then up, after reloading
        /// its cloud values into ConnectModel.CaptureMetadataValueList.
        /// </summary>
        public static void SyncCaptureMetadataValues(Capture capture)
        {
            var connectModel = MainWindowSupport.Model.ConnectModel;
            if (!connectModel.IsCloudProjectConnected || !capture.Uuid.HasValue)
                return;

            // The load reports only true or false, so the SyncException thrown here carries no
            // results.
            if (!connectModel.LoadCaptureMetadataValueList(capture.Uuid))
                throw new SyncException(CAPTURE_METADATA_VALUE_NAME);
            // The shared list is narrowed to this capture's values.
            var daos = connectModel.CaptureMetadataValueList.Where(c => c.Capture.Equals(capture.Uuid)).ToList();

            var labelEntities = GetLabelEntities();
            var labelValueEntities = GetLabelValueEntities();
            var entities = GetCaptureMetadataValueEntities(capture);

            using (var databaseContext = new DatabaseContext())
            {
                // As for segments, only stored values whose Uuid is missing from the cloud are
                // removed.
                var cloudUuids = daos.Select(c => c.Uuid).ToList();
                foreach (var entity in entities.Where(c => c.Uuid.HasValue && !cloudUuids.Contains(c.Uuid)))
                    databaseContext.Remove(entity);

                foreach (var dao in daos)
                {
                    // Metadata has no session, so only label and value are mapped, both by Uuid.
                    var labelId = labelEntities.FirstOrDefault(c => c.Uuid.HasValue && c.Uuid.Equals(dao.Label))?.Id;
                    var labelValueId = labelValueEntities.FirstOrDefault(c => c.Uuid.HasValue && c.Uuid.Equals(dao.LabelValue))?.Id;
                    if (labelId == null || labelValueId == null)
                    {
                        LogManager.Error($"Metadata {dao.Uuid} refers to a label that is not in the project");
                        continue;
                    }

                    // A value without a Uuid matches on label and value alone. A file whose stored
                    // "walk" was never uploaded takes on the cloud "walk" row instead of gaining a
                    // second one.
                    var entity = entities.FirstOrDefault(c => c.Uuid.HasValue && c.Uuid.Equals(dao.Uuid)) ??
                                 entities.FirstOrDefault(c => !c.Uuid.HasValue && c.Label == labelId && c.LabelValue == labelValueId);
                    if (entity == null)
                    {
                        entity = new CaptureMetadataValueEntity(ProjectExplorerSupport.Model.CurrentProject.LocalId, capture.LocalId, labelId.Value, labelValueId.Value);
                        entity.SetCloudProperties(dao);
                        databaseContext.Add(entity);
                    }
                    else if (!entity.Uuid.HasValue || dao.LastModified > entity.LastModified)
                    {
                        // As for segments, a match without a Uuid is always overwritten; a match
                        // with a Uuid is overwritten only by a newer cloud copy.
                        entity.Label = labelId.Value;
                        entity.LabelValue = labelValueId.Value;
                        entity.SetCloudProperties(dao);
                        databaseContext.Update(entity);
                    }
                }

                var r = SaveChanges(databaseContext);
                if (!r.Success)
                    throw new SyncException(CAPTURE_METADATA_VALUE_NAME, r);
            }

            SyncUpCaptureMetadataValues(capture);
        }

        private static void SyncUpCaptureMetadataValues(Capture capture)
        {
            var connectModel = MainWindowSupport.Model.ConnectModel;
            var entities = GetCaptureMetadataValueEntities(capture).Where(c => c.LocalStatus != null).ToList();
            // Values whose label or value is not among the project labels are dropped here and
            // stay pending.
            var captureMetadataValues = GetCaptureMetadataValues(entities, new List<Capture> { capture }, MainWindowSupport.Model.ProjectPropertiesModel.Labels);

            using (var databaseContext = new DatabaseContext())
            {
                foreach (var captureMetadataValue in captureMetadataValues)
                {
                    // Every built value comes from one of these rows, so this lookup always finds
                    // it.
                    var entity = entities.First(c => c.Id == captureMetadataValue.LocalId);
                    var dao = connectModel.CaptureMetadataValueList.FirstOrDefault(c => c.Uuid.HasValue && c.Uuid.Equals(entity.Uuid));
                    DataAccessResults results;
                    // A deleted value's cloud copy is removed first, so a failure throws before
                    // the local row goes.
                    if (entity.LocalStatus == LocalStatus.ToBeDeleted)
                    {
                        if (dao != null)
                        {
                            results = dao.Remove();
                            if (!results.Success)
                                throw new SyncException(CAPTURE_METADATA_VALUE_NAME, results);
                            connectModel.CaptureMetadataValueList.Remove(dao);
                        }
                        databaseContext.Remove(entity);
                        continue;
                    }

                    // New values are added and existing copies updated, as in the segment upload.
                    // A new copy joins the shared list only when the add succeeds.
                    if (dao == null)
                    {
                        dao = new CaptureMetadataValueDao();
                        dao.Initialize(connectModel.Connection, connectModel.SelectedProject);
                        dao.Map(captureMetadataValue);
                        results = dao.Add();
                        if (results.Success)
                            connectModel.CaptureMetadataValueList.Add(dao);
                    }
                    else
                    {
                        dao.Map(captureMetadataValue);
                        results = dao.Update();
                    }
                    if (!results.Success)
                        throw new SyncException(CAPTURE_METADATA_VALUE_NAME, results);
                    entity.SetCloudProperties(dao);
                    databaseContext.Update(entity);
                }

                // The capture's metadata changes are saved once, after all cloud calls have
                // succeeded.
                var r = SaveChanges(databaseContext);
                if (!r.Success)
                    throw new SyncException(CAPTURE_METADATA_VALUE_NAME, r);
            }
        }

        #endregion
    }
}
