/*
 * Loads, edits and saves the input-contract parameters of a transform or knowledge pack through
 * one shared static Model. LoadEditParametersWindow asks the item's runner for its parameter
 * definitions. InitializeParameterModels turns them into editable models and preloads the selected
 * columns from the saved JSON file or the definition's default, and then the edit window opens.
 * SaveParameters checks the column selection, converts each value to its declared type and
 * overwrites the JSON file with the values plus the ordered column list. Because Model is shared,
 * it holds one edit session's state at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.DataAccess.DataTransferObjects.KnowledgePack;
using DataStudio.Models.KnowledgePack;
using DataStudio.Models.LabelExplorer;
using DataStudio.Models.Session;
using DataStudio.Models.Transform;
using DataStudio.Views.ProjectExplorer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MahApps.Metro.SimpleChildWindow;
using DataStudio.DataAccess.Cloud;

namespace DataStudio.Support
{
    public static class EditParametersSupport
    {
        public static readonly EditModelParametersModel Model = new EditModelParametersModel();

        public static LocalParametersDto ParseParametersJson(string filePath)
        {
            // Returns null both for a missing file and for a read or parse failure, logging only
            // the cause; InitializeParameterModels then falls back to defaults.
            if (!File.Exists(filePath))
            {
                return null;
            }

            try
            {
                string fileText = File.ReadAllText(filePath);
                return JsonConvert.DeserializeObject<LocalParametersDto>(fileText);
            }
            catch (JsonReaderException e)
            {
                LogManager.Error($"'{filePath}' could not be parsed. Check that the JSON properties are formatted correctly in the file");
                ObjectHelper.PrintJsonPropertyDetails(e);
            }
            catch (JsonSerializationException e)
            {
                LogManager.Error($"'{filePath}' could not be parsed. Check that the JSON properties are formatted correctly in the file");
                ObjectHelper.PrintJsonPropertyDetails(e);
            }
            catch (Exception e)
            {
                LogManager.Error($"'{filePath}' file could not be parsed. {e.Message}");
            }

            return null;
        }

        public static bool InitializeParameterModels(ParameterDefinitionsDto localParams, string parametersFilePath, string name)
        {
            Model.ParametersJsonFilePath = parametersFilePath;
            Model.Name = name;

            // Clears the previous session's state before refilling.
            Model.ParameterModels.Clear();
            Model.ColumnInputContractDefinition = null;
            foreach (ContractParameterDao contractParam in localParams.InputContractDefinitions)
            {
                // The contract named "columns" is the stream selection and is edited through the
                // stream list rather than as a parameter; if several share that name, the last one
                // wins.
                if (contractParam.Name == "columns")
                {
                    Model.ColumnInputContractDefinition = contractParam;
                }
                else
                {
                    InputContractParameterModel paramModel = new(contractParam);
                    Model.ParameterModels.Add(paramModel);
                }
            }

            Model.Description = localParams.Description;
            LocalParametersDto existingParams = ParseParametersJson(Model.ParametersJsonFilePath);
            // Prefers the columns saved in the file. The saved value is cast to JArray, so any
            // other JSON shape throws InvalidCastException.
            List<string> selectedStreams = ((JArray)existingParams?.InputContracts?["columns"])?.ToObject<List<string>>();
            if (selectedStreams == null)
            {
                if (Model.ColumnInputContractDefinition?.Default != null)
                {
                    selectedStreams = ((JArray)Model.ColumnInputContractDefinition.Default).ToObject<List<string>>();
                }
            }

            // selectedStreams can still be null here when neither the file nor the definition
            // supplies columns.
            Model.LoadInputStreams(selectedStreams);

            // Always returns true; problems appear only as empty or default values.
            return true;
        }

        public static bool RunValidationRules()
        {
            // Without a columns contract there is nothing to check.
            if (Model.ColumnInputContractDefinition != null)
            {
                int maxColumnCount = Model.ColumnInputContractDefinition.MaxNumberOfColumns;
                int selectedColumnCount = Model.OrderedInputStreams.Count;
                if (selectedColumnCount == 0)
                {
                    LogManager.ErrorDialog("0 input streams selected.");
                    return false;
                }

                // A maximum of zero or less means no limit. Example: a maximum of 3 with 4
                // selected fails.
                if (maxColumnCount > 0 && selectedColumnCount > maxColumnCount)
                {
                    LogManager.ErrorDialog($"{selectedColumnCount} columns selected. The maximum column limit is {maxColumnCount}");
                    return false;
                }
            }

            return true;
        }

        public static bool SaveParameters(Transform transform)
        {
            bool success = SaveParameters();
            if (!success)
            {
                return false;
            }

            // The transform is updated and its sensor added only after the file has been written.
            transform.Update();

            GraphSupport.AddTransformSensor(transform);

            return true;
        }

        public static bool SaveParameters()
        {
            bool success = RunValidationRules();
            if (!success)
            {
                return false;
            }

            Dictionary<string, object> paramTypesAndValues = new();
            foreach (InputContractParameterModel inputContract in Model.ParameterModels)
            {
                ContractParameterDao paramDef = inputContract.ContractParameterDao;
                // Writes the converted value back into the definition so the model keeps the typed
                // value.
                object validTypeValue = ObjectHelper.ConvertToValidType(paramDef.Name, paramDef.Type, paramDef.Value);
                paramDef.Value = validTypeValue;

                // Add throws ArgumentException if two parameters share a name. "columns" cannot
                // collide here because initialization sets that contract aside.
                paramTypesAndValues.Add(paramDef.Name, validTypeValue);
            }

            paramTypesAndValues.Add("columns", Model.OrderedInputStreams.ToList());

            LocalParametersDto localParams = new LocalParametersDto { InputContracts = paramTypesAndValues };
            // Replaces the whole file, so only these parameters and the column list are kept.
            File.WriteAllText(Model.ParametersJsonFilePath, JsonConvert.SerializeObject(localParams));

            return true;
        }

        public static async Task<bool> LoadEditParametersWindow(Transform transform, bool isNewTransform)
        {
            TransformRunnerInterface transformRunner = TransformSupport.LoadTransformRunner(transform);
            if (transformRunner == null)
            {
                return false;
            }

            ParameterDefinitionsDto loadedParams = transformRunner.LoadParameters();
            if (loadedParams == null)
            {
                return false;
            }

            bool success = InitializeParameterModels(loadedParams, transform.ParametersJsonFilePath, transform.Name);
            if (!success)
            {
                return false;
            }

            // Without a running WPF Application the models are still initialized and true is
            // returned, but no window opens.
            if (Application.Current != null)
            {
                EditParametersWindow editParametersWindow = new EditParametersWindow(transform, isNewTransform);
                await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(editParametersWindow, ChildWindowManager.OverlayFillBehavior.FullWindow);
            }

            return true;
        }

        public static async Task<bool> LoadEditParametersWindow(KnowledgePack knowledgePack, bool isNewModel)
        {
            var modelRunner = KnowledgePackSupport.LoadModelRunner(knowledgePack);

            ParameterDefinitionsDto loadedParams = modelRunner.LoadParameters();
            if (loadedParams == null)
            {
                return false;
            }

            // Knowledge packs use their model JSON path as the parameters file, so saving writes
            // there.
            bool success = InitializeParameterModels(loadedParams, knowledgePack.ModelJsonPath, knowledgePack.Name);
            if (!success)
            {
                return false;
            }

            EditParametersWindow editParametersWindow = new EditParametersWindow(knowledgePack, isNewModel);
            await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(editParametersWindow, ChildWindowManager.OverlayFillBehavior.FullWindow);

            return true;
        }
    }
}
