using System.Collections.Generic;
using DataStudio.DataAccess.DataTransferObjects.KnowledgePack;
using DataStudio.Models.Graphing;

namespace DataStudio.Models.Transform
{
    /// <summary>
    /// Runs one project transform, whatever its module type (Python script or built-in C#).
    /// </summary>
    public interface TransformRunnerInterface
    {
        BusinessAccess.Transform Transform { get; set; }

        /// <summary>
        /// False when the transform cannot be run.
        /// </summary>
        bool Initialize();

        /// <summary>
        /// The parameter definitions with the saved values of the transform merged in, or null on
        /// failure.
        /// </summary>
        ParameterDefinitionsDto LoadParameters();

        /// <summary>
        /// The transformed sensors, or null on failure.
        /// </summary>
        List<Sensor> TransformData(List<Sensor> sensors);

        void Dispose();
    }
}
