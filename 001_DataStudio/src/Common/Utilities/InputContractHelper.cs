/*
 * Fills and reads the input-contract parameters of a transform. Saved values or defaults are
 * written into the parameter definitions, the definitions are flattened to a name-to-value
 * dictionary, and typed getters read that dictionary, turning a missing or unconvertible entry
 * into an InvalidParameterException naming the parameter's display name and the function. Sensors
 * are keyed by name so selected input columns can be checked against the loaded file.
 */
using DataStudio.Common.Exceptions;
using DataStudio.DataAccess.Cloud;
using DataStudio.DataAccess.DataTransferObjects;
using DataStudio.DataAccess.DataTransferObjects.KnowledgePack;
using DataStudio.Models.Graphing;
using DataStudio.Properties;
using DataStudio.Support;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace DataStudio.Common.Utilities
{
    public static class InputContractHelper
    {
        /// <summary>
        /// Injects saved parameters into the parameter definitions so the user does not have to re-enter them
        /// </summary>
        /// <param name="parameterDefinitions">parameter definitions being passed to the edit transforms page</param>
        /// <param name="savedParameters">saved parameters for this transformation</param>
        /// <returns></returns>
        public static ParameterDefinitionsDto LoadSavedParameters(
            ParameterDefinitionsDto parameterDefinitions,
            LocalParametersDto savedParameters)
        {
            // Only the description is copied; the returned DTO shares the same definition list, so
            // the values set below also change the definitions passed in.
            var transformed = new ParameterDefinitionsDto
            {
                Description = parameterDefinitions.Description,
            };

            var inputContractDefinitions = parameterDefinitions.InputContractDefinitions;
            // A saved value wins whenever its name is present, even if it is null; any definition
            // without one, or all of them when nothing is saved, falls back to its Default.
            if (savedParameters?.InputContracts != null)
            {
                foreach (var definition in inputContractDefinitions)
                {
                    if (savedParameters.InputContracts.ContainsKey(definition.Name))
                    {
                        definition.Value = savedParameters.InputContracts[definition.Name];
                    }
                    else
                    {
                        definition.Value = definition.Default;
                    }
                }
            }
            else
            {
                foreach (var definition in inputContractDefinitions)
                {
                    definition.Value = definition.Default;
                }
            }

            transformed.InputContractDefinitions = inputContractDefinitions;
            return transformed;
        }

        /// <summary>
        /// Converts model parameters to a flat dictionary to be used in the transformation
        /// </summary>
        /// <param name="modelParameterDefinitionsDto">Model Parameters from the edit transforms page</param>
        /// <returns>flat dictionary - parameter name = parameter value</returns>
        public static Dictionary<string, object> ConvertToDictionary(
            ParameterDefinitionsDto modelParameterDefinitionsDto)
        {
            var transformationParameterDict = new Dictionary<string, object>();
            foreach (var contractParameter in modelParameterDefinitionsDto.InputContractDefinitions)
            {
                // Add throws on a repeated name, so each definition name must be unique.
                transformationParameterDict.Add(contractParameter.Name, contractParameter.Value);
            }
            return transformationParameterDict;
        }

        /// <summary>
        /// Checks that every required column is a key of the data dictionary; only keys are read.
        /// All missing columns are gathered and shown in one error dialog with the found columns
        /// (time column excluded), and false is returned instead of throwing. An empty requirement
        /// list always passes.
        /// </summary>
        public static bool HasSensorColumns<T>(
            List<string> requiredSensorColumns,
            Dictionary<string, List<T>> sensorDataDictionary
        ) where T : struct
        {
            List<string> missingSensorColumns = new List<string>();
            foreach (var requiredColumn in requiredSensorColumns)
            {
                if (!sensorDataDictionary.ContainsKey(requiredColumn))
                {
                    missingSensorColumns.Add(requiredColumn);
                }
            }
            if (missingSensorColumns.Count > 0)
            {
                var foundSensorColumns = new List<string>();
                foreach (var sensor in sensorDataDictionary)
                {
                    if (sensor.Key != Resources.ServerTimeColumn)
                    {
                        foundSensorColumns.Add(sensor.Key);
                    }
                }
                var message = "Missing required sensor columns .\n\n" +
                    "Requires sensor columns:\n" +
                    $"{string.Join(", ", requiredSensorColumns)}\n\n" +
                    "Found columns:\n" +
                    $"{string.Join(", ", foundSensorColumns)}";
                LogManager.ErrorDialog("Missing Sensor Columns", message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Retrieve the list of selected input columns
        /// </summary>
        /// <returns></returns>
        public static List<string> GetInputColumns(
            Dictionary<string, Sensor> sensorDict,
            Dictionary<string, object> parameters,
            ParameterNameDto parameterName,
            string functionName)
        {
            var sensorNames = GetObjectParameter(parameters, parameterName, functionName);
            List<string> sensors = new List<string>();
            // Only a Json.NET JArray is accepted; any other type, including a List<string>,
            // throws.
            if (sensorNames is JArray)
            {
                sensors = ((JArray)sensorNames).ToObject<List<string>>();
            }
            else
            {
                throw new InvalidParameterException(parameterName.DisplayName, functionName);
            }

            foreach (string sensor in sensors)
            {
                // The first selected column missing from sensorDict throws, with a message listing
                // all selected and all available columns; an empty selection returns an empty
                // list.
                if (!sensorDict.ContainsKey(sensor))
                {
                    var foundSensors = sensorDict.Keys.ToList();
                    var log = $"Selected columns for transform '{functionName}' do not exist in the current file.\n\n" +
                        $"Required Columns: {string.Join(", ", sensors)}\n" +
                        $"File Columns: {string.Join(", ", foundSensors)}\n\n" +
                        "Right + Click -> Edit Parameters on the transform to change input columns.";
                    throw new InvalidParameterException(log);
                }
            }
            return sensors;
        }

        /// <summary>
        /// Retrieve the float value from a given parameter name
        /// </summary>
        public static float GetFloatParamerer(
            Dictionary<string, object> parameters,
            ParameterNameDto parameterName,
            string functionName)
        {
            var param = GetObjectParameter(parameters, parameterName, functionName);
            try
            {
                // Convert.ToSingle accepts numbers and numeric strings in the current culture; a
                // null value gives 0 rather than an error, while any conversion failure becomes
                // InvalidParameterException.
                return Convert.ToSingle(param);
            }
            catch (Exception)
            {
                throw new InvalidParameterException(parameterName.DisplayName, functionName);
            }
        }

        /// <summary>
        /// Retrieve the int value from a given parameter name
        /// </summary>
        public static int GetIntParameter(
            Dictionary<string, object> parameters,
            ParameterNameDto parameterName,
            string functionName)
        {
            var param = GetObjectParameter(parameters, parameterName, functionName);
            try
            {
                // Convert.ToInt32 rounds a double to the nearest even on ties (2.5 gives 2) and
                // returns 0 for null; its format or overflow errors are rethrown as
                // InvalidParameterException.
                return Convert.ToInt32(param);
            }
            catch (Exception)
            {
                throw new InvalidParameterException(parameterName.DisplayName, functionName);
            }
        }

        /// <summary>
        /// Looks up by Name but reports DisplayName; a present key with a null value is returned as
        /// null without error.
        /// </summary>
        private static object GetObjectParameter(
            Dictionary<string, object> parameters,
            ParameterNameDto parameterName,
            string functionName)
        {
            if (!parameters.TryGetValue(parameterName.Name, out object param))
            {
                throw new InvalidParameterException(parameterName.DisplayName, functionName);
            }
            return param;
        }

        /// <summary>
        /// Keys sensors by SensorName for the column checks in GetInputColumns; a repeated name
        /// makes Add throw.
        /// </summary>
        public static Dictionary<string, Sensor> ConvertSensorToDataDictionary(List<Sensor> sensors)
        {
            var dict = new Dictionary<string, Sensor>();
            foreach (Sensor sensor in sensors)
            {
                dict.Add(sensor.SensorName, sensor);
            }
            return dict;
        }
    }
}
