/*
 * Turns each selected stream into its forward differences, the change from one sample to the next.
 * The differences are returned as a new sensor with the input's name and timestamps. GetParameters
 * declares only the column list. Invoke walks each column once and pads the result so it stays as
 * long as the timestamp list.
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
    public class FirstDerivative : CSharpTransformInterface
    {

        public static Guid UUID = new Guid("d8f21d4b-9082-4730-a3c6-6f3113355b34");
        private ParameterNameDto columnsParameter = new ParameterNameDto("columns", "Columns");

        public ParameterDefinitionsDto GetParameters()
        {
            ParameterDefinitionsDto functionParameters = new ParameterDefinitionsDto()
            {
                Description = "Calculates first derivatives of selected streams",
                InputContractDefinitions = new List<ContractParameterDao>
                    {new ContractParameterDao(columnsParameter) {Type = "List"}}
            };
            return functionParameters;
        }

        public TransformDto TransformPlugin =>
            new TransformDto
            {
                Name = "First Derivative",
                FunctionName = "First Derivative",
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

            List<Sensor> returnVal = new List<Sensor>();
            foreach (string stream in columnList)
            {
                var derivativeStream = new List<double>();
                // Declared outside the loop so its last value survives for the padding step.
                double derivative = 0;
                // The loop stops at Count - 1 so that YValues[i + 1] stays in range. Differences
                // are per sample and are not divided by the gap between timestamps.
                for (int i = 0; i < sensorDict[stream].DataSource.XValues.Count - 1; i++)
                {
                    derivative = sensorDict[stream].DataSource.YValues[i+1] - sensorDict[stream].DataSource.YValues[i];
                    derivativeStream.Add(derivative);
                }
                // Repeats the last difference so the output length matches the timestamps.
                // Example: [1, 4, 9] gives [3, 5] in the loop and [3, 5, 5] here. With a single
                // sample the loop never runs, and the output is [0].
                derivativeStream.Add(derivative);

                var sensor = new Sensor();
                sensor.InitializeFromArray(stream, sensorDict[stream].DataSource.XValues.ToList(), derivativeStream);
                returnVal.Add(sensor);
            }

            return returnVal;
        }
    }
}
