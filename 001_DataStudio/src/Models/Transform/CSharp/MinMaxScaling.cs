/*
 * Rescales each selected stream linearly so its smallest value lands on Min Bound and its largest
 * on Max Bound. Both bounds are float parameters, defaulting to 0 and 255. Invoke reads the bounds
 * once, then, for each column, finds the range over its non-NaN values and maps every value
 * through the same linear formula. Each result is a sensor with the column's name and timestamps.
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
    public class MinMaxScaling : CSharpTransformInterface
    {
        public static Guid UUID = new Guid("e6cac45e-c3c5-40fc-ad5d-dd7265c6f1d7");

        private ParameterNameDto columnsParameter = new ParameterNameDto("columns", "Columns");
        private ParameterNameDto minBoundParameter = new ParameterNameDto("min", "Min Bound");
        private ParameterNameDto maxBoundParameter = new ParameterNameDto("max", "Max Bound");

        public ParameterDefinitionsDto GetParameters()
        {
            ParameterDefinitionsDto functionParameters = new ParameterDefinitionsDto()
            {
                Description = "Normalize and scale data to integer values between min and max bounds",
                InputContractDefinitions = new List<ContractParameterDao>
                {
                    new ContractParameterDao(columnsParameter) { Type="List"},
                    new ContractParameterDao(minBoundParameter) { Type="float", Default=0},
                    new ContractParameterDao(maxBoundParameter) { Type="float", Default=255},
                }
            };
            return functionParameters;
        }

        public TransformDto TransformPlugin =>
            new TransformDto
            {
                Name = "Min Max Scaling",
                FunctionName = "Min Max Scaling",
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

        public void Dispose() {}
        public List<Sensor> Invoke(Dictionary<string, Sensor> sensorDict, Dictionary<string, object> parameters)
        {
            List<string> columnList = InputContractHelper.GetInputColumns(sensorDict, parameters, columnsParameter, TransformPlugin.FunctionName);

            // Both bounds are read once before the loop and shared by every column.
            float minBound = InputContractHelper.GetFloatParamerer(parameters, minBoundParameter, TransformPlugin.FunctionName);
            // Neither bound is checked against the other, so with Min Bound above Max Bound the
            // mapping runs downward.
            float maxBound = InputContractHelper.GetFloatParamerer(parameters, maxBoundParameter, TransformPlugin.FunctionName);

            List<Sensor> returnVal = new List<Sensor>();
            foreach (string stream in columnList)
            {
                // NaN values are left out only when finding the range; in the mapping below they
                // stay NaN. This query is lazy and is enumerated once by Min and again by Max.
                var nonNaNValues = sensorDict[stream].DataSource.YValues.Where(value => !double.IsNaN(value));
                // If a column has no non-NaN values, Min throws on the empty sequence.
                var minStream = nonNaNValues.Min();
                var maxStream = nonNaNValues.Max();


                // Example: bounds 0 and 255 on a stream from 2 to 6 map 4 to (4 - 2) * 255 / 4 + 0
                // = 127.5; results are not rounded. A constant stream maps to Min Bound.
                var scaledStream = sensorDict[stream].DataSource.YValues.Select(x => ((x - minStream) * (maxBound - minBound) /
                                                                (maxStream == minStream ? 1 : maxStream - minStream) + minBound));
                var timeStamps = sensorDict[stream].DataSource.XValues;

                var sensor = new Sensor();
                // The scaling query runs only here, where the captured range and bounds are
                // applied to every value.
                sensor.InitializeFromArray(stream, timeStamps.ToList(), scaledStream.ToList());

                returnVal.Add(sensor);
            }

            return returnVal;
        }
    }
}
