/*
 * Pairs a parameter name with its display name, both set by the only constructor and writable
 * afterwards.
 */
namespace DataStudio.DataAccess.DataTransferObjects
{
    public class ParameterNameDto
    {
        public ParameterNameDto(string name, string displayName)
        {
            Name = name;
            DisplayName = displayName;
        }

        public string Name { get; set; }

        public string DisplayName { get; set; }
    }
}
