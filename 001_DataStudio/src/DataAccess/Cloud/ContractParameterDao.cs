/*
 * Describes one named parameter: its type, value, default, display hints and selectable options,
 * each mapped to a JSON key. It can be created empty for deserialization, or seeded with a name
 * and display name from a ParameterNameDto.
 */
using System.Collections.Generic;
using DataStudio.DataAccess.DataTransferObjects;
using Newtonsoft.Json;

namespace DataStudio.DataAccess.Cloud;

public class ContractParameterDao
{
    public ContractParameterDao() { }

    /// <summary>
    /// Only Name and DisplayName are set; every other member keeps its default value until it is
    /// assigned.
    /// </summary>
    public ContractParameterDao(ParameterNameDto parameterNameDto)
    {
        Name = parameterNameDto.Name;
        DisplayName = parameterNameDto.DisplayName;
    }

    [JsonProperty(PropertyName = "type")]
    public string Type { get; set; }

    [JsonProperty(PropertyName = "name")]
    public string Name { get; set; }

    [JsonProperty(PropertyName = "display_name")]
    public string DisplayName { get; set; }

    /// <summary>
    /// Value and Default are typed as object, so they hold whatever JSON shape the deserializer
    /// produces.
    /// </summary>
    [JsonProperty(PropertyName = "value")]
    public object Value { get; set; }

    [JsonProperty(PropertyName = "default")]
    public object Default { get; set; }

    [JsonProperty(PropertyName = "element_type")]
    public string ElementType { get; set; }

    [JsonProperty(PropertyName = "description")]
    public string Description { get; set; }

    [JsonProperty(PropertyName = "no_display")]
    public bool NoDisplay { get; set; }

    [JsonProperty(PropertyName = "streams")]
    public bool Streams { get; set; }

    [JsonProperty(PropertyName = "number_of_elements")]
    public int NumberOfElements { get; set; }

    /// <summary>
    /// Maps to the num_columns key.
    /// </summary>
    [JsonProperty(PropertyName = "num_columns")]
    public int MaxNumberOfColumns { get; set; }

    [JsonProperty(PropertyName = "options")]
    public List<ContractOptionDao> Options { get; set; }

    public ContractParameterDao Clone()
    {
        // Shallow copy: the clone shares the same Options list and the same Value and Default
        // objects, so a change to an option shows in both.
        return (ContractParameterDao)MemberwiseClone();
    }
}
