/*
 * Describes one sensor of a device plugin and tracks whether it is selected, raising change
 * notifications through ObservableContent. Selecting the sensor gives each parameter that has no
 * selected value one, preferring the value flagged as default.
 */
using DataStudio.Common.Utilities;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace DataStudio.DataAccess.DataTransferObjects.DevicePlugin;

public class DevicePluginSensorDto : ObservableContent
{
    /// <summary>
    /// These defaults hold when the JSON leaves the keys out: one column, and empty suffix and
    /// parameter lists.
    /// </summary>
    public DevicePluginSensorDto()
    {
        ColumnCount = 1;
        ColumnSuffixNames = new List<string>();
        Parameters = new List<PluginSensorParameterDto>();
    }

    [JsonProperty(PropertyName = "is_default")]
    public bool IsDefault { get; set; }

    [JsonProperty(PropertyName = "type")]
    public string Type { get; set; }

    [JsonProperty(PropertyName = "column_count")]
    public int ColumnCount { get; set; }

    [JsonProperty(PropertyName = "column_suffixes")]
    public List<string> ColumnSuffixNames { get; set; }

    [JsonProperty(PropertyName = "parameters")]
    public List<PluginSensorParameterDto> Parameters { get; set; }

    /// <summary>
    /// The unique identification of this sensor
    /// </summary>
    [JsonProperty("sensor_id")]
    public uint SensorId { get; set; }

    /// <summary>
    /// Can you live stream from this sensor
    /// </summary>
    [JsonProperty("can_live_stream")]
    public bool CanLiveStream { get; set; }

    private bool isSelected { get; set; }

    [JsonIgnore]
    public bool IsSelected
    {
        get => isSelected;
        set
        {
            isSelected = value;

            // Only selecting touches the parameters; deselecting keeps their chosen values. A
            // parameter that already has a selected value is left alone.
            if (isSelected)
            {
                foreach (var parameter in Parameters)
                {
                    if (parameter.SelectedParameterValue == null)
                    {
                        // Picks the first value flagged IsDefault, otherwise the first value in
                        // the list, otherwise null when Values is empty.
                        var defaultParameter = parameter.Values.FirstOrDefault(p => p.IsDefault);

                        if(defaultParameter != null)
                            parameter.SelectedParameterValue = defaultParameter;
                        else
                            parameter.SelectedParameterValue = parameter.Values.FirstOrDefault();
                    }
                        
                }
            }

            // The notification is raised on every set, even when the value is unchanged.
            OnPropertyChanged(nameof(IsSelected));
        }
    }
}
