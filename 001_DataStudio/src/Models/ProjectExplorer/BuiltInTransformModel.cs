using DataStudio.DataAccess.DataTransferObjects;

namespace DataStudio.Models.ProjectExplorer
{
    /// <summary>
    /// One row of the built-in transform picker; the list sorts on Developer, then Name.
    /// </summary>
    public class BuiltInTransformModel
    {
        public BuiltInTransformModel(TransformDto transform)
        {
            Transform = transform;
        }

        public TransformDto Transform { get; }

        public string Name => Transform.Name;

        public string Developer => Transform.Developer;
    }
}
