/*
 * Provides a built-in C# transform that maps each y value of the chosen streams to scale factor
 * times y plus zero point. GetParameters declares the column list and the two float parameters,
 * and TransformPlugin wraps those definitions in the transform's descriptor. Invoke reads all
 * three through InputContractHelper, then builds one new sensor per column, keeping that column's
 * name and x values.
 */
using DataStudio.Common.Utilities;
using DataStudio.DataAccess.Cloud;
using DataStudio.DataAccess.DataTransferObjects;
using DataStudio.DataAccess.DataTransferObjects.KnowledgePack;
using DataStudio.Models.Graphing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DataStudio.Models.Transform.CSharp
{
    public class LinearScaling : CSharpTransformInterface
    {
        public static Guid UUID = new Guid("3F5959F2-E611-4536-A934-D4EED12024BA");
        /// <summary>
        /// Declares three parameters. The defaults of 2 and 0 describe y -&gt; 2y + 0, which
        /// doubles every value when the user changes neither.
        /// </summary>
        public ParameterDefinitionsDto GetParameters()
        {
            return new ParameterDefinitionsDto
            {
                Description = "Applies a linear transformation on the selected input streams",
                InputContractDefinitions = new List<ContractParameterDao>()
                {
                    new ContractParameterDao(columnsParameter)
                    {
                        Type = "List",
                    },
                    new ContractParameterDao(scaleFactorParameter)
                    {
                        Type = "float",
                        Default = 2
                    },
                    new ContractParameterDao(zeroPointParameter)
                    {
                        Type = "float",
                        Default = 0
                    }
                }
            };
        }

        /// <summary>
        /// These fields are shared by GetParameters and Invoke, so the declared names and the
        /// lookup keys are the same.
        /// </summary>
        private ParameterNameDto columnsParameter = new ParameterNameDto("columns", "Columns");
        private ParameterNameDto scaleFactorParameter = new ParameterNameDto("scale_factor", "Scale Factor");
        private ParameterNameDto zeroPointParameter = new ParameterNameDto("zero_point", "Zero Point");
        public bool Initialize()
        {
            // Needs no setup, so it always reports success.
            return true;
        }

        /// <summary>
        /// Holds no resources to release.
        /// </summary>
        public void Dispose()
        {
        }

        public List<Sensor> Invoke(Dictionary<string, Sensor> sensorDict, Dictionary<string, object> parameters)
        {
            var columns = InputContractHelper.GetInputColumns(sensorDict, parameters, columnsParameter, TransformPlugin.FunctionName);
            // Both factors are read once before the loop and applied to every column alike.
            var scaleFactor = InputContractHelper.GetFloatParamerer(parameters, scaleFactorParameter, TransformPlugin.FunctionName);
            var zeroPoint = InputContractHelper.GetFloatParamerer(parameters, zeroPointParameter, TransformPlugin.FunctionName);
            List<Sensor> result = new List<Sensor>();
            foreach (var columnName in columns)
            {
                // Indexing throws KeyNotFoundException if a returned column is not in sensorDict.
                var sensor = sensorDict[columnName];
                // Example: scale 2 and zero point 1 map y values [0, 1.5, -3] to [1, 4, -5].
                IEnumerable<double> yValuesTransformed = sensor.DataSource.YValues.Select(x => scaleFactor * x + zeroPoint);
                var xValuesTransformed = sensor.DataSource.XValues;
                Sensor transformedSensor = new Sensor();
                transformedSensor.InitializeFromArray(columnName, xValuesTransformed.ToList(), yValuesTransformed.ToList());
                result.Add(transformedSensor);
            }
            return result;
        }

        /// <summary>
        /// Returns a new descriptor with freshly built parameter definitions on every read; UUID is
        /// the fixed identifier.
        /// </summary>
        public TransformDto TransformPlugin
        {
            get
            {
                return new TransformDto()
                {
                    Name = "Linear Scaling",
                    FunctionName = "Linear Scaling",
                    FunctionUuid = UUID,
                    Type = "Transform",
                    Subtype = "Filter",
                    Developer = "NorleRio",
                    Source = Enumerations.TransformSource.BuiltIn,
                    ModuleType = Enumerations.ModuleType.CSharp,
                    Parameters = GetParameters()
                };
            }
        }
    }

}
