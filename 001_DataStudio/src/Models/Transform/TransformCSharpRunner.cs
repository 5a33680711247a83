using System.Collections.Generic;
using DataStudio.Common.Utilities;
using DataStudio.DataAccess.DataTransferObjects.KnowledgePack;
using DataStudio.Models.Graphing;
using DataStudio.Models.Transform.CSharp;
using DataStudio.Support;

namespace DataStudio.Models.Transform
{
    /// <summary>
    /// Runs a built-in compiled transform, found by the transform's FunctionUuid.
    /// </summary>
    public class TransformCSharpRunner : TransformRunnerInterface
    {
        private CSharpTransformInterface builtInTransform;

        public BusinessAccess.Transform Transform { get; set; }

        public TransformCSharpRunner(BusinessAccess.Transform transform)
        {
            Transform = transform;
        }

        /// <summary>
        /// False when no built-in transform has the transform's FunctionUuid.
        /// </summary>
        public bool Initialize()
        {
            builtInTransform = BuiltInTransformPluginSupport.GetTransform(Transform.FunctionUuid);
            if (builtInTransform == null)
            {
                LogManager.Error($"No built-in transform found for '{Transform.Name}' ('{Transform.FunctionUuid}')");
                return false;
            }

            return builtInTransform.Initialize();
        }

        /// <summary>
        /// The built-in parameter contract with the values saved for this transform merged in, as
        /// for Python transforms.
        /// </summary>
        public ParameterDefinitionsDto LoadParameters()
        {
            var savedParameters = EditParametersSupport.ParseParametersJson(Transform.ParametersJsonFilePath);

            return InputContractHelper.LoadSavedParameters(builtInTransform.GetParameters(), savedParameters);
        }

        public List<Sensor> TransformData(List<Sensor> sensors)
        {
            var contract = InputContractHelper.ConvertToDictionary(LoadParameters());

            List<Sensor> resultSensors = builtInTransform.Invoke(InputContractHelper.ConvertSensorToDataDictionary(sensors), contract);

            foreach (Sensor sensor in resultSensors)
            {
                sensor.Transform = Transform;
            }

            return resultSensors;
        }

        public void Dispose()
        {
            builtInTransform?.Dispose();
        }
    }
}
