/*
 * Describes a named sensor parameter with its possible values and tracks which value is selected,
 * raising a change notification for each new selection.
 */
using DataStudio.Common.Utilities;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DataStudio.DataAccess.DataTransferObjects.DevicePlugin;

public class PluginSensorParameterDto : ObservableContent
{
    [JsonProperty(PropertyName = "name")]
    public string Name { get; set; }

    [JsonProperty(PropertyName = "values")]
    public List<PluginSensorParameterValueDto> Values { get; set; }

    /// <summary>
    /// Never serialized. DevicePluginSensorDto.IsSelected fills it with the default value, or else
    /// the first value, when it is still null.
    /// </summary>
    private PluginSensorParameterValueDto selectedParameterValue;

    [JsonIgnore]
    public PluginSensorParameterValueDto SelectedParameterValue
    {
        get => selectedParameterValue;
        set
        {
            selectedParameterValue = value;
            OnPropertyChanged(nameof(SelectedParameterValue));
        }
    }
}
