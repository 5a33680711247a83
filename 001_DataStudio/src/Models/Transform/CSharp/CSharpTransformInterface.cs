using System.Collections.Generic;
using DataStudio.DataAccess.DataTransferObjects;
using DataStudio.DataAccess.DataTransferObjects.KnowledgePack;
using DataStudio.Models.Graphing;

namespace DataStudio.Models.Transform.CSharp
{
    /// <summary>
    /// Contract of the built-in compiled transforms; TransformCSharpRunner finds one through
    /// BuiltInTransformPluginSupport and calls it.
    /// </summary>
    public interface CSharpTransformInterface
    {
        /// <summary>
        /// The parameter contract shown to the user, before any saved values are merged in.
        /// </summary>
        ParameterDefinitionsDto GetParameters();

        bool Initialize();

        void Dispose();

        /// <summary>
        /// Takes the input sensors by name and the flat parameter dictionary; returns the new
        /// sensors.
        /// </summary>
        List<Sensor> Invoke(Dictionary<string, Sensor> sensorDict, Dictionary<string, object> parameters);

        /// <summary>
        /// How the transform is listed and imported.
        /// </summary>
        TransformDto TransformPlugin { get; }
    }
}
