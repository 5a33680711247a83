namespace DataStudio.DataAccess.DataTransferObjects
{
    /// <summary>
    /// Holds two plain strings. Their meaning is set by whoever fills them.
    /// </summary>
    public class ObjectHolderDto
    {
        public string Item1 { get; set; }

        public string Item2 { get; set; }
    }
}
