using DataStudio.DataAccess.DataTransferObjects;

namespace DataStudio.Models.Transform
{
    /// <summary>
    /// Contract of the built-in Python transforms: they only describe themselves, the script does
    /// the work through TransformPythonRunner once imported.
    /// </summary>
    public interface PythonTransformInterface
    {
        TransformDto TransformPlugin { get; }
    }
}
