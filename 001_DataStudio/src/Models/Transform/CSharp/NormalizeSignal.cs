/*
 * Exposes TransformHelper.NormalizeSignal as a standalone transform. For each selected stream,
 * Invoke passes the values to the helper and wraps the returned list in a new sensor with the same
 * name and timestamps. GetParameters declares only the column list, and its description gives the
 * intended result: each value minus the stream's mean, divided by its standard deviation.
 * Autocorrelation calls the same helper before computing lags, so a change to the helper alters
 * both transforms.
 */
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.Cloud;
using DataStudio.DataAccess.DataTransferObjects;
using DataStudio.DataAccess.DataTransferObjects.KnowledgePack;
using DataStudio.Models.Graphing;
using System;
using System.Collections.Generic;
using System.Linq;
using DataStudio.Common.Utilities;

namespace DataStudio.Models.Transform.CSharp
{
    public class NormalizeSignal : CSharpTransformInterface
    {
        public static Guid UUID = new Guid("37e6bcc0-0293-4508-ba99-19413d3ca3ef");
        private ParameterNameDto columnsParameter = new ParameterNameDto("columns", "Columns");

        public ParameterDefinitionsDto GetParameters()
        {
            ParameterDefinitionsDto functionParameters = new ParameterDefinitionsDto()
            {
                Description = "Normalize each selected input stream by subtracting its mean and dividing by its standard deviation.",
                InputContractDefinitions = new List<ContractParameterDao>
                {
                    new ContractParameterDao(columnsParameter) { Type="List"},
                }
            };
            return functionParameters;
        }

        public TransformDto TransformPlugin =>
            new TransformDto
            {
                Name = "Normalize Signal",
                FunctionName = "Normalize Signal",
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

            // Each returned name is used directly as a key into sensorDict, so it must be present
            // there.
            List<string> columnList = InputContractHelper.GetInputColumns(sensorDict, parameters, columnsParameter, TransformPlugin.FunctionName);

            List<Sensor> returnVal = new List<Sensor>();
            foreach (string stream in columnList)
            {
                var timestamp = sensorDict[stream].DataSource.XValues;
                // The values are passed as they are, while Autocorrelation first copies them to an
                // array; the helper is called with both. The List<double> it returns goes straight
                // into the sensor.
                List<double> stream_Normalized = TransformHelper.NormalizeSignal(sensorDict[stream].DataSource.YValues);
                var sensor = new Sensor();
                sensor.InitializeFromArray(stream, timestamp.ToList(), stream_Normalized);
                returnVal.Add(sensor);
            }

            return returnVal;
        }
    }
}
