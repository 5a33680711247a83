/*
 * Computes an autocorrelation curve for each selected stream. The stream is first normalized
 * through TransformHelper.NormalizeSignal. Then, for every lag, the code averages 100 times the
 * products of sample pairs that lie that many rows apart, skipping any pair that contains a NaN.
 * GetParameters and TransformPlugin describe the transform, which takes a single list of column
 * names. Invoke returns one new sensor per column, with the input's name and timestamps.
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
    public class Autocorrelation : CSharpTransformInterface
    {

        /// <summary>
        /// Identifier published through TransformPlugin.FunctionUuid.
        /// </summary>
        public static Guid UUID = new Guid("16191f20-e787-472c-a37e-597685229620");
        private ParameterNameDto columnsParameter = new ParameterNameDto("columns", "Columns");

        public ParameterDefinitionsDto GetParameters()
        {
            ParameterDefinitionsDto functionParameters = new ParameterDefinitionsDto()
            {
                Description = "Calculates autocorrelation of selected input streams.",
                InputContractDefinitions = new List<ContractParameterDao>
                {
                    new ContractParameterDao(columnsParameter) { Type="List"}

                }
            };
            return functionParameters;
        }

        /// <summary>
        /// This property builds a new DTO on every read, so Invoke's use of FunctionName also
        /// rebuilds the parameter definitions.
        /// </summary>
        public TransformDto TransformPlugin =>
            new TransformDto
            {
                Name = "Autocorrelation",
                FunctionName = "Autocorrelation",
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
                var timeStamps = sensorDict[stream].DataSource.XValues;
                var streamValues = sensorDict[stream].DataSource.YValues.ToArray();

                var streamNormalized = TransformHelper.NormalizeSignal(streamValues);

                int numberOfRows = sensorDict[stream].DataSource.XValues.Count;
                // There is one slot per timestamp, and slot i holds the value for lag i, so lags
                // are plotted against the input's own timestamps.
                double[] acStream = new double[numberOfRows];

                // Example: normalized [1, -1, 1] gives lag 0 = 300/3 = 100, lag 1 = (-100 - 100)/2
                // = -100 and lag 2 = 100/1 = 100. The work grows with the square of the row count.
                for (int i = 0; i < numberOfRows; i++)
                {
                    long itemCount = 0;
                    // j stops at numberOfRows - i so that j + i never passes the last index;
                    // higher lags therefore average fewer pairs.
                    for (int j = 0; j < numberOfRows - i; j++)
                    {
                        if (!double.IsNaN(streamNormalized[j]) && !double.IsNaN(streamNormalized[j + i]))
                        {
                            acStream[i] += 100 * streamNormalized[j] * streamNormalized[j + i];
                            itemCount++;
                        }

                    }

                    // Dividing by the count of valid pairs, not by numberOfRows, keeps NaN gaps
                    // from pulling the average down. If no pair is valid, 0 divided by 0 gives
                    // NaN.
                    acStream[i] = acStream[i] / itemCount;
                }

                var sensor = new Sensor();
                sensor.InitializeFromArray(stream, timeStamps.ToList(), acStream.ToList());

                returnVal.Add(sensor);
            }

            return returnVal;

            }

    }
}
