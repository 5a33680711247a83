/*
 * Provides a built-in C# transform that replaces each y value of the chosen streams with its
 * absolute value. GetParameters declares a single list parameter of columns, and TransformPlugin
 * wraps those definitions in the transform's descriptor. Invoke resolves the column names through
 * InputContractHelper and builds one new sensor per column, keeping that column's name and x
 * values.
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
    public class AbsoluteValue : CSharpTransformInterface
    {
        public static Guid UUID = new Guid("F4CC1704-682B-4DDF-B67F-00F8D048C1E9");
        public ParameterDefinitionsDto GetParameters()
        {
            return new ParameterDefinitionsDto
            {
                Description = "Calculates absolute values of the selected streams.",
                InputContractDefinitions = new List<ContractParameterDao>()
                {
                    new ContractParameterDao(columnsParameter)
                    {
                        Type = "List",
                    }
                }
            };
        }

        /// <summary>
        /// Shared by GetParameters and Invoke, so the declared parameter name and the lookup key
        /// are the same.
        /// </summary>
        private ParameterNameDto columnsParameter = new ParameterNameDto("columns", "Columns");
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
            // TransformPlugin builds a new descriptor on each read here only to supply the
            // function name passed to the helper.
            var columns = InputContractHelper.GetInputColumns(sensorDict, parameters, columnsParameter, TransformPlugin.FunctionName);
            var result = new List<Sensor>();
            foreach (var columnName in columns)
            {
                // Indexing throws KeyNotFoundException if a returned column is not in sensorDict.
                var sensor = sensorDict[columnName];
                // Example: y values [-2, 0, 3.5] become [2, 0, 3.5]; x values pass through
                // unchanged.
                IEnumerable<double> yValuesTransformed = sensor.DataSource.YValues.Select(x => Math.Abs(x));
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
                    Name = "Absolute Value",
                    FunctionName = "Absolute Value",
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
