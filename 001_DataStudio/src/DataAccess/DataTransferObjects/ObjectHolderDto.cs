namespace DataStudio.DataAccess.DataTransferObjects
{
    /// <summary>
    /// Holds a display name and its value, both plain strings.
    /// </summary>
    public class ObjectHolderDto
    {
        public string DisplayName { get; set; }

        public string Value { get; set; }
    }
}
