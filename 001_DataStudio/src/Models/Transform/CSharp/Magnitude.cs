/*
 * Combines all selected streams into one. Each row becomes the square root of the sum of squares
 * of that row's values across the columns, the Euclidean length of the vector they form. Invoke
 * takes the row count and timestamps from the first column, adds up the squares column by column,
 * and then takes the roots. It returns a single sensor whose name joins the column names.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.DataTransferObjects;
using DataStudio.DataAccess.DataTransferObjects.KnowledgePack;
using DataStudio.DataAccess.Cloud;
using DataStudio.Models.Graphing;
using DataStudio.Common.Utilities;

namespace DataStudio.Models.Transform.CSharp
{
    public class Magnitude : CSharpTransformInterface
    {
        public static Guid UUID = new Guid("ffca7677-43fb-4426-bbf2-db42ec432f0f");
        private ParameterNameDto columnsParameter = new ParameterNameDto("columns", "Columns");
        public ParameterDefinitionsDto GetParameters()
        {
            ParameterDefinitionsDto functionParameters = new ParameterDefinitionsDto()
            {
                Description = "Calculating magnitude, the square root of quadratic summation of selected streams",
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
                Name = "Magnitude",
                FunctionName = "Magnitude",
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

            // The first column sets the row count and timestamps, so at least one column is
            // needed. Every other column must have at least that many values, or the indexing
            // throws.
            int numberOfRows = sensorDict[columnList[0]].DataSource.XValues.Count;
            double[] magnitude = new double[numberOfRows];
            var timeStamps = sensorDict[columnList[0]].DataSource.XValues;
            for (int i = 0; i < numberOfRows; i++)
            {
                magnitude[i] = 0;
            }

            // All squares are added across columns before any root is taken.
            foreach (string stream in columnList)
            {
                for (int j = 0; j < numberOfRows; j++)
                {
                    // Any NaN in a row makes that row's result NaN.
                    magnitude[j] += Math.Pow(sensorDict[stream].DataSource.YValues[j], 2);
                }
            }

            for (int k = 0; k < numberOfRows; k++)
            {
                // Example: values 3 and 4 from two columns sum to 25 and give 5.
                magnitude[k] = Math.Sqrt(magnitude[k]);
            }

            // Columns x, y and z yield the name "x, y, z".
            string newColumnName = string.Join(", ", columnList);

            List<Sensor> returnVal = new List<Sensor>();
            var sensor = new Sensor();
            sensor.InitializeFromArray(newColumnName, timeStamps.ToList(), magnitude.ToList());

            returnVal.Add(sensor);

            return returnVal;
        }

    }
}
