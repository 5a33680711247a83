/*
 * Registers a moving-average transform whose computation lives in an embedded Python script; the
 * class supplies only metadata and the script's location.
 */
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.DataTransferObjects;
using DataStudio.DataAccess.DataTransferObjects.KnowledgePack;
using System;

namespace DataStudio.Models.Transform.Python
{
    class SymmetricMovingAverage : PythonTransformInterface
    {
        public static readonly string ResourcePath = @"Models\Transform\Python\SymmetricMovingAverage.py";

        /// <summary>
        /// Unlike the C# transforms, no FunctionUuid is set and the parameter set is empty. The
        /// Resource entry carries the script path.
        /// </summary>
        public TransformDto TransformPlugin =>
            new TransformDto
            {
                Name = "Symmetric Moving Average",
                FunctionName = "Symmetric Moving Average",
                Type = "Transform",
                Subtype = "Filter",
                Developer = "NorleRio",
                Source = TransformSource.BuiltIn,
                ModuleType = ModuleType.Python,
                Parameters = new ParameterDefinitionsDto(),
                Resource = new EmbeddedResource { FilePath = ResourcePath }
            };
    }
}
