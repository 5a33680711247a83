/*
 * Replaces each selected stream with its natural logarithm, keeping the stream's name and
 * timestamps. GetParameters declares only the column list. Invoke maps each column's values
 * through Math.Log and returns one new sensor per column.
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
    public class NaturalLogarithm : CSharpTransformInterface
    {
        private ParameterNameDto columnsParameter = new ParameterNameDto("columns", "Columns");

         /// <summary>
         /// Identifier published through TransformPlugin.FunctionUuid.
         /// </summary>
         public static Guid UUID = new Guid("6327df82-27e5-4040-a4ec-8418fd3300b9");

        public ParameterDefinitionsDto GetParameters()
        {
            ParameterDefinitionsDto functionParameters = new ParameterDefinitionsDto()
            {
                Description = "Calculates natural logarithm of selected streams",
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
                Name = "Natural Logarithm",
                FunctionName = "Natural Logarithm",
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
            // Invoke has no rejection path of its own, so every listed column yields a sensor.
            List<string> columnList = InputContractHelper.GetInputColumns(sensorDict, parameters, columnsParameter, TransformPlugin.FunctionName);

            List<Sensor> returnVal = new List<Sensor>();
            foreach (string stream in columnList)
            {
                // Example: a value of e gives 1, and 1 gives 0. Per Math.Log, 0 gives negative
                // infinity, and negative values or NaN give NaN, so such rows come through as
                // non-finite values rather than raising an error. The query is lazy and runs at
                // ToList below.
                var logStream = sensorDict[stream].DataSource.YValues.Select(x => Math.Log(x));
                var timeStamps = sensorDict[stream].DataSource.XValues;

                var sensor = new Sensor();
                sensor.InitializeFromArray(stream, timeStamps.ToList(), logStream.ToList());

                returnVal.Add(sensor);
            }

            return returnVal;
        }

    }
}
