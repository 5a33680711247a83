/*
 * Takes the logarithm of each selected stream in a user-chosen base, using ln(x) / ln(base).
 * GetParameters declares the column list and a float base that defaults to 10. Invoke reads both
 * and rejects a base of zero or below with an error dialog. Otherwise it returns one sensor per
 * column, keeping the column's name and timestamps.
 */
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.Cloud;
using DataStudio.DataAccess.DataTransferObjects;
using DataStudio.DataAccess.DataTransferObjects.KnowledgePack;
using DataStudio.Models.Graphing;
using System;
using System.Collections.Generic;
using System.Linq;
using DataStudio.Support;

namespace DataStudio.Models.Transform.CSharp
{
    public class BaseLogarithm : CSharpTransformInterface
    {
        public static Guid UUID = new Guid("554702f3-a217-43d4-a5b6-e096239d5713");
        private ParameterNameDto columnsParameter = new ParameterNameDto("columns", "Columns");
        /// <summary>
        /// Key log_base; its display name is reused in the error message below.
        /// </summary>
        private ParameterNameDto logBaseParameter = new ParameterNameDto("log_base", "Positive Logarithm Base");

        public ParameterDefinitionsDto GetParameters()
        {
            ParameterDefinitionsDto functionParameters = new ParameterDefinitionsDto()
            {
                Description = "Calculates the logarithm of selected streams with custom base",
                InputContractDefinitions = new List<ContractParameterDao>
                {
                    new ContractParameterDao(columnsParameter) { Type="List"},
                    new ContractParameterDao(logBaseParameter) { Type="float", Default=10},
                }
            };
            return functionParameters;
        }

        public TransformDto TransformPlugin =>
            new TransformDto
            {
                Name = "Base Logarithm",
                FunctionName = "Base Logarithm",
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

            float logBase = InputContractHelper.GetFloatParamerer(parameters, logBaseParameter, TransformPlugin.FunctionName);


            // A non-positive base stops the whole call: the dialog is shown and null is returned
            // instead of a list, so callers have to handle null.
            if (logBase <= 0)
            {
                LogManager.ErrorDialog(logBaseParameter.DisplayName + " must be a positive number.");
                return null;
            }

            List<Sensor> returnVal = new List<Sensor>();
            foreach (string stream in columnList)
            {


                // Example: base 2 and a value of 8 give ln 8 / ln 2 = 3. Per Math.Log, a value of
                // 0 gives negative infinity and a negative value gives NaN. The query is lazy and
                // runs when ToList is called below.
                var logStream = sensorDict[stream].DataSource.YValues.Select(x => Math.Log(x) / Math.Log(logBase));
                var timeStamps = sensorDict[stream].DataSource.XValues;

                var sensor = new Sensor();
                sensor.InitializeFromArray(stream, timeStamps.ToList(), logStream.ToList());

                returnVal.Add(sensor);
            }

            return returnVal;
        }
    }
}
