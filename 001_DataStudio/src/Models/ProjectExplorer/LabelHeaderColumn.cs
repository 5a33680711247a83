/*
 * Maps a LocalId to a column position given by ColumnIndex.
 */
namespace DataStudio.Models.ProjectExplorer
{
    public class LabelHeaderColumn
    {
        public int LocalId { get; set; }
        public int ColumnIndex { get; set; }
    }
}
