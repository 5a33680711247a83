/*
 * Adds the selected streams row by row into a single new stream. Invoke takes the row count and
 * timestamps from the first column and adds each column's values into a running total per row. It
 * returns one sensor whose name joins the column names with commas. GetParameters declares only
 * the column list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.Cloud;
using DataStudio.DataAccess.DataTransferObjects;
using DataStudio.DataAccess.DataTransferObjects.KnowledgePack;
using DataStudio.Models.Graphing;

namespace DataStudio.Models.Transform.CSharp
{
    public class Sum : CSharpTransformInterface
    {
        public static Guid UUID = new Guid("9248476c-2667-40c9-b6ac-03a9da9a9117");
        private ParameterNameDto columnsParameter = new ParameterNameDto("columns", "Columns");

        public ParameterDefinitionsDto GetParameters()
        {
            ParameterDefinitionsDto functionParameters = new ParameterDefinitionsDto()
            {
                Description = "Performs a sum of the selected input streams and outputs as a new column",
                InputContractDefinitions = new List<ContractParameterDao>
                {
                    new ContractParameterDao(columnsParameter) { Type="List"}
                }
            };
            return functionParameters;
        }

        public TransformDto TransformPlugin =>
            new TransformDto
            {
                Name = "Sum",
                FunctionName = "Sum",
                FunctionUuid = UUID,
                Type = "Transform",
                Subtype = "Filter",
                Developer = "NorleRio",
                Source = TransformSource.BuiltIn,
                ModuleType = ModuleType.CSharp,
                Parameters = GetParameters()
            };
        public bool Initialize()
        {
            return true;
        }

        public void Dispose()
        {
            
        }
        public List<Sensor> Invoke(Dictionary<string, Sensor> sensorDict, Dictionary<string, object> parameters)
        {
            List<string> columnList = InputContractHelper.GetInputColumns(sensorDict, parameters, columnsParameter, TransformPlugin.FunctionName);

            // The first column fixes the length and the timestamps, so at least one column is
            // required. Each other column needs at least that many values, and values beyond that
            // length are ignored.
            int numberOfRows = sensorDict[columnList[0]].DataSource.XValues.Count;
            double[] sum = new double[numberOfRows];
            var timeStamps = sensorDict[columnList[0]].DataSource.XValues;
            for (int i = 0; i < numberOfRows; i++)
            {
                sum[i] = 0;
            }

            foreach (string stream in columnList)
            {
                for (int j = 0; j < numberOfRows; j++)
                {
                    // Example: [1, 2] and [10, 20] give [11, 22]. A NaN in any column makes that
                    // row's sum NaN.
                    sum[j] += sensorDict[stream].DataSource.YValues[j];
                }
            }

            // This joined name, such as "a, b", identifies the output rather than naming any
            // single input.
            string newColumnName = string.Join(", ", columnList);

            List<Sensor> returnVal = new List<Sensor>();
            var sensor = new Sensor();
            // Only one sensor is returned, however many columns are summed.
            sensor.InitializeFromArray(newColumnName, timeStamps.ToList(), sum.ToList());

            returnVal.Add(sensor);

            return returnVal;
        }
    }
}
