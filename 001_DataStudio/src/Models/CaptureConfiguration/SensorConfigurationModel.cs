using System.Collections.ObjectModel;
using System.Linq;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.Support;

namespace DataStudio.Models.CaptureConfiguration
{
    /// <summary>
    /// State of the capture-configuration windows: where the flow began, the configurations to
    /// pick from, the picked one and the name a new one gets.
    /// </summary>
    public class SensorConfigurationModel : ObservableContent
    {
        private WindowOriginSensorConfiguration windowOrigin;
        private BusinessAccess.CaptureConfiguration selectedCaptureConfiguration;
        private string configurationName;

        public ObservableCollection<BusinessAccess.CaptureConfiguration> SelectCaptureConfigurationList { get; } = new ObservableCollection<BusinessAccess.CaptureConfiguration>();

        public WindowOriginSensorConfiguration WindowOrigin
        {
            get => windowOrigin;
            set { windowOrigin = value; IsFileImport = value == WindowOriginSensorConfiguration.Import; OnPropertyChanged(); OnPropertyChanged(nameof(IsFileImport)); }
        }

        /// <summary>
        /// True from an import's opening of these windows until the configuration is bound, which
        /// imports the files.
        /// </summary>
        public bool IsFileImport { get; set; }

        public bool HasCaptureConfigurations => SelectCaptureConfigurationList.Count > 0;

        public BusinessAccess.CaptureConfiguration SelectedCaptureConfiguration
        {
            get => selectedCaptureConfiguration;
            set { selectedCaptureConfiguration = value; OnPropertyChanged(); }
        }

        public string ConfigurationName
        {
            get => configurationName;
            set { configurationName = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Lists the project's configurations; for data collection and device search only those
        /// with a device (CaptureDataModel.DataCollectionConfigurations).
        /// </summary>
        public void LoadCaptureConfigurationList(WindowOriginSensorConfiguration origin)
        {
            WindowOrigin = origin;
            var configurations = origin == WindowOriginSensorConfiguration.DataCollection || origin == WindowOriginSensorConfiguration.FindDevices
                ? CaptureDataSupport.Model.DataCollectionConfigurations
                : ProjectExplorerSupport.Model.CaptureConfigurations.ToList();

            SelectCaptureConfigurationList.Clear();
            foreach (var configuration in configurations)
            {
                SelectCaptureConfigurationList.Add(configuration);
            }
            CaptureConfigurationsChanged();
        }

        /// <summary>
        /// Tells bindings that the list (and whether it is empty) changed.
        /// </summary>
        public void CaptureConfigurationsChanged()
        {
            OnPropertyChanged(nameof(SelectCaptureConfigurationList));
            OnPropertyChanged(nameof(HasCaptureConfigurations));
        }
    }
}
