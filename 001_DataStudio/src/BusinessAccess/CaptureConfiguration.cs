/*
 * Models a capture configuration (name, sample rate, sensor setup and device plugin) as a bindable
 * object and saves it to the local database and, when a cloud project is connected, to the cloud.
 * Add, Update and Remove call the cloud first through a CaptureConfigurationDao kept in the
 * connect model's CaptureConfigurations cache. They write the local entity only after that call
 * succeeds; on failure they return the cloud result without saving locally. With no cloud match,
 * changes are stored locally under a LocalStatus marking pending work. Upload later pushes such a
 * record to the cloud and links the local row to it.
 */
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.Cloud;
using DataStudio.DataAccess.DataTransferObjects.CaptureConfigurationInfo;
using DataStudio.DataAccess.DataTransferObjects.DevicePlugin;
using DataStudio.DataAccess.Local;
using DataStudio.Support;
using static DataStudio.Support.MainWindowSupport;
using static DataStudio.Support.ProjectExplorerSupport;
using System;
using System.Linq;

namespace DataStudio.BusinessAccess
{
    /// <summary>
    /// Each string and int property setter raises a change notification under its own name;
    /// SensorConfiguration and DevicePlugin raise none.
    /// </summary>
    public class CaptureConfiguration : ObservableContent
    {
        
        private string name = "";
        private int sampleRate;
        private string sensorText = "";
        private string sensorSummary = "";
        private string devicePluginName = "";

        /// <summary>
        /// The main window's connect model, which the cloud branches below use.
        /// </summary>
        private static Models.Connection.ConnectedModel ConnectModel => MainWindowSupport.Model.ConnectModel;

        /// <summary>
        /// Set from a loaded entity or after a successful local insert; null means the
        /// configuration has not been stored locally.
        /// </summary>
        public int? LocalId { get; private set; }

        /// <summary>
        /// Cloud identifier, assigned after a successful cloud add; Update and Remove use it to
        /// find the cached cloud entry.
        /// </summary>
        public Guid? Uuid { get; set; }

        public string Name
        {
            get => name;
            set
            {
                name = value;
                OnPropertyChanged("Name");
            }
        }

        public int SampleRate
        {
            get => sampleRate;
            set
            {
                sampleRate = value;
                OnPropertyChanged("SampleRate");
            }
        }

        public string SensorText
        {
            get => sensorText;
            set
            {
                sensorText = value;
                OnPropertyChanged("SensorText");
            }
        }

        public string SensorSummary
        {
            get => sensorSummary;
            set
            {
                sensorSummary = value;
                OnPropertyChanged("SensorSummary");
            }
        }

        public string DevicePluginName
        {
            get => devicePluginName;
            set
            {
                devicePluginName = value;
                OnPropertyChanged("DevicePluginName");
            }
        }

        public CaptureDeviceInfo SensorConfiguration { get; set; }

        public DevicePluginDto DevicePlugin { get; set; }

        public CaptureConfiguration(CaptureDeviceInfo sensorConfiguration)
        {
            SensorConfiguration = sensorConfiguration;
        }

        /// <summary>
        /// SampleRate, SensorText, SensorSummary and DevicePluginName are not copied here and keep
        /// their defaults.
        /// </summary>
        public CaptureConfiguration(CaptureConfigurationEntity captureConfigurationEntity)
        {
            LocalId = captureConfigurationEntity.Id;
            Uuid = captureConfigurationEntity.Uuid;
            Name = captureConfigurationEntity.Name;
            SensorConfiguration = captureConfigurationEntity.Configuration;
        }

        public DataAccessResults Add()
        {
            // The new entity belongs to the currently open project's local id.
            var entity = new CaptureConfigurationEntity(DataStudio.Support.ProjectExplorerSupport.Model.CurrentProject.LocalId);
            entity.Map(this);
            if (ConnectModel.IsCloudProjectConnected)
            {
                var dao = new CaptureConfigurationDao();
                dao.Initialize(ConnectModel.Connection, ConnectModel.SelectedProject);
                dao.Map(this);
                var results = dao.Add();
                if (results.Success)
                {
                    // Caching the dao lets later Update and Remove calls find it by Uuid.
                    ConnectModel.CaptureConfigurations.Add(dao);
                    Uuid = dao.Uuid;
                    // Cloud properties are copied onto the entity before the insert, so the new
                    // local row is tied to the cloud record.
                    entity.SetCloudProperties(dao);
                    var localResults = entity.Add();
                    if (localResults.Success)
                        LocalId = entity.Id;
                    return localResults;
                }
                return results;
            }
            // Offline path: ToBeAdded records that no cloud record exists for this row yet.
            entity.LocalStatus = LocalStatus.ToBeAdded;
            var offlineResults = entity.Add();
            if (offlineResults.Success)
                LocalId = entity.Id;
            return offlineResults;
        }

        public DataAccessResults Update()
        {
            // The stored entity receives the current values, but it is saved only by one of the
            // Update calls below.
            var entity = DatabaseSupport.GetCaptureConfigurationEntity(this);
            entity.Map(this);
            // When no cached cloud entry has this Uuid, the record is stored locally with a
            // pending status instead.
            var dao = ConnectModel.IsCloudProjectConnected
                ? ConnectModel.CaptureConfigurations.FirstOrDefault(c => c.Uuid.Equals(Uuid))
                : null;
            if (dao != null)
            {
                dao.Map(this);
                var results = dao.Update();
                if (results.Success)
                {
                    entity.SetCloudProperties(dao);
                    return entity.Update();
                }
                return results;
            }
            // A Uuid means a cloud record exists, so the change is flagged ToBeUpdated; a row
            // never uploaded keeps its status, for example ToBeAdded.
            if (entity.Uuid != null)
                entity.LocalStatus = LocalStatus.ToBeUpdated;
            return entity.Update();
        }

        public DataAccessResults Remove()
        {
            var entity = DatabaseSupport.GetCaptureConfigurationEntity(this);
            var dao = ConnectModel.IsCloudProjectConnected
                ? ConnectModel.CaptureConfigurations.FirstOrDefault(c => c.Uuid.Equals(Uuid))
                : null;
            if (dao != null)
            {
                // The cache entry and the local row are removed only after the cloud delete
                // succeeds.
                var results = dao.Remove();
                if (results.Success)
                {
                    ConnectModel.CaptureConfigurations.Remove(dao);
                    return entity.Remove();
                }
                return results;
            }
            else if (entity.Uuid != null)
            {
                // A row with a cloud record is kept and flagged ToBeDeleted instead of removed;
                // renaming it to ToBeDeleted_ plus a new Guid gives each pending deletion a
                // distinct name.
                entity.LocalStatus = LocalStatus.ToBeDeleted;
                entity.Name = "ToBeDeleted_" + Guid.NewGuid().ToString();
                return entity.Update();
            }
            // A row that was never uploaded is deleted outright.
            return entity.Remove();
        }

        /// <summary>
        /// Unlike Add, this does not check IsCloudProjectConnected and updates the existing local
        /// row instead of inserting one.
        /// </summary>
        public DataAccessResults Upload()
        {
            var entity = DatabaseSupport.GetCaptureConfigurationEntity(this);
            var dao = new CaptureConfigurationDao();
            dao.Initialize(ConnectModel.Connection, ConnectModel.SelectedProject);
            dao.Map(this);
            var results = dao.Add();
            if (results.Success)
            {
                ConnectModel.CaptureConfigurations.Add(dao);
                Uuid = dao.Uuid;
                entity.SetCloudProperties(dao);
                return entity.Update();
            }
            return results;
        }
    }
}
